using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;
using global::System.Collections.Generic;

namespace Mivoza.Pdf.FlowDocument
{
	/// <summary>
	/// Represents an image flow table cell.
	/// </summary>
	public class PdfFlowTableImageCell : PdfFlowTableCell
	{
		/// <summary>
		/// Image shown by this cell; may be null, in which case only background and borders are
		/// drawn.
		/// </summary>
		private PdfImage _content;

		/// <summary>
		/// Requested image width in points; 0 means not set, and the drawn width is derived from
		/// the column and aspect ratio.
		/// </summary>
		private double _imageWidth;

		private double _imageHeight;

		/// <summary>
		/// Drawn size computed by CalculateImageDimensions; only valid for the width held in
		/// _widthForImageDimensionsCaching.
		/// </summary>
		private PdfSize _imageDimensionsCache;

		/// <summary>
		/// Cells width the cached size was computed for; starts at 0, so width 0 on a fresh cell
		/// skips calculation.
		/// </summary>
		private double _widthForImageDimensionsCaching;

		/// <summary>
		/// Creates new flow table image cell.
		/// </summary>
		public PdfFlowTableImageCell()
			: this((PdfImage)null)
		{
		}

		/// <summary>
		/// Creates new flow table image cell.
		/// </summary>
		/// <param name="content">
		/// A PdfImage that specifies content of this flow table image cell.
		/// </param>
		public PdfFlowTableImageCell(PdfImage content)
		{
			this._content = content;
			this._imageDimensionsCache = new PdfSize();
		}

		/// <summary>
		/// Creates new instance of PdfFlowTableImageCell based on
		/// the specified PdfFlowTableImageCell.
		/// </summary>
		/// <param name="source">
		/// Source PdfFlowTableImageCell.
		/// </param>
		public PdfFlowTableImageCell(PdfFlowTableImageCell source)
		{
			this._content = source._content;
			this._imageWidth = source.ImageWidth;
			this._imageHeight = source._imageHeight;
			this.Background = source.Background;
			this.InnerMargins = new PdfFlowContentMargins(source.InnerMargins);

			if (source.Borders != null)
			{
				this.Borders = new PdfFlowContentBorders(source.Borders);
				this.PrintVector = source.PrintVector;
			}

			this.HorizontalAlign = source.HorizontalAlign;
			this.SaveQueue = false;
			this.VerticalAlign = source.VerticalAlign;
			this.DisposeDatabase = false;
			// Unlike the requested sizes, the computed size is copied too, while the caching width
			// is not, so the copy recalculates on first measurement.
			this._imageDimensionsCache = new PdfSize(source._imageDimensionsCache.Width, source._imageDimensionsCache.Height);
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
		/// Gets or sets a PdfImage that specifies content of this flow table image cell.
		/// </summary>
		public PdfImage Content
		{
			get { return this._content; }
			set { this._content = value; }
		}

		/// <summary>
		/// Gets or sets the width to use when presenting images in this cell in points.
		/// </summary>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// The value specified for a set operation is less then 0.
		/// </exception>
		public double ImageWidth
		{
			get { return this._imageWidth; }
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("ImageWidth");
				}
				this._imageWidth = value;
			}
		}

