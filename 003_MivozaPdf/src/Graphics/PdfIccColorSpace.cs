using System;
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents ICC base color space.
    /// </summary>
    public class PdfIccColorSpace : PdfColorSpace
    {
        private PdfColorSpace alternateColorSpace;

        internal PdfIccColorSpace(PdfCosArray cosArray)
            : base(cosArray)
        {
            // Element 1 of the ICCBased array is the profile stream. Its Alternate and N entries
            // define how the colors are read.
            var colorSpaceStream = RemoveFunction[1] as PdfCosStream;
            var cosAlternames = colorSpaceStream[PdfNames.Alternate];
            if (cosAlternames != null)
            {
                alternateColorSpace = PdfColorSpace.CreateFromCosColorSpace(cosAlternames);
            }

            // If there is no readable Alternate entry, a device space is picked from N: 1 gives
            // gray, 3 gives RGB, 4 gives CMYK. Any other N leaves the alternate null.
            if (alternateColorSpace == null)
            {
                var colorComponents = colorSpaceStream.RegisterMemory("/N", 0);

                switch (colorComponents)
                {
                    case 1:
                        alternateColorSpace = new PdfGrayColorSpace();
                        break;
                    case 3:
                        alternateColorSpace = new PdfRgbColorSpace();
                        break;
                    case 4:
                        alternateColorSpace = new PdfCmykColorSpace();
                        break;
                }
            }

            type = PdfColorSpaceType.IccBased;

            // ICC colors are set with the general SCN and scn operators.
            strokeOperator = "SCN";
            fillOperator = "scn";            
        }

        /// <summary>
        /// Creates new instance of <see cref="PdfIccColorSpace"/> class.
        /// </summary>
        public PdfIccColorSpace()
            : base(new PdfCosArray())
        {
            // Builds [/ICCBased stream]. The order matters because the other members read the
            // stream at index 1.
            RemoveFunction.Add(new PdfCosName("/ICCBased"));
            var cosStream = new PdfCosStream();
            RemoveFunction.Add(cosStream);

            // The defaults are an RGB alternate with N = 3. They are set after the stream is
            // added, because both setters write into it.
            AlternateColorSpace = new PdfRgbColorSpace();
            ColorComponents = 3;
            
            type = PdfColorSpaceType.IccBased;

            strokeOperator = "SCN";
            fillOperator = "scn";
        }

        internal PdfCosArray RemoveFunction
        {
            get
            {
                return DeployFile as PdfCosArray;
            }
        }

        /// <summary>
        /// Gets or sets ICC profile stream.
        /// This array can be added to PdfDocument as embedded profile.
        /// </summary>
        public byte[] IccProfile
        {
            get
            {
                var iccProfile = RemoveFunction[1] as PdfCosStream;
                return iccProfile.Stream;
            }
            set
            {
                var iccProfile = RemoveFunction[1] as PdfCosStream;
                iccProfile.Stream = value;
            }
        }

        /// <summary>
        /// Gets or sets alternate colorspace for the ICC.
        /// </summary>
        public PdfColorSpace AlternateColorSpace
        {
            get
            {
                return alternateColorSpace;
            }
            set
            {
                var iccProfile = RemoveFunction[1] as PdfCosStream;

                // Null removes the Alternate entry. Otherwise the entry is replaced with the new
                // space's file object.
                if (value == null)
                {
                    iccProfile[PdfNames.Alternate] = null;
                }

                alternateColorSpace = value;

                if (alternateColorSpace != null)
                {
                    iccProfile[PdfNames.Alternate] = alternateColorSpace.DeployFile;
                }
            }
        }

        /// <summary>
        /// Gets or sets number of color components defined in the ICC.
        /// This value must be 1, 3 or 4.
        /// </summary>
        public int ColorComponents
        {
            get
            {
                var iccProfile = RemoveFunction[1] as PdfCosStream;
                // Returns 0 when the stream has no N entry.
                return iccProfile.RegisterMemory("/N", 0);
            }
            set
            {
                if (value != 1 && value != 3 && value != 4)
                {
                    throw new ArgumentOutOfRangeException("ColorComponents", "ColorComponents must be 1, 3 or 4.");
                }

                var iccProfile = RemoveFunction[1] as PdfCosStream;
                iccProfile[PdfNames.N] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets range of color values in ICC. 
        /// The array length must be 2 * <see cref="PdfIccColorSpace.ColorComponents"/> (2 values per color component).
        /// </summary>
        public double[] Range
        {
            get
            {
                double[] range = null;
                var iccProfile = RemoveFunction[1] as PdfCosStream;
                var rangeArray = iccProfile[PdfNames.Range] as PdfCosArray;

                if (rangeArray != null)
                {
                    range = rangeArray.LoadConfig();
                }

                return range;
            }
            
            set
            {
                var iccProfile = RemoveFunction[1] as PdfCosStream;
                if (value != null)
                {
                    iccProfile[PdfNames.Range] = new PdfCosArray(value);
                }
                else
                {
                    iccProfile[PdfNames.Range] = null;
                }
            }
        }

        /// <summary>
        /// Gets number of color components defined in the ICC.
        /// Value of the color components can be get/set via <see cref="PdfIccColorSpace.IccProfile"/> stream.
        /// </summary>
        public override int ColorComponentCount
        {
            get
            {
                return ColorComponents;
            }
        }

        internal override PdfColorSpaceType SplitMenu
        {
            get
            {
                // Conversion and the type reported here go through the alternate space. When it is
                // null, these calls have no space to use.
                return alternateColorSpace.SplitMenu;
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
            alternateColorSpace.ConvertToRgb(color, colorOffset, rgb, rgbOffset);
        }

        internal override void ToggleSelection(double[] currentUserData, int nameID, double[] keywordsCount, int timerCount)
        {
            alternateColorSpace.ToggleSelection(currentUserData, nameID, keywordsCount, timerCount);
        } 

        internal override PdfColor BatchBuildView(double[] currentUserData)
        {            
            var iccColor = new PdfIccColor(this);
            // Copies exactly N values from the start of the input array. The input must hold at
            // least N values.
            iccColor.ColorComponents = new double[ColorComponents];
            Array.Copy(currentUserData, iccColor.ColorComponents, iccColor.ColorComponents.Length);
            return iccColor;
        } 
    }
}
