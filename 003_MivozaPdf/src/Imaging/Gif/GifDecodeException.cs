/*
 * Exception for GIF decoding failures; it passes only a message to PdfException.
 */
using Mivoza.Pdf.Core.Exceptions;

namespace Mivoza.Pdf.Imaging.Gif
{
    public class GifDecodeException : PdfException
    {
        public GifDecodeException(string message)
            : base(message)
        {
        }
    }
}
