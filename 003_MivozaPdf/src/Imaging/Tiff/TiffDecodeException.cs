/*
 * Passes its message to PdfException's constructor and adds no other members.
 */
using Mivoza.Pdf.Core.Exceptions;

namespace Mivoza.Pdf.Imaging.Tiff
{
    public class TiffDecodeException : PdfException
    {
        public TiffDecodeException(string message)
            : base(message)
        {
        }
    }
}
