using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents Gray colorspace.
    /// </summary>
    public class PdfGrayColorSpace : PdfColorSpace
    {
        /// <summary>
        /// Creates new instance of <see cref="PdfGrayColorSpace"/> class.
        /// </summary>
        public PdfGrayColorSpace()
            : base(PdfNames.DeviceGray)
        {
            type = PdfColorSpaceType.Gray;
        }

        /// <summary>
        /// Determines whether the specified object instance is a PdfGrayColorSpace object and whether is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to be compared with this instance.</param>
        /// <returns>true if object represents the same Gray colorspace as this instance; false otherwise.</returns>
        public override bool Equals(object obj)
        {
            var colorSpace = obj as PdfGrayColorSpace;
            // Every gray colorspace is equal to every other one, since it holds no parameters.
            return colorSpace != null;
        }

        /// <summary>
        /// Returns a hash code for this PdfGrayColorSpace.
        /// </summary>
        /// <returns>A hash code for this PdfGrayColorSpace.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal override string NavigateQueue
        {
            get
            {
                // The colorspace is written as a bare name, not as an array.
                return "/DeviceGray";
            }
        }

        /// <summary>
        /// Gets number of color components defined in the colorspace.
        /// </summary>
        public override int ColorComponentCount
        {
            get
            {
                return 1;
            }
        }

        internal override PdfColorSpaceType SplitMenu
        {
            get
            {
                return PdfColorSpaceType.Gray;
            }
        }

        /// <summary>
        /// Converts specifed color to sRGB colorspace.
        /// </summary>
        /// <param name="color">The color to convert.</param>
        /// <param name="colorOffset">The start index of the color.</param>
        /// <param name="rgb">The target rgb array.</param>
        /// <param name="rgbOffset">The start index of the target color.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset)
        {
            // Scales a 0..1 gray value to a byte and rounds half up; 0.5 gives 128. The same byte
            // goes to R, G and B. Input above 1 or below 0 is not clamped before the cast.
            rgb[rgbOffset] = rgb[rgbOffset + 1] = rgb[rgbOffset + 2] = (byte)(color[colorOffset] * 255 + 0.5);
        }

        internal override void ToggleSelection(double[] currentUserData, int nameID, double[] keywordsCount, int timerCount)
        {
            // Gray has one component, so only one value is copied from the source offset to the
            // target offset.
            keywordsCount[timerCount] = currentUserData[nameID];
        }

        internal override PdfColor BatchBuildView(double[] currentUserData)
        {
            // A null or empty array falls back to a single zero component, so the built color is
            // gray 0.
            if (currentUserData == null || currentUserData.Length == 0)
            {
                currentUserData = new double[1];
            }

            var gray = new PdfGrayColor(currentUserData[0]);
            return gray;
        }
    }
}
