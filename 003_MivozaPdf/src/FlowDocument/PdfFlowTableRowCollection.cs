using System;
using Mivoza.Pdf.Graphics;
using global::System.Collections.Generic;
using global::System.Collections.ObjectModel;

namespace Mivoza.Pdf.FlowDocument
{
	/// <summary>
	/// Represents collection of PdfFlowTableRow each associated with a const PdfFlowTable instance.
	/// </summary>
	public class PdfFlowTableRowCollection : Collection<PdfFlowTableRow>
	{
		private PdfFlowTableContent _table;

		internal PdfFlowTableRowCollection(PdfFlowTableContent docContent)
		{
			this._table = docContent;
		}

		/// <summary>
		/// Inserts an element into this collection at the specified index.
		/// </summary>
		/// <param name="index">
		/// The zero-based index of the element to insert.
		/// </param>
		/// <param name="newItem">
		/// The object to insert. The value can be null.
		/// </param>
		protected override void InsertItem(int index, PdfFlowTableRow newItem)
		{
			// Every row put in the collection is tied to this table, so MinHeight can fall back to
			// the table default.
			newItem.Table = this._table;
			base.InsertItem(index, newItem);
		}

		/// <summary>
		/// Replaces the element at the specified index with the specified object.
		/// </summary>
		/// <param name="index">The zero-based index of the element to replace.</param>
		/// <param name="newItem">The new value for the element at the specified index.
		/// The value can be null.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// index is less than zero.
		/// -or-
		/// index is greater than or equal to this.Count.
		/// </exception>
		protected override void SetItem(int index, PdfFlowTableRow newItem)
		{
			newItem.Table = this._table;
			base.SetItem(index, newItem);
		}

		/// <summary>
		/// Removes element at the specified index.
		/// </summary>
		/// <param name="index">
		/// The zero-based index of the element to remove.
		/// </param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// index is less than zero.
		/// -or-
		/// index is greater than or equal to this.Count.
		/// </exception>
		protected override void RemoveItem(int index)
		{
			// Detaches the row before removal so it no longer reads this table's defaults.
			this[index].Table = null;
			base.RemoveItem(index);
		}

		/// <summary>
		/// Removes all elements from this PdfFlowTableRowCollection.
		/// </summary>
		protected override void ClearItems()
		{
			// Rows removed by Clear keep their Table link, unlike RemoveItem.
			base.ClearItems();
		}

		/// <summary>
		/// Adds new PdfFlowTableRow to the end of this PdfFlowTableRowCollection.
		/// </summary>
		/// <returns>
		/// Newly added PdfFlowTableRow.
		/// </returns>
		public PdfFlowTableRow Add()
		{
			// Table is set here and again by InsertItem through base.Add.
			var item = new PdfFlowTableRow();
			item.Table = this._table;
			base.Add(item);
			return item;
		}

		/// <summary>
		/// Adds new PdfFlowTableRow to the end of this PdfFlowTableRowCollection
		/// with the specified cells contents.
		/// </summary>
		/// <param name="cellContents">
		/// A variable length array of parameters of the System.Object type, that specifies
		/// contents of cells of the PdfFlowTableRow being added.
		/// </param>
		/// <returns>
		/// Newly added PdfFlowTableRow.
		/// </returns>
		public PdfFlowTableRow AddRowWithCells(params object[] cellContents)
		{
			// The row is added before cells are built, so it is already in the collection even if
			// conversion throws.
			PdfFlowTableRow newRow = this.Add();
			if (cellContents != null)
			{
				// check default cell type
				bool isStringCell = this._table.DefaultCell is PdfFlowTableStringCell;
				bool isImageCell = this._table.DefaultCell is PdfFlowTableImageCell;
				bool isFormXObjectCell = this._table.DefaultCell is PdfFlowTableFormXObjectCell;

				// perform type specific conversion
				for (int i = 0; i < cellContents.Length; i++)
				{
					if (cellContents[i] == null)
					{
						// Null becomes an empty string cell, so column positions are kept, unlike
						// the row constructor which drops nulls.
						newRow.Cells.Add(new PdfFlowTableStringCell());
					}
					else if (cellContents[i] is PdfImage)
					{
						if (isImageCell)
						{
							newRow.Cells.Add(this._table.CreateCell(cellContents[i]));
						}
						else
						{
							newRow.Cells.Add(new PdfFlowTableImageCell(cellContents[i] as PdfImage));
						}
					}
					else if (cellContents[i] is PdfFormXObject)
					{
						if (isFormXObjectCell)
						{
							newRow.Cells.Add(this._table.CreateCell(cellContents[i]));
						}
						else
						{
							newRow.Cells.Add(new PdfFlowTableFormXObjectCell(cellContents[i] as PdfFormXObject));
						}
					}
					else if (cellContents[i] is PdfFlowTableCell)
					{
						// Ready made cells are added as is, not copied.
						newRow.Cells.Add(cellContents[i] as PdfFlowTableCell);
					}
					else if (cellContents[i] is PdfFlowContent)
					{
						// Other flow content is wrapped in a composite cell holding that single
						// item.
						var newCell = new PdfFlowTableCompositeCell();
						newCell.Content.Add(cellContents[i] as PdfFlowContent);
						newRow.Cells.Add(newCell);
					}
					else if (isStringCell)
					{
						newRow.Cells.Add(this._table.CreateCell(cellContents[i]));
					}
					else
					{
						// Anything else is shown as its ToString text.
						newRow.Cells.Add(new PdfFlowTableStringCell(cellContents[i].ToString()));
					}
				}
			}

			return newRow;
		}

	}
}
