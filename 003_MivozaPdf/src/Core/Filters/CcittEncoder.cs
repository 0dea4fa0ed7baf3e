using Mivoza.Pdf.Core.Exceptions;

namespace Mivoza.Pdf.Core.Filters
{
    /// <summary>
    /// CCITT group 4 encoder of a 1-bit image. Placeholder until the CCITT coding of issue 12.
    /// </summary>
    internal class CcittEncoder
    {
        private int width;
        private int height;
        private PdfStream data;

        internal CcittEncoder(int width, int height, PdfStream data)
        {
            this.width = width;
            this.height = height;
            this.data = data;
        }

        internal PdfStream Encode()
        {
            throw new PdfUnsupportedDataException("CCITT encoding is not supported yet.");
        }
    }
}
