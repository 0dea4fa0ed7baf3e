/*
 * Represents one laid-out line of formatted content. It holds the line's blocks and the paragraph
 * it belongs to, whether it starts or ends that paragraph or ends with a line break, and its x
 * position and available width. Ascent, BaselineOffset and Width are computed from the blocks on
 * each read, so they change as blocks merge. WrapRows fills these rows and calls MergeBlocks and
 * then ComputeOffsetX; the height and split code read Ascent.
 */
using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.FormattedContent;

namespace Mivoza.Pdf.Pcl
{
    internal class FormattedRow
    {
        private PdfFormattedBlockCollection _blocks;
        private System.Boolean _endsWithLineBreak;
        private System.Boolean _isFirstLine;
        private System.Boolean _isLastLine;
        private PdfFormattedParagraph _paragraph;
        private System.Double _offsetX;
        private System.Double _availableWidth;

        internal FormattedRow()
        {
            _blocks = new PdfFormattedBlockCollection();
        }

        internal PdfFormattedBlockCollection Blocks
        {
            get
            {
                return _blocks;
            }
        }

        /// <summary>
        /// Largest OpenStream among the blocks; 0 for a row with no blocks.
        /// </summary>
        internal System.Double Ascent
        {
            get
            {
                double maxLeading = 0;

                for (int e = 0; e < _blocks.Count; e++)
                {
                    maxLeading = System.Math.Max(maxLeading, _blocks[e].OpenStream);
                }

                return maxLeading;
            }
        }

        /// <summary>
        /// Largest FormatClient among the blocks; 0 for a row with no blocks.
        /// </summary>
        internal System.Double BaselineOffset
        {
            get
            {
                double maxBaselineOffset = 0;

                for (int e = 0; e < _blocks.Count; e++)
                {
                    maxBaselineOffset = System.Math.Max(maxBaselineOffset, _blocks[e].FormatClient);
                }

                return maxBaselineOffset;
            }
        }

        /// <summary>
        /// Sum of the blocks' NavigateQueue values, which ComputeOffsetX uses for centre and right
        /// alignment.
        /// </summary>
        internal System.Double Width
        {
            get
            {
                double width = 0;

                for (int e = 0; e < _blocks.Count; e++)
                {
                    width += _blocks[e].NavigateQueue;
                }

                return width;
            }
        }

        internal System.Boolean EndsWithLineBreak
        {
            get
            {
                return _endsWithLineBreak;
            }
            set
            {
                _endsWithLineBreak = value;
            }
        }

        internal System.Boolean IsParagraphStart
        {
            get
            {
                return _isFirstLine;
            }
            set
            {
                _isFirstLine = value;
            }
        }

        internal System.Boolean IsParagraphEnd
        {
            get
            {
                return _isLastLine;
            }
            set
            {
                _isLastLine = value;
            }
        }

        internal PdfFormattedParagraph Paragraph
        {
            get
            {
                return _paragraph;
            }
            set
            {
                _paragraph = value;
            }
        }

        internal System.Double OffsetX
        {
            get
            {
                return _offsetX;
            }
            set
            {
                _offsetX = value;
            }
        }

        internal System.Double AvailableWidth
        {
            get
            {
                return _availableWidth;
            }
            set
            {
                _availableWidth = value;
            }
        }

        /// <summary>
        /// Starts from the left indentation. Rows after the first add the bullet's NavigateQueue so
        /// their text lines up past the bullet. The first row adds a non-negative first-line
        /// indent, and later rows subtract a negative one. Centre and right alignment then shift
        /// the row within the remaining width. Example: width 500, indents 20 and 10,
        /// FirstLineIndent 15, and a first row of Width 300 give 35 when left-aligned, 35 + (455 -
        /// 300) / 2 = 112.5 when centred, and 190 when right-aligned.
        /// </summary>
        internal static System.Double ComputeOffsetX(FormattedRow rowParagraph, System.Double rowWidth)
        {
            double bulletWidth = rowParagraph.Paragraph.Bullet != null && !rowParagraph.IsParagraphStart ? rowParagraph.Paragraph.Bullet.NavigateQueue : 0;
            double offset = rowWidth - rowParagraph.Paragraph.LeftIndentation - rowParagraph.Paragraph.RightIndentation - bulletWidth;
            double lineX = rowParagraph.Paragraph.LeftIndentation + bulletWidth;


            if (rowParagraph.IsParagraphStart && rowParagraph.Paragraph.FirstLineIndent >= 0)
            {
                lineX += rowParagraph.Paragraph.FirstLineIndent;
                offset -= rowParagraph.Paragraph.FirstLineIndent;
            }

            if (!rowParagraph.IsParagraphStart && rowParagraph.Paragraph.FirstLineIndent < 0)
            {
                lineX -= rowParagraph.Paragraph.FirstLineIndent;
            }


            if (rowParagraph.Paragraph.HorizontalAlign == PdfStringHorizontalAlign.Center)
            {
                lineX += (offset - rowParagraph.Width) / 2;
            }
            else if (rowParagraph.Paragraph.HorizontalAlign == PdfStringHorizontalAlign.Right)
            {
                lineX = lineX + offset - rowParagraph.Width;
            }

            return lineX;
        }

        /// <summary>
        /// Folds each run of mergeable neighbours into its first block. While the next block passes
        /// ToggleSelection, it is appended and removed and the index stays put; otherwise the
        /// comparison moves on. Example: [A, B, C], where B matches A and C does not, gives [A+B,
        /// C]. A row with zero or one block is unchanged.
        /// </summary>
        internal void MergeBlocks()
        {
            int rowMergedIndex = 0;
            int rowProcessed = 1;

            while (rowProcessed < _blocks.Count)
            {
                if (_blocks[rowMergedIndex].ToggleSelection(_blocks[rowProcessed]))
                {
                    _blocks[rowMergedIndex].BatchBuildView(_blocks[rowProcessed]);
                    _blocks.RemoveAt(rowProcessed);
                }
                else
                {
                    rowMergedIndex++;
                    rowProcessed = rowMergedIndex + 1;
                }
            }
        }
    }
}
