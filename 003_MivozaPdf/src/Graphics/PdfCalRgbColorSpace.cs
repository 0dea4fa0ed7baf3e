/*
 * Stores a CalRGB colour space as a two-element Cos array, a name followed by a parameter
 * dictionary, and reads or writes WhitePoint, BlackPoint, Gamma and Matrix directly in that
 * dictionary, so no values are cached apart from the Cos objects. ConvertToRgb and ToggleSelection
 * run the same pipeline on three components: quantise and apply per-component gamma, multiply by
 * the matrix, apply a fixed 3x3 matrix, apply a piecewise curve and clamp to 0..1. ConvertToRgb
 * then rounds to bytes, while ToggleSelection keeps doubles. BatchBuildView turns three doubles
 * back into a PdfCalRgbColor bound to this space.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents CalRGB color space.
    /// </summary>
    public class PdfCalRgbColorSpace : PdfColorSpace
    {
        /// <summary>
        /// Scratch buffer shared by ConvertToRgb and ToggleSelection; only its first three slots
        /// are used, and each call overwrites what the previous call left there.
        /// </summary>
        double[] xBuffer;

        /// <summary>
        /// Initializes a new instance of the PdfCalRgbColorSpace class from existing array.
        /// </summary>
        /// <param name="colorSpace">Cos color space.</param>
        internal PdfCalRgbColorSpace(PdfCosArray colorSpace)
            : base(colorSpace)
        {
            // No dictionary entries are written here, so every getter reports exactly what the
            // loaded array holds, and a missing WhitePoint reads as null.
            type = PdfColorSpaceType.CalRgb;
            this.xBuffer = new double[3 * 8];
        }

        /// <summary>
        /// Initializes a new instance of the PdfCalRgbColorSpace class.
        /// </summary>
        public PdfCalRgbColorSpace()
            : base(new PdfCosArray())
        {
            // The dictionary must be at index 1 before WhitePoint is assigned, because the
            // WhitePoint setter looks it up through ColorSpaceArray[1].
            this.ColorSpaceArray.Add(PdfNames.CalRGB);
            this.ColorSpaceArray.Add(new PdfCosDictionary());
            this.WhitePoint = new double[] { 0.9505d, 1d, 1.089d };
            type = PdfColorSpaceType.CalRgb;
            this.xBuffer = new double[3 * 8];
        }

        /// <summary>
        /// Cos array.
        /// </summary>
        internal PdfCosArray ColorSpaceArray
        {
            // Returns null if DeployFile is not a Cos array; every property below indexes it
            // without checking.
            get { return this.DeployFile as PdfCosArray; }
        }

        public double[] WhitePoint
        {
            get
            {
                double[] r = null;

                // Returns null when the WhitePoint key is absent or is not an array, so callers
                // must handle null even though the public constructor always sets it.
                PdfCosDictionary d = this.ColorSpaceArray[1] as PdfCosDictionary;
                PdfCosArray wp = d[PdfNames.WhitePoint] as PdfCosArray;
                if (wp != null)
                {
                    r = wp.LoadConfig();
                }

                return r;
            }
            set
            {
                // Unlike the other three setters, null is rejected here, so a WhitePoint cannot be
                // removed once set.
                if (value == null || value.Length != 3)
                {
                    throw new ArgumentOutOfRangeException("WhitePoint", "WhitePoint array must have 3 elements.");
                }

                PdfCosDictionary d = this.ColorSpaceArray[1] as PdfCosDictionary;
                d[PdfNames.WhitePoint] = new PdfCosArray(value);
            }
        }

        /// <summary>
        /// Null is accepted and clears the entry; otherwise exactly three values are required.
        /// </summary>
        public double[] BlackPoint
        {
            get
            {
                double[] r = null;

                PdfCosDictionary d = this.ColorSpaceArray[1] as PdfCosDictionary;
                PdfCosArray wp = d[PdfNames.BlackPoint] as PdfCosArray;
                if (wp != null)
                {
                    r = wp.LoadConfig();
                }

                return r;
            }
            set
            {
                if (value != null && value.Length != 3)
                {
                    throw new ArgumentOutOfRangeException("BlackPoint", "BlackPoint array must have 3 elements.");
                }

                PdfCosDictionary d = this.ColorSpaceArray[1] as PdfCosDictionary;
                if (value != null)
                {
                    d[PdfNames.BlackPoint] = new PdfCosArray(value);
                }
                else
                {
                    d[PdfNames.BlackPoint] = null;
                }
            }
        }

        /// <summary>
        /// ConvertToRgb and ToggleSelection treat a null Gamma as 1 for every component.
        /// </summary>
        public double[] Gamma
        {
            get
            {
                double[] r = null;

                PdfCosDictionary d = this.ColorSpaceArray[1] as PdfCosDictionary;
                PdfCosArray wp = d[PdfNames.Gamma] as PdfCosArray;
                if (wp != null)
                {
                    r = wp.LoadConfig();
                }

                return r;
            }
            set
            {
                if (value != null && value.Length != 3)
                {
                    throw new ArgumentOutOfRangeException("Gamma", "Gamma array must have 3 elements.");
                }

                PdfCosDictionary d = this.ColorSpaceArray[1] as PdfCosDictionary;
                if (value != null)
                {
                    d[PdfNames.Gamma] = new PdfCosArray(value);
                }
                else
                {
                    d[PdfNames.Gamma] = null;
                }
            }
        }

        /// <summary>
        /// The nine values are applied column-wise in the conversion methods: the first three feed
        /// X, Y and Z from the first input component. A null Matrix is treated there as the
        /// identity.
        /// </summary>
        public double[] Matrix
        {
            get
            {
                double[] r = null;

                PdfCosDictionary d = this.ColorSpaceArray[1] as PdfCosDictionary;
                PdfCosArray wp = d[PdfNames.Matrix] as PdfCosArray;
                if (wp != null)
                {
                    r = wp.LoadConfig();
                }

                return r;
            }
            set
            {
                if (value != null && value.Length != 9)
                {
                    throw new ArgumentOutOfRangeException("Matrix", "Matrix array must have 9 elements.");
                }

                PdfCosDictionary d = this.ColorSpaceArray[1] as PdfCosDictionary;
                if (value != null)
                {
                    d[PdfNames.Matrix] = new PdfCosArray(value);
                }
                else
                {
                    d[PdfNames.Matrix] = null;
                }
            }
        }

        /// <summary>
        /// Gets the number of color components.
        /// </summary>
        public override int ColorComponentCount
        {
            get { return 3; }
        }

        /// <summary>
        /// Gets the color space type.
        /// </summary>
        internal override PdfColorSpaceType SplitMenu
        {
            get
            {
                // Reports Rgb even though the stored type is CalRgb, in line with ToggleSelection
                // producing three components in 0..1.
                return PdfColorSpaceType.Rgb;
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
            // The default gamma of 1 still leaves each value quantised to steps of 1/255 by the
            // loop below.
            double[] gamma = this.Gamma;
            if (gamma == null)
            {
                gamma = new double[] { 1d, 1d, 1d };
            }

            // Throws if fewer than three values follow colorOffset.
            Array.Copy(color, colorOffset, this.xBuffer, 0, 3);
            int i;
            for (i = 0; i < 3; i++)
            {
                // Each component is rounded to an integer 0..255, raised to its gamma as a
                // fraction, rounded again and scaled back. For 0.5 with gamma 2.2: 128, then
                // 128/255 to the power 2.2 is about 0.2195, giving 56 and finally 0.2196.
                this.xBuffer[i] = (int)(255 * this.xBuffer[i] + 0.5);
                this.xBuffer[i] = (int)((255 * Math.Pow((this.xBuffer[i] / 255), gamma[i])) + 0.5);
                this.xBuffer[i] = this.xBuffer[i] / 255;
            }

            double[] matrix = this.Matrix;
            if (matrix == null)
            {
                matrix = new double[] { 1d, 0d, 0d, 0d, 1d, 0d, 0d, 0d, 1d };
            }

            // Multiplies the component row vector by the matrix read column-wise, so with the
            // identity default x, y and z equal the three gamma-adjusted components.
            double x = matrix[0] * this.xBuffer[0] + matrix[3] * this.xBuffer[1] + matrix[6] * this.xBuffer[2];
            double y = matrix[1] * this.xBuffer[0] + matrix[4] * this.xBuffer[1] + matrix[7] * this.xBuffer[2];
            double z = matrix[2] * this.xBuffer[0] + matrix[5] * this.xBuffer[1] + matrix[8] * this.xBuffer[2];

            double[] components = new double[3];
            // A fixed 3x3 matrix turns x, y, z into three linear components, which may fall
            // outside 0..1.
            components[0] = x * 3.240479d - y * 1.537150d - z * 0.498535d;
            components[1] = -x * 0.969256d + y * 1.875992d + z * 0.041556d;
            components[2] = x * 0.055648d - y * 0.204043d + z * 1.057311d;

            for (int i1 = 0; i1 < 3; i1++)
            {
                // Piecewise curve: values up to 0.0031308 are scaled by 12.92, larger ones use
                // 1.055 times the 1/2.4 power minus 0.055. For example, 0.5 becomes about 0.7354,
                // and negative values take the linear branch before the clamp below.
                components[i1] = components[i1] <= 0.0031308d ? 12.92d * components[i1] : 1.055d * Math.Pow(components[i1], 1 / 2.4d) - 0.055d;
                // Clamping comes after the curve, so the byte conversion below always receives
                // 0..1 and cannot overflow.
                components[i1] = components[i1] > 1 ? 1 : (components[i1] < 0 ? 0 : components[i1]);
            }

            // Adding 0.5 before the byte cast rounds to nearest; 0.7354 gives 188.
            rgb[rgbOffset] = (byte)((255 * components[0]) + 0.5);
            rgb[rgbOffset + 1] = (byte)((255 * components[1]) + 0.5);
            rgb[rgbOffset + 2] = (byte)((255 * components[2]) + 0.5);
        }

        /// <summary>
        /// Converts color in this color space to its device color space components.
        /// </summary>
        /// <param name="color">Color.</param>
        /// <param name="colorOffset">Color offset.</param>
        /// <param name="result">Result color components.</param>
        /// <param name="resultOffset">Result offset.</param>
        internal override void ToggleSelection(double[] color, int colorOffset, double[] result, int resultOffset)
        {
            // Same pipeline as ConvertToRgb, but it writes clamped doubles into result instead of
            // bytes.
            double[] gamma = this.Gamma;
            if (gamma == null)
            {
                gamma = new double[] { 1d, 1d, 1d };
            }

            Array.Copy(color, colorOffset, this.xBuffer, 0, 3);
            int i;
            for (i = 0; i < 3; i++)
            {
                this.xBuffer[i] = (int)(255 * this.xBuffer[i] + 0.5);
                this.xBuffer[i] = (int)((255 * Math.Pow((this.xBuffer[i] / 255), gamma[i])) + 0.5);
                this.xBuffer[i] = this.xBuffer[i] / 255;
            }

            double[] matrix = this.Matrix;
            if (matrix == null)
            {
                matrix = new double[] { 1d, 0d, 0d, 0d, 1d, 0d, 0d, 0d, 1d };
            }

            double x = matrix[0] * this.xBuffer[0] + matrix[3] * this.xBuffer[1] + matrix[6] * this.xBuffer[2];
            double y = matrix[1] * this.xBuffer[0] + matrix[4] * this.xBuffer[1] + matrix[7] * this.xBuffer[2];
            double z = matrix[2] * this.xBuffer[0] + matrix[5] * this.xBuffer[1] + matrix[8] * this.xBuffer[2];

            // Values are written straight into result and then transformed in place by the curve
            // and clamp loop.
            result[resultOffset] = x * 3.240479d - y * 1.537150d - z * 0.498535d;
            result[resultOffset + 1] = -x * 0.969256d + y * 1.875992d + z * 0.041556d;
            result[resultOffset + 2] = x * 0.055648d - y * 0.204043d + z * 1.057311d;

            for (int i1 = 0; i1 < 3; i1++)
            {
                result[resultOffset + i1] = result[resultOffset + i1] <= 0.0031308d ? 12.92d * result[resultOffset + i1] : 1.055d * Math.Pow(result[resultOffset + i1], 1 / 2.4d) - 0.055d;
                result[resultOffset + i1] = result[resultOffset + i1] > 1 ? 1 : (result[resultOffset + i1] < 0 ? 0 : result[resultOffset + i1]);
            }
        }

        /// <summary>
        /// Copies color component values from the specified array to create a new instance of PdfColor class.
        /// </summary>
        /// <param name="array">Source array.</param>
        /// <returns>New instance of PdfColor class.</returns>
        internal override PdfColor BatchBuildView(double[] array)
        {
            // Goes through the Red, Green and Blue setters, so any array value outside 0..1 throws
            // ArgumentOutOfRangeException.
            PdfCalRgbColor c = new PdfCalRgbColor(this);
            c.Red = array[0];
            c.Green = array[1];
            c.Blue = array[2];
            return c;
        }
    }
}
