/*
 * A mutable 2D point with reference semantics. PdfMatrix methods such as TransformPoints change
 * its coordinates in place, so any shared reference sees the change. ToString uses the invariant
 * culture and shows up to eight decimals.
 */
using System;

namespace Mivoza.Pdf.Graphics
{
	public class PdfPoint
	{
		#region Fields
		internal double x;
		internal double y;
		#endregion // Fields

		#region Constructors
		public PdfPoint()
		{
			this.x = 0;
			this.y = 0;
		}


		public PdfPoint(double x, double y)
		{
			this.x = x;
			this.y = y;
		}


		/// <summary>
		/// Copies the coordinates, so later changes to either point do not affect the other.
		/// </summary>
		public PdfPoint(PdfPoint point)
		{
			if (point == null)
			{
				throw new ArgumentNullException("point");
			}

			x = point.x;
			y = point.y;
		}
		#endregion // Constructors

		#region Properties
		public double X
		{
			get { return x; }
			set { x = value;}
		}


		public double Y
		{
			get { return y; }
			set {y = value; }
		}
		#endregion // Properties

		#region Methods
		public override string ToString()
		{
			System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
			return string.Format(ci, "X: {0:0.########}; Y: {1:0.########}", x, y);
		}
		#endregion // Methods
	}
}
