using System;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents color in the DeviceN color space.
    /// </summary>
    public class PdfDeviceNColor : PdfColor
    {
        private double[] components;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfDeviceNColor" /> class.
        /// </summary>
        /// <param name="colorSpace">DeviceN color space.</param>
        public PdfDeviceNColor(PdfDeviceNColorSpace colorSpace)
            : base(colorSpace)
        {
            if (colorSpace == null)
            {
                throw new ArgumentNullException("colorSpace", "colorSpace cannot be null");
            }

            // Placeholder of one component until ColorComponents is set to match the colorant
            // count.
            this.components = new double[1];
        }

        /// <summary>
        /// Gets or sets the color components.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">ColorComponents cannot be null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">ColorComponents length must be equal to the number of DeviceN colorant names.</exception>
        /// <value>
        /// The color components.
        /// </value>
        public double[] ColorComponents
        {
            get
            {
                return this.components;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ColorComponents", "ColorComponents cannot be null.");
                }

                PdfDeviceNColorSpace space = this.ColorSpace as PdfDeviceNColorSpace;

                // The length must equal the current colorant count; renaming colorants later does
                // not resize existing colors.
                if (value.Length != space.ColorantNames.Count)
                {
                    throw new ArgumentOutOfRangeException("ColorComponents", "ColorComponents length must be equal to the number of DeviceN colorant names.");
                }

                // Stores the caller's array without copying, so later changes to that array change
                // this color.
                this.components = value;
            }
        }

        public override bool Equals(object color)
        {
            PdfDeviceNColor c = color as PdfDeviceNColor;

            if (c == null)
            {
                return false;
            }

            // Colors in different DeviceN spaces are never equal, even with the same values.
            if (!this.ColorSpace.Equals(c.ColorSpace))
            {
                return false;
            }

            if (this.ColorComponents.Length != c.ColorComponents.Length)
            {
                return false;
            }
            bool res = true;
            for (int i = 0; i < this.ColorComponents.Length; i++)
            {
                if (this.ColorComponents[i] != c.ColorComponents[i])
                {
                    res = false;
                    break;
                }
            }

            return res;
        }

        public override int GetHashCode()
        {
            int k = 1;
            double hash = 0;

            for (int i = 0; i < this.components.Length; i++)
            {
                // Weights component i by 10 to the power i; with many components the sum grows
                // large and the hash may collide.
                hash += this.components[i] * k;
                k *= 10;
            }

            return hash.GetHashCode();
        }

        /// <summary>
        /// Copy color component values to the specified array.
        /// </summary>
        /// <param name="array">Destination array.</param>
        /// <param name="index">Array element index from which the copy operation should start.</param>
        /// <returns>Number of copied color component values.</returns>
        internal override int BuildDatabase(double[] array, int index)
        {
            // The destination must hold the full component count from index onward.
            int count = this.components.Length;
            Array.Copy(this.components, 0, array, index, count);
            return count;
        }

        /// <summary>
        /// Creates a copy of the current PdfColor instance.
        /// </summary>
        /// <returns>
        /// Copy of the current color
        /// </returns>
        public override PdfColor Copy()
        {
            PdfDeviceNColor copy = new PdfDeviceNColor(this.ColorSpace as PdfDeviceNColorSpace);

            // A new array is allocated so the copy does not share storage with the original.
            copy.ColorComponents = new double[this.components.Length];
            Array.Copy(this.components, copy.ColorComponents, this.components.Length);

            return copy;
        }
    }
}
