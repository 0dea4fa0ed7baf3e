/*
 * Lays out one formatted text in a flow document and splits it across pages. ReduceDirectory
 * copies the full text into remaining. Each AllocateNetwork pass cuts from remaining the part that
 * fits the given box, keeps it in placedPart and fills three bounds rectangles, and
 * ProcessActivator then draws that part with its background. So the state must be reset before a
 * new layout, and each draw shows the part from the pass just before it. GetContentHeight measures
 * the whole text separately on a copy, cached per width.
 */
using System;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.FormattedContent;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Formatted text laid out in a flow document; the text continues on the next pages when it
    /// does not fit on one.
    /// </summary>
    public class PdfFlowTextContent : PdfFlowContent
    {
        private PdfFormattedContent content;

        // The text not placed yet, the part placed by the last layout pass, whether the next pass
        // is the first one and how many passes in a row placed nothing.
        private PdfFormattedContent remaining;
        private PdfFormattedContent placedPart;
        private bool firstPass;
        private int failedLayoutCount;

        /// <summary>
        /// Initializes a new text content.
        /// </summary>
        public PdfFlowTextContent(PdfFormattedContent content)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            this.content = content;
        }

        /// <summary>
        /// Gets the formatted text.
        /// </summary>
        public PdfFormattedContent Content
        {
            get { return content; }
        }

        public override double GetContentHeight(double width)
        {
            // The text is remeasured only when the width changes, and wrapping a copy leaves the
            // layout state in remaining untouched. E.g. width 200 with outer margins 10 and inner
            // margins 5 on each side wraps the text to 170.
            if (widthForContentHeight != width)
            {
                widthForContentHeight = width;

                PdfFormattedContent measured = new PdfFormattedContent(content);
                measured.Wrap(GetTextWidth(width));
                contentHeight = measured.Height + OuterMargins.Top + InnerMargins.Top + InnerMargins.Bottom + OuterMargins.Bottom;
            }

            return contentHeight;
        }

        internal override void ReduceDirectory()
        {
            // A fresh copy of the whole text, so a new layout starts from the first line even
            // after an earlier one used up remaining.
            remaining = new PdfFormattedContent(content);
            placedPart = null;
            firstPass = true;
            failedLayoutCount = 0;
        }

        /// <summary>
        /// Returns 1 when the rest of the text was placed, 0 when text is left for a further pass
        /// on the next page, and -1 when not one line fits. Bounds and usedHeight are set only in
        /// the first two cases.
        /// </summary>
        internal override int AllocateNetwork(double left, double top, double width, double height, PdfVisualRectangle[] bounds, ref double usedHeight)
        {
            if (remaining == null)
            {
                ReduceDirectory();
            }

            // The top margins count on the first page only; the bottom margins are kept free on
            // every page.
            double topSpace = firstPass ? OuterMargins.Top + InnerMargins.Top : 0;
            double bottomSpace = InnerMargins.Bottom + OuterMargins.Bottom;
            double textWidth = GetTextWidth(width);

            // The top and bottom spaces come off the height first; whether text is left is judged
            // afterward from the rows still in remaining.
            placedPart = remaining.SplitByBox(textWidth, height - topSpace - bottomSpace);

            double textHeight = 0;
            bool completed = true;
            // A null split result counts as finished with no text height.
            if (placedPart != null)
            {
                if (placedPart.Rows.Count == 0)
                {
                    // Nothing fits; a text that fits on no page at all cannot be laid out.
                    failedLayoutCount++;
                    // Any pass that places text resets the count, so the third empty pass in a row
                    // throws; the first two return -1 with counts 1 and 2.
                    if (failedLayoutCount > 2)
                    {
                        throw new PdfInvalidFlowLayoutException("Text layout cannot be performed because a line cannot be fitted in the available space.");
                    }

                    return -1;
                }

                textHeight = placedPart.Height;
                completed = remaining.Rows == null || remaining.Rows.Count == 0;
            }

            // bounds[0] is the text, bounds[1] the background box inside the outer margins and
            // bounds[2] the whole box. E.g. a first pass that completes, with outer top 4, inner
            // top 2, inner bottom 2, outer bottom 4 and 100 of text: topSpace is 6, innerTop 4,
            // bounds[1] height 6-4+100+2 = 104 and bounds[2] height 6+100+6 = 112. A middle page
            // gives 100 for both.
            double innerTop = firstPass ? OuterMargins.Top : 0;
            double usedBottom = completed ? bottomSpace : 0;

            bounds[0].Left = left + OuterMargins.Left + InnerMargins.Left;
            bounds[0].Top = top + topSpace;
            bounds[0].Width = textWidth;
            bounds[0].Height = textHeight;

            bounds[1].Left = left + OuterMargins.Left;
            bounds[1].Top = top + innerTop;
            bounds[1].Width = width - OuterMargins.Left - OuterMargins.Right;
            bounds[1].Height = topSpace - innerTop + textHeight + (completed ? InnerMargins.Bottom : 0);

            bounds[2].Left = left;
            bounds[2].Top = top;
            bounds[2].Width = width;
            bounds[2].Height = topSpace + textHeight + usedBottom;

            usedHeight = bounds[2].Height;
            // Later passes place continuation text without the top margins.
            firstPass = false;
            failedLayoutCount = 0;

            return completed ? 1 : 0;
        }

        internal override void ProcessActivator(PdfGraphics graphics, double left, double top, double width, double height, PdfVisualRectangle[] bounds)
        {
            PdfPageGraphics pageGraphics = graphics as PdfPageGraphics;
            // The page is known only for page graphics; with any other graphics the draw events
            // get null.
            PdfPage page = pageGraphics != null ? pageGraphics.GenerateBitmap as PdfPage : null;

            OnBeforeContentDraw(page, bounds);

            if (Background != null)
            {
                // In tagged output the background is marked as an artifact, so it stays out of the
                // structure tree.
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

            // Only the part from the last layout pass is drawn, tagged with this content's
            // element; a pass that placed no text height draws no text.
            if (placedPart != null && bounds[0].Height > 0)
            {
                placedPart.StructureElement = structureElement;
                graphics.DrawFormattedContent(placedPart, bounds[0].Left, bounds[0].Top, bounds[0].Width, bounds[0].Height);
            }

            OnAfterContentDraw(page, bounds);
        }

        internal override void ReduceNode(PdfStructureElement parent)
        {
            if (structureElement == null)
            {
                // The element is created once, of the type given by StructureType ("P" here, "H"
                // plus the level for a heading), and is appended to the parent passed in.
                structureElement = new PdfStructureElement(StructureType);
            }

            parent.AppendChild(structureElement);
        }

        /// <summary>
        /// The standard structure type of the content (a paragraph).
        /// </summary>
        internal virtual string StructureType
        {
            get { return "P"; }
        }

        private double GetTextWidth(double width)
        {
            return width - OuterMargins.Left - OuterMargins.Right - InnerMargins.Left - InnerMargins.Right;
        }
    }
}
