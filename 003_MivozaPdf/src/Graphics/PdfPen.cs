/*
 * Describes how lines are stroked: a color, a width, line join and cap styles, and an optional
 * dash pattern with its offset. A new pen uses a Miter join, a Flat cap and no dashes. The color
 * setter is virtual and is also called by the constructor. This lets the PdfPatternPen override
 * accept only pattern colors, while this base setter rejects them. The copy constructor writes its
 * fields directly and copies the color and the dash array, so changes to the source do not reach
 * the copy.
 */
using System;

namespace Mivoza.Pdf.Graphics
{
	public class PdfPen
	{
		#region Fields
		protected PdfColor color;
		private double width;
		private PdfLineJoin lineJoin;
		private PdfLineCap lineCap;
		private double dashOffset;
		private double[] dashPattern;
		#endregion // Fields

		#region Constructors
		public PdfPen(PdfColor color, double width)
		{
			Color = color;
			Width = width;
			LineJoin = PdfLineJoin.Miter;
			LineCap = PdfLineCap.Flat;
			DashOffset = 0;
			DashPattern = null;
		}


		/// <summary>
		/// Uses a default PdfRgbColor and a width of 1.
		/// </summary>
		public PdfPen() : this(new PdfRgbColor(), 1)
		{
		}


		public PdfPen(PdfPen pen)
		{
			if (pen == null)
			{
				throw new ArgumentNullException("pen");
			}

			// Refused for a plain pen, which would drop the pattern color rules.
			if (pen is PdfPatternPen && !(this is PdfPatternPen))
			{
				throw new ArgumentException("A pen cannot created from a pattern pen.");
			}

			// A null source color leaves this pen's color null.
			if (pen.Color != null)
			{
				this.color = pen.Color.Copy();
			}

			this.width = pen.Width;
			this.lineJoin = pen.LineJoin;
			this.lineCap = pen.LineCap;

			if (pen.DashPattern != null)
			{
				this.dashPattern = (double[])pen.DashPattern.Clone();
			}

			this.dashOffset = pen.DashOffset;
		}
		#endregion // Constructors
				
		#region Properties

		#region Color
		/// <summary>
		/// Gets or sets the color of the pen. It should be a non
		/// pattern color.
		/// </summary>
		public virtual PdfColor Color
		{
			get { return color; }
			set 
			{
				if (value is PdfPatternColor)
				{
					throw new ArgumentException("A pattern color can be used only with a pattern pen.");
				}
				
				color = value; 
			}
		}
		#endregion // Color

		#region Width
		public double Width
		{
			get { return width; }
			set {width = value;}
		}
		#endregion // Width

		#region LineJoin
		public PdfLineJoin LineJoin
		{
			get { return lineJoin; }
			set {lineJoin = value;}
		}
		#endregion // LineJoin

		#region LineCap
		public PdfLineCap LineCap
		{
			get { return lineCap; }
			set {lineCap = value;}
		}
		#endregion // LineCap

		#region DashOffset
		public double DashOffset
		{
			get { return dashOffset; }
			set {dashOffset = value;}
		}
		#endregion // DashOffset

		#region DashPattern
		public double[] DashPattern
		{
			get { return dashPattern; }
			set 
			{ 
				// Setting the pattern to null also resets the offset to 0, so the constructor's
				// DashPattern = null leaves the offset at 0.
				dashPattern = value;
				if (dashPattern == null)
				{
					dashOffset = 0;
				}
			}
		}
		#endregion // DashPattern

		#endregion // Properties
	}
}
