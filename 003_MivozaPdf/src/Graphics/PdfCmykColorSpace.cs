using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents DeviceCMYK color space.
    /// </summary>
    public class PdfCmykColorSpace : PdfColorSpace
    {
        /// <summary>
        /// Initializes a new instance of the PdfCmykColorSpace class.
        /// </summary>
        public PdfCmykColorSpace()
            : base(PdfNames.DeviceCMYK)
        {
            // Built from the name object alone, not from an array like the parameterized spaces.
            type = PdfColorSpaceType.Cmyk;
        }

        public override bool Equals(object obj)
        {
            // Any two DeviceCMYK spaces are equal, since this space has no parameters.
            if (obj as PdfCmykColorSpace == null)
            {
                return false;
            }
            return true;
        }

        internal override string NavigateQueue
        {
            get
            {
                return "/DeviceCMYK";
            }
        }

        public override int GetHashCode()
        {
            // The inherited hash may differ between equal instances; the base implementation
            // decides this.
            return base.GetHashCode();
        }

        /// <summary>
        /// Gets the number of color components.
        /// </summary>
        public override int ColorComponentCount
        {
            get { return 4; }
        }

        /// <summary>
        /// Gets the color space type.
        /// </summary>
        internal override PdfColorSpaceType SplitMenu
        {
            get
            {
                return PdfColorSpaceType.Cmyk;
            }
        }

        /// <summary>
        /// Converts color in this color space to RGB.
        /// </summary>
        /// <param name="color">Color.</param>
        /// <param name="colorOffset">Color offset.</param>
        /// <param name="rgb">Result RGB color.</param>
        /// <param name="rgbOffset">RGB color offset.</param>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public override void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset)
        {
            double r = 0, g = 0, b = 0;
            // The utility writes 0..1 values, so scaling by 255 and adding 0.5 rounds to a byte.
            PdfColorUtility.ConvertCmykToRgb(color, colorOffset, ref r, ref g, ref b);
            rgb[rgbOffset] = (byte)(r * 255 + 0.5);
            rgb[rgbOffset + 1] = (byte)(g * 255 + 0.5);
            rgb[rgbOffset + 2] = (byte)(b * 255 + 0.5);
        }

        /// <summary>
        /// Copies the color components of this device color space to the result array.
        /// </summary>
        /// <param name="color">Color.</param>
        /// <param name="colorOffset">Color offset.</param>
        /// <param name="result">Result color components.</param>
        /// <param name="resultOffset">Result offset.</param>
        internal override void ToggleSelection(double[] color, int colorOffset, double[] result, int resultOffset)
        {
            // CMYK is already a device space, so the four components pass through unchanged.
            result[resultOffset] = color[colorOffset];
            result[resultOffset + 1] = color[colorOffset + 1];
            result[resultOffset + 2] = color[colorOffset + 2];
            result[resultOffset + 3] = color[colorOffset + 3];
        }

        /// <summary>
        /// Copies color component values from the specified array to create a new instance of PdfColor class.
        /// </summary>
        /// <param name="array">Source array.</param>
        /// <returns>New instance of PdfColor class.</returns>
        internal override PdfColor BatchBuildView(double[] array)
        {
            // Uses the unchecked constructor; values outside 0..1 pass through unchanged.
            PdfCmykColor c = new PdfCmykColor(array[0], array[1], array[2], array[3]);
            return c;
        }
    }
}
