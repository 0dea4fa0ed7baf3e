using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;
using global::System.Collections.Generic;

namespace Mivoza.Pdf.FlowDocument
{
	/// <summary>
	/// Represents a form XObject flow table cell.
	/// </summary>
	public class PdfFlowTableFormXObjectCell : PdfFlowTableCell
	{
		/// <summary>
		/// Picture shown by this cell; may be null, in which case only background and borders are
		/// drawn.
		/// </summary>
		private PdfFormXObject _content;

		/// <summary>
		/// Requested drawing width in points; 0 means not set, and the drawn width is derived from
		/// the column and aspect ratio.
		/// </summary>
		private double _formXObjectWidth;

		private double _formXObjectHeight;

		/// <summary>
		/// Drawn size computed by CalculateFormXObjectDimensions; only valid for the width held in
		/// _widthForFormXObjectDimensionsCaching.
		/// </summary>
		private PdfSize _formXObjectDimensionsCache;

		/// <summary>
		/// Cells width the cached size was computed for; it starts at 0, so a call with width 0 on
		/// a fresh cell finds the cache already "valid" and leaves it empty.
		/// </summary>
		private double _widthForFormXObjectDimensionsCaching;

		/// <summary>
		/// Creates new flow table form XObject cell.
		/// </summary>
		public PdfFlowTableFormXObjectCell()
			: this((PdfFormXObject)null)
		{
		}

		/// <summary>
		/// Creates new flow table form XObject cell.
		/// </summary>
		/// <param name="content">
		/// A PdfFormXObject that specifies content of this flow table form XObject cell.
		/// </param>
		public PdfFlowTableFormXObjectCell(PdfFormXObject content)
		{
			this._content = content;
			// Empty size, so an unset cell measures and draws as zero by zero until dimensions are
			// calculated.
			this._formXObjectDimensionsCache = new PdfSize();
		}

		/// <summary>
		/// Creates new instance of PdfFlowTableFormXObjectCell based on
		/// the specified PdfFlowTableFormXObjectCell.
		/// </summary>
		/// <param name="source">
		/// Source PdfFlowTableFormXObjectCell.
		/// </param>
		public PdfFlowTableFormXObjectCell(PdfFlowTableFormXObjectCell source)
		{
			this._content = source._content;
			// Requested sizes are copied but the computed cache is not, so the copy recalculates
			// its size on first measurement.
			this._formXObjectWidth = source._formXObjectWidth;
			this._formXObjectHeight = source._formXObjectHeight;
			this.Background = source.Background;
			this.InnerMargins = new PdfFlowContentMargins(source.InnerMargins);

			if (source.Borders != null)
			{
				this.Borders = new PdfFlowContentBorders(source.Borders);
				this.PrintVector = source.PrintVector;
			}

			this.HorizontalAlign = source.HorizontalAlign;
			// Copies always start with these two flags cleared instead of taking the source
			// values.
			this.SaveQueue = false;
			this.VerticalAlign = source.VerticalAlign;
			this.DisposeDatabase = false;
			// Fresh cache for the copy, paired with the zero caching width it starts with.
			this._formXObjectDimensionsCache = new PdfSize();
			this.ColSpan = source.ColSpan;
			this.RowSpan = source.RowSpan;
		}
		/// <summary>
		/// Gets a value indicating whether this flow table cell change page resources.
		/// </summary>
		/// <value>
		/// true if this flow table cell change page resources, otherwise false;
		/// </value>
		internal override bool ChangeResource => false;

		/// <summary>
		/// Gets or sets a form XObject that specifies content
		/// of this flow table form XObject cell.
		/// </summary>
		public PdfFormXObject Content
		{
			get { return this._content; }
			set { this._content = value; }
		}

