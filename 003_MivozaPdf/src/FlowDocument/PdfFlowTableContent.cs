/*
 * Lays out and draws a table that can flow across pages, made of shared column definitions, body
 * rows and a nested instance that holds the header rows. ReduceDirectory must run before each
 * layout. It copies the rows into a working list, seeds the row heights and builds a byte map of
 * cells covered by row or column spans. AllocateNetwork then sizes the columns and rows and fits
 * as many rows as the given height allows, splitting a row or a spanning cell at the boundary when
 * it can. OrderDisk turns that result into one or two new tables. ProcessActivator draws the rows
 * that the latest AllocateNetwork placed.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
	public class PdfFlowTableContent : PdfFlowContent
	{
		/// <summary>
		/// Returns the columnWidths field itself, not a copy, so callers see the widths that the
		/// latest ComputeColumnWidths wrote.
		/// </summary>
		internal double[] ClonePciture
		{
			get
			{
				return columnWidths;
			}
		}

		public PdfFlowTableColumn[] Columns
		{
			get
			{
				return columns;
			}
			internal set
			{
				columns = value;
			}
		}

		/// <summary>
		/// The header rows live in a nested PdfFlowTableContent that shares this table's columns
		/// array. The protected constructor leaves that instance unset.
		/// </summary>
		public PdfFlowTableRowCollection HeaderRows
		{
			get
			{
				return headerRows.Rows;
			}
		}

		public PdfFlowTableRowCollection Rows
		{
			get
			{
				return rows;
			}
		}

		public double MinRowHeight
		{
			get
			{
				return minRowHeight;
			}
			set
			{
				// Zero is accepted and only negative values are rejected.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("MinRowHeight");
				}
				minRowHeight = value;
			}
		}

		/// <summary>
		/// CreateCell uses this cell as its template. Setting it to null makes CreateCell throw.
		/// </summary>
		public PdfFlowTableCell DefaultCell
		{
			get
			{
				return defaultContent;
			}
			set
			{
				defaultContent = value;
			}
		}

		public PdfPen Border
		{
			get
			{
				return border;
			}
			set
			{
				border = value;
			}
		}

		/// <summary>
		/// Sets up the row collection, the span dictionary and a default string cell with margins
		/// built from 1.0. Columns stay unset, so the other constructors must fill them.
		/// </summary>
		protected PdfFlowTableContent()
		{
			rows = new PdfFlowTableRowCollection(this);
			collectionDic = new Dictionary<PdfFlowTableCell, SpanCellInfo>();
			defaultContent = new PdfFlowTableStringCell();
			defaultContent.InnerMargins = new PdfFlowContentMargins(1.0);
		}

		/// <summary>
		/// Gives each of the columnCount columns an equal relative width. For 4 columns each Width
		/// is 25, which ComputeColumnWidths reads as 25 percent of the table width.
		/// </summary>
		public PdfFlowTableContent(int columnCount) : this()
		{
			if (columnCount <= 0)
			{
				throw new ArgumentOutOfRangeException("columnCount");
			}
			columns = new PdfFlowTableColumn[columnCount];
			for (int i = 0; i < columnCount; i++)
			{
				columns[i] = new PdfFlowTableColumn();
				columns[i].Width = 100/(double)columnCount;
				columns[i].WidthIsRelativeToTable = true;
			}
			columnWidths = new double[columnCount];
			headerRows = new PdfFlowTableContent(columns, true);
		}

		public PdfFlowTableContent(PdfFlowTableColumn[] columns) : this(columns, false)
		{
		}

		/// <summary>
		/// When forHeaderRows is true, no nested header table is made, which stops the constructors
		/// from recursing. The columns array is stored by reference and shared with the header
		/// instance.
		/// </summary>
		private PdfFlowTableContent(PdfFlowTableColumn[] columns, bool forHeaderRows) : this()
		{
			if (columns == null)
			{
				throw new ArgumentNullException("columns");
			}
			if (columns.Length <= 0)
			{
				throw new ArgumentOutOfRangeException("columns.Length");
			}
			for (int i = 0; i < columns.Length; i++)
			{
				if (columns[i] == null)
				{
					throw new ArgumentNullException("columns[" + i + "]");
				}
			}
			this.columns = columns;
			columnWidths = new double[columns.Length];
			if (!forHeaderRows)
			{
				headerRows = new PdfFlowTableContent(columns, true);
			}
		}

		public event EventHandler<PdfFlowTableCellDrawEventArgs> BeforeCellDraw;

		public event EventHandler<PdfFlowTableCellDrawEventArgs> AfterCellDraw;

		/// <summary>
		/// The template's type decides which kind of cell is built. If the template is none of the
		/// three handled types, pdfFlowTableCell stays null before the borders step.
		/// </summary>
		public PdfFlowTableCell CreateCell(object cellContent)
		{
			if (defaultContent == null)
			{
				throw new NullReferenceException("A new cell cannot be created when DefaultCell is null.");
			}
			PdfFlowTableCell pdfFlowTableCell = null;
			PdfFlowTableStringCell pdfFlowTableStringCell = defaultContent as PdfFlowTableStringCell;
			if (pdfFlowTableStringCell != null)
			{
				PdfFlowTableStringCell pdfFlowTableStringCell2 = new PdfFlowTableStringCell();
				pdfFlowTableStringCell2.Background = pdfFlowTableStringCell.Background;
				pdfFlowTableStringCell2.Color = pdfFlowTableStringCell.Color;
				pdfFlowTableStringCell2.Content = pdfFlowTableStringCell.Content;
				pdfFlowTableStringCell2.Font = pdfFlowTableStringCell.Font;
				pdfFlowTableStringCell2.HorizontalAlign = pdfFlowTableStringCell.HorizontalAlign;
				pdfFlowTableStringCell2.SaveQueue = pdfFlowTableStringCell.SaveQueue;
				pdfFlowTableStringCell2.VerticalAlign = pdfFlowTableStringCell.VerticalAlign;
				pdfFlowTableStringCell2.DisposeDatabase = pdfFlowTableStringCell.DisposeDatabase;
				// Each new string cell gets its own margins object built from the template's
				// margins, so later edits don't reach the template.
				pdfFlowTableStringCell2.InnerMargins = new PdfFlowContentMargins(pdfFlowTableStringCell.InnerMargins);
				pdfFlowTableStringCell2.Multiline = pdfFlowTableStringCell.Multiline;
				// A null cellContent keeps the template's text. Any other value is turned into
				// text with ToString.
				if (cellContent != null)
				{
					pdfFlowTableStringCell2.Content = cellContent.ToString();
				}
				pdfFlowTableCell = pdfFlowTableStringCell2;
			}
			else
			{
				PdfFlowTableImageCell pdfFlowTableImageCell = defaultContent as PdfFlowTableImageCell;
				if (pdfFlowTableImageCell != null)
				{
					// Image and form cells are built from the template by copy constructor. Their
					// content is replaced only when cellContent has the matching type and is
					// otherwise left as copied.
					PdfFlowTableImageCell pdfFlowTableImageCell2 = new PdfFlowTableImageCell(pdfFlowTableImageCell);
					PdfImage pdfImage = cellContent as PdfImage;
					if (pdfImage != null)
					{
						pdfFlowTableImageCell2.Content = pdfImage;
					}
					pdfFlowTableCell = pdfFlowTableImageCell2;
				}
				else
				{
					PdfFlowTableFormXObjectCell pdfFlowTableFormXObjectCell = defaultContent as PdfFlowTableFormXObjectCell;
					if (pdfFlowTableFormXObjectCell != null)
					{
						PdfFlowTableFormXObjectCell pdfFlowTableFormXObjectCell2 = new PdfFlowTableFormXObjectCell(pdfFlowTableFormXObjectCell);
						PdfFormXObject pdfFormXObject = cellContent as PdfFormXObject;
						if (pdfFormXObject != null)
						{
							pdfFlowTableFormXObjectCell2.Content = pdfFormXObject;
						}
						pdfFlowTableCell = pdfFlowTableFormXObjectCell2;
					}
				}
			}
			// A fresh borders object is made and all eight members are copied, so the new cell
			// does not share the template's borders instance.
			if (defaultContent.Borders != null)
			{
				pdfFlowTableCell.Borders = new PdfFlowContentBorders();
				pdfFlowTableCell.Borders.Top = defaultContent.Borders.Top;
				pdfFlowTableCell.Borders.ListAspect = defaultContent.Borders.ListAspect;
				pdfFlowTableCell.Borders.Bottom = defaultContent.Borders.Bottom;
				pdfFlowTableCell.Borders.OpenStream = defaultContent.Borders.OpenStream;
				pdfFlowTableCell.Borders.Left = defaultContent.Borders.Left;
				pdfFlowTableCell.Borders.FormatClient = defaultContent.Borders.FormatClient;
				pdfFlowTableCell.Borders.Right = defaultContent.Borders.Right;
				pdfFlowTableCell.Borders.QuoteIcon = defaultContent.Borders.QuoteIcon;
			}
			return pdfFlowTableCell;
		}

		public override double GetContentHeight(double width)
		{
			// The result is cached against the last width asked for. Only a different width starts
			// a new layout.
			if (widthForContentHeight != width)
			{
				widthForContentHeight = width;
				double usedHeight = 0.0;
				var bounds = new PdfVisualRectangle[]
				{
					new PdfVisualRectangle(),
					new PdfVisualRectangle(),
					new PdfVisualRectangle()
				};
				ReduceDirectory();
				// A height of 999999999.0 lets in effect all rows fit in one pass. The outer box,
				// bounds[2], gives the height with all margins.
				AllocateNetwork(0, 0, width, 999999999.0, bounds, ref usedHeight);
				contentHeight = bounds[2].Height;
			}
			return contentHeight;
		}

		internal override PdfFlowContent[] OrderDisk(double width, double height)
		{
			// The pair means [placed part, remaining part]. A result of -1 gives (null, this), 1
			// gives (this, null), and 0 gives two new tables.
			PdfFlowContent[] result = new PdfFlowContent[2];
			double usedHeight = 0.0;
			var bounds = new PdfVisualRectangle[]
			{
				new PdfVisualRectangle(),
				new PdfVisualRectangle(),
				new PdfVisualRectangle()
			};
			ReduceDirectory();
			int layoutResult = AllocateNetwork(0, 0, width, height, bounds, ref usedHeight);
			if (layoutResult == -1)
			{
				result[0] = null;
				result[1] = this;
			}
			else if (layoutResult == 0)
			{
				// Both halves get the same columns, default cell, background, border, minimum
				// height, event handlers and structure element. Each gets its own copies of the
				// header rows, so the header repeats on the continued part.
				PdfFlowTableContent pdfFlowTableContent = new PdfFlowTableContent(columns);
				pdfFlowTableContent.DefaultCell = defaultContent;
				pdfFlowTableContent.Background = Background;
				pdfFlowTableContent.Border = border;
				pdfFlowTableContent.MinRowHeight = MinRowHeight;
				for (int h = 0; headerRows != null && h < headerRows.Rows.Count; h++)
				{
					pdfFlowTableContent.HeaderRows.Add(headerRows.Rows[h].GenerateBitmap());
				}
				pdfFlowTableContent.BeforeCellDraw = BeforeCellDraw;
				pdfFlowTableContent.AfterCellDraw = AfterCellDraw;
				// The first half loses its bottom margins and the second half its top margins, so
				// no margin appears at the edge where the table was split.
				if (OuterMargins != null)
				{
					pdfFlowTableContent.OuterMargins = new PdfFlowContentMargins(OuterMargins);
					pdfFlowTableContent.OuterMargins.Bottom = 0.0;
				}
				if (InnerMargins != null)
				{
					pdfFlowTableContent.InnerMargins = new PdfFlowContentMargins(InnerMargins);
					pdfFlowTableContent.InnerMargins.Bottom = 0.0;
				}
				// tableRows may now hold split parts made during layout. Rows 0 through
				// lastRowIndexForSplit go to the first half and the rest to the second.
				for (int i = 0; i <= lastRowIndexForSplit; i++)
				{
					pdfFlowTableContent.Rows.Add(tableRows[i].GenerateBitmap());
				}
				PdfFlowTableContent pdfFlowTableContent2 = new PdfFlowTableContent(columns);
				pdfFlowTableContent2.DefaultCell = defaultContent;
				pdfFlowTableContent2.Background = Background;
				pdfFlowTableContent2.Border = border;
				pdfFlowTableContent2.MinRowHeight = MinRowHeight;
				for (int h = 0; headerRows != null && h < headerRows.Rows.Count; h++)
				{
					pdfFlowTableContent2.HeaderRows.Add(headerRows.Rows[h].GenerateBitmap());
				}
				pdfFlowTableContent2.BeforeCellDraw = BeforeCellDraw;
				pdfFlowTableContent2.AfterCellDraw = AfterCellDraw;
				if (OuterMargins != null)
				{
					pdfFlowTableContent2.OuterMargins = new PdfFlowContentMargins(OuterMargins);
					pdfFlowTableContent2.OuterMargins.Top = 0.0;
				}
				if (InnerMargins != null)
				{
					pdfFlowTableContent2.InnerMargins = new PdfFlowContentMargins(InnerMargins);
					pdfFlowTableContent2.InnerMargins.Top = 0.0;
				}
				for (int j = lastRowIndexForSplit + 1; j < tableRows.Count; j++)
				{
					pdfFlowTableContent2.Rows.Add(tableRows[j].GenerateBitmap());
				}
				result[0] = pdfFlowTableContent;
				pdfFlowTableContent.StructureElement = structureElement;
				result[1] = pdfFlowTableContent2;
				pdfFlowTableContent2.StructureElement = structureElement;
			}
			else
			{
				result[0] = this;
				result[1] = null;
			}
			return result;
		}

		internal override void ReduceDirectory()
		{
			// The header instance takes this table's background and border and is reset together
			// with the body.
			if (headerRows != null && headerRows.Rows.Count > 0)
			{
				headerRows.Background = Background;
				headerRows.Border = border;
				headerRows.ReduceDirectory();
			}
			// Resets the paging state. With lastRowIndexForSplit at -1, the next AllocateNetwork
			// starts at row 0. failedLayoutCount is not reset here.
			layoutPassCount = 0;
			firstRowIndex = 0;
			lastRowIndexForSplit = -1;
			// Seeds each row height from its row's MinHeight. These are per-row values, not the
			// table's MinRowHeight property.
			minRowHeights = new double[rows.Count];
			for (int i = 0; i < minRowHeights.Length; i++)
			{
				minRowHeights[i] = rows[i].MinHeight;
			}
			// Rows are copied into a working list, so the splits made during layout change
			// tableRows and leave the public Rows collection alone.
			tableRows = new PdfFlowTableRowCollection(this);
			for (int j = 0; j < rows.Count; j++)
			{
				tableRows.Add(rows[j]);
			}
			BuildCellMap();
		}

		internal override int AllocateNetwork(double left, double top, double width, double height, PdfVisualRectangle[] bounds, ref double usedHeight)
		{
			// Each call lays out one page-sized pass. Successive calls go on after the last row
			// placed, until the return value is 1 (all rows placed). 0 means rows remain and -1
			// means nothing fit.
			double headerHeight = 0.0;
			double availableHeight = height;
			if (headerRows != null && headerRows.Rows.Count > 0)
			{
				// The header is laid out first at the same position. Its margin copies have Bottom
				// set to 0, and after the first pass Top is also set to 0, so only the first part
				// carries the top margin. Its outer height is taken from the height left for the
				// rows.
				headerRows.ReduceDirectory();
				headerRows.OuterMargins = new PdfFlowContentMargins(OuterMargins);
				headerRows.OuterMargins.Bottom = 0.0;
				headerRows.InnerMargins = new PdfFlowContentMargins(InnerMargins);
				headerRows.InnerMargins.Bottom = 0.0;
				if (layoutPassCount > 0)
				{
					headerRows.OuterMargins.Top = 0.0;
					headerRows.InnerMargins.Top = 0.0;
				}
				headerRows.AllocateNetwork(left, top, width, height, bounds, ref usedHeight);
				availableHeight -= bounds[2].Height;
				headerHeight = bounds[2].Height;
			}
			firstRowIndex = lastRowIndexForSplit + 1;
			// For example, a width of 500 with outer margins 10 and 10 and inner margins 5 and 5
			// leaves 470 for ComputeColumnWidths.
			double outerWidth = width - (OuterMargins.Left + OuterMargins.Right);
			double innerWidth = outerWidth - (InnerMargins.Left + InnerMargins.Right);
			double tableWidth = ComputeColumnWidths(innerWidth);
			ComputeRowHeights(availableHeight);
			// The top margins count against the height only on the first pass without a header. A
			// header's measured height already includes them.
			double rowsHeight = OuterMargins.Top + InnerMargins.Top;
			if (layoutPassCount > 0 || (headerRows != null && headerRows.Rows.Count > 0))
			{
				rowsHeight = 0.0;
			}
			int rowIndex = 0;
			for (rowIndex = firstRowIndex; rowIndex < tableRows.Count; rowIndex++)
			{
				int splitRowIndex = rowIndex;
				double rowHeight = minRowHeights[rowIndex];
				if (rowsHeight + rowHeight > availableHeight)
				{
					// If the first row of this pass can't be split and there is nothing to split
					// it into, the code throws. It does so only on a later pass, or once more than
					// two attempts in a row have returned -1. Otherwise it returns -1 so the
					// caller can retry.
					if (rowIndex == firstRowIndex && (!tableRows[rowIndex].AllocateDrive || !tableRows[rowIndex].EnableRowSplit) && (layoutPassCount > 0 || failedLayoutCount > 2))
					{
						throw new PdfInvalidFlowLayoutException("Table layout cannot be performed because a row cannot be fitted in the available space.");
					}
					double remainingHeight = availableHeight - rowsHeight;
					bool rowSplit = false;
					// Splitting is tried only when the space left is more than the row's
					// MinHeight. The first part takes all the remaining height, and the second
					// part is inserted with a height of 0 plus a copy of the map row, so every
					// per-row structure stays aligned.
					if (remainingHeight > tableRows[rowIndex].MinHeight && tableRows[rowIndex].EnableRowSplit)
					{
						PdfFlowTableRow[] rowParts = OpenBookmark(tableRows[rowIndex], remainingHeight);
						if (rowParts[0] != null)
						{
							minRowHeights[rowIndex] = remainingHeight;
							DuplicateCellMapRow(rowIndex);
							InsertRowHeight(rowIndex + 1, 0.0);
							tableRows[rowIndex] = rowParts[0];
							tableRows.Insert(rowIndex + 1, rowParts[1]);
							rowsHeight = availableHeight;
							rowIndex++;
							rowSplit = true;
						}
					}
					// A spanning cell crossing this row may be split even when the row itself was
					// not. In that case SplitSpanningCells inserts a row, so rowIndex advances to
					// include the shortened row in this pass.
					bool spansSplit = SplitSpanningCells(splitRowIndex, rowSplit, remainingHeight);
					if (spansSplit && !rowSplit)
					{
						rowIndex++;
					}
					break;
				}
				rowsHeight += rowHeight;
			}
			// The header height is added only after the loop, because availableHeight already had
			// it removed.
			rowsHeight += headerHeight;
			// rowIndex stays 0 only when the very first row of a fresh layout did not fit.
			if (rowIndex == 0 && tableRows.Count > 0)
			{
				failedLayoutCount++;
				return -1;
			}
			// bounds[0] is the cell area, bounds[1] is the area inside the outer margins and
			// bounds[2] is the whole box. On the first pass the top margins move the tops down and
			// are taken back out of the heights.
			bounds[0].Left = left + OuterMargins.Left + InnerMargins.Left;
			bounds[0].Top = top;
			bounds[0].Width = tableWidth;
			bounds[0].Height = rowsHeight;
			if (layoutPassCount == 0)
			{
				bounds[0].Top += OuterMargins.Top + InnerMargins.Top;
				bounds[0].Height -= OuterMargins.Top + InnerMargins.Top;
			}
			bounds[1].Left = left + OuterMargins.Left;
			bounds[1].Top = top;
			bounds[1].Width = tableWidth + InnerMargins.Left + InnerMargins.Right;
			bounds[1].Height = rowsHeight;
			if (layoutPassCount == 0)
			{
				bounds[1].Top += OuterMargins.Top;
				bounds[1].Height -= OuterMargins.Top;
			}
			bounds[2].Left = left;
			bounds[2].Top = top;
			bounds[2].Width = tableWidth + InnerMargins.Left + InnerMargins.Right + OuterMargins.Left + OuterMargins.Right;
			bounds[2].Height = rowsHeight;
			usedHeight = rowsHeight;
			layoutPassCount++;
			failedLayoutCount = 0;
			// Records the last row placed, so the next pass starts at the row after it.
			lastRowIndexForSplit = rowIndex - 1;
			if (rowIndex < tableRows.Count)
			{
				return 0;
			}
			// Bottom margins are added only when the table ends in this pass. Each box is clamped
			// so it never exceeds the height it was given.
			bounds[1].Height += InnerMargins.Bottom;
			if (bounds[1].Height > height)
			{
				bounds[1].Height = height;
			}
			bounds[2].Height += InnerMargins.Bottom + OuterMargins.Bottom;
			if (bounds[2].Height > height)
			{
				bounds[2].Height = height;
			}
			usedHeight = bounds[2].Height;
			return 1;
		}

		internal override void ProcessActivator(PdfGraphics graphics, double left, double top, double width, double height, PdfVisualRectangle[] bounds)
		{
			// The page comes from the graphics object, so drawing expects page graphics.
			PdfPage pdfPage = (graphics as PdfPageGraphics).GenerateBitmap as PdfPage;
			OnBeforeContentDraw(pdfPage, bounds);
			// When the table has a structure element, the background is marked as an artifact so
			// it stays out of the tagged content.
			if (Background != null)
			{
				if (structureElement != null)
				{
					graphics.BeginArtifactMarkedContent();
				}
				graphics.DrawRectangle(Background, bounds[1].Left, bounds[1].Top, bounds[1].Width, bounds[1].Height);
				if (structureElement != null)
				{
					graphics.EndMarkedContent();
				}
			}
			double headerHeight = 0.0;
			if (headerRows != null && headerRows.Rows.Count > 0)
			{
				headerRows.ProcessActivator(graphics, left, top, width, height, bounds);
				// The two-argument GetContentHeight measures the header. Its margins are then
				// removed, so the body rows start right below the header cells.
				headerHeight = headerRows.GetContentHeight(width, true);
				headerHeight = headerHeight - headerRows.OuterMargins.Top - headerRows.OuterMargins.Bottom - headerRows.InnerMargins.Top - headerRows.InnerMargins.Bottom;
			}
			double cellTop = bounds[0].Top + headerHeight;
			double rowHeight = 0.0;
			PdfFlowTableCell pdfFlowTableCell = null;
			// Only the rows placed by the latest AllocateNetwork are drawn.
			for (int i = firstRowIndex; i <= lastRowIndexForSplit; i++)
			{
				double cellLeft = bounds[0].Left;
				rowHeight = minRowHeights[i];
				for (int j = 0; j < columns.Length; j++)
				{
					pdfFlowTableCell = GetCell(i, j);
					if (pdfFlowTableCell != null)
					{
						double cellWidth = columnWidths[j];
						double cellHeight = rowHeight;
						// A spanning cell is drawn across its summed width and height from
						// collectionDic instead of one column and one row.
						if (collectionDic.ContainsKey(pdfFlowTableCell))
						{
							SpanCellInfo spanInfo = collectionDic[pdfFlowTableCell];
							cellWidth = spanInfo.Width;
							cellHeight = spanInfo.Height;
						}
						// Each handler call gets a new event args object with the cell's page,
						// cell and bounds.
						if (BeforeCellDraw != null)
						{
							PdfFlowTableCellDrawEventArgs pdfFlowTableCellDrawEventArgs = new PdfFlowTableCellDrawEventArgs(pdfPage, pdfFlowTableCell);
							pdfFlowTableCellDrawEventArgs.CellBounds = new PdfVisualRectangle(cellLeft, cellTop, cellWidth, cellHeight);
							BeforeCellDraw(this, pdfFlowTableCellDrawEventArgs);
						}
						pdfFlowTableCell.ReplaceActivity(graphics, j, cellLeft, cellTop, cellWidth, cellHeight);
						if (AfterCellDraw != null)
						{
							PdfFlowTableCellDrawEventArgs pdfFlowTableCellDrawEventArgs2 = new PdfFlowTableCellDrawEventArgs(pdfPage, pdfFlowTableCell);
							pdfFlowTableCellDrawEventArgs2.CellBounds = new PdfVisualRectangle(cellLeft, cellTop, cellWidth, cellHeight);
							AfterCellDraw(this, pdfFlowTableCellDrawEventArgs2);
						}
					}
					// The x position moves past covered columns too, so later cells stay aligned
					// with their columns.
					cellLeft += columnWidths[j];
				}
				cellTop += rowHeight;
			}
			OnAfterContentDraw((graphics as PdfPageGraphics).GenerateBitmap as PdfPage, bounds);
		}

		/// <summary>
		/// Builds one byte per column for each row: 0 is a free slot, 1 is covered by a span and 2
		/// is a span's origin. Cells with a row or column span above 1 are recorded in
		/// collectionDic under their own reference.
		/// </summary>
		private void BuildCellMap()
		{
			collectionDic.Clear();
			cellMap = new List<byte[]>();
			for (int i = 0; i < rows.Count; i++)
			{
				cellMap.Add(new byte[columns.Length]);
			}
			bool overlaps = false;
			for (int i = 0; i < rows.Count; i++)
			{
				PdfFlowTableRow pdfFlowTableRow = rows[i];
				for (int j = 0; j < pdfFlowTableRow.Cells.Count; j++)
				{
					PdfFlowTableCell pdfFlowTableCell = pdfFlowTableRow.Cells[j];
					if (pdfFlowTableCell.ColSpan > 1u || pdfFlowTableCell.RowSpan > 1u)
					{
						int startColumn = -1;
						int cellIndex = -1;
						for (int k = 0; k < columns.Length; k++)
						{
							// The j-th cell goes to the j-th column not marked 1. For example, the
							// map [2,1,0] places cell index 1 in column 2.
							if (cellMap[i][k] != 1)
							{
								cellIndex++;
								if (cellIndex == j)
								{
									startColumn = k;
									break;
								}
							}
						}
						if (startColumn >= 0)
						{
							// Spans are clamped to the table. A RowSpan of 5 starting at row 8 of
							// 10 covers only rows 8 and 9.
							int endRow = Math.Min(rows.Count, i + (int)pdfFlowTableCell.RowSpan);
							int endColumn = Math.Min(columns.Length, startColumn + (int)pdfFlowTableCell.ColSpan);
							if (endRow - i > 1 || endColumn - startColumn > 1)
							{
								overlaps = false;
								// If any slot in the span's rectangle is already in use, the span
								// is not recorded and the cell is laid out as a normal single
								// cell.
								for (int l = i; l < endRow && !overlaps; l++)
								{
									for (int m = startColumn; m < endColumn && !overlaps; m++)
									{
										overlaps = (cellMap[l][m] != 0);
									}
								}
								if (!overlaps)
								{
									for (int n = i; n < endRow; n++)
									{
										for (int column = startColumn; column < endColumn; column++)
										{
											cellMap[n][column] = 1;
										}
									}
									cellMap[i][startColumn] = 2;
									SpanCellInfo spanInfo = new SpanCellInfo();
									spanInfo.Cell = pdfFlowTableCell;
									spanInfo.Row = i;
									spanInfo.Column = startColumn;
									spanInfo.RowSpan = endRow - i;
									spanInfo.ColSpan = endColumn - startColumn;
									collectionDic[pdfFlowTableCell] = spanInfo;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Non-relative columns take their Width as is. Relative columns take a percentage of
		/// tableWidth, and columns whose Width is 0 share whatever is left equally. For example,
		/// with tableWidth 400 and columns fixed 100, relative 25 and fixed 0, the widths are 100,
		/// 100 and (400-200)/1 = 200, giving 400.
		/// </summary>
		private double ComputeColumnWidths(double tableWidth)
		{
			double fixedWidth = 0.0;
			double autoColumnCount = 0.0;
			for (int i = 0; i < columns.Length; i++)
			{
				if (!columns[i].WidthIsRelativeToTable)
				{
					columnWidths[i] = columns[i].Width;
					fixedWidth += columnWidths[i];
				}
				if (columns[i].Width == 0.0)
				{
					autoColumnCount += 1.0;
				}
			}
			if (fixedWidth > tableWidth)
			{
				throw new PdfInvalidFlowLayoutException("Table layout cannot be performed because the column widths are larger than table width.");
			}
			double totalWidth = fixedWidth;
			for (int j = 0; j < columns.Length; j++)
			{
				if (columns[j].WidthIsRelativeToTable)
				{
					columnWidths[j] = tableWidth * columns[j].Width / 100.0;
					totalWidth += columnWidths[j];
				}
			}
			// A 0.1 tolerance allows for rounding when the percentages add up to 100.
			if (totalWidth - tableWidth > 0.1)
			{
				throw new PdfInvalidFlowLayoutException("Table layout cannot be performed because the column widths are larger than table width.");
			}
			if (autoColumnCount > 0.0)
			{
				double autoWidth = (tableWidth - totalWidth)/autoColumnCount;
				for (int k = 0; k < columns.Length; k++)
				{
					if (columns[k].Width == 0.0)
					{
						columnWidths[k] = autoWidth;
					}
				}
				totalWidth = tableWidth;
			}
			// The returned width is the fixed plus relative sum, plus the shared width given to
			// zero-width columns.
			return totalWidth;
		}

		/// <summary>
		/// Sets each row from firstRowIndex to the tallest height that any of its cells needs,
		/// measured by RebuildContext at the cell's spanned width. The span heights are then
		/// reconciled with the row heights.
		/// </summary>
		private void ComputeRowHeights(double availableHeight)
		{
			for (int i = firstRowIndex; i < tableRows.Count; i++)
			{
				minRowHeights[i] = tableRows[i].MinHeight;
			}
			for (int j = firstRowIndex; j < tableRows.Count; j++)
			{
				double rowHeight = minRowHeights[j];
				double cellHeight = 0.0;
				for (int k = 0; k < columns.Length; k++)
				{
					PdfFlowTableCell pdfFlowTableCell = GetCell(j, k);
					if (pdfFlowTableCell != null)
					{
						double cellWidth = 0.0;
						int endColumn = Math.Min(k + (int)pdfFlowTableCell.ColSpan, columns.Length);
						for (int l = k; l < endColumn; l++)
						{
							cellWidth += columnWidths[l];
						}
						cellHeight = pdfFlowTableCell.RebuildContext(cellWidth);
						// A spanning cell records its width and at least the sum of the row
						// heights it covers. A cell that covers more than one row does not raise
						// its own row's height and is handled in the pass below.
						if (collectionDic.ContainsKey(pdfFlowTableCell))
						{
							SpanCellInfo spanInfo = collectionDic[pdfFlowTableCell];
							spanInfo.Width = cellWidth;
							spanInfo.Height = 0.0;
							int endRow = Math.Min(j + (int)pdfFlowTableCell.RowSpan, tableRows.Count);
							for (int m = j; m < endRow; m++)
							{
								spanInfo.Height += minRowHeights[m];
							}
							if (spanInfo.Height < cellHeight)
							{
								spanInfo.Height = cellHeight;
							}
							if (spanInfo.RowSpan > 1)
							{
								cellHeight = 0.0;
							}
						}
					}
					if (cellHeight > rowHeight)
					{
						rowHeight = cellHeight;
					}
				}
				if (rowHeight > minRowHeights[j])
				{
					minRowHeights[j] = rowHeight;
				}
			}
			// If a span needs more height than its rows give, the difference goes to its last row.
			// For example, rows of 20 and 15 under a span needing 50 make the last row 30.
			double spannedHeight = 0.0;
			foreach (KeyValuePair<PdfFlowTableCell, SpanCellInfo> kvp in collectionDic)
			{
				SpanCellInfo spanInfo2 = kvp.Value;
				spannedHeight = 0.0;
				for (int n = spanInfo2.Row; n < spanInfo2.Row + spanInfo2.RowSpan; n++)
				{
					spannedHeight += minRowHeights[n];
				}
				if (spanInfo2.Height < spannedHeight)
				{
					spanInfo2.Height = spannedHeight;
				}
				else
				{
					minRowHeights[spanInfo2.Row + spanInfo2.RowSpan - 1] += spanInfo2.Height - spannedHeight;
				}
			}
		}

		/// <summary>
		/// For example, inserting 0 at index 1 into [10,20,30] gives [10,0,20,30].
		/// </summary>
		private void InsertRowHeight(int rowIndex, double height)
		{
			double[] array = new double[minRowHeights.Length + 1];
			Array.Copy(minRowHeights, 0, array, 0, rowIndex);
			Array.Copy(minRowHeights, rowIndex, array, rowIndex + 1, minRowHeights.Length - rowIndex);
			array[rowIndex] = height;
			minRowHeights = array;
		}

		/// <summary>
		/// The new row gets a copy of the span markers, so the second part of a split keeps the
		/// same covered columns.
		/// </summary>
		private void DuplicateCellMapRow(int rowIndex)
		{
			byte[] destinationArray = new byte[columns.Length];
			Array.Copy(cellMap[rowIndex], destinationArray, destinationArray.Length);
			cellMap.Insert(rowIndex + 1, destinationArray);
		}

		/// <summary>
		/// In the row after rowIndex, the first 1 of each covered run that follows a 0 or the start
		/// becomes 2, because a split span's second part begins there. For example, [1,1,0,1]
		/// becomes [2,1,0,2]. An existing 2 blocks marking until a 0 appears.
		/// </summary>
		private void MarkSpanStarts(int rowIndex)
		{
			byte[] array = cellMap[rowIndex + 1];
			bool canStart = true;
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] == 2)
				{
					canStart = false;
				}
				if (array[i] == 1)
				{
					if (canStart)
					{
						array[i] = 2;
						canStart = false;
					}
				}
				else if (array[i] == 0)
				{
					canStart = true;
				}
			}
		}

		/// <summary>
		/// Splits each span that crosses rowIndex into a first part ending at rowIndex and a second
		/// part starting in the next row. It inserts a row if none was inserted yet and rebuilds
		/// collectionDic from the result. It returns true if there was a row split or it made one.
		/// </summary>
		private bool SplitSpanningCells(int rowIndex, bool rowSplit, double availableHeight)
		{
			bool result = rowSplit;
			Dictionary<PdfFlowTableCell, SpanCellInfo> dictionary = new Dictionary<PdfFlowTableCell, SpanCellInfo>();
			List<SpanCellInfo> list = new List<SpanCellInfo>();
			foreach (KeyValuePair<PdfFlowTableCell, SpanCellInfo> keyValuePair in collectionDic)
			{
				SpanCellInfo value = keyValuePair.Value;
				if (value.Row <= rowIndex && rowIndex < value.Row + value.RowSpan)
				{
					// A span that ends on this row, without starting on it, is kept whole when the
					// row itself was not split.
					if (rowIndex == value.Row + value.RowSpan - 1 && rowIndex != value.Row && !rowSplit)
					{
						dictionary[keyValuePair.Key] = keyValuePair.Value;
						continue;
					}
					list.Add(value);
				}
				else
				{
					// When the row was split, spans below it move down one row to match the
					// inserted row.
					if (value.Row > rowIndex && rowSplit)
					{
						value.Row++;
					}
					dictionary[keyValuePair.Key] = keyValuePair.Value;
				}
			}
			// Spans are handled from left to right, so the i-th span is matched to the i-th span
			// origin in the next row.
			list.Sort(new ColumnComparer());

			for (int i = 0; i < list.Count; i++)
			{
				SpanCellInfo spanInfo = list[i];
				if (spanInfo.Row <= rowIndex && rowIndex < spanInfo.Row + spanInfo.RowSpan)
				{
					// The first part is as tall as the rows from the span's start through
					// rowIndex. That height is clipped to the space left when the row was not
					// split.
					double splitHeight = 0.0;
					for (int j = spanInfo.Row; j <= rowIndex; j++)
					{
						splitHeight += minRowHeights[j];
					}
					if (!rowSplit && splitHeight > availableHeight)
					{
						splitHeight = availableHeight;
					}
					PdfFlowTableCell[] cellParts = spanInfo.Cell.AllocateDeployment(spanInfo.Width, splitHeight);
					// If the first part is missing or has DeleteNetwork set, the span is kept
					// unchanged when there was no row split. Otherwise ChangeToolbox on the cell
					// supplies the first part.
					if (cellParts[0] == null || cellParts[0].DeleteNetwork)
					{
						if (!rowSplit)
						{
							dictionary[spanInfo.Cell] = spanInfo;
							continue;
						}
						cellParts[0] = spanInfo.Cell.ChangeToolbox();
					}
					SpanCellInfo firstPart = new SpanCellInfo();
					firstPart.Cell = cellParts[0];
					firstPart.Column = spanInfo.Column;
					firstPart.ColSpan = spanInfo.ColSpan;
					firstPart.Row = spanInfo.Row;
					firstPart.RowSpan = rowIndex - spanInfo.Row + 1;
					firstPart.Width = spanInfo.Width;
					firstPart.Height = splitHeight;
					firstPart.Cell.ColSpan = (uint)firstPart.ColSpan;
					firstPart.Cell.RowSpan = (uint)firstPart.RowSpan;
					SpanCellInfo secondPart = new SpanCellInfo();
					secondPart.Cell = cellParts[1];
					secondPart.Column = spanInfo.Column;
					secondPart.ColSpan = spanInfo.ColSpan;
					secondPart.Row = rowIndex + 1;
					secondPart.RowSpan = spanInfo.RowSpan - firstPart.RowSpan;
					// The second part covers one more row when a split row was inserted, and
					// always covers at least one row.
					if (rowSplit || secondPart.RowSpan == 0)
					{
						secondPart.RowSpan++;
					}
					secondPart.Width = spanInfo.Width;
					secondPart.Height = spanInfo.Height - splitHeight;
					secondPart.Cell.ColSpan = (uint)secondPart.ColSpan;
					secondPart.Cell.RowSpan = (uint)secondPart.RowSpan;
					dictionary[cellParts[0]] = firstPart;
					dictionary[cellParts[1]] = secondPart;
					// When the row was not split yet, the current row is cut to splitHeight. A new
					// row is inserted that holds the row's other cells, but not the spanning cell.
					if (!rowSplit && !result)
					{
						result = true;
						minRowHeights[rowIndex] = splitHeight;
						DuplicateCellMapRow(rowIndex);
						InsertRowHeight(rowIndex + 1, 0.0);
						tableRows.Insert(rowIndex + 1, new PdfFlowTableRow());
						for (int k = 0; k < tableRows[rowIndex].Cells.Count; k++)
						{
							if (tableRows[rowIndex].Cells[k] != spanInfo.Cell)
							{
								tableRows[rowIndex + 1].Cells.Add(tableRows[rowIndex].Cells[k]);
							}
						}
					}
					MarkSpanStarts(rowIndex);
					byte[] nextRowMap = cellMap[rowIndex + 1];
					int cellIndex = -1;
					int spanStartCount = 0;
					// Finds the slot of the i-th span origin among the next row's cells, where 0
					// and 2 entries each take a slot. It pads with nulls if the cell list is too
					// short, then inserts the second part.
					for (int k = 0; k < nextRowMap.Length; k++)
					{
						if (nextRowMap[k] == 2)
						{
							cellIndex++;
							spanStartCount++;
							if (i == spanStartCount - 1)
							{
								while (cellIndex > tableRows[rowIndex + 1].Cells.Count)
								{
									tableRows[rowIndex + 1].Cells.Add(null);
								}
								tableRows[rowIndex + 1].Cells.Insert(cellIndex, secondPart.Cell);
							}
						}
						if (nextRowMap[k] == 0)
						{
							cellIndex++;
						}
					}
					if (spanInfo.Row == rowIndex)
					{
						int index = tableRows[rowIndex].Cells.IndexOf(spanInfo.Cell);
						tableRows[rowIndex].Cells[index] = firstPart.Cell;
					}
					else
					{
						// A span that started on an earlier row has that row replaced by its
						// GenerateBitmap result before the first part is set in it.
						PdfFlowTableRow pdfFlowTableRow = tableRows[spanInfo.Row].GenerateBitmap();
						int index2 = tableRows[spanInfo.Row].Cells.IndexOf(spanInfo.Cell);
						tableRows[spanInfo.Row] = pdfFlowTableRow;
						pdfFlowTableRow.Cells[index2] = firstPart.Cell;
					}
				}
			}
			collectionDic = dictionary;
			return result;
		}

		/// <summary>
		/// Positions inside a span return the span's cell at its origin and null elsewhere. Other
		/// positions count the non-covered map entries, so with [2,1,0] column 2 gives cell index
		/// 1.
		/// </summary>
		private PdfFlowTableCell GetCell(int rowIndex, int columnIndex)
		{
			foreach (KeyValuePair<PdfFlowTableCell, SpanCellInfo> kvp in collectionDic)
			{
				if (rowIndex >= kvp.Value.Row && rowIndex < kvp.Value.Row + kvp.Value.RowSpan && columnIndex >= kvp.Value.Column && columnIndex < kvp.Value.Column + kvp.Value.ColSpan)
				{
					if (rowIndex == kvp.Value.Row && columnIndex == kvp.Value.Column)
					{
						return kvp.Key;
					}
					return null;
				}
			}
			if (rowIndex >= tableRows.Count || columnIndex >= columns.Length)
			{
				return null;
			}
			int cellIndex = -1;
			for (int i = 0; i <= columnIndex; i++)
			{
				if (cellMap[rowIndex][i] != 1)
				{
					cellIndex++;
				}
			}
			PdfFlowTableCell result = null;
			if (cellIndex >= 0 && cellIndex < tableRows[rowIndex].Cells.Count)
			{
				result = tableRows[rowIndex].Cells[cellIndex];
			}
			return result;
		}

		/// <summary>
		/// columnIndex counts non-covered map entries, not column positions. For example, with the
		/// map [2,1,0] and cell index 1, the loop stops at column 2 but returns 1. It returns -1
		/// when the row has too few non-covered entries.
		/// </summary>
		internal int SortOutline(PdfFlowTableCell pdfFlowTableCell)
		{
			int columnIndex = -1;
			int rowIndex = tableRows.IndexOf(pdfFlowTableCell.Row);
			int cellIndex = pdfFlowTableCell.Row.Cells.IndexOf(pdfFlowTableCell);
			for (int i = 0; i < columns.Length; i++)
			{
				if (cellMap[rowIndex][i] == 2 || cellMap[rowIndex][i] == 0)
				{
					columnIndex++;
				}
				if (columnIndex == cellIndex)
				{
					break;
				}
			}
			if (columnIndex != cellIndex)
			{
				columnIndex = -1;
			}
			return columnIndex;
		}

		/// <summary>
		/// Splits a row at the given height into two new rows with the same background. Each normal
		/// cell is split with AllocateDeployment. A spanning cell stays whole in the first row and
		/// is left out of the second row, because SplitSpanningCells handles it.
		/// </summary>
		internal PdfFlowTableRow[] OpenBookmark(PdfFlowTableRow pdfFlowTableRow, double height)
		{
			PdfFlowTableRow pdfFlowTableRow2 = new PdfFlowTableRow();
			PdfFlowTableRow pdfFlowTableRow3 = new PdfFlowTableRow();
			pdfFlowTableRow2.Background = pdfFlowTableRow3.Background = pdfFlowTableRow.Background;
			int rowIndex = pdfFlowTableRow.Table.tableRows.IndexOf(pdfFlowTableRow);
			bool hasContent = false;
			PdfFlowTableCell[] cellParts = null;
			for (int i = 0; i < columns.Length; i++)
			{
				PdfFlowTableCell pdfFlowTableCell = GetCell(rowIndex, i);
				if (pdfFlowTableCell != null)
				{
					SpanCellInfo spanInfo = null;
					double cellWidth = columnWidths[i];
					if (collectionDic.ContainsKey(pdfFlowTableCell))
					{
						spanInfo = collectionDic[pdfFlowTableCell];
						cellWidth = spanInfo.Width;
					}
					int index = tableRows[rowIndex].Cells.IndexOf(pdfFlowTableCell);
					if (pdfFlowTableRow.Cells[index] != null && spanInfo == null)
					{
						cellParts = pdfFlowTableRow.Cells[index].AllocateDeployment(cellWidth, height);
					}
					else
					{
						cellParts = new PdfFlowTableCell[2];
					}
					// The bottom border of the first part and the top border of the second part
					// are removed, so no line is drawn at the split edge.
					if (cellParts[0] != null && cellParts[0].Borders != null && cellParts[0].Borders.Bottom != null)
					{
						cellParts[0].Borders.Bottom = null;
						cellParts[0].Borders.OpenStream = false;
					}
					if (cellParts[1] != null && cellParts[1].Borders != null && cellParts[1].Borders.Top != null)
					{
						cellParts[1].Borders.Top = null;
						cellParts[1].Borders.ListAspect = false;
					}
					if (cellParts[0] != null)
					{
						hasContent = hasContent || !cellParts[0].DeleteNetwork;
					}
					if (spanInfo != null)
					{
						cellParts[0] = spanInfo.Cell;
					}
					pdfFlowTableRow2.Cells.Add(cellParts[0]);
					if (spanInfo == null)
					{
						pdfFlowTableRow3.Cells.Add(cellParts[1]);
					}
				}
			}
			PdfFlowTableRow[] result = new PdfFlowTableRow[2];
			// The split counts only if some first part has DeleteNetwork unset. Otherwise it
			// returns (null, original row) and points the cells' Row back at the original row.
			if (hasContent)
			{
				result[0] = pdfFlowTableRow2;
				result[1] = pdfFlowTableRow3;
			}
			else
			{
				result[0] = null;
				result[1] = pdfFlowTableRow;
				for (int j = 0; j < pdfFlowTableRow.Cells.Count; j++)
				{
					if (pdfFlowTableRow.Cells[j] != null)
					{
						pdfFlowTableRow.Cells[j].Row = pdfFlowTableRow;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Creates the table's structure element once and adds it to the parent again on each call.
		/// Each non-null cell in the header rows gets a new "TH" element under its row, and each
		/// one in the body rows gets a new "TD" element.
		/// </summary>
		internal override void ReduceNode(PdfStructureElement parent)
		{
			if (structureElement == null)
			{
				structureElement = new PdfStructureElement("Table");
			}
			parent.AppendChild(structureElement);
			for (int i = 0; i < headerRows.Rows.Count; i++)
			{
				headerRows.Rows[i].CopyMenuItem(structureElement);
				for (int j = 0; j < headerRows.Rows[i].Cells.Count; j++)
				{
					if (headerRows.Rows[i].Cells[j] != null)
					{
						headerRows.Rows[i].Cells[j].UpdateCondition(headerRows.Rows[i].StructureElement, new PdfStructureElement("TH"));
					}
				}
			}
			for (int i = 0; i < rows.Count; i++)
			{
				rows[i].CopyMenuItem(structureElement);
				for (int j = 0; j < rows[i].Cells.Count; j++)
				{
					if (rows[i].Cells[j] != null)
					{
						rows[i].Cells[j].UpdateCondition(rows[i].StructureElement, new PdfStructureElement("TD"));
					}
				}
			}
		}

		private PdfFlowTableColumn[] columns;

		private PdfFlowTableRowCollection rows;

		private double[] columnWidths;

		/// <summary>
		/// Holds the 0/1/2 span codes from BuildCellMap, one entry per tableRows row, and grows
		/// with it when a row is split.
		/// </summary>
		private List<byte[]> cellMap;

		/// <summary>
		/// Starts as the rows' MinHeight values. After ComputeRowHeights it holds the heights the
		/// rows are drawn at. It stays aligned with tableRows.
		/// </summary>
		private double[] minRowHeights;

		/// <summary>
		/// Maps each spanning cell to its span info. Cells that are not listed here occupy a single
		/// slot.
		/// </summary>
		private Dictionary<PdfFlowTableCell, SpanCellInfo> collectionDic;

		/// <summary>
		/// Set by the public constructors only, and null in the header instance itself.
		/// </summary>
		private PdfFlowTableContent headerRows;

		private PdfFlowTableRowCollection tableRows;

		private double minRowHeight;

		private PdfFlowTableCell defaultContent;

		private PdfPen border;

		/// <summary>
		/// Counts the passes that placed rows since the last ReduceDirectory. Zero means the first
		/// part is being laid out.
		/// </summary>
		private int layoutPassCount;

		private int firstRowIndex;

		/// <summary>
		/// Counts the attempts in a row that returned -1. It is reset only by a pass that places
		/// rows.
		/// </summary>
		private int failedLayoutCount;

		private int lastRowIndexForSplit;

		/// <summary>
		/// A reference type, so changes made through collectionDic, such as a new Height or a
		/// shifted Row, update the stored entry in place. Row and Column are the origin, and
		/// RowSpan and ColSpan are already clamped.
		/// </summary>
		private class SpanCellInfo
		{
			public SpanCellInfo()
			{
			}

			internal PdfFlowTableCell Cell;

			internal int Row;

			internal int Column;

			internal int RowSpan;

			internal int ColSpan;

			internal double Width;

			internal double Height;
		}

		/// <summary>
		/// Orders spans by start column only and treats equal columns as the same.
		/// </summary>
		private class ColumnComparer : IComparer<SpanCellInfo>
		{
			public ColumnComparer()
			{
			}

			public int Compare(SpanCellInfo x, SpanCellInfo y)
			{
				if (x.Column < y.Column)
				{
					return -1;
				}
				if (x.Column > y.Column)
				{
					return 1;
				}
				return 0;
			}
		}
	}
}
