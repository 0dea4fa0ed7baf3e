using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// The borders of a table cell. Each side has a pen and a flag telling whether the side is
    /// drawn; setting a pen turns its side on.
    /// </summary>
    public class PdfFlowContentBorders
    {
        private PdfPen top;
        private PdfPen right;
        private PdfPen bottom;
        private PdfPen left;

        /// <summary>
        /// Initializes new borders with no sides.
        /// </summary>
        public PdfFlowContentBorders()
        {
        }

        /// <summary>
        /// Initializes new borders drawing all four sides with the same pen.
        /// </summary>
        public PdfFlowContentBorders(PdfPen pen)
        {
            Top = pen;
            Right = pen;
            Bottom = pen;
            Left = pen;
        }

        /// <summary>
        /// Initializes new borders as a copy of other borders.
        /// </summary>
        public PdfFlowContentBorders(PdfFlowContentBorders source)
        {
            top = source.top;
            right = source.right;
            bottom = source.bottom;
            left = source.left;
            ListAspect = source.ListAspect;
            QuoteIcon = source.QuoteIcon;
            OpenStream = source.OpenStream;
            FormatClient = source.FormatClient;
        }

        public PdfPen Top
        {
            get { return top; }
            set { top = value; ListAspect = value != null; }
        }

        public PdfPen Right
        {
            get { return right; }
            set { right = value; QuoteIcon = value != null; }
        }

        public PdfPen Bottom
        {
            get { return bottom; }
            set { bottom = value; OpenStream = value != null; }
        }

        public PdfPen Left
        {
            get { return left; }
            set { left = value; FormatClient = value != null; }
        }

        /// <summary>
        /// The top side is drawn.
        /// </summary>
        internal bool ListAspect { get; set; }

        /// <summary>
        /// The right side is drawn.
        /// </summary>
        internal bool QuoteIcon { get; set; }

        /// <summary>
        /// The bottom side is drawn.
        /// </summary>
        internal bool OpenStream { get; set; }

        /// <summary>
        /// The left side is drawn.
        /// </summary>
        internal bool FormatClient { get; set; }
    }
}
