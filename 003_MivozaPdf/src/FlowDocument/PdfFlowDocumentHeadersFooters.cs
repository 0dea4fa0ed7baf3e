using System.Collections.Generic;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// A header: flow contents drawn from TopMargin down at the top of each page.
    /// </summary>
    public class PdfFlowDocumentHeader
    {
        public PdfFlowDocumentHeader()
        {
            Content = new List<PdfFlowContent>();
        }

        public List<PdfFlowContent> Content { get; private set; }

        public double TopMargin { get; set; }
    }

    /// <summary>
    /// A footer: flow contents drawn so they end BottomMargin above the bottom of each page.
    /// </summary>
    public class PdfFlowDocumentFooter
    {
        public PdfFlowDocumentFooter()
        {
            Content = new List<PdfFlowContent>();
        }

        public List<PdfFlowContent> Content { get; private set; }

        public double BottomMargin { get; set; }
    }

    /// <summary>
    /// The headers and footers of a flow document: one for the first page, for odd and even pages,
    /// and a default one for the pages that have none of their own.
    /// </summary>
    public class PdfFlowDocumentHeadersFooters
    {
        internal PdfFlowDocumentHeadersFooters()
        {
        }

        public PdfFlowDocumentHeader DefaultHeader { get; set; }

        public PdfFlowDocumentHeader FirstPageHeader { get; set; }

        public PdfFlowDocumentHeader OddPagesHeader { get; set; }

        public PdfFlowDocumentHeader EvenPagesHeader { get; set; }

        public PdfFlowDocumentFooter DefaultFooter { get; set; }

        public PdfFlowDocumentFooter FirstPageFooter { get; set; }

        public PdfFlowDocumentFooter OddPagesFooter { get; set; }

        public PdfFlowDocumentFooter EvenPagesFooter { get; set; }

        /// <summary>
        /// The header of a page; isOddPage is true for the pages with an odd (one-based) number.
        /// </summary>
        internal PdfFlowDocumentHeader GetHeader(bool isFirstPage, bool isOddPage)
        {
            PdfFlowDocumentHeader header = isFirstPage ? FirstPageHeader : null;
            if (header == null)
            {
                header = isOddPage ? OddPagesHeader : EvenPagesHeader;
            }

            return header ?? DefaultHeader;
        }

        /// <summary>
        /// The footer of a page.
        /// </summary>
        internal PdfFlowDocumentFooter GetFooter(bool isFirstPage, bool isOddPage)
        {
            PdfFlowDocumentFooter footer = isFirstPage ? FirstPageFooter : null;
            if (footer == null)
            {
                footer = isOddPage ? OddPagesFooter : EvenPagesFooter;
            }

            return footer ?? DefaultFooter;
        }
    }
}