		/// <summary>
		/// Gets or sets the height to use when presenting images in this cell in points.
		/// </summary>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// The value specified for a set operation is less then 0.
		/// </exception>
		public double ImageHeight
		{
			get { return this._imageHeight; }
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("ImageHeight");
				}
				this._imageHeight = value;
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
		private void CalculateImageDimensions(double cellsWidth, double leftBorderWidth, double rightBorderWidth)
		{
			// Recalculates only when the width changes; changing ImageWidth, ImageHeight or
			// Content alone does not refresh the cached size.
			if (cellsWidth != this._widthForImageDimensionsCaching)
			{
				this._widthForImageDimensionsCaching = cellsWidth;

				// set size if both width and height are set
				double useWidth = cellsWidth - this.InnerMargins.Left - this.InnerMargins.Right - leftBorderWidth - rightBorderWidth;

				// Both sizes given: width is capped but height is kept, so the aspect ratio can
				// change.
				if (this._imageWidth > 0 && this._imageHeight > 0)
				{
					this._imageDimensionsCache = new PdfSize((this._imageWidth > useWidth) ? useWidth : this._imageWidth, this._imageHeight);
					return;
				}

				// With no content and fewer than two sizes set, the previous cached size stays.
				if (this._content != null)
				{
					// Casts to double so the ratio is not an integer division; zero height makes
					// it infinite.
					double imageRatio = (double)this._content.Width / (double)this._content.Height;

					// if width is set
					if (this._imageWidth > 0)
					{
						// Width given: cap to free space and derive height. Example: 300 wide in
						// 188 free, ratio 1.5 gives 188 by about 125.3.
						this._imageDimensionsCache = new PdfSize((this._imageWidth > useWidth) ? useWidth : this._imageWidth, 0);
						this._imageDimensionsCache.Height = this._imageDimensionsCache.Width / imageRatio;
						return;
					}

					// if height is set
					if (this._imageHeight > 0)
					{
						// Height given: derive width, then shrink both if it overflows. Example:
						// height 100, ratio 3 gives 300, reduced to 188 by about 62.7.
						this._imageDimensionsCache = new PdfSize(this._imageHeight * imageRatio, this._imageHeight);
						if (this._imageDimensionsCache.Width > useWidth)
						{
							this._imageDimensionsCache.Width = useWidth;
							this._imageDimensionsCache.Height = this._imageDimensionsCache.Width / imageRatio;
							return;
						}
					}
					else
					{
						// use available width
						this._imageDimensionsCache = new PdfSize(useWidth, useWidth / imageRatio);
					}
				}
			}
		}

		/// <summary>
		/// Returns a PdfFlowTableImageCell which represents copy of this PdfFlowTableImageCell.
		/// </summary>
		/// <returns>
		/// PdfFlowTableImageCell returned is detached from any Cells collection
		/// this cell may be currently part of.
		/// </returns>
		internal override PdfFlowTableCell ResolveAssembly()
		{
			return new PdfFlowTableImageCell(this);
		}

		/// <summary>
		/// Copy of this cell with its image dropped, keeping layout and border settings.
		/// </summary>
		internal override PdfFlowTableCell ChangeToolbox()
		{
			var cell = this.ResolveAssembly() as PdfFlowTableImageCell;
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
			// Height is cached per cells width; the same width returns the stored value.
			if (this.widthForCellHeight != cellsWidth)
			{
				this.widthForCellHeight = cellsWidth;

				// force recalculate
				this.cellHeight = 0;

				PdfPen topBorderPen = this.GenerateMemory();
				// Only half of each pen width counts inside the cell, since the stroke is centred
				// on the edge.
				double topBorderWidth = topBorderPen != null ? topBorderPen.Width / 2 : 0;

				PdfPen rightBorderPen = this.RegisterMemory();
				double rightBorderWidth = rightBorderPen != null ? rightBorderPen.Width / 2 : 0;

				PdfPen bottomBorderPen = this.EditComponent();
				double bottomBorderWidth = bottomBorderPen != null ? bottomBorderPen.Width / 2 : 0;

				PdfPen leftBorderPen = this.DisconnectEmulator();
				double leftBorderWidth = leftBorderPen != null ? leftBorderPen.Width / 2 : 0;

				// Must run before the height sum below, which reads the cache it fills.
				this.CalculateImageDimensions(cellsWidth, leftBorderWidth, rightBorderWidth);

				this.cellHeight = this._imageDimensionsCache.Height +
					this.InnerMargins.Top + this.InnerMargins.Bottom +
					topBorderWidth + bottomBorderWidth;
			}

			return this.cellHeight;
		}

