using System;
namespace Mivoza.Pdf.Graphics
{
    /// <summary>
	/// Represents color in PdfIccColorSpace.
	/// </summary>
	public class PdfIccColor : PdfColor
	{
		private double[] colorComponents;

		/// <summary>
		/// Creates new instance of <see cref="PdfIccColor"/> class.
		/// </summary>
		/// <param name="colorSpace">ICC color space.</param>
		public PdfIccColor(PdfIccColorSpace colorSpace)
			: base(colorSpace)
		{
			if (colorSpace == null)
			{
				throw new ArgumentNullException("colorSpace", "colorSpace cannot be null");
			}
		}

		/// <summary>
		/// Gets or sets the array of color components.
		/// Number of values in this array must be equal to the number color component in ICC colorspace.
		/// </summary>
		public double[] ColorComponents
		{
			get
			{
				return colorComponents;
			}
			
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("ColorComponents", "ColorComponents cannot be null.");
				}

				var iccColorSpace = ColorSpace as PdfIccColorSpace;
				// The length must match the N entry of the colorspace. With the default
				// constructor that is 3.
				if (value.Length != iccColorSpace.ColorComponents)
				{
					throw new ArgumentOutOfRangeException("ColorComponents", "ColorComponents length must be equal to number of color components defined on the ICC colorspace.");
				}

				colorComponents = value;
			}
		}

		public override bool Equals(object obj)
		{
			var iccColor = obj as PdfIccColor;
			if (iccColor == null)
			{
				return false;
			}

			if(!ColorSpace.Equals(iccColor.ColorSpace))
			{
				return false;
			}

			// This assumes both colors already have components set. A color whose components were
			// never assigned has a null array here.
			if (colorComponents.Length != iccColor.ColorComponents.Length)
			{
				return false;
			}

			bool result = true;
			for (int i = 0; i < colorComponents.Length; i++)
			{
				if (colorComponents[i] != iccColor.ColorComponents[i])
				{
					result = false;
					break;
				}
			}

			return result;
		}

		public override int GetHashCode()
		{
			int ratio = 1;
			double value = 0;
			// Each component is weighted by a power of ten. For components {0.1, 0.2, 0.3} the sum
			// is 0.1 + 2 + 30 = 32.1, and that double is hashed.
			for (int i = 0; i < colorComponents.Length; i++)
			{
				value += colorComponents[i] * ratio;
				ratio *= 10;
			}

			return value.GetHashCode();
		}

		internal override int BuildDatabase(double[] currentUserData, int nameID)
		{
			var colorComponentsCount = colorComponents.Length;

			// Writes all components starting at nameID and returns how many were written, so the
			// caller can advance its offset.
			Array.Copy(colorComponents, 0, currentUserData, nameID, colorComponentsCount);
			return colorComponentsCount;
		}

		/// <summary>
		/// Creates new copy of this instance.
		/// </summary>
		/// <returns>The copy of the instance</returns>
		public override PdfColor Copy()
		{
			var iccColor = new PdfIccColor(ColorSpace as PdfIccColorSpace);

			// The copy gets a new array, so changing one color's components does not change the
			// other's.
			iccColor.ColorComponents = new double[colorComponents.Length];

			Array.Copy(colorComponents, iccColor.ColorComponents, colorComponents.Length);

			return iccColor;
		}
    }
}
