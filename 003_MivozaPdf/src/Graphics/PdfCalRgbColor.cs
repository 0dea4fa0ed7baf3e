using System;

using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a color in the CalRGB color space.
    /// </summary>
    public class PdfCalRgbColor : PdfColor
    {
        /// <summary>
        /// Red component.
        /// </summary>
        private double redComponent;

        /// <summary>
        /// Green component.
        /// </summary>
        private double greenComponent;

        /// <summary>
        /// Blue component.
        /// </summary>
        private double blueComponent;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCalRgbColor" /> class.
        /// </summary>
        /// <param name="colorSpace">Color space.</param>
        public PdfCalRgbColor(PdfCalRgbColorSpace colorSpace)
            : base(colorSpace)
        {

        }

        /// <summary>
        /// Gets or sets the red component.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Red cannot be less than 0 or greater than 1
        /// </exception>
        /// <value>
        /// The red.
        /// </value>
        public double Red
        {
            get
            {
                return this.redComponent;
            }
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException("Red", "Red cannot be less than 0 or greater than 1");
                }
                this.redComponent = value;
            }
        }

        /// <summary>
        /// Gets or sets the green component.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Green cannot be less than 0 or greater than 1
        /// </exception>
        /// <value>
        /// The green.
        /// </value>
        public double Green
        {
            get
            {
                return this.greenComponent;
            }
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException("Green", "Green cannot be less than 0 or greater than 1");
                }
                this.greenComponent = value;
            }
        }

        /// <summary>
        /// Gets or sets the blue component.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Blue cannot be less than 0 or greater than 1
        /// </exception>
        /// <value>
        /// The blue.
        /// </value>
        public double Blue
        {
            get
            {
                return this.blueComponent;
            }
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException("Blue", "Blue cannot be less than 0 or greater than 1");
                }
                this.blueComponent = value;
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
            // A color of another type, or null, is never equal; the subclass check comes first so
            // the color space comparison below never sees null.
            PdfCalRgbColor cl = color as PdfCalRgbColor;

            if (cl == null)
            {
                return false;
            }
            // Equal component values in different CalRGB spaces still compare unequal, since the
            // same numbers map to different colors.
            if (!this.ColorSpace.Equals(cl.ColorSpace))
            {
                return false;
            }

            // Exact double comparison; values that differ only by rounding are unequal.
            return cl.Red == this.Red && cl.Green == this.Green && cl.Blue == this.Blue;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current object.
        /// </returns>
        public override int GetHashCode()
        {
            // Weights the components so that swapping them usually changes the hash, e.g. 0.5,
            // 0.2, 0.1 gives 52.1 while 0.1, 0.2, 0.5 gives 12.5. Different colors may still
            // collide, which Equals resolves.
            return (this.redComponent * 100 + this.greenComponent * 10 + this.blueComponent).GetHashCode();
        }

        /// <summary>
        /// Creates a copy of the current PdfColor instance.
        /// </summary>
        /// <returns>
        /// Copy of the current color
        /// </returns>
        public override PdfColor Copy()
        {
            // The copy shares the same color space instance, so it stays equal to this color under
            // Equals.
            PdfCalRgbColor copy = new PdfCalRgbColor(this.ColorSpace as PdfCalRgbColorSpace);
            copy.Red = this.Red;
            copy.Green = this.Green;
            copy.Blue = this.Blue;
            return copy;
        }

        /// <summary>
        /// Copy color component values to the specified array starting from the specified index.
        /// </summary>
        /// <param name="array">Destination array.</param>
        /// <param name="index">Start index.</param>
        /// <returns>Number of color component values in the color.</returns>
        internal override int BuildDatabase(double[] array, int index)
        {
            // The caller must leave room for three values from index onward; no bounds are checked
            // here.
            array[index] = this.redComponent;
            array[index + 1] = this.greenComponent;
            array[index + 2] = this.blueComponent;
            return 3;
        }
    }
}
