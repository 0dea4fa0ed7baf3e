using System;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Rectangle stored as a four-number PDF array [llx lly urx ury]; the constructors normalize
	/// corners so lower-left is never above or right of upper-right.
	/// </summary>
	public class PdfStandardRectangle
	{
		#region Fields		
		private PdfCosArray rect;		
		#endregion // Fields

		#region Constructors

		/// <summary>
		/// Creates a standard rectangle with all properties set to zero.
		/// </summary>
		public PdfStandardRectangle()
		{
			rect = new PdfCosArray(new double[4]);			
		}


		/// <summary>
		/// Creates a standard rectangle.
		/// </summary>
		/// <param name="llx">Lower left corner X.</param>
		/// <param name="lly">Lower left corner Y.</param>
		/// <param name="urx">Upper right corner X.</param>
		/// <param name="ury">Upper right corner Y.</param>
		public PdfStandardRectangle(double llx, double lly, double urx, double ury) : this(new double[] {llx, lly, urx, ury})
		{
		}


		/// <summary>
		/// Creates a standard rectangle.
		/// </summary>
		/// <param name="ll">Lower left point.</param>
		/// <param name="ur">Upper right point.</param>
		public PdfStandardRectangle(PdfPoint ll, PdfPoint ur) : this()
		{
			// LL and UR setters do not reorder, so corners passed the wrong way round are
			// swapped here to keep Width and Height non-negative.
			LL = ll;
			UR = ur;

			if (LLX > URX)
			{
				double temp = LLX;
				LLX = URX;
				URX = temp;
			}

			if (LLY > URY)
			{
				double temp = LLY;
				LLY = URY;
				URY = temp;
			}
		}


		/// <summary>
		/// Creates a standard rectangle from a standard rectangle.
		/// </summary>
		/// <param name="rectangle">A standard rectangle.</param>
		public PdfStandardRectangle(PdfStandardRectangle rectangle) : this()
		{
			if (rectangle == null)
			{
				throw new ArgumentNullException("rectangle");
			}

			this.LL = rectangle.LL;
			this.UR = rectangle.UR;
		}


		/// <summary>
		/// Wraps the given array instead of copying it, and may swap its entries in place to
		/// normalize.
		/// </summary>
		internal PdfStandardRectangle(PdfCosArray rect)
		{
			double[] isArray = rect.LoadConfig();

			if (isArray[0] > isArray[2])
			{
				PdfCosObject temp = rect[0];
				rect[0] = rect[2];
				rect[2] = temp;
			}

			if (isArray[1] > isArray[3])
			{
				PdfCosObject temp = rect[1];
				rect[1] = rect[3];
				rect[3] = temp;
			}

			this.rect = rect;
		}


		/// <summary>
		/// Normalizes the caller's array in place; e.g. {5, 0, 1, 2} becomes {1, 0, 5, 2}.
		/// </summary>
		internal PdfStandardRectangle(double[] isArray)
		{
			if (isArray[0] > isArray[2])
			{
				double temp = isArray[0];
				isArray[0] = isArray[2];
				isArray[2] = temp;
			}

			if (isArray[1] > isArray[3])
			{
				double temp = isArray[1];
				isArray[1] = isArray[3];
				isArray[3] = temp;
			}

			rect = new PdfCosArray(isArray);
		}
		#endregion // Ctors

		#region Properties
		internal PdfCosArray COSObject
		{
			get
			{
				return rect;
			}
			set
			{
				rect = value;
			}
		}


		/// <summary>
		/// Gets or sets the lower left corner X coordinate.
		/// </summary>
		public double LLX
		{
			get { return rect.GetElementAsNumber(0); }
			internal set { rect[0] = new PdfCosNumber(value); }
		}


		/// <summary>
		/// Gets or sets the lower left corner Y coordinate.
		/// </summary>
		public double LLY
		{
			get { return rect.GetElementAsNumber(1); }
			internal set { rect[1] = new PdfCosNumber(value); }
		}


		/// <summary>
		/// Gets or sets the lower left corner.
		/// </summary>
		public PdfPoint LL
		{
			get { return new PdfPoint(rect.GetElementAsNumber(0), rect.GetElementAsNumber(1)); }
			set 
			{
				if (value == null)
				{
					throw new ArgumentNullException("LL");
				}
				
				rect[0] = new PdfCosNumber(value.X); 
				rect[1] = new PdfCosNumber(value.Y);
			}
		}


		/// <summary>
		/// Gets or sets the upper right corner X coordinate.
		/// </summary>
		public double URX
		{
			get { return rect.GetElementAsNumber(2); }
			internal set { rect[2] = new PdfCosNumber(value); }
		}


		/// <summary>
		/// Gets or sets the upper right corner Y coordinate.
		/// </summary>
		public double URY
		{
			get { return rect.GetElementAsNumber(3); }
			internal set { rect[3] = new PdfCosNumber(value); }
		}


		/// <summary>
		/// Gets or sets the upper right corner.
		/// </summary>
		public PdfPoint UR
		{
			get { return new PdfPoint(rect.GetElementAsNumber(2), rect.GetElementAsNumber(3)); }
			set 
			{
				if (value == null)
				{
					throw new ArgumentNullException("UR");
				}

				rect[2] = new PdfCosNumber(value.X); 
				rect[3] = new PdfCosNumber(value.Y);
			}
		}


		/// <summary>
		/// Gets the width of the standard rectangle.
		/// </summary>
		public double Width
		{
			get { return URX - LLX; }
			// Keeps LLX fixed and moves URX, so the width can never be negative.
			internal set 
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("Width cannot be less than zero.");
				}

				URX = LLX + value; 
			}
		}


		/// <summary>
		/// Gets the height of the standard rectangle.
		/// </summary>
		public double Height
		{
			get { return URY - LLY; }
			internal set 
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("Height cannot be less than zero.");
				}

				URY = LLY + value; 
			}
		}

		#endregion // Properties

		/// <summary>
		/// Returns a human readable representation of this standard rectangle.
		/// </summary>
		/// <returns>A human readable representation of this standard rectangle.</returns>
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, 
				"[LLX:{0:0.######} LLY:{1:0.######} URX:{2:0.######} URY:{3:0.######} W:{4:0.######} H:{5:0.######} ]", 
				LLX, LLY, URX, URY, Width, Height);
		}


		/// <summary>
		/// Determines if the specified point is within the rectangle
		/// </summary>
		/// <param name="point">Point.</param>
		/// <returns>Returns true or false.</returns>
		public bool IsPointInRectangle(PdfPoint point)
		{
			if (point == null)
			{
				throw new ArgumentNullException("point");
			}

			return this.IsPointInRectangle(point.X, point.Y);
		}


		/// <summary>
		/// Determines if the specified point is within the rectangle.
		/// </summary>
		/// <param name="x">Point X coordinate.</param>
		/// <param name="y">Point Y coordinate.</param>
		/// <returns>Returns true or false.</returns>
		public bool IsPointInRectangle(double x, double y)
		{
			// Edges count as inside.
			return x >= LLX && x <= URX && y >= LLY && y <= URY;
		}


		internal double[] ToArray()
		{
			return rect.LoadConfig();
		}


		internal bool IsEmpty
		{
			get
			{
				// An all-zero rectangle counts as empty, as does a missing array.
				return this.rect == null ? true : LLX == 0 && LLY == 0 && URX == 0 && URY == 0;
			}
		}
        

		internal PdfPoint[] ConvertRectangleToPoly(PdfPoint[] points)
		{
			PdfPoint[] r = new PdfPoint[] { new PdfPoint(this.LLX, this.LLY), new PdfPoint(this.URX, this.URY) };

            return Mivoza.Pdf.Pcl.FormConverter.GenerateBitmap(r, points);
		}
	}
}