		/// <summary>
		/// The image is never cut; the whole image goes to one part and the other part keeps only
		/// layout.
		/// </summary>
		internal override PdfFlowTableCell[] AllocateDeployment(double cellsWidth, double availableHeight)
		{

			PdfFlowTableImageCell cellPart1 = null;
			PdfFlowTableImageCell cellPart2 = this;
			double calculatedHeight = this.RebuildContext(cellsWidth);

			// Fits: first part draws the image; second part is an empty continuation with no top
			// margin.
			if (calculatedHeight < availableHeight)
			{
				cellPart1 = new PdfFlowTableImageCell(this);
				cellPart1.InnerMargins.Bottom = 0;
				cellPart1.ColSpan = this.ColSpan;
				cellPart1.RowSpan = this.RowSpan;
				cellPart2 = new PdfFlowTableImageCell(this);
				cellPart2._content = null;
				cellPart2.InnerMargins.Top = 0;
				cellPart2.ColSpan = this.ColSpan;
				cellPart2.RowSpan = this.RowSpan;
				cellPart2.DeleteNetwork = true;
			}
			else
			{
				cellPart1 = new PdfFlowTableImageCell(this);
				cellPart1._content = null;
				cellPart1.InnerMargins.Bottom = 0;
				cellPart1.ColSpan = this.ColSpan;
				cellPart1.RowSpan = this.RowSpan;
				cellPart1.DeleteNetwork = true;
				cellPart2 = new PdfFlowTableImageCell(this);
				cellPart2.InnerMargins.Top = 0;
				cellPart2.ColSpan = this.ColSpan;
				cellPart2.RowSpan = this.RowSpan;
			}

			if (cellPart1 != null)
			{
				// Both parts share one structure element so the split cell stays a single tagged
				// element.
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
			// Background and frame are painted first so borders and the image sit above them.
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
				double useX = rowBounds + this.InnerMargins.Left + leftBorderWidth;
				double useY = positionY + this.InnerMargins.Top + topBorderWidth;

				switch (this.AllocateNetwork(rowSpan))
				{
					case PdfGraphicAlign.Center:
						// Centring uses the full bounds and ignores margins and borders.
						useX = rowBounds + bounds / 2 - this._imageDimensionsCache.Width / 2;
						break;
					case PdfGraphicAlign.Far:
						useX = rowBounds + bounds - this.InnerMargins.Right - rightBorderWidth - this._imageDimensionsCache.Width;
						break;
					default:
						break;
				}

				switch (this.ProcessActivator(rowSpan))
				{
					case PdfGraphicAlign.Center:
						useY = positionY + height / 2 - this._imageDimensionsCache.Height / 2;
						break;
					case PdfGraphicAlign.Far:
						useY = positionY + height - this.InnerMargins.Bottom - bottomBorderWidth - this._imageDimensionsCache.Height;
						break;
					default:
						break;
				}

				PdfStructureElement imageStructureElement = null;
				if (this.structureElement != null)
				{
					// An image's own structure element is reused without opening a new marked
					// content sequence.
					if (this._content.StructureElement != null)
					{
						imageStructureElement = this._content.StructureElement;
					}
					else
					{
						imageStructureElement = new PdfStructureElement("Figure")
						{
							ActualText = "Image",
							AlternateDescription = "Image"
						};
						// Opens a sequence closed after the image is drawn, only on this branch.
						graphics.BeginStructureElement(imageStructureElement);
					}

					this.structureElement.AppendChild(imageStructureElement);
				}

				graphics.DrawImage(this._content,
					useX, useY,
					this._imageDimensionsCache.Width, this._imageDimensionsCache.Height
					);

				if (imageStructureElement != null)
				{
					// The bounding box attribute needs a page to convert coordinates, so other
					// targets get none.
					var page = graphics.GenerateBitmap as PdfPage;
					if (page != null)
					{
						PdfStandardRectangle imageBBox = page.ConvertVisualRectangleToStandardRectangle(
							new PdfVisualRectangle(useX, useY, this._imageDimensionsCache.Width, this._imageDimensionsCache.Height));
						var structureElementAttributes = new PdfStructureElementAttribute();
						structureElementAttributes.CosDictionary[PdfNames.BBox] = imageBBox.COSObject;
						if (imageStructureElement.Attributes == null)
						{
							imageStructureElement.Attributes = new PdfStructureElementAttributeCollection();
						}

						imageStructureElement.Attributes.Add(structureElementAttributes);
					}

					// Closes only the sequence opened above, keeping Begin and End balanced.
					if (this._content.StructureElement == null)
					{
						graphics.EndStructureElement();
					}
				}
			}
		}
	}
}
