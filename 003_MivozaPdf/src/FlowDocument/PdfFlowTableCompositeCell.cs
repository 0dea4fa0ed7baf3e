/*
 * Lays out a table cell made of a list of flow contents stacked top to bottom. RebuildContext
 * measures the cell height and caches it per width. The height is the inner margins, half of the
 * top and bottom border pens and the summed content heights. AllocateDeployment splits the cell at
 * a page break by moving all the contents into one of two copies. ReplaceActivity fills the
 * background, strokes the borders, then lays out and draws each content in turn, shifted by the
 * vertical alignment.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// A table cell holding flow contents, laid out one below the other.
    /// </summary>
    public class PdfFlowTableCompositeCell : PdfFlowTableCell
    {
        private List<PdfFlowContent> content;

        /// <summary>
        /// Initializes a new empty cell.
        /// </summary>
        public PdfFlowTableCompositeCell()
        {
            content = new List<PdfFlowContent>();
        }

        /// <summary>
        /// Initializes a cell as a copy of another; the contents are shared.
        /// </summary>
        public PdfFlowTableCompositeCell(PdfFlowTableCompositeCell source)
        {
            // A new list holding the same content objects: changing the copy's list leaves the
            // source's list alone, but the contents themselves are shared.
            content = new List<PdfFlowContent>(source.content);
            Background = source.Background;
            // The margins are copied so that AllocateDeployment can zero one side of a copy
            // without touching the source.
            InnerMargins = new PdfFlowContentMargins(source.InnerMargins);
            if (source.Borders != null)
            {
                Borders = new PdfFlowContentBorders(source.Borders);
                PrintVector = source.PrintVector;
            }

            // The HorizontalAlign setter sets SaveQueue, so clearing it right after makes
            // AllocateNetwork treat the copy as having no alignment of its own. The copy then
            // takes the table default cell's alignment when there is one.
            HorizontalAlign = source.HorizontalAlign;
            SaveQueue = false;
            // The same holds for VerticalAlign and DisposeDatabase, which ProcessActivator reads.
            VerticalAlign = source.VerticalAlign;
            DisposeDatabase = false;
            ColSpan = source.ColSpan;
            RowSpan = source.RowSpan;
        }

        /// <summary>
        /// Gets the contents of the cell.
        /// </summary>
        public List<PdfFlowContent> Content
        {
            get { return content; }
        }

        internal override PdfFlowTableCell ResolveAssembly()
        {
            return new PdfFlowTableCompositeCell(this);
        }

        internal override PdfFlowTableCell ChangeToolbox()
        {
            PdfFlowTableCompositeCell cell = new PdfFlowTableCompositeCell(this);
            cell.content.Clear();
            return cell;
        }

        internal override double RebuildContext(double cellsWidth)
        {
            // The height is recomputed only when the width differs from the last call;
            // widthForCellHeight starts at -1, so the first call measures. E.g. inner top and
            // bottom margins of 2 and 1-point top and bottom pens give 2+2+0.5+0.5 = 5, plus the
            // contents.
            if (widthForCellHeight != cellsWidth)
            {
                widthForCellHeight = cellsWidth;
                cellHeight = base.RebuildContext(cellsWidth) + GetContentsHeight(cellsWidth);
            }

            return cellHeight;
        }

        /// <summary>
        /// The contents are not split: they go whole into the part that fits, or whole into the rest.
        /// </summary>
        internal override PdfFlowTableCell[] AllocateDeployment(double cellsWidth, double availableHeight)
        {
            // Both parts start as copies of this cell; the first loses its bottom margin and the
            // second its top margin, so there is no margin on either side of the split.
            PdfFlowTableCompositeCell first = new PdfFlowTableCompositeCell(this);
            PdfFlowTableCompositeCell second = new PdfFlowTableCompositeCell(this);
            first.InnerMargins.Bottom = 0;
            second.InnerMargins.Top = 0;

            // The test is strictly less, so a cell whose height equals the available height goes
            // wholly to the second part. The part left without contents is flagged DeleteNetwork
            // and draws only background and borders.
            if (RebuildContext(cellsWidth) < availableHeight)
            {
                second.content.Clear();
                second.DeleteNetwork = true;
            }
            else
            {
                first.content.Clear();
                first.DeleteNetwork = true;
            }

            // Both parts keep the cell's structure element, so contents drawn from either part are
            // tagged under the same element.
            first.StructureElement = structureElement;
            second.StructureElement = structureElement;

            return new PdfFlowTableCell[] { first, second };
        }

        internal override void ReplaceActivity(PdfGraphics graphics, int columnIndex, double x, double y, double width, double height)
        {
            DeleteMethod(graphics, columnIndex, x, y, width, height);

            PdfPen topPen = GenerateMemory();
            PdfPen rightPen = RegisterMemory();
            PdfPen bottomPen = EditComponent();
            PdfPen leftPen = DisconnectEmulator();
            OrderPackage(graphics, topPen, rightPen, bottomPen, leftPen, x, y, width, height);

            // The contents sit inside half of each border pen, matching the half widths that
            // RebuildContext and GetContentsHeight subtract.
            double topWidth = topPen != null ? topPen.Width / 2 : 0;
            double bottomWidth = bottomPen != null ? bottomPen.Width / 2 : 0;
            double leftWidth = leftPen != null ? leftPen.Width / 2 : 0;
            double rightWidth = rightPen != null ? rightPen.Width / 2 : 0;

            double contentLeft = x + InnerMargins.Left + leftWidth;
            double contentWidth = width - InnerMargins.Left - InnerMargins.Right - leftWidth - rightWidth;
            double contentTop = y + InnerMargins.Top + topWidth;

            // The free vertical space left after margins, border halves and contents. E.g. height
            // 50, margins 2 and 2, 1-point pens and contents of 30 give free = 50-4-1-30 = 15.
            // Center then moves the top down 7.5 and Far by 15, while Near leaves it; a negative
            // free moves the contents up.
            double free = height - InnerMargins.Top - InnerMargins.Bottom - topWidth - bottomWidth - GetContentsHeight(width);
            switch (ProcessActivator(columnIndex))
            {
                case PdfGraphicAlign.Center:
                    contentTop += free / 2;
                    break;
                case PdfGraphicAlign.Far:
                    contentTop += free;
                    break;
            }

            for (int i = 0; i < content.Count; i++)
            {
                // These are the three rectangles Layout fills: the content box, the box inside the
                // outer margins and the whole outer box.
                PdfVisualRectangle[] bounds = new PdfVisualRectangle[] { new PdfVisualRectangle(), new PdfVisualRectangle(), new PdfVisualRectangle() };
                double usedHeight = 0;

                // In a tagged table the contents are tagged under the cell, once.
                if (structureElement != null && (content[i].StructureElement == null || content[i].StructureElement.Parent == null))
                {
                    content[i].AssignStructureElement(structureElement);
                }

                // Each draw restarts the content's layout. The near-unbounded height given to
                // Layout lets the content place all of itself in this one pass.
                content[i].ResetLayout();
                content[i].Layout(contentLeft, contentTop, contentWidth, double.MaxValue / 2, bounds, ref usedHeight);
                content[i].Draw(graphics, contentLeft, contentTop, contentWidth, usedHeight, bounds);

                // The next content starts right below the height this one used.
                contentTop += usedHeight;
            }
        }

        /// <summary>
        /// Sums the content heights at the width left inside the inner margins and half the left
        /// and right pens. E.g. width 100, margins 3 and 3 and 1-point pens give 100-6-1 = 93.
        /// </summary>
        private double GetContentsHeight(double cellsWidth)
        {
            PdfPen leftPen = DisconnectEmulator();
            PdfPen rightPen = RegisterMemory();
            double contentWidth = cellsWidth - InnerMargins.Left - InnerMargins.Right -
                (leftPen != null ? leftPen.Width / 2 : 0) - (rightPen != null ? rightPen.Width / 2 : 0);

            double height = 0;
            for (int i = 0; i < content.Count; i++)
            {
                height += content[i].GetContentHeight(contentWidth);
            }

            return height;
        }
    }
}
