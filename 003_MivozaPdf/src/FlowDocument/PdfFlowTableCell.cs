using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Base class for the cells of a <see cref="PdfFlowTableContent"/>.
    /// A cell without own borders or alignment takes those of its table (Border, DefaultCell).
    /// </summary>
    public abstract class PdfFlowTableCell
    {
        /// <summary>
        /// The structure element of the cell (TH or TD), when the document is tagged.
        /// </summary>
        protected PdfStructureElement structureElement;

        /// <summary>
        /// The width RebuildContext measured last, and the height it found.
        /// </summary>
        protected double widthForCellHeight = -1;
        protected double cellHeight;

        private PdfFlowContentMargins innerMargins = new PdfFlowContentMargins();
        private PdfFlowContentBorders borders;
        private PdfGraphicAlign horizontalAlign = PdfGraphicAlign.Near;
        private PdfGraphicAlign verticalAlign = PdfGraphicAlign.Near;
        private uint colSpan = 1;
        private uint rowSpan = 1;

        /// <summary>
        /// Gets or sets the background of the cell; without one the row background is used.
        /// </summary>
        public PdfBrush Background { get; set; }

        /// <summary>
        /// Gets or sets the margins between the cell borders and the cell content.
        /// </summary>
        public PdfFlowContentMargins InnerMargins
        {
            get { return innerMargins; }
            set { innerMargins = value ?? new PdfFlowContentMargins(); }
        }

        /// <summary>
        /// Gets or sets the cell borders; without them the table border is drawn on every side.
        /// </summary>
        public PdfFlowContentBorders Borders
        {
            get
            {
                return borders;
            }
            set
            {
                borders = value;
                PrintVector = value != null;
            }
        }

        /// <summary>
        /// Gets or sets the horizontal alignment of the content.
        /// </summary>
        public PdfGraphicAlign HorizontalAlign
        {
            get
            {
                return horizontalAlign;
            }
            set
            {
                horizontalAlign = value;
                SaveQueue = true;
            }
        }

        /// <summary>
        /// Gets or sets the vertical alignment of the content.
        /// </summary>
        public PdfGraphicAlign VerticalAlign
        {
            get
            {
                return verticalAlign;
            }
            set
            {
                verticalAlign = value;
                DisposeDatabase = true;
            }
        }

        /// <summary>
        /// Gets or sets the number of columns the cell spans.
        /// </summary>
        public uint ColSpan
        {
            get { return colSpan; }
            set { colSpan = value == 0 ? 1 : value; }
        }

        /// <summary>
        /// Gets or sets the number of rows the cell spans.
        /// </summary>
        public uint RowSpan
        {
            get { return rowSpan; }
            set { rowSpan = value == 0 ? 1 : value; }
        }

        /// <summary>
        /// Gets or sets the structure element of the cell.
        /// </summary>
        public PdfStructureElement StructureElement
        {
            get { return structureElement; }
            set { structureElement = value; }
        }

        /// <summary>
        /// Gets the row the cell belongs to.
        /// </summary>
        public PdfFlowTableRow Row { get; internal set; }

        /// <summary>
        /// Own borders were given.
        /// </summary>
        internal bool PrintVector { get; set; }

        /// <summary>
        /// The horizontal alignment was set on this cell.
        /// </summary>
        internal bool SaveQueue { get; set; }

        /// <summary>
        /// The vertical alignment was set on this cell.
        /// </summary>
        internal bool DisposeDatabase { get; set; }

        /// <summary>
        /// The cell is the empty part of a split cell: it draws background and borders only.
        /// </summary>
        internal bool DeleteNetwork { get; set; }

        /// <summary>
        /// Gets a value indicating whether this cell changes page resources; image and form
        /// XObject cells say no.
        /// </summary>
        internal virtual bool ChangeResource => true;

        /// <summary>
        /// Returns a copy of the cell.
        /// </summary>
        internal abstract PdfFlowTableCell ResolveAssembly();

        /// <summary>
        /// Returns a copy of the cell without its content.
        /// </summary>
        internal abstract PdfFlowTableCell ChangeToolbox();

        /// <summary>
        /// Returns the height of the cell in the given width: margins and the inner half of the borders.
        /// </summary>
        internal virtual double RebuildContext(double cellsWidth)
        {
            return InnerMargins.Top + InnerMargins.Bottom + HalfWidth(GenerateMemory()) + HalfWidth(EditComponent());
        }

        /// <summary>
        /// Splits the cell at the available height into the part that fits and the rest.
        /// </summary>
        internal abstract PdfFlowTableCell[] AllocateDeployment(double cellsWidth, double availableHeight);

        /// <summary>
        /// Draws the cell in the given rectangle; columnIndex is the column the cell starts in.
        /// </summary>
        internal abstract void ReplaceActivity(PdfGraphics graphics, int columnIndex, double x, double y, double width, double height);

        /// <summary>
        /// Tags the cell: its structure element goes under the row element.
        /// </summary>
        internal void UpdateCondition(PdfStructureElement rowElement, PdfStructureElement cellElement)
        {
            if (structureElement == null)
            {
                structureElement = cellElement;
            }

            rowElement.AppendChild(structureElement);
        }

        /// <summary>
        /// The pen of the top border.
        /// </summary>
        internal PdfPen GenerateMemory()
        {
            return borders != null ? (borders.ListAspect ? borders.Top : null) : TableBorder;
        }

        /// <summary>
        /// The pen of the right border.
        /// </summary>
        internal PdfPen RegisterMemory()
        {
            return borders != null ? (borders.QuoteIcon ? borders.Right : null) : TableBorder;
        }

        /// <summary>
        /// The pen of the bottom border.
        /// </summary>
        internal PdfPen EditComponent()
        {
            return borders != null ? (borders.OpenStream ? borders.Bottom : null) : TableBorder;
        }

        /// <summary>
        /// The pen of the left border.
        /// </summary>
        internal PdfPen DisconnectEmulator()
        {
            return borders != null ? (borders.FormatClient ? borders.Left : null) : TableBorder;
        }

        /// <summary>
        /// The horizontal alignment: the cell's own, else the table default cell's.
        /// </summary>
        internal PdfGraphicAlign AllocateNetwork(int columnIndex)
        {
            PdfFlowTableCell defaultCell = DefaultCell;
            return SaveQueue || defaultCell == null ? horizontalAlign : defaultCell.horizontalAlign;
        }

        /// <summary>
        /// The vertical alignment: the cell's own, else the table default cell's.
        /// </summary>
        internal PdfGraphicAlign ProcessActivator(int columnIndex)
        {
            PdfFlowTableCell defaultCell = DefaultCell;
            return DisposeDatabase || defaultCell == null ? verticalAlign : defaultCell.verticalAlign;
        }

        /// <summary>
        /// Fills the cell background (the cell's, else the row's).
        /// </summary>
        internal void DeleteMethod(PdfGraphics graphics, int columnIndex, double x, double y, double width, double height)
        {
            PdfBrush background = Background ?? (Row != null ? Row.Background : null);
            if (background == null)
            {
                return;
            }

            if (structureElement != null)
            {
                graphics.BeginArtifactMarkedContent();
            }

            graphics.DrawRectangle(background, x, y, width, height);

            if (structureElement != null)
            {
                graphics.EndMarkedContent();
            }
        }

        /// <summary>
        /// Strokes the four borders of the cell rectangle; a null pen leaves its side undrawn.
        /// </summary>
        internal void OrderPackage(PdfGraphics graphics, PdfPen top, PdfPen right, PdfPen bottom, PdfPen left,
            double x, double y, double width, double height)
        {
            if (top == null && right == null && bottom == null && left == null)
            {
                return;
            }

            if (structureElement != null)
            {
                graphics.BeginArtifactMarkedContent();
            }

            if (top != null)
            {
                graphics.DrawLine(top, x, y, x + width, y);
            }

            if (right != null)
            {
                graphics.DrawLine(right, x + width, y, x + width, y + height);
            }

            if (bottom != null)
            {
                graphics.DrawLine(bottom, x, y + height, x + width, y + height);
            }

            if (left != null)
            {
                graphics.DrawLine(left, x, y, x, y + height);
            }

            if (structureElement != null)
            {
                graphics.EndMarkedContent();
            }
        }

        private PdfPen TableBorder
        {
            get { return Row != null && Row.Table != null ? Row.Table.Border : null; }
        }

        private PdfFlowTableCell DefaultCell
        {
            get
            {
                PdfFlowTableCell defaultCell = Row != null && Row.Table != null ? Row.Table.DefaultCell : null;
                return defaultCell == this ? null : defaultCell;
            }
        }

        private static double HalfWidth(PdfPen pen)
        {
            return pen != null ? pen.Width / 2 : 0;
        }
    }
}
