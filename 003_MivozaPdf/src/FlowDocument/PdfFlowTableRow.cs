using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;
using global::System.Collections.Generic;

namespace Mivoza.Pdf.FlowDocument
{
	/// <summary>
	/// Represents a flow table row.
	/// </summary>
	public class PdfFlowTableRow
	{
		/// <summary>
		/// Structure element associated with this flow table row.
		/// </summary>
		protected PdfStructureElement structureElement;

		private PdfFlowTableContent _table;

		/// <summary>
		/// The collection is given this row as owner when created.
		/// </summary>
		private PdfFlowTableCellCollection _cells;

		private PdfBrush _background;

		private double _minHeight;

		private bool _rowSplit;

		/// <summary>
		/// Creates new flow table row.
		/// </summary>
		public PdfFlowTableRow()
		{
			this._cells = new PdfFlowTableCellCollection(this);

			// New rows may split across pages unless turned off.
			this._rowSplit = true;
		}

		/// <summary>
		/// Creates new flow table row with specified cell contents.
		/// </summary>
		/// <param name="cellContents">
		/// A variable length array of parameters of System.Object type
		/// that specifies contents of the table row cells.
		/// </param>
		public PdfFlowTableRow(params object[] cellContents)
			: this()
		{
			if (cellContents != null)
			{
				// perform type specific conversion
				for (int i = 0; i < cellContents.Length; i++)
				{
					// Null values are skipped, so the row can have fewer cells than values passed.
					if (cellContents[i] != null)
					{
						// This constructor always makes string cells, whatever the value's type;
						// AddRowWithCells on the row collection converts by type.
						this._cells.Add(new PdfFlowTableStringCell(cellContents[i].ToString()));
					}
				}
			}
		}
		/// <summary>
		/// Gets or sets the structure element associated with this flow table row.
		/// </summary>
		public PdfStructureElement StructureElement
		{
			get { return this.structureElement; }
			set { this.structureElement = value; }
		}

		internal bool AllocateDrive
		{
			get
			{
				// True when any non-null cell changes page resources; null cells are ignored.
				bool changePageResources = false;
				for (int i = 0; i < this._cells.Count; i++)
				{
					if (this._cells[i] != null)
					{
						changePageResources = changePageResources || this._cells[i].ChangeResource;
					}
				}

				return changePageResources;
			}
		}

		/// <summary>
		/// Gets the PdfFlowTable to which this PdfFlowTableRow belongs.
		/// </summary>
		public PdfFlowTableContent Table
		{
			get { return this._table; }
			internal set
			{
				_table = value;
			}
		}

		/// <summary>
		/// Gets the PdfFlowTableCellCollection for this PdfFlowTableRow.
		/// </summary>
		public PdfFlowTableCellCollection Cells
		{
			get { return this._cells; }
		}

		/// <summary>
		/// Gets or sets the PdfBrush to use when painting PdfFlowTableRow background outside borders.
		/// </summary>
		public PdfBrush Background
		{
			get { return this._background; }
			set { this._background = value; }
		}

		/// <summary>
		/// Gets or sets the minimum table row height.
		/// </summary>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// The value specified for a set operation is less then 0.
		/// </exception>
		public double MinHeight
		{
			get
			{
				// Own value wins when positive; 0 falls back to the table's MinRowHeight, and 0 if
				// the row has no table.
				if (this._minHeight > 0)
				{
					return this._minHeight;
				}

				if (this._table != null)
				{
					return this._table.MinRowHeight;
				}

				return this._minHeight;
			}
			set
			{
				if (value < 0)
				{
					throw new System.ArgumentOutOfRangeException("MinHeight");
				}

				this._minHeight = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether row split is enabled for this PdfFlowTableRow.
		/// </summary>
		public bool EnableRowSplit
		{
			get { return this._rowSplit; }
			set { this._rowSplit = value; }
		}

		/// <summary>
		/// Returns copy of this PdfFlowTableRow.
		/// </summary>
		/// <returns>
		/// PdfFlowTableRow returned is detached from any Rows collection
		/// this row may be currently part of.
		/// </returns>
		internal virtual PdfFlowTableRow GenerateBitmap()
		{
			// instance to return
			var tableRow = new PdfFlowTableRow();

			tableRow.EnableRowSplit = this._rowSplit;
			// Copies the raw field, not the getter, so a row using the table default stays on the
			// default.
			tableRow.MinHeight = this._minHeight;
			tableRow.Background = this._background;

			for (int i = 0; i < this._cells.Count; i++)
			{
				if (this._cells[i] != null)
				{
					// Cells are copied so the new row does not share cell objects with this one;
					// null slots are kept to keep column positions.
					tableRow.Cells.Add(this._cells[i].ResolveAssembly());
				}
				else
				{
					tableRow.Cells.Add(null);
				}
			}

			return tableRow;
		}

		/// <summary>
		/// Creates the row's TR element on first use and attaches it under the given parent;
		/// calling twice attaches the same element twice.
		/// </summary>
		internal void CopyMenuItem(PdfStructureElement structureElement)
		{
			if (this.structureElement == null)
			{
				this.structureElement = new PdfStructureElement("TR");
			}

			structureElement.AppendChild(this.structureElement);
		}
	}
}
