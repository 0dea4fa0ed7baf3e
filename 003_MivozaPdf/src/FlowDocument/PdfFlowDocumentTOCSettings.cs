using System.Collections.Generic;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// The settings of the table of contents and of the document outline built from the headings.
    /// </summary>
    public class PdfFlowDocumentTOCSettings
    {
        /// <summary>
        /// Initializes new settings: outline and contents page for every heading level, Helvetica 10
        /// black entries with dot fillers, the contents page at the start of the document.
        /// </summary>
        public PdfFlowDocumentTOCSettings()
        {
            GenerateDocumentOutline = true;
            GenerateContentsPage = true;
            ContentsTextFont = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            ContentsTextColor = new PdfBrush(new PdfRgbColor(0, 0, 0));
            ContentsEntryFiller = '.';
            ContentsHeadingIndent = 10;
        }

        public bool GenerateDocumentOutline { get; set; }

        public bool GenerateContentsPage { get; set; }

        /// <summary>
        /// Gets or sets the deepest heading level in the outline; 0 takes every level.
        /// </summary>
        public int MaxHeadingLevelForDocumentOutline { get; set; }

        /// <summary>
        /// Gets or sets the deepest heading level on the contents page; 0 takes every level.
        /// </summary>
        public int MaxHeadingLevelForContentsPage { get; set; }

        /// <summary>
        /// Gets or sets the index of the contents page; an index out of range puts it at the end.
        /// </summary>
        public int ContentsPagePosition { get; set; }

        /// <summary>
        /// Gets or sets a content (for example a heading) drawn above the entries.
        /// </summary>
        public PdfFlowContent ContentsTitle { get; set; }

        public PdfFont ContentsTextFont { get; set; }

        public PdfBrush ContentsTextColor { get; set; }

        /// <summary>
        /// Gets or sets the character repeated between an entry and its page number ('\0' for none).
        /// </summary>
        public char ContentsEntryFiller { get; set; }

        /// <summary>
        /// Gets or sets the indentation added per heading level.
        /// </summary>
        public double ContentsHeadingIndent { get; set; }

        /// <summary>
        /// Gets or sets the page labels shown instead of the page numbers.
        /// </summary>
        public Dictionary<PdfPage, string> ContentsPageNumbers { get; set; }

        public PdfStructureElement ParentStructureElementForTableOfContents { get; set; }
    }
}
