using System;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a color in the DeviceCMYK color space.
    /// </summary>
    public class PdfCmykColor : PdfColor
    {
        /// <summary>
        /// Cyan component.
        /// </summary>
        private double cyanComponent;

        /// <summary>
        /// Magenta component.
        /// </summary>
        private double magentaComponent;

        /// <summary>
        /// Yellow component.
        /// </summary>
        private double yellowComponent;

        /// <summary>
        /// Black component.
        /// </summary>
        private double blackComponent;

        /// <summary>
        /// Initializes a new instance of the PdfCmykColor class.
        /// </summary>
        public PdfCmykColor()
            : base(new PdfCmykColorSpace())
        {
            // The default color is full black (0, 0, 0, 1) rather than white.
            this.blackComponent = 1d;
        }

        /// <summary>
        /// Initializes a new instance of the PdfCmykColor class.
        /// </summary>
        /// <param name="c">Cyan component.</param>
        /// <param name="m">Magenta component.</param>
        /// <param name="y">Yellow component.</param>
        /// <param name="k">Black component.</param>
        public PdfCmykColor(double c, double m, double y, double k)
            : this()
        {
            // Writes the fields directly, so this constructor does not check the 0..1 range the
            // setters enforce.
            this.cyanComponent = c;
            this.magentaComponent = m;
            this.yellowComponent = y;
            this.blackComponent = k;
        }

        /// <summary>
        /// Gets or sets the cyan color component.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// C
        /// </exception>
        public double C
        {
            get
            {
                return this.cyanComponent;
            }
            set
            {
                if (value < 0d || value > 1d)
                {
                    throw new ArgumentOutOfRangeException("C", "Value must be between 0 and 1");
                }
                this.cyanComponent = value;
            }
        }

        /// <summary>
        /// Gets or sets the magenta color component.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// M
        /// </exception>
        public double M
        {
            get
            {
                return this.magentaComponent;
            }
            set
            {
                if (value < 0d || value > 1d)
                {
                    throw new ArgumentOutOfRangeException("M", "Value must be between 0 and 1");
                }
                this.magentaComponent = value;
            }
        }

        /// <summary>
        /// Gets or sets the yellow color component.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Y
        /// </exception>
        public double Y
        {
            get
            {
                return this.yellowComponent;
            }
            set
            {
                if (value < 0d || value > 1d)
                {
                    throw new ArgumentOutOfRangeException("Y", "Value must be between 0 and 1");
                }
                this.yellowComponent = value;
            }
        }

        /// <summary>
        /// Gets or sets the black color component.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// K
        /// </exception>
        public double K
        {
            get
            {
                return this.blackComponent;
            }
            set
            {
                if (value < 0d || value > 1d)
                {
                    throw new ArgumentOutOfRangeException("K", "Value must be between 0 and 1");
                }
                this.blackComponent = value;
            }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="color">The object to compare with the current object.</param>
        /// <returns>
        /// True if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object color)
        {
            // Unlike the CalRGB color, no color space comparison is made; all DeviceCMYK spaces
            // compare equal anyway.
            PdfCmykColor c = color as PdfCmykColor;

            if (c == null)
            {
                return false;
            }

            return c.C == this.cyanComponent && c.M == this.magentaComponent && c.Y == this.yellowComponent && c.K == this.blackComponent;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current object.
        /// </returns>
        public override int GetHashCode()
        {
            // The weights 1000, 100, 10 and 1 order the four components, e.g. (0.1, 0.2, 0.3, 0.4)
            // hashes the double 123.4.
            return (this.cyanComponent * 1000 + this.magentaComponent * 100 + this.yellowComponent * 10 + this.blackComponent).GetHashCode();
        }

        public override PdfColor Copy()
        {
            // Goes through the unchecked constructor, so the copy keeps the values as they are.
            return new PdfCmykColor(this.cyanComponent, this.magentaComponent, this.yellowComponent, this.blackComponent);
        }

        /// <summary>
        /// Copy color component values to the specified array starting from specified index.
        /// </summary>
        /// <param name="array">Destination array.</param>
        /// <param name="index">Start index.</param>
        /// <returns>Number of color component values in the color.</returns>
        internal override int BuildDatabase(double[] array, int index)
        {
            array[index] = this.cyanComponent;
            array[index + 1] = this.magentaComponent;
            array[index + 2] = this.yellowComponent;
            array[index + 3] = this.blackComponent;
            return 4;
        }
    }
}
