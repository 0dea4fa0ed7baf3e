using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the Singapore Postal Code barcode symbology.
    /// </summary>
    public class PdfSingaporePostBarcode : PdfRm4sccBarcode
    {
        /// <summary>
        /// Represents the Singapore Postal Code barcode symbology.
        /// </summary>
        public PdfSingaporePostBarcode()
        {
        }

        /// <summary>
        /// Represents the Singapore Postal Code barcode symbology.
        /// </summary>
        /// <param name="data">Data.</param>
        public PdfSingaporePostBarcode(string data) : base(data)
        {
        }
    }
}
