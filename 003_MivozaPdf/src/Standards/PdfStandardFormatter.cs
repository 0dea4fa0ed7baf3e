using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Standards
{
    /// <summary>
    /// Provides abstract functionality for all standards formatting.
    /// </summary>
    public abstract class PdfStandardFormatter
    {
        /// <summary>
        /// Abstract Constructor for the PDF/A formatter.
        /// </summary>
        protected PdfStandardFormatter()
        {
        }

        /// <summary>
        /// Both hooks do nothing by default; subclasses override the steps they need.
        /// </summary>
        internal virtual void CopyMenuItem(PdfFixedDocument document, bool flag)
        {
        }

        internal virtual void ListAspect(PdfFixedDocument document)
        {
        }
    }
}
