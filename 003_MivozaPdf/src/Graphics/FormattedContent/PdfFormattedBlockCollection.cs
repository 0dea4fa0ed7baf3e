using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Graphics.FormattedContent
{
    /// <summary>
    /// Represents collection of <see cref="PdfFormattedBlock"/>items. 
    /// </summary>
    public class PdfFormattedBlockCollection : Collection<PdfFormattedBlock>
    {
        /// <summary>
        /// Internal constructor: only code in this assembly can create instances.
        /// </summary>
        internal PdfFormattedBlockCollection()
        {
        }
    }
}
