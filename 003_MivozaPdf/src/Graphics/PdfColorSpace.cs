using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a PDF color space.
    /// </summary>
    public class PdfColorSpace
    {
        /// <summary>
        /// A work buffer for converting color to RGB.
        /// </summary>
        protected byte[] workBuffer;

        /// <summary>
        /// Valid operator to be used in the PDF content stream when this color space is active and being used for painting operations involving path operands.
        /// </summary>
        protected string strokeOperator;

        /// <summary>
        /// Valid operator to be used in the PDF content stream when this color space is active and being used for painting operations involving non-path operands.
        /// </summary>
        protected string fillOperator;

        private PdfCosObject cosColorSpace;
        
        /// <summary>
        /// Resource name.
        /// </summary>
        protected string name;
        
        /// <summary>
        /// Color space type.
        /// </summary>
        protected PdfColorSpaceType type;

        internal PdfColorSpace(PdfCosObject cosObject)
        {
            cosColorSpace = cosObject;
            type = PdfColorSpaceType.Unknown;
            // A random GUID gives each color space a unique resource name, so two spaces cannot
            // clash within one resource dictionary.
            name = "/CS_" + System.Guid.NewGuid().ToString("N").ToUpper();
            strokeOperator = "SC";
            fillOperator = "sc";
            // Eight bytes holds the three RGB bytes that IncreaseDeployment reads.
            workBuffer = new byte[8];
        }

        internal string BuildDatabase { get { return strokeOperator; } }

        internal string ResolveReference { get { return fillOperator; } }

        internal PdfCosObject DeployFile
        {
            get { return cosColorSpace; }
            set { cosColorSpace = value; }
        }

        /// <summary>
        /// Gets the underlying cos object.
        /// </summary>
        public PdfCosObject CosObject { get { return cosColorSpace; } }

        internal virtual string NavigateQueue
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets the <see cref="PdfColorSpaceType"/> for this color space.
        /// </summary>
        public PdfColorSpaceType Type { get { return type; } }

        /// <summary>
        /// Gets the number of color components.
        /// </summary>
        public virtual int ColorComponentCount { get { return 1; } }

        internal virtual PdfColorSpaceType SplitMenu { get { return PdfColorSpaceType.Gray; } }

        internal virtual PdfRgbColor IncreaseDeployment(double[] components)
        {
            // The shared workBuffer is overwritten on every call, so concurrent conversions on the
            // same instance can interfere with one another.
            ConvertToRgb(components, 0, workBuffer, 0);
            PdfRgbColor rgbColor = new PdfRgbColor(workBuffer[0], workBuffer[1], workBuffer[2]);
            return rgbColor;
        }

        /// <summary>
        /// Converts color to RGB.
        /// </summary>
        /// <param name="color">Color value.</param>
        /// <param name="colorOffset">Color value offset.</param>
        /// <param name="rgb">Array of RGB values.</param>
        /// <param name="rgbOffset">RGB value offset.</param>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset) { }

        internal virtual void ToggleSelection(double[] components, int componentsOffset, double[] gray, int grayOffset) { }

        /// <summary>
        /// Executes deferred initialization.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual void Init() { }

        internal virtual PdfColor BatchBuildView(double[] components) { return null; }

        /// <summary>
        /// Creates <see cref="PdfColorSpace"/> object from PDF cos object.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public static PdfColorSpace CreateFromCosColorSpace(PdfCosObject cosColorSpace)
        {
            PdfColorSpace colorSpace = null;

            // A bare name maps only to the three device spaces; any other name yields null.
            PdfCosName name = cosColorSpace as PdfCosName;
            if (name != null)
            {
                if (name.Value == "/DeviceRGB" || name.Value == "/RGB")
                    colorSpace = new PdfRgbColorSpace();
                else if (name.Value == "/DeviceCMYK" || name.Value == "/CMYK")
                    colorSpace = new PdfCmykColorSpace();
                else if (name.Value == "/DeviceGray" || name.Value == "/G")
                    colorSpace = new PdfGrayColorSpace();
            }
            else
            {
                PdfCosArray array = cosColorSpace as PdfCosArray;
                // An empty array, or an object that is neither a name nor an array, gives null.
                if (array != null && array.Length > 0)
                {
                    string colorSpaceType = array.GetElementAsString(0);

                    if (colorSpaceType == "/DeviceRGB")
                    {
                        colorSpace = new PdfRgbColorSpace();
                    }
                    else if (colorSpaceType == "/DeviceCMYK")
                    {
                        colorSpace = new PdfCmykColorSpace();
                    }
                    else if (colorSpaceType == "/DeviceGray")
                    {
                        colorSpace = new PdfGrayColorSpace();
                    }
                    else if (colorSpaceType == "/ICCBased")
                    {
                        // Parameterised spaces receive the whole array so that they can read their
                        // operands from the later elements.
                        colorSpace = new PdfIccColorSpace(array);
                    }
                    else if (colorSpaceType == "/Indexed" || colorSpaceType == "/I")
                    {
                        colorSpace = new PdfIndexedColorSpace(array);
                    }
                    else if (colorSpaceType == "/Separation")
                    {
                        colorSpace = new PdfSeparationColorSpace(array);
                    }
                    else if (colorSpaceType == "/Lab")
                    {
                        colorSpace = new PdfLabColorSpace(array);
                    }
                    else if (colorSpaceType == "/CalGray")
                    {
                        colorSpace = new PdfCalGrayColorSpace(array);
                    }
                    else if (colorSpaceType == "/CalRGB")
                    {
                        colorSpace = new PdfCalRgbColorSpace(array);
                    }
                    else if (colorSpaceType == "/DeviceN")
                    {
                        colorSpace = new PdfDeviceNColorSpace(array);
                    }
                    else if (colorSpaceType == "/Pattern")
                    {
                        // The loaded array stays the space's object, so an underlying color space
                        // for uncolored patterns is kept.
                        colorSpace = new PdfPatternColorSpace(null);
                        colorSpace.DeployFile = array;
                    }
                    else
                    {
                        // An unknown family still produces a generic space with type Unknown, so
                        // that the object is kept.
                        colorSpace = new PdfColorSpace(array);
                    }
                }
            }

            return colorSpace;
        }
    }

    /// <summary>
    /// Represents a calibrated gray color space.
    /// </summary>
    public class PdfCalGrayColorSpace : PdfColorSpace
    {
        internal PdfCalGrayColorSpace(PdfCosArray cosArray) : base(cosArray)
        {
            type = PdfColorSpaceType.CalGray;
        }

        /// <summary>
        /// Creates new instance of PdfCalGrayColorSpace class.
        /// </summary>
        public PdfCalGrayColorSpace() : base(new PdfCosArray())
        {
            // Element 0 is the family name and element 1 the parameter dictionary that every
            // property below reads.
            CosArray.Add(PdfNames.CalGray);
            CosArray.Add(new PdfCosDictionary());
            // This default white point is the D65 XYZ point with Y fixed at 1.
            WhitePoint = new double[] { 0.9505, 1.0000, 1.089 };
            Gamma = 1;
            type = PdfColorSpaceType.CalGray;
        }

        internal PdfCosArray CosArray { get { return DeployFile as PdfCosArray; } }

        /// <summary>
        /// Gets or sets the calibrated gray color space white point.
        /// </summary>
        public double[] WhitePoint
        {
            get
            {
                double[] values = null;
                // The getter returns null when WhitePoint is missing, and ConvertToRgb would then
                // throw.
                PdfCosDictionary dictionary = CosArray[1] as PdfCosDictionary;
                PdfCosArray array = dictionary[PdfNames.WhitePoint] as PdfCosArray;
                if (array != null)
                {
                    values = array.LoadConfig();
                }
                return values;
            }
            set
            {
                if (value == null || value.Length != 3)
                    throw new ArgumentOutOfRangeException("WhitePoint", "WhitePoint array must have 3 elements.");

                PdfCosDictionary dictionary = CosArray[1] as PdfCosDictionary;
                dictionary[PdfNames.WhitePoint] = new PdfCosArray(value);
            }
        }

        /// <summary>
        /// Gets or sets the calibrated gray color space black point.
        /// </summary>
        public double[] BlackPoint
        {
            get
            {
                double[] values = null;
                PdfCosDictionary dictionary = CosArray[1] as PdfCosDictionary;
                PdfCosArray array = dictionary[PdfNames.BlackPoint] as PdfCosArray;
                if (array != null)
                {
                    values = array.LoadConfig();
                }
                return values;
            }
            set
            {
                // Null is allowed here and removes the entry; any non-null array must have three
                // elements.
                if (value != null && value.Length != 3)
                    throw new ArgumentOutOfRangeException("BlackPoint", "BlackPoint array must have 3 elements.");

                PdfCosDictionary dictionary = CosArray[1] as PdfCosDictionary;
                if (value != null)
                    dictionary[PdfNames.BlackPoint] = new PdfCosArray(value);
                else
                    dictionary[PdfNames.BlackPoint] = null;
            }
        }

        /// <summary>
        /// Gets or sets the calibrated gray color space gamma.
        /// </summary>
        public double Gamma
        {
            get
            {
                PdfCosDictionary dictionary = CosArray[1] as PdfCosDictionary;
                // A missing Gamma reads as 1.0, which is the PDF default.
                return dictionary.GenerateMemory("/Gamma", 1.0);
            }
            set
            {
                PdfCosDictionary dictionary = CosArray[1] as PdfCosDictionary;
                dictionary[PdfNames.Gamma] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets the count of gray color components. Always equals 1.
        /// </summary>
        public override int ColorComponentCount
        {
            get
            {
                return 1;
            }
        }

        internal override PdfColorSpaceType SplitMenu { get { return PdfColorSpaceType.Gray; } }

        /// <summary>
        /// Converts gray color to rgb.
        /// </summary>
        /// <param name="color">Gray color value.</param>
        /// <param name="colorOffset">Gray color value offset.</param>
        /// <param name="rgb">Rgb color array.</param>
        /// <param name="rgbOffset">Rgb value offset.</param>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public override void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset)
        {
            // Gamma and BlackPoint are ignored; gray scales the white point into XYZ in a linear
            // way.
            double[] rangeWhitePoint = WhitePoint;

            // Only the element at colorOffset is read.
            double x = rangeWhitePoint[0] * color[colorOffset];
            double y = rangeWhitePoint[1] * color[colorOffset];
            double z = rangeWhitePoint[2] * color[colorOffset];

            double[] rgbVal = new double[3];
            // This is the XYZ to linear sRGB matrix; for gray 1 with the default white point it
            // gives about (1,1,1).
            rgbVal[0] = x * 3.2410 - y * 1.5374 - z * 0.4986;
            rgbVal[1] = -x * 0.9692 + y * 1.8760 + z * 0.0416;
            rgbVal[2] = x * 0.0556 - y * 0.2040 + z * 1.0570;

            for (int i = 0; i < 3; i++)
            {
                // sRGB gamma uses a linear part below 0.0031308 and exponent 1/2.4 above it, then
                // clamps to 0..1 before scaling to bytes.
                rgbVal[i] = (rgbVal[i] <= 0.0031308) ?
                                 12.92 * rgbVal[i] : 1.055 * Math.Pow((rgbVal[i]), 0.4166666666666667) - 0.055;
                rgbVal[i] = (rgbVal[i] > 1.0) ? 1.0 :
                                  (rgbVal[i] < 0.0) ? 0.0 : rgbVal[i];
            }

            // Adding 0.5 rounds to the nearest byte; values were clamped, so 255.5 at most
            // truncates to 255.
            rgb[rgbOffset] = (byte)(255 * rgbVal[0] + 0.5);
            rgb[rgbOffset + 1] = (byte)(255 * rgbVal[1] + 0.5);
            rgb[rgbOffset + 2] = (byte)(255 * rgbVal[2] + 0.5);
        }

        internal override void ToggleSelection(double[] components, int componentsOffset, double[] gray, int grayOffset)
        {
            double[] rangeWhitePoint = WhitePoint;

            double x = rangeWhitePoint[0] * components[0];
            double y = rangeWhitePoint[1] * components[0];
            double z = rangeWhitePoint[2] * components[0];

            double[] abcVal = new double[3];
            abcVal[0] = x * 3.2410 - y * 1.5374 - z * 0.4986;
            abcVal[1] = -x * 0.9692 + y * 1.8760 + z * 0.0416;
            abcVal[2] = x * 0.0556 - y * 0.2040 + z * 1.0570;

            for (int i = 0; i < 3; i++)
            {
                abcVal[i] = (abcVal[i] <= 0.0031308) ?
                                 12.92 * abcVal[i] : 1.055 * Math.Pow((abcVal[i]), 0.4166666666666667) - 0.055;
                abcVal[i] = (abcVal[i] > 1.0) ? 1.0 :
                                  (abcVal[i] < 0.0) ? 0.0 : abcVal[i];
            }

            // The weights add up to 1, so a clamped RGB triple gives gray within 0..1.
            gray[grayOffset] = 0.21 * abcVal[0] + 0.72 * abcVal[1] + 0.07 * abcVal[2];
        }

        internal override PdfColor BatchBuildView(double[] components)
        {
            PdfCalGrayColor color = new PdfCalGrayColor(this);
            // The Gray setter throws for values outside 0..1, so out-of-range components are not
            // clamped here.
            color.Gray = components[0];
            return color;
        }
    }
}
