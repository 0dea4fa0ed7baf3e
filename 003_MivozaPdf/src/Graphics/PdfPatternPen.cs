using System;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Pen whose color must always be a non-null pattern color.
	/// </summary>
	public class PdfPatternPen : PdfPen
	{
		#region Fields
		private PdfColor uncoloredPatternPaintColor;
		#endregion // Fields

		#region Constructors
		/// <summary>
		/// The base constructor sets Color through this override, so the pattern check applies from
		/// construction on.
		/// </summary>
		public PdfPatternPen(PdfPatternColor color, double width) 
			: base(color, width)
		{
		}


		/// <summary>
		/// Copies the pen, its pattern color and the paint color of an uncolored pattern.
		/// </summary>
		public PdfPatternPen(PdfPatternPen pen) : base(pen)
		{
			uncoloredPatternPaintColor = pen.uncoloredPatternPaintColor?.Copy();
		}
		#endregion // Constructors

		#region Properties

		#region Color
		/// <summary>
		/// Gets or sets the pattern.
		/// </summary>
		/// <exception cref="ArgumentNullException">The pattern is <b>null</b>.</exception>
		public override PdfColor Color
		{
			get { return color; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Color", "Pattern color cannot be null.");	
				}

				if (value as PdfPatternColor == null)
				{
					throw new ArgumentException("Only a pattern color can be used with a pattern pen.");
				}

				color = value;
			}
		}
		#endregion // Color

		#region UncoloredPatternPaintColor

		/// <summary>
		/// Gets or sets the paint color for an uncolored pattern.
		/// </summary>
		/// <exception cref="ArgumentException">Paint color cannot be a pattern color.</exception>
		public PdfColor UncoloredPatternPaintColor
		{
			get { return uncoloredPatternPaintColor; }
			set 
			{ 
				// An uncolored pattern gets its paint from this color, so it cannot itself be a
				// pattern; null is allowed.
				if (value is PdfPatternColor)
				{
					throw new ArgumentException("The paint color for an uncolored pattern cannot be another pattern color.");
				}

				uncoloredPatternPaintColor = value;
			}
		}
		#endregion // UncoloredPatternPaintColor

		#endregion // Properties
	}
}
