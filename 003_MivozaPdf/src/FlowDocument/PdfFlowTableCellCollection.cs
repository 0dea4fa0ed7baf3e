using System.Collections.ObjectModel;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// The cells of a table row; a cell added here is linked to the row.
    /// </summary>
    public class PdfFlowTableCellCollection : Collection<PdfFlowTableCell>
    {
        private PdfFlowTableRow row;

        internal PdfFlowTableCellCollection(PdfFlowTableRow row)
        {
            this.row = row;
        }

        protected override void InsertItem(int index, PdfFlowTableCell newItem)
        {
            base.InsertItem(index, newItem);
            if (newItem != null)
            {
                newItem.Row = row;
            }
        }

        protected override void SetItem(int index, PdfFlowTableCell newItem)
        {
            base.SetItem(index, newItem);
            if (newItem != null)
            {
                newItem.Row = row;
            }
        }
    }
}
