using System;
using System.Globalization;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents visual rectangle.
	/// </summary>
	public class PdfVisualRectangle
	{
		#region Public Constructors

		/// <summary>
		/// Initializes new instance of PdfVisualRectangle class.
		/// </summary>
		public PdfVisualRectangle()
		{
		}

		/// <summary>
		/// Initializes new instance of PdfVisualRectangle class.
		/// </summary>
		/// <param name="left">Left rectangle coordinate.</param>
		/// <param name="top">Top rectangle coordinate.</param>
		/// <param name="width">Rectangle width.</param>
		/// <param name="height">Rectangle height.</param>
		public PdfVisualRectangle(double left, double top, double width, double height)
		{
			this.Left = left;
			this.Top = top;
			this.Width = width;
			this.Height = height;
		}

		/// <summary>
		/// Initializes new instance of PdfVisualRectangle class, and copies instance members from source object.
		/// </summary>
		/// <param name="source">Source object to copy members from.</param>
		public PdfVisualRectangle(PdfVisualRectangle source)
		{
			// The backing fields are copied directly, so the non-negative checks in the setters
			// are not run again. They already hold for the source.
			if (source == null) { throw new ArgumentNullException("source"); }

			this.m_Left = source.m_Left;
			this.m_Top = source.m_Top;
			this.m_Width = source.m_Width;
			this.m_Height = source.m_Height;
		}

		#endregion


		#region Public Properties

		/// <summary>
		/// Left rectangle coordinate.
		/// </summary>
		public double Left
		{
			get { return m_Left; }
			set { m_Left = value; }
		}

		/// <summary>
		/// Top rectangle coordinate.
		/// </summary>
		public double Top
		{
			get { return m_Top; }
			set { m_Top = value; }
		}

		/// <summary>
		/// Rectangle width.
		/// </summary>
		public double Width
		{
			get { return m_Width; }
			set
			{
				// Zero is allowed, so a rectangle can be a line or a point. Only negative sizes
				// are rejected.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("Width cannot be less than zero.");
				}
				else
				{
					m_Width = value;
				}
			}
		}

		/// <summary>
		/// Rectangle height.
		/// </summary>
		public double Height
		{
			get { return m_Height; }
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("Height cannot be less than zero.");
				}
				else
				{
					m_Height = value;
				}
			}
		}


		#endregion

		#region Public Methods

		/// <summary>
		/// Determines if the specified graphics point lies within the current rectangle.
		/// </summary>
		/// <param name="point">Graphics point.</param>
		/// <returns>True if specified point lies within the current rectangle.</returns>
		public bool IsPointInRectangle(PdfPoint point)
		{
			if (point == null) { throw new ArgumentNullException("point"); }

			return this.IsPointInRectangle(point.X, point.Y);
		}

		/// <summary>
		/// Determines if the specified X, Y point lies within the current rectangle.
		/// </summary>
		/// <param name="x">X point value.</param>
		/// <param name="y">Y point value.</param>
		/// <returns>True if the specified point lies within the current rectangle.</returns>
		public bool IsPointInRectangle(double x, double y)
		{
			// The edges are inclusive, so a point on any border counts as inside. For example,
			// with Left 10 and Width 5, both x = 10 and x = 15 return true.
			return (x >= this.m_Left && x <= (this.m_Left + this.m_Width) && y >= this.m_Top && y <= (this.m_Top + this.m_Height));
		}

		/// <summary>
		/// Determines if the current rectangle intersects another rectangle.
		/// </summary>
		/// <param name="visualRectangle">Other rectangle to check for intesection.</param>
		/// <returns>True if the current rectangle intersects another rectangle.</returns>
		public bool IntersectsWith(PdfVisualRectangle visualRectangle)
		{
			// A null rectangle gives false here, whereas IsPointInRectangle throws on a null
			// point.
			bool result = false;

			if (visualRectangle != null)
			{
				// This is the separating-edge test, with touching edges counted as overlap. For
				// example, a rectangle whose Left equals this Left + Width still intersects.
				result = !(visualRectangle.Left > (this.Left + this.Width) || (visualRectangle.Left + visualRectangle.Width) < this.Left || visualRectangle.Top > (this.Top + this.Height) || (visualRectangle.Top + visualRectangle.Height) < this.Top);
			}


			return result;
		}

		/// <summary>
		/// Returns string representation of simple PDF object.
		/// </summary>
		/// <returns>String containig object data.</returns>
		public override string ToString()
		{
			// The invariant culture keeps the decimal point as '.', and up to six decimals are
			// shown. For example, 1.5 prints as "1.5".
			return string.Format(CultureInfo.InvariantCulture, "[L:{0:0.######} T:{1:0.######} W:{2:0.######} H:{3:0.######}]", this.m_Left, this.m_Top, this.m_Width, this.m_Height);
		}
		#endregion


		#region Private And Internal Fields

		private double m_Width;
		private double m_Height;
		private double m_Left;
		private double m_Top;

		#endregion
	}
}