		/// <summary>
		/// Gets or sets the width to use when presenting form XObject in this cell in points.
		/// </summary>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// The value specified for a set operation is less then 0.
		/// </exception>
		public double FormXObjectWidth
		{
			get { return this._formXObjectWidth; }
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("FormXObjectWidth");
				}
				this._formXObjectWidth = value;
			}
		}

		/// <summary>
		/// Gets or sets the height to use when presenting form XObject in this cell in points.
		/// </summary>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// The value specified for a set operation is less then 0.
		/// </exception>
		public double FormXObjectHeight
		{
			get { return this._formXObjectHeight; }
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("FormXObjectHeight");
				}
				this._formXObjectHeight = value;
			}
		}

		/// <summary>
		/// Calculate cell dimensions.
		/// </summary>
		/// <param name="cellsWidth">
		/// Width of this and all other cell in the row.
		/// </param>
		/// <param name="leftBorderWidth">
		/// A double representing left border width of this cell.
		/// </param>
		/// <param name="rightBorderWidth">
		/// A double representing right border width of this cell.
		/// </param>
		private void CalculateFormXObjectDimensions(double cellsWidth, double leftBorderWidth, double rightBorderWidth)
		{
			// Recalculates only when the width changes; changing FormXObjectWidth,
			// FormXObjectHeight or Content alone does not refresh the cached size.
			if (cellsWidth != this._widthForFormXObjectDimensionsCaching)
			{
				this._widthForFormXObjectDimensionsCaching = cellsWidth;

				// set size if both width and height are set
				double useWidth =
					cellsWidth - this.InnerMargins.Left - this.InnerMargins.Right - leftBorderWidth - rightBorderWidth;

				// Both sizes given: width is capped to the free space but height is kept as is, so
				// the aspect ratio can change.
				if (this._formXObjectWidth > 0 && this._formXObjectHeight > 0)
				{
					this._formXObjectDimensionsCache = new PdfSize(
						(this._formXObjectWidth > useWidth) ? useWidth : this._formXObjectWidth,
						this._formXObjectHeight);
					return;
				}

				// With no content and fewer than two sizes set, the previous cached size is left
				// in place.
				if (this._content != null)
				{
					// Width over height of the drawing; a zero content height makes this infinite
					// and the derived heights zero.
					double formXObjectRatio = this._content.Width / this._content.Height;

					// if width is set
					if (this._formXObjectWidth > 0)
					{
						// Width given: cap it to the free space and derive height from the ratio.
						// Example: width 300 in 188 free, ratio 2 gives 188 by 94.
						this._formXObjectDimensionsCache = new PdfSize(
							(this._formXObjectWidth > useWidth) ? useWidth : this._formXObjectWidth, 0);
						this._formXObjectDimensionsCache.Height = this._formXObjectDimensionsCache.Width / formXObjectRatio;
						return;
					}

					// if height is set
					if (this._formXObjectHeight > 0)
					{
						// Height given: derive width from the ratio, then shrink both if the width
						// does not fit. Example: height 100, ratio 3 gives 300; in 188 free it
						// becomes 188 by about 62.7.
						this._formXObjectDimensionsCache =
							new PdfSize(this._formXObjectHeight * formXObjectRatio, this._formXObjectHeight);
						if (this._formXObjectDimensionsCache.Width > useWidth)
						{
							this._formXObjectDimensionsCache.Width = useWidth;
							this._formXObjectDimensionsCache.Height = this._formXObjectDimensionsCache.Width / formXObjectRatio;
							return;
						}
					}
					else
					{
						// use available width
						this._formXObjectDimensionsCache = new PdfSize(useWidth, useWidth / formXObjectRatio);
					}
				}
			}
		}

		/// <summary>
		/// Returns a PdfFlowTableFormXObjectCell which represents copy of this PdfFlowTableFormXObjectCell.
		/// </summary>
		/// <returns>
		/// PdfFlowTableFormXObjectCell returned is detached from any Cells collection
		/// this cell may be currently part of.
		/// </returns>
		internal override PdfFlowTableCell ResolveAssembly()
		{
			// Copy constructor gives the same content, sizes, margins, borders and spans.
			return new PdfFlowTableFormXObjectCell(this);
		}

		internal override PdfFlowTableCell ChangeToolbox()
		{
			// Copy of this cell with its content dropped, keeping layout and border settings.
			var cell = this.ResolveAssembly() as PdfFlowTableFormXObjectCell;
			if (cell != null)
			{
				cell._content = null;
				return cell;
			}

			return null;
		}

		/// <summary>
		/// Calculates and gets height of the cell for the specified width.
		/// </summary>
		/// <param name="cellsWidth">
		/// Width of this and all other cell in the row.
		/// </param>
		/// <returns></returns>
		internal override double RebuildContext(double cellsWidth)
		{
			// Height is cached per cells width; asking again with the same width returns the
			// stored value without rechecking borders or content.
			if (this.widthForCellHeight != cellsWidth)
			{
				this.widthForCellHeight = cellsWidth;

				// force recalculate
				this.cellHeight = 0;

				PdfPen topBorderPen = this.GenerateMemory();
				// Only half of each pen width counts inside the cell, since the stroke is centred
				// on the cell edge.
				double topBorderWidth = topBorderPen != null ? topBorderPen.Width / 2 : 0;

				PdfPen rightBorderPen = this.RegisterMemory();
				double rightBorderWidth = rightBorderPen != null ? rightBorderPen.Width / 2 : 0;

				PdfPen bottomBorderPen = this.EditComponent();
				double bottomBorderWidth = bottomBorderPen != null ? bottomBorderPen.Width / 2 : 0;

				PdfPen leftBorderPen = this.DisconnectEmulator();
				double leftBorderWidth = leftBorderPen != null ? leftBorderPen.Width / 2 : 0;

				// Must run before the height sum below, which reads the cache it fills.
				this.CalculateFormXObjectDimensions(cellsWidth, leftBorderWidth, rightBorderWidth);

				// Example: drawing 94 high, margins 5 and 5, half borders 0.5 and 0.5 gives 105.
				this.cellHeight = this._formXObjectDimensionsCache.Height +
					this.InnerMargins.Top + this.InnerMargins.Bottom +
					topBorderWidth + bottomBorderWidth;
			}

			return this.cellHeight;
		}

		/// <summary>
		/// The drawing is not cut; the whole picture goes to whichever part gets it, and the other
		/// part keeps only layout.
		/// </summary>
		internal override PdfFlowTableCell[] AllocateDeployment(double cellsWidth, double availableHeight)
		{
			PdfFlowTableFormXObjectCell cellPart1 = null;
			PdfFlowTableFormXObjectCell cellPart2 = this;
			// Measures first so the choice below uses the height for this exact width.
			double calculatedHeight = this.RebuildContext(cellsWidth);

			// Fits in the space left: first part holds the drawing; second part is an empty
			// continuation with no top margin.
			if (calculatedHeight < availableHeight)
			{
				cellPart1 = new PdfFlowTableFormXObjectCell(this);
				cellPart1.InnerMargins.Bottom = 0;
				cellPart1.ColSpan = this.ColSpan;
				cellPart1.RowSpan = this.RowSpan;
				cellPart2 = new PdfFlowTableFormXObjectCell(this);
				cellPart2._content = null;
				cellPart2.InnerMargins.Top = 0;
				cellPart2.ColSpan = this.ColSpan;
				cellPart2.RowSpan = this.RowSpan;
				cellPart2.DeleteNetwork = true;
			}
			else
			{
				cellPart1 = new PdfFlowTableFormXObjectCell(this);
				cellPart1._content = null;
				cellPart1.InnerMargins.Bottom = 0;
				cellPart1.ColSpan = this.ColSpan;
				cellPart1.RowSpan = this.RowSpan;
				cellPart1.DeleteNetwork = true;
				cellPart2 = new PdfFlowTableFormXObjectCell(this);
				cellPart2.InnerMargins.Top = 0;
				cellPart2.ColSpan = this.ColSpan;
				cellPart2.RowSpan = this.RowSpan;
			}

			if (cellPart1 != null)
			{
				// Both parts share the source structure element so the split cell stays one
				// element in the tagged tree.
				cellPart1.StructureElement = this.structureElement;
			}

			if (cellPart2 != null)
			{
				cellPart2.StructureElement = this.structureElement;
			}

			return new PdfFlowTableCell[] { cellPart1, cellPart2 };
		}

		internal override void ReplaceActivity(
			PdfGraphics graphics,
			int rowSpan,
			double rowBounds,
			double positionY,
			double bounds,
			double height)
		{
			// Background and cell frame go down before borders and content so they sit beneath
			// them.
			this.DeleteMethod(graphics, rowSpan, rowBounds, positionY, bounds, height);

			PdfPen topBorderPen = this.GenerateMemory();
			double topBorderWidth = topBorderPen != null ? topBorderPen.Width / 2 : 0;

			PdfPen rightBorderPen = this.RegisterMemory();
			double rightBorderWidth = rightBorderPen != null ? rightBorderPen.Width / 2 : 0;

			PdfPen bottomBorderPen = this.EditComponent();
			double bottomBorderWidth = bottomBorderPen != null ? bottomBorderPen.Width / 2 : 0;

			PdfPen leftBorderPen = this.DisconnectEmulator();
			double leftBorderWidth = leftBorderPen != null ? leftBorderPen.Width / 2 : 0;

			this.OrderPackage(graphics, topBorderPen, rightBorderPen, bottomBorderPen, leftBorderPen,
				rowBounds, positionY, bounds, height);

			if (this._content != null)
			{

				// Default near alignment: start at the top left inside margin and half border.
				double useX = rowBounds + this.InnerMargins.Left + leftBorderWidth;
				double useY = positionY + this.InnerMargins.Top + topBorderWidth;

				switch (this.AllocateNetwork(rowSpan))
				{
					case PdfGraphicAlign.Center:
						// Centring uses the full bounds and ignores margins and borders.
						useX = rowBounds + bounds / 2 - this._formXObjectDimensionsCache.Width / 2;
						break;
					case PdfGraphicAlign.Far:
						useX = rowBounds + bounds - this.InnerMargins.Right - rightBorderWidth - this._formXObjectDimensionsCache.Width;
						break;
					default:
						break;
				}

				switch (this.ProcessActivator(rowSpan))
				{
					case PdfGraphicAlign.Center:
						// Centring uses the full height and ignores margins and borders.
						useY = positionY + height / 2 - this._formXObjectDimensionsCache.Height / 2;
						break;
					case PdfGraphicAlign.Far:
						useY = positionY + height - this.InnerMargins.Bottom - bottomBorderWidth - this._formXObjectDimensionsCache.Height;
						break;
					default:
						break;
				}

				PdfStructureElement xObjfStructureElement = null;
				// Tagging only happens when this cell has a structure element.
				if (this.structureElement != null)
				{
					// A content's own structure element is reused and no marked content sequence
					// is opened for it here.
					if (this._content.StructureElement != null)
					{
						xObjfStructureElement = this._content.StructureElement;
					}
					else
					{
						xObjfStructureElement = new PdfStructureElement("Figure")
						{
							ActualText = "Form XObject",
							AlternateDescription = "Form XObject"
						};
						// Opens a marked content sequence that is closed after the drawing below,
						// only on this branch.
						graphics.BeginStructureElement(xObjfStructureElement);
					}

					this.structureElement.AppendChild(xObjfStructureElement);
				}

				graphics.DrawFormXObject(this._content,
					useX, useY,
					this._formXObjectDimensionsCache.Width, this._formXObjectDimensionsCache.Height
					);

				if (xObjfStructureElement != null)
				{
					// The bounding box attribute is added only when drawing onto a page, since the
					// conversion to standard coordinates needs the page.
					var page = graphics.GenerateBitmap as PdfPage;
					if (page != null)
					{
						PdfStandardRectangle xObjBBox = page.ConvertVisualRectangleToStandardRectangle(
							new PdfVisualRectangle(useX, useY, this._formXObjectDimensionsCache.Width,
								this._formXObjectDimensionsCache.Height));
						var structureElementAttributes = new PdfStructureElementAttribute();
						structureElementAttributes.CosDictionary[PdfNames.BBox] = xObjBBox.COSObject;
						if (xObjfStructureElement.Attributes == null)
						{
							xObjfStructureElement.Attributes = new PdfStructureElementAttributeCollection();
						}

						xObjfStructureElement.Attributes.Add(structureElementAttributes);
					}

					// Closes only the sequence opened above, keeping Begin and End calls balanced.
					if (this._content.StructureElement == null)
					{
						graphics.EndStructureElement();
					}
				}
			}
		}
	}
}
