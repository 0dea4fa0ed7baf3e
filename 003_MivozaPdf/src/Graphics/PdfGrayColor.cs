using System;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a color in the DeviceGray color space.
    /// </summary>
    public class PdfGrayColor : PdfColor
    {
        /// <summary>
        /// Gray color component.
        /// </summary>
        private double grayComponent;

        /// <summary>
        /// Initializes a new instance of the PdfGrayColor class.
        /// </summary>
        public PdfGrayColor()
            : base(new PdfGrayColorSpace())
        {
            // The default gray is 0.
            this.grayComponent = 0d;
        }

        /// <summary>
        /// Initializes a new instance of the PdfGrayColor class.
        /// </summary>
        /// <param name="g">Gray color component.</param>
        public PdfGrayColor(double g)
            : this()
        {
            // Writes the field directly, skipping the 0..1 check that the G setter performs.
            this.grayComponent = g;
        }

        /// <summary>
        /// Gets or sets the gray color component.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">G cannot be less than 0 or greater than 1</exception>
        public double G
        {
            get
            {
                return this.grayComponent;
            }
            set
            {

                if (value < 0d || value > 1d)
                {
                    throw new ArgumentOutOfRangeException("G", "G cannot be less than 0 or greater than 1");
                }
                this.grayComponent = value;
            }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="color">The object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object color)
        {
            PdfGrayColor c = color as PdfGrayColor;

            if (c == null)
            {
                return false;
            }

            // Compares values only; all DeviceGray spaces are treated alike.
            return c.grayComponent == this.grayComponent;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current object.
        /// </returns>
        public override int GetHashCode()
        {
            return this.grayComponent.GetHashCode();
        }

        /// <summary>
        /// Creates a copy of the current PdfColor instance.
        /// </summary>
        /// <returns>
        /// Copy of the current color
        /// </returns>
        public override PdfColor Copy()
        {
            // Uses the unchecked constructor, so the value is copied as it is.
            PdfGrayColor copy = new PdfGrayColor(this.grayComponent);
            return copy;
        }

        /// <summary>
        /// Copy color component values to the specified array starting from specified index.
        /// </summary>
        /// <param name="array">Destination array.</param>
        /// <param name="index">Start index.</param>
        /// <returns>Number of color component values in the color.</returns>
        internal override int BuildDatabase(double[] array, int index)
        {
            // Writes one value; the caller must ensure index is within the array.
            array[index] = this.grayComponent;
            return 1;
        }
    }
}
