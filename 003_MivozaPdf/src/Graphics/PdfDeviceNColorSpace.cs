using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.PdfFunctions;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents DeviceN colors space.
    /// </summary>
    public class PdfDeviceNColorSpace : PdfColorSpace
    {
        private PdfFunction tintTransform;
        private PdfDeviceNColorantNameCollection colorantNames;
        private PdfColorSpace alternateColorSpace;
        private PdfDeviceNAttributes attributes;
        private Dictionary<double, byte[]> rgbCache;

        /// <summary>
        /// Initializes a new instance of the PdfDeviceNColorSpace class from existing array.
        /// </summary>
        /// <param name="colorSpace">Cos color space.</param>
        internal PdfDeviceNColorSpace(PdfCosArray colorSpace)
            : base(colorSpace)
        {
            // Expected DeviceN layout: name, colorant names, alternate space, tint transform, then
            // optional attributes.
            PdfCosArray array = this.ColorSpaceArray[1] as PdfCosArray;
            this.colorantNames = new PdfDeviceNColorantNameCollection(array);

            PdfCosObject alternate = this.ColorSpaceArray.SplitConnection(2);
            this.alternateColorSpace = PdfColorSpace.CreateFromCosColorSpace(alternate);

            PdfCosDictionary functionDict = this.ColorSpaceArray[3] as PdfCosDictionary;
            // If element 3 is not a dictionary the tint transform stays null, and the conversions
            // need it.
            if (functionDict != null)
            {
                this.tintTransform = PdfFunction.CreateFromCosFunction(functionDict);
            }

            if (this.ColorSpaceArray.Length > 4)
            {
                PdfCosDictionary attributesDict = this.ColorSpaceArray[4] as PdfCosDictionary;
                if (attributesDict != null)
                {
                    this.attributes = new PdfDeviceNAttributes(attributesDict);
                }
            }

            type = PdfColorSpaceType.DeviceN;
            strokeOperator = "SCN";
            fillOperator = "scn";

            // Caches the RGB of single-component colors, keyed by tint value.
            this.rgbCache = new Dictionary<double, byte[]>();
        }

        /// <summary>
        /// Initializes a new instance of the PdfDeviceNColorSpace class.
        /// </summary>
        public PdfDeviceNColorSpace()
            : base(new PdfCosArray())
        {
            this.ColorSpaceArray.Add(new PdfCosName("/DeviceN"));

            PdfCosArray array = new PdfCosArray();
            this.ColorSpaceArray.Add(array);

            this.colorantNames = new PdfDeviceNColorantNameCollection(array);

            this.alternateColorSpace = new PdfCmykColorSpace();
            // The alternate defaults to DeviceCMYK, matching the four-output tint function below.
            this.ColorSpaceArray.Add(this.alternateColorSpace.DeployFile);

            this.tintTransform = new PdfPostScriptFunction();
            this.tintTransform.Domain = new double[] { 0d, 1d };
            // The range gives four outputs in 0..1, one per CMYK component of the alternate space.
            this.tintTransform.Range = new double[] { 0d, 1d, 0d, 1d, 0d, 1d, 0d, 1d };
            (this.tintTransform as PdfPostScriptFunction).PostScript = new byte[] { 0x7b, 0x64, 0x75, 0x70, 0x20, 0x64, 0x75, 0x70, 0x20, 0x64, 0x75, 0x70, 0x7d };
            this.ColorSpaceArray.Add(this.tintTransform.GenerateBitmap);

            type = PdfColorSpaceType.DeviceN;
            strokeOperator = "SCN";
            fillOperator = "scn";

            this.rgbCache = new Dictionary<double, byte[]>();
        }

        /// <summary>
        /// Cos array.
        /// </summary>
        internal PdfCosArray ColorSpaceArray
        {
            get { return this.DeployFile as PdfCosArray; }
        }

        /// <summary>
        /// Gets or sets the tint transform function.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">value</exception>
        public PdfFunction TintTransform
        {
            get
            {
                return this.tintTransform;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("TintTransform", "TintTransform cannot be null");
                }
                this.tintTransform = value;
                // Replaces element 3 directly, so the array must already hold at least four
                // elements.
                this.ColorSpaceArray[3] = this.tintTransform.GenerateBitmap;
            }
        }

        /// <summary>
        /// Gets the colorant names.
        /// </summary>
        public PdfDeviceNColorantNameCollection ColorantNames
        {
            get
            { return this.colorantNames; }
        }

        /// <summary>
        /// Gets or sets the alternate color space.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">value</exception>
        public PdfColorSpace AlternateColorSpace
        {
            get
            {
                return this.alternateColorSpace;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("AlternateColorSpace", "AlternateColorSpace cannot be null");
                }
                this.alternateColorSpace = value;
                // The array element is updated along with the field so the written PDF matches
                // this object.
                this.ColorSpaceArray[2] = this.alternateColorSpace.DeployFile;
            }
        }

        public PdfDeviceNAttributes Attributes
        {
            get
            {
                return this.attributes;
            }
            set
            {
                if (value == null)
                {
                    // Removing the attributes drops element 4 only when the array has exactly five
                    // elements.
                    if (this.ColorSpaceArray.Length == 5)
                    {
                        this.ColorSpaceArray.RemoveAt(4);
                    }
                }

                this.attributes = value;
                if (this.attributes != null)
                {
                    // Assigns index 4; this assumes the indexer can reach that slot when the array
                    // has only four elements.
                    this.ColorSpaceArray[4] = this.attributes.CosDictionary;
                }
            }
        }

        /// <summary>
        /// Gets the number of color components.
        /// </summary>
        public override int ColorComponentCount
        {
            get { return this.colorantNames.Count; }
        }

        /// <summary>
        /// Gets the color space type.
        /// </summary>
        internal override PdfColorSpaceType SplitMenu
        {
            get
            {
                // Reports the alternate's family, since output is produced through the alternate
                // space.
                return this.alternateColorSpace.SplitMenu;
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
            // Tests the whole array's length, not the component count from colorOffset;
            // colorOffset is never read, so input must start at index 0.
            if (color.Length > 1)
            {
                double[] buffer = this.tintTransform.Calculate(color);
                this.alternateColorSpace.ConvertToRgb(buffer, 0, rgb, rgbOffset);
                return;
            }

            // Single-tint input is looked up by value, so repeated tints skip the function call.
            if (this.rgbCache.ContainsKey(color[0]))
            {
                byte[] value = this.rgbCache[color[0]];
                for (int i = 0; i < 3; i++)
                {
                    rgb[rgbOffset + i] = value[i];
                }
                return;
            }

            // The function output starts at index 0 and the alternate space converts it.
            double[] array = this.tintTransform.Calculate(color);
            this.alternateColorSpace.ConvertToRgb(array, 0, rgb, rgbOffset);

            byte[] val = new byte[3];

            for (int j = 0; j < 3; j++)
            {
                val[j] = rgb[rgbOffset + j];
            }

            // Copies the three bytes so the cached value is not tied to the caller's buffer.
            this.rgbCache[color[0]] = val;
        }

        /// <summary>
        /// Converts color in this color space to the components of the alternate color space's device color space.
        /// </summary>
        /// <param name="color">Color.</param>
        /// <param name="colorOffset">Color offset.</param>
        /// <param name="result">Result color components.</param>
        /// <param name="resultOffset">Result offset.</param>
        internal override void ToggleSelection(double[] color, int colorOffset, double[] result, int resultOffset)
        {
            // colorOffset is ignored here as well; the function reads the color array from its
            // start.
            double[] buffer = this.tintTransform.Calculate(color);
            this.alternateColorSpace.ToggleSelection(buffer, 0, result, resultOffset);
        }

        /// <summary>
        /// Copies color component values from the specified array to create a new instance of PdfColor class.
        /// </summary>
        /// <param name="array">Source array.</param>
        /// <returns>New instance of PdfColor class.</returns>
        internal override PdfColor BatchBuildView(double[] array)
        {
            PdfDeviceNColor c = new PdfDeviceNColor(this);

            // Exactly ColorComponentCount values are taken from the start of the source array.
            c.ColorComponents = new double[this.ColorComponentCount];
            Array.Copy(array, c.ColorComponents, c.ColorComponents.Length);

            return c;
        }
    }
}
