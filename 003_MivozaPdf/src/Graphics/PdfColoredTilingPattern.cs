using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a colored tiling pattern.
    /// </summary>
    public class PdfColoredTilingPattern : PdfTilingPattern
    {
        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public PdfColoredTilingPattern(double width, double height)
            : base(width, height)
        {
            // PaintType 1 is the value CheckView turns back into a colored tiling pattern.
            this.PatternContainer.ContentStreamContainer[PdfNames.PaintType] = new PdfCosNumber(1);
        }
    }
}
