namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// A column of a table: its width, in points or in percents of the table width.
    /// </summary>
    public class PdfFlowTableColumn
    {
        /// <summary>
        /// Initializes a new column; a width of 0 shares the space left by the other columns.
        /// </summary>
        public PdfFlowTableColumn()
        {
        }

        /// <summary>
        /// Initializes a new column with a width in points.
        /// </summary>
        public PdfFlowTableColumn(double width)
        {
            Width = width;
        }

        /// <summary>
        /// Gets or sets the width of the column.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Width is a percent of the table width.
        /// </summary>
        public bool WidthIsRelativeToTable { get; set; }
    }
}
