using System;
#if WINDOWS_PHONE
#endif
#if MONOANDROID1_0
using Android.Graphics;
#endif
#if IOS
using UIKit;
using Mivoza.Pdf.iOS;
#endif
#if NETFX_CORE
using Windows.UI;
#endif

#if MIVOZA
using Mivoza.Pdf.Graphics;
#elif SILVERLIGHT && !PdfFoundationSL
using Mivoza.Pdf;
#elif WINDOWS_PHONE
using Mivoza.Pdf.WindowsPhone;
#elif WINDOWS_METRO
using Mivoza.Pdf.Metro;
#elif MONOANDROID1_0
using Mivoza.Pdf.Android;
#elif IOS
using Mivoza.Pdf.iOS;
#elif OPENSILVER
using Mivoza.Pdf.OpenSilver;
#endif

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a calibrated gray color.
    /// </summary>
    public class PdfCalGrayColor : PdfColor
    {
        private double gray;

        /// <summary>
        /// Creates an instance of PdfCalGrayColor class.
        /// </summary>
        public PdfCalGrayColor(PdfCalGrayColorSpace colorSpace) : base(colorSpace) {}

        /// <summary>
        /// Gets or sets the gray intensity.
        /// </summary>
        public double Gray 
        {
            get { return gray; }
            set
            {
                if (value < 0.0 || value > 1.0)
                    throw new ArgumentOutOfRangeException("Gray", "Gray cannot be less than 0 or greater than 1");

                gray = value;
            }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            PdfCalGrayColor pdfObj = obj as PdfCalGrayColor;
            
            if (pdfObj == null) 
                return false;
            
            if (!this.ColorSpace.Equals(pdfObj.ColorSpace)) 
                return false;

            return (pdfObj.Gray == this.Gray);
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="PdfCalGrayColor"/>.</returns>
        public override int GetHashCode()
        {
            return gray.GetHashCode();
        }

        /// <summary>
        /// Creates a copy of this <see cref="PdfColor"/> instance.
        /// </summary>
        public override PdfColor Copy()
        {
            PdfCalGrayColor color = new PdfCalGrayColor(ColorSpace as PdfCalGrayColorSpace);
            color.Gray = this.Gray;
            return color;
        }

        internal override int BuildDatabase(double[] components, int offset)
        {
            components[offset] = this.gray;
            return 1;
        }
    }
}
