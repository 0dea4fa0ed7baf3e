using System;
namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a color in PdfIndexedColorSpace.
	/// </summary>
	public class PdfIndexedColor : PdfColor
	{
		private int colorIndex;

		/// <summary>
		/// Creates new instance of <see cref="PdfIndexedColor"/> class.
		/// </summary>
		/// <param name="colorSpace">The actual indexed colorspace.</param>
		public PdfIndexedColor(PdfIndexedColorSpace colorSpace)
			: base(colorSpace)
		{
			if (colorSpace == null)
			{
				throw new ArgumentNullException("colorSpace", "colorSpace cannot be null");
			}
		}

		/// <summary>
		/// Gets or sets the color index. 
		/// Index of the color should always be from 0 to number of colors in the colorspace.
		/// </summary>
		public int ColorIndex
		{
			get
			{
				return colorIndex;
			}
			set
			{
				var indexedColorSpace = ColorSpace as PdfIndexedColorSpace;
				// Both the check and the message refer to the color count of the colorspace.
				if (value < 0 || value >= indexedColorSpace.ColorCount)
				{
					throw new ArgumentOutOfRangeException("ColorIndex", "ColorIndex cannot be less than 0 or greater than number of colors defined in the colorspace.");
				}

				colorIndex = value;
			}
		}

		public override bool Equals(object obj)
		{
			var indexedColor = obj as PdfIndexedColor;
			if (indexedColor == null)
			{
				return false;
			}

			if(!indexedColor.ColorSpace.Equals(ColorSpace))
			{
				return false;
			}

			// Two indexed colors are equal when their colorspaces are equal and their indexes
			// match.
			return indexedColor.ColorIndex == colorIndex;
		}

		public override int GetHashCode()
		{
			return colorIndex.GetHashCode();
		}

		/// <summary>
		/// Creates new copy of this instance.
		/// </summary>
		/// <returns>The copy of the instance</returns>
		public override PdfColor Copy()
		{
			var indexedColor = new PdfIndexedColor(ColorSpace as PdfIndexedColorSpace);
			indexedColor.ColorIndex = ColorIndex;

			return indexedColor;
		}

		internal override int BuildDatabase(double[] currentUserData, int nameID)
		{
			// An indexed color is stored as one value, its index.
			currentUserData[nameID] = colorIndex;

			return 1;
		}
	}
}
