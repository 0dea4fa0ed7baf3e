using System;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Data of the PdfFlowDocument.PageCompleted event.
    /// </summary>
    public class PdfFlowPageEventArgs : EventArgs
    {
        internal PdfFlowPageEventArgs(PdfPage page)
        {
            Page = page;
        }

        /// <summary>
        /// Gets the page.
        /// </summary>
        public PdfPage Page { get; private set; }
    }

    /// <summary>
    /// Data of the PdfFlowDocument.PageCreated event: the defaults of the new page can be changed.
    /// </summary>
    public class PdfFlowPageCreatedEventArgs : PdfFlowPageEventArgs
    {
        internal PdfFlowPageCreatedEventArgs(PdfPage page, PdfFlowPageDefaults pageDefaults)
            : base(page)
        {
            PageDefaults = pageDefaults;
        }

        /// <summary>
        /// Gets the defaults of the page (size, rotation, margins).
        /// </summary>
        public PdfFlowPageDefaults PageDefaults { get; private set; }
    }

    /// <summary>
    /// Data of the events raised around drawing a flow content.
    /// </summary>
    public class PdfFlowContentDrawEventArgs : PdfFlowPageEventArgs
    {
        internal PdfFlowContentDrawEventArgs(PdfPage page, PdfFlowContent content)
            : base(page)
        {
            Content = content;
        }

        /// <summary>
        /// Gets the content.
        /// </summary>
        public PdfFlowContent Content { get; private set; }

        /// <summary>
        /// Gets the rectangle of the content itself.
        /// </summary>
        public PdfVisualRectangle ContentBounds { get; internal set; }

        /// <summary>
        /// Gets the rectangle inside the outer margins (the background).
        /// </summary>
        public PdfVisualRectangle ContentInnerBounds { get; internal set; }

        /// <summary>
        /// Gets the rectangle including the outer margins.
        /// </summary>
        public PdfVisualRectangle ContentOuterBounds { get; internal set; }
    }

    /// <summary>
    /// Data of the events raised around drawing a table cell.
    /// </summary>
    public class PdfFlowTableCellDrawEventArgs : PdfFlowPageEventArgs
    {
        internal PdfFlowTableCellDrawEventArgs(PdfPage page, PdfFlowTableCell cell)
            : base(page)
        {
            Cell = cell;
        }

        /// <summary>
        /// Gets the cell.
        /// </summary>
        public PdfFlowTableCell Cell { get; private set; }

        /// <summary>
        /// Gets the rectangle of the cell.
        /// </summary>
        public PdfVisualRectangle CellBounds { get; internal set; }
    }
}
