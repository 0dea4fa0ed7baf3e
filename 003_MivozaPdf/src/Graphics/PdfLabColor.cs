using System;
namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a color in PdfLabColorSpace.
	/// </summary>
	public class PdfLabColor : PdfColor
	{
		private double l;
		private double a;
		private double b;

		/// <summary>
		/// Gets or sets L value of Lab colorspace.
		/// </summary>
		public double L
		{
			get
			{
				return l;
			}
			set
			{
				// L must stay within 0..100.
				if (value < 0 || value > 100)
				{
					throw new ArgumentOutOfRangeException("L", "L cannot be less than 0 or greater than 100");
				}

				l = value;
			}
		}

		/// <summary>
		/// Gets or sets A color component in Lab space.
		/// </summary>
		public double A
		{
			get
			{
				return a;
			}
			set
			{
				var labColorSpace = ColorSpace as PdfLabColorSpace;
				// A is checked only against Range[0..1], and only when a Range entry exists.
				if (labColorSpace.Range != null)
				{
					if (value < labColorSpace.Range[0] || value > labColorSpace.Range[1])
					{
						throw new ArgumentOutOfRangeException("A", "A cannot be outside the Lab colorspace range.");
					}
				}

				a = value;
			}
		}

		/// <summary>
		/// Gets or sets B color component in Lab space.
		/// </summary>
		public double B
		{
			get
			{
				return b;
			}
			set
			{
				var labColorSpace = ColorSpace as PdfLabColorSpace;
				if (labColorSpace.Range != null)
				{
					// B is checked against Range[2..3].
					if (value < labColorSpace.Range[2] || value > labColorSpace.Range[3])
					{
						throw new ArgumentOutOfRangeException("B", "B cannot be outside the Lab colorspace range.");
					}
				}

				b = value;
			}
		}

		public PdfLabColor(PdfLabColorSpace colorSpace)
			:  base(colorSpace)
		{
		}

		public override bool Equals(object obj)
		{
			var labColor = obj as PdfLabColor;
			if (labColor == null)
			{
				return false;
			}

			if(!ColorSpace.Equals(labColor.ColorSpace))
			{
				return false;
			}

			return labColor.L == l && labColor.A == a && labColor.B == b;
		}

		public override int GetHashCode()
		{
			// For example, L 50, a 1, b 2 gives 5012, and that double is hashed. Different colors
			// can produce the same hash.
			return (l * 100 + a * 10 + b).GetHashCode();
		}

		/// <summary>
		/// Creates new copy of this instance.
		/// </summary>
		/// <returns>The copy of the instance</returns>
		public override PdfColor Copy()
		{
			var labColor = new PdfLabColor(ColorSpace as PdfLabColorSpace);

			// The copy goes through the setters, so values must fit the current Range or it
			// throws.
			labColor.L = l;
			labColor.A = a;
			labColor.B = b;

			return labColor;
		}

		internal override int BuildDatabase(double[] currentUserData, int nameID)
		{
			currentUserData[nameID] = l;
			currentUserData[nameID + 1] = a;
			currentUserData[nameID + 2] = b;

			return 3;
		}
    }
}
