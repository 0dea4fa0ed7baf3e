using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Base class for the contents laid out by a <see cref="PdfFlowDocument"/>.
    /// A content is laid out in passes: each pass places as much as fits in the given box and
    /// reports whether the content is complete, continues on the next page or did not fit.
    /// </summary>
    public abstract class PdfFlowContent
    {
        /// <summary>
        /// The structure element of the content, when the document is tagged.
        /// </summary>
        protected PdfStructureElement structureElement;

        /// <summary>
        /// The width GetContentHeight measured last, and the height it found.
        /// </summary>
        protected double widthForContentHeight = -1;
        protected double contentHeight;

        private PdfFlowContentMargins outerMargins = new PdfFlowContentMargins();
        private PdfFlowContentMargins innerMargins = new PdfFlowContentMargins();

        /// <summary>
        /// Occurs before the content is drawn on a page.
        /// </summary>
        public event EventHandler<PdfFlowContentDrawEventArgs> BeforeDraw;

        /// <summary>
        /// Occurs after the content is drawn on a page.
        /// </summary>
        public event EventHandler<PdfFlowContentDrawEventArgs> AfterDraw;

        /// <summary>
        /// Gets or sets the margins outside the background.
        /// </summary>
        public PdfFlowContentMargins OuterMargins
        {
            get { return outerMargins; }
            set { outerMargins = value ?? new PdfFlowContentMargins(); }
        }

        /// <summary>
        /// Gets or sets the margins between the background and the content.
        /// </summary>
        public PdfFlowContentMargins InnerMargins
        {
            get { return innerMargins; }
            set { innerMargins = value ?? new PdfFlowContentMargins(); }
        }

        /// <summary>
        /// Gets or sets the background of the content.
        /// </summary>
        public PdfBrush Background { get; set; }

        /// <summary>
        /// Gets or sets the name of a named destination created where the content starts.
        /// </summary>
        public string DestinationName { get; set; }

        /// <summary>
        /// Gets or sets the structure element of the content.
        /// </summary>
        public PdfStructureElement StructureElement
        {
            get { return structureElement; }
            set { structureElement = value; }
        }

        /// <summary>
        /// Gets the height of the whole content laid out in the given width.
        /// </summary>
        public virtual double GetContentHeight(double width)
        {
            return OuterMargins.Top + InnerMargins.Top + InnerMargins.Bottom + OuterMargins.Bottom;
        }

        /// <summary>
        /// Gets the height of the whole content; with recalculate set the cached height is dropped first.
        /// </summary>
        public double GetContentHeight(double width, bool recalculate)
        {
            if (recalculate)
            {
                widthForContentHeight = -1;
            }

            return GetContentHeight(width);
        }

        /// <summary>
        /// Tags the content under the given structure element.
        /// </summary>
        public void AssignStructureElement(PdfStructureElement parent)
        {
            ReduceNode(parent);
        }

        /// <summary>
        /// Prepares the content for a new layout.
        /// </summary>
        public void ResetLayout()
        {
            ReduceDirectory();
        }

        /// <summary>
        /// Lays out the next part of the content in the given box.
        /// bounds receives the content, inner (background) and outer rectangles, usedHeight the height taken.
        /// </summary>
        /// <returns>1 when the content is complete, 0 when it continues on the next page, -1 when nothing fits.</returns>
        public int Layout(double left, double top, double width, double height, PdfVisualRectangle[] bounds, ref double usedHeight)
        {
            return AllocateNetwork(left, top, width, height, bounds, ref usedHeight);
        }

        /// <summary>
        /// Draws the part laid out last.
        /// </summary>
        public void Draw(PdfGraphics graphics, double left, double top, double width, double height, PdfVisualRectangle[] bounds)
        {
            ProcessActivator(graphics, left, top, width, height, bounds);
        }

        internal virtual PdfFlowContent[] OrderDisk(double width, double height)
        {
            return new PdfFlowContent[] { this, null };
        }

        internal virtual void ReduceDirectory()
        {
        }

        internal abstract int AllocateNetwork(double left, double top, double width, double height, PdfVisualRectangle[] bounds, ref double usedHeight);

        internal abstract void ProcessActivator(PdfGraphics graphics, double left, double top, double width, double height, PdfVisualRectangle[] bounds);

        internal virtual void ReduceNode(PdfStructureElement parent)
        {
            if (structureElement == null)
            {
                structureElement = new PdfStructureElement("Div");
            }

            parent.AppendChild(structureElement);
        }

        /// <summary>
        /// Raises BeforeDraw with the content (bounds[0]), inner (bounds[1]) and outer (bounds[2]) rectangles.
        /// </summary>
        protected void OnBeforeContentDraw(PdfPage page, PdfVisualRectangle[] bounds)
        {
            if (BeforeDraw != null)
            {
                BeforeDraw(this, CreateDrawEventArgs(page, bounds));
            }
        }

        /// <summary>
        /// Raises AfterDraw with the content, inner and outer rectangles.
        /// </summary>
        protected void OnAfterContentDraw(PdfPage page, PdfVisualRectangle[] bounds)
        {
            if (AfterDraw != null)
            {
                AfterDraw(this, CreateDrawEventArgs(page, bounds));
            }
        }

        private PdfFlowContentDrawEventArgs CreateDrawEventArgs(PdfPage page, PdfVisualRectangle[] bounds)
        {
            PdfFlowContentDrawEventArgs args = new PdfFlowContentDrawEventArgs(page, this);
            args.ContentBounds = bounds[0];
            args.ContentInnerBounds = bounds[1];
            args.ContentOuterBounds = bounds[2];
            return args;
        }
    }
}
