/*
 * Wraps a PDF Lab colorspace array [/Lab dict] and exposes the WhitePoint, BlackPoint and Range
 * entries of its parameter dictionary. Lab colors are converted to sRGB with a fixed formula:
 * bytes for drawing, or doubles in 0..1 for ToggleSelection. BatchBuildView turns three values
 * into a PdfLabColor, whose A and B setters check against this space's Range.
 */
using System.ComponentModel;
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents Lab colorspace.
    /// </summary>
    public class PdfLabColorSpace : PdfColorSpace
    {
        /// <summary>
        /// Used when reading an existing array; the array is taken as already holding the name and
        /// parameter dictionary.
        /// </summary>
        internal PdfLabColorSpace(PdfCosArray cosArray)
            : base(cosArray)
        {
            type = PdfColorSpaceType.Lab;
        }

        /// <summary>
        /// Creates new instance of <see cref="PdfLabColorSpace"/>.
        /// </summary>
        public PdfLabColorSpace()
            : base(new PdfCosArray())
        {
            // Slot 0 is the family name and slot 1 the parameter dictionary that every property
            // reads and writes.
            TestSymbol.Add(PdfNames.Lab);
            TestSymbol.Add(new PdfCosDictionary());
            // The white point is set so the dictionary is not created without one.
            WhitePoint = new double[] { 0.9505, 1.0000, 1.0890 };

            type = PdfColorSpaceType.Lab;
        }

        internal PdfCosArray TestSymbol
        {
            get
            {
                return DeployFile as PdfCosArray;
            }
        }

        /// <summary>
        /// Gets or sets white point for the colorspace. Array must contain 3 values.
        /// </summary>
        public double[] WhitePoint
        {
            get
            {
                double[] res = null;
                var paramsDictionary = TestSymbol[1] as PdfCosDictionary;
                var cosWhitePoint = paramsDictionary[PdfNames.WhitePoint] as PdfCosArray;
                if (cosWhitePoint != null)
                {
                    res = cosWhitePoint.LoadConfig();
                }

                return res;
            }

            set
            {
                // A null value also throws, but as out of range, so the entry cannot be removed
                // through this setter.
                if (value == null || value.Length != 3)
                {
                    throw new ArgumentOutOfRangeException("WhitePoint", "WhitePoint array must have 3 elements.");
                }

                var paramsDictionary = TestSymbol[1] as PdfCosDictionary;
                paramsDictionary[PdfNames.WhitePoint] = new PdfCosArray(value);
            }
        }

        /// <summary>
        /// Gets or sets black point for the colorspace. Array must contain 3 values.
        /// </summary>
        public double[] BlackPoint
        {
            get
            {
                double[] res = null;
                var paramsDictionary = TestSymbol[1] as PdfCosDictionary;
                var cosWhitePoint = paramsDictionary[PdfNames.BlackPoint] as PdfCosArray;
                if (cosWhitePoint != null)
                {
                    res = cosWhitePoint.LoadConfig();
                }

                return res;
            }

            set
            {
                // Unlike WhitePoint, null is accepted and removes the entry.
                if (value != null && value.Length != 3)
                {
                    throw new ArgumentOutOfRangeException("BlackPoint", "BlackPoint array must have 3 elements.");
                }

                var paramsDictionary = TestSymbol[1] as PdfCosDictionary;
                if (value != null)
                {
                    paramsDictionary[PdfNames.BlackPoint] = new PdfCosArray(value);
                }
                else
                {
                    paramsDictionary[PdfNames.BlackPoint] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets allowed range of color values. Array must contain 4 values.
        /// </summary>
        public double[] Range
        {
            get
            {
                double[] range = null;
                var paramsDictionary = TestSymbol[1] as PdfCosDictionary;
                var rangeArray = paramsDictionary[PdfNames.Range] as PdfCosArray;

                if (rangeArray != null)
                {
                    range = rangeArray.LoadConfig();
                }

                return range;
            }

            set
            {
                // The four values are a-min, a-max, b-min and b-max; PdfLabColor checks A against
                // indexes 0 and 1 and B against 2 and 3.
                if (value != null && value.Length != 4)
                {
                    throw new ArgumentOutOfRangeException("Range", "Range array must have 4 elements.");
                }

                var paramsDictionary = TestSymbol[1] as PdfCosDictionary;
                if (value != null)
                {
                    paramsDictionary[PdfNames.Range] = new PdfCosArray(value);
                }
                else
                {
                    paramsDictionary[PdfNames.Range] = null;
                }
            }
        }

        /// <summary>
        /// Gets number of color components defined in the colorspace.
        /// </summary>
        public override int ColorComponentCount
        {
            get
            {
                return 3;
            }
        }

        internal override PdfColorSpaceType SplitMenu
        {
            get
            {
                // Reported as Rgb because ToggleSelection outputs three RGB values rather than Lab
                // values.
                return PdfColorSpaceType.Rgb;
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
            var L = color[colorOffset];
            var a = color[colorOffset + 1];
            var b = color[colorOffset + 2];

            // this is simplified convertion from Lab to sRGB, neglecting WhitePoint of usage of colors.

            double Y = (L + 16) / 116;
            double X = Y + (a / 500);
            double Z = Y - (b / 200);

            // Each value at or above 6/29 is cubed, and values below use the linear segment; L 0
            // gives Y = 16/116, just below 6/29, and YY = 0.
            double XX = (X >= (6.0 / 29) ? X * X * X : (108.0 / 841) * (X - (4.0 / 29)));
            double YY = (Y >= (6.0 / 29) ? Y * Y * Y : (108.0 / 841) * (Y - (4.0 / 29)));
            double ZZ = (Z >= (6.0 / 29) ? Z * Z * Z : (108.0 / 841) * (Z - (4.0 / 29)));

            // After the matrix and per-channel scaling, each channel is clamped to 0..1, then its
            // square root is scaled to 0..255 and rounded. Example: L 100, a 0, b 0 gives XX = YY
            // = ZZ = 1, and R, G and B each come to about 1.0, so the output is 255,255,255.
            double R = (3.240449 * XX + (-1.537136 * YY) + (-0.498531 * ZZ)) * 0.830026;
            double G = (-0.969265 * XX + 1.876011 * YY + 0.04155600070953369 * ZZ) * 1.05452;
            double BB = (0.055643 * XX + (-0.204026 * YY) + 1.057229 * ZZ) * 1.1003;

            rgb[rgbOffset] = (byte)(Math.Sqrt(R < 0 ? 0 : R > 1 ? 1 : R) * 255 + 0.5);
            rgb[rgbOffset + 1] = (byte)(Math.Sqrt(G < 0 ? 0 : G > 1 ? 1 : G) * 255 + 0.5);
            rgb[rgbOffset + 2] = (byte)(Math.Sqrt(BB < 0 ? 0 : BB > 1 ? 1 : BB) * 255 + 0.5);
        }

        /// <summary>
        /// Same formula as ConvertToRgb, but it writes the clamped square roots as doubles in 0..1
        /// instead of bytes, three values at timerCount.
        /// </summary>
        internal override void ToggleSelection(double[] currentUserData, int nameID, double[] keywordsCount, int timerCount)
        {
            var L = currentUserData[nameID];
            var a = currentUserData[nameID + 1];
            var b = currentUserData[nameID + 2];

            double Y = (L + 16) / 116;
            double X = Y + (a / 500);
            double Z = Y - (b / 200);

            double XX = (X >= (6.0 / 29) ? X * X * X : (108.0 / 841) * (X - (4.0 / 29)));
            double YY = (Y >= (6.0 / 29) ? Y * Y * Y : (108.0 / 841) * (Y - (4.0 / 29)));
            double ZZ = (Z >= (6.0 / 29) ? Z * Z * Z : (108.0 / 841) * (Z - (4.0 / 29)));

            double R = (3.240449 * XX + (-1.537136 * YY) + (-0.498531 * ZZ)) * 0.830026;
            double G = (-0.969265 * XX + 1.876011 * YY + 0.04155600070953369 * ZZ) * 1.05452;
            double BB = (0.055643 * XX + (-0.204026 * YY) + 1.057229 * ZZ) * 1.1003;

            keywordsCount[timerCount] = Math.Sqrt(R < 0 ? 0 : R > 1 ? 1 : R);
            keywordsCount[timerCount + 1] = Math.Sqrt(G < 0 ? 0 : G > 1 ? 1 : G);
            keywordsCount[timerCount + 2] = Math.Sqrt(BB < 0 ? 0 : BB > 1 ? 1 : BB);
        }

        internal override PdfColor BatchBuildView(double[] currentUserData)
        {
            var labColor = new PdfLabColor(this);
            // The property setters validate: L outside 0..100 throws, and A and B throw when Range
            // is set and they fall outside it.
            labColor.L = currentUserData[0];
            labColor.A = currentUserData[1];
            labColor.B = currentUserData[2];
            return labColor;
        }
    }
}
