using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents an uncolored tiling pattern.
    /// </summary>
    public class PdfUncoloredTilingPattern : PdfTilingPattern
    {
        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public PdfUncoloredTilingPattern(double width, double height)
            : base(width, height)
        {
            // PaintType 2 is the value CheckView turns back into an uncolored tiling pattern.
            this.PatternContainer.ContentStreamContainer[PdfNames.PaintType] = new PdfCosNumber(2);
        }
    }
}
