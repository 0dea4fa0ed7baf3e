namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// The margins of a flow content or of a table cell.
    /// </summary>
    public class PdfFlowContentMargins
    {
        /// <summary>
        /// Initializes new margins, all 0.
        /// </summary>
        public PdfFlowContentMargins()
        {
        }

        /// <summary>
        /// Initializes new margins, all with the same value.
        /// </summary>
        public PdfFlowContentMargins(double margin)
            : this(margin, margin, margin, margin)
        {
        }

        /// <summary>
        /// Initializes new margins.
        /// </summary>
        public PdfFlowContentMargins(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Initializes new margins as a copy of other margins; null gives margins of 0.
        /// </summary>
        public PdfFlowContentMargins(PdfFlowContentMargins source)
        {
            if (source != null)
            {
                Left = source.Left;
                Top = source.Top;
                Right = source.Right;
                Bottom = source.Bottom;
            }
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }
    }
}
