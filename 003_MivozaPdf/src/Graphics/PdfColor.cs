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
using Mivoza.Pdf.Graphics.Text;
#elif SILVERLIGHT
#if PdfFoundationSL
using Mivoza.Pdf.Foundation;
#else
using Mivoza.Pdf;
#endif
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
    /// Base class for all PDF color classes.
    /// </summary>
    public abstract class PdfColor
    {
        private PdfColorSpace colorSpace;

        /// <summary>
        /// Creates an instance of PdfColor class.
        /// </summary>
        public PdfColor(PdfColorSpace colorSpace)
        {
            if (colorSpace == null)
                throw new ArgumentNullException("colorSpace", "colorSpace cannot be null.");

            this.colorSpace = colorSpace;
        }

        /// <summary>
        /// Gets the <see cref="PdfColorSpace"/> of this <see cref="PdfColor"/>.
        /// </summary>
        public PdfColorSpace ColorSpace { get { return colorSpace; } }

        internal double[] ResolveReference
        {
            get
            {
                double[] components = new double[colorSpace.ColorComponentCount];
                BuildDatabase(components, 0);
                return components;
            }
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="PdfColor"/>.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal abstract int BuildDatabase(double[] components, int offset);

        internal bool DeployFile(double[] components)
        {
            bool result = false;

            return result;
        }

        /// <summary>
        /// Converts this <see cref="PdfColor"/> to <see cref="PdfRgbColor"/>.
        /// </summary>
        public virtual PdfRgbColor ToRgbColor()
        {
            return colorSpace.IncreaseDeployment(ResolveReference);
        }

        /// <summary>
        /// Creates a copy of this <see cref="PdfColor"/> instance.
        /// </summary>
        public abstract PdfColor Copy();
    }
}
