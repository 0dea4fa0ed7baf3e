/*
 * Holds a list of paragraphs, lays them out as rows for a wrapping width, and then measures those
 * rows or splits them by height. WrapRows builds the rows from each paragraph's SplitMenu pieces,
 * merges and positions the blocks of each row, and gives every block a SplitMenu value. The rows
 * are cached in _rows, with their width in _width. Height, ParagraphHeights and GetFittingRowCount
 * read that cache, so a wrap must come first. SplitByBox moves the rows that fit into a new object
 * and keeps the rest, so repeated calls with the same width walk through the content.
 */
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.FormattedContent
{
    /// <summary>
    /// Represents a formatted content.
    /// </summary>
    public class PdfFormattedContent
    {
        #region Fields

        /// <summary>
        /// Source paragraphs. WrapRows rebuilds all rows from these, so rows moved out by
        /// SplitByBox come back on a rewrap at another width unless the paragraphs are updated.
        /// </summary>
        private PdfFormattedParagraphCollection _paragraphs;
        /// <summary>
        /// _rows and _width form the wrap cache: _rows is valid only for the width stored in
        /// _width, and -1 there means no wrap is cached.
        /// </summary>
        private FormattedRowCollection _rows;
        private double _width;
        private PdfStructureElement _structureElement;
        /// <summary>
        /// Set only on objects returned by SplitByBox, whose paragraph list is empty;
        /// ParagraphHeights then sizes its result from the rows instead of the paragraphs.
        /// </summary>
        private bool _isSplitResult;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormattedContent"/> class.
        /// </summary>
        public PdfFormattedContent()
        {
            _paragraphs = new PdfFormattedParagraphCollection();
            // -1 marks the content as unwrapped, so Height and ParagraphHeights throw until Wrap
            // or SplitByBox runs.
            _width = -1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormattedContent"/> class.
        /// </summary>
        /// <param name="text">The text content.</param>
        public PdfFormattedContent(string text)
            : this()
        {
            if (text == null)
            {
                throw new System.ArgumentNullException("text");
            }

            _paragraphs.Add(new PdfFormattedParagraph(text));
        }

        /// <summary>Initializes a new instance of the <see cref="PdfFormattedContent"/> class.</summary>
        /// <param name="source">The formatted content containing data to copy.</param>
        public PdfFormattedContent(PdfFormattedContent source)
        {
            // Each paragraph goes through PdfFormattedParagraph's copy constructor. The source's
            // structure element and wrap state are not carried over, so the copy starts unwrapped.
            _paragraphs = new PdfFormattedParagraphCollection();

            for (int p = 0; p < source._paragraphs.Count; p++)
            {
                _paragraphs.Add(new PdfFormattedParagraph(source._paragraphs[p]));
            }

            _width = -1;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the paragraphs that collectively compose content.
        /// </summary>
        /// <value>The paragraphs that collectively compose content.</value>
        public PdfFormattedParagraphCollection Paragraphs
        {
            get
            {
                return _paragraphs;
            }
        }

        /// <summary>
        /// Gets or sets the structure element of the formatted content.
        /// </summary>
        public PdfStructureElement StructureElement
        {
            get
            {
                return _structureElement;
            }
            set
            {
                _structureElement = value;
            }
        }

        /// <summary>
        /// Gets the height of the content, in PDF units, when wrapped with Wrap method. 
        /// </summary>
        public double Height
        {
            get
            {
                // _width is below zero before any wrap and again after ClearWordWrapState, so this
                // guard also catches a cleared state.
                if (_width < 0)
                {
                    throw new System.InvalidOperationException("The Height property can be read after the Wrap method has been called with a specific width.");
                }

                // Sums each row in turn. A paragraph's first row adds SpacingBefore. The very
                // first row and every paragraph start add the row's own Ascent, and other rows add
                // an amount set by the line-spacing mode. A paragraph's last row adds
                // SpacingAfter. Example: two Single-spaced rows of one paragraph with Ascent 10,
                // SpacingBefore 4 and SpacingAfter 6 give 4 + 10 + 10 + 6 = 30.
                double height = 0;

                for (int l = 0; l < _rows.Count; l++)
                {
                    if (_rows[l].IsParagraphStart)
                    {
                        height += _rows[l].Paragraph.SpacingBefore;
                    }

                    // Row 0 uses plain Ascent even when it continues a paragraph, so content that
                    // begins mid-paragraph, as after a split, starts without line spacing.
                    if (l == 0 || _rows[l].IsParagraphStart)
                    {
                        height += _rows[l].Ascent;
                    }
                    else
                    {
                        // Exact adds LineSpacing itself in place of Ascent, and Multiple scales
                        // Ascent, so Ascent 10 with LineSpacing 1.5 adds 15. Any other mode adds
                        // nothing for the row.
                        switch (_rows[l].Paragraph.LineSpacingMode)
                        {
                            case PdfFormattedParagraphLineSpacing.Single:
                                height += _rows[l].Ascent;
                                break;
                            case PdfFormattedParagraphLineSpacing.Exact:
                                height += _rows[l].Paragraph.LineSpacing;
                                break;
                            case PdfFormattedParagraphLineSpacing.Multiple:
                                height += _rows[l].Ascent * _rows[l].Paragraph.LineSpacing;
                                break;
                            default:
                                break;
                        }
                    }

                    if (_rows[l].IsParagraphEnd)
                    {
                        // SpacingAfter counts in full here, even on the last row, whereas
                        // GetFittingRowCount does not require the trailing SpacingAfter to fit.
                        height += _rows[l].Paragraph.SpacingAfter;
                    }
                }

                return height;
            }
        }

        /// <summary>
        /// Gets an array of heights, in PDF units, of all paragraphs after the Wrap method is called with a specific width.
        /// </summary>
        public double[] ParagraphHeights
        {
            get
            {
                if (_width < 0)
                {
                    throw new System.InvalidOperationException("The ParagraphHeights property can be read after the Wrap method has been called with a specific width.");
                }

                // Counts row groups: each paragraph start opens a new entry, and so does row 0
                // when it continues a paragraph.
                int rowParagraphCount = 0;
                for (int l = 0; l < _rows.Count; l++)
                {
                    if (_rows[l].IsParagraphStart || l == 0)
                    {
                        rowParagraphCount++;
                    }
                }

                // A split result has no paragraphs of its own, so its array is sized from the row
                // groups. Otherwise there is one slot per paragraph, and trailing slots stay 0
                // when fewer paragraphs still have rows.
                double[] heights = new double[_isSplitResult ? rowParagraphCount : _paragraphs.Count];

                // Starts at -1 so that the first group opened lands at index 0.
                int p = -1;

                for (int l = 0; l < _rows.Count; l++)
                {
                    if (_rows[l].IsParagraphStart || l == 0)
                    {
                        p++;
                        // Row 0 adds its paragraph's SpacingBefore even when it continues that
                        // paragraph.
                        heights[p] += _rows[l].Paragraph.SpacingBefore;
                    }

                    if (_rows[l].IsParagraphStart || l == 0)
                    {
                        heights[p] += _rows[l].Ascent;
                    }
                    else
                    {
                        switch (_rows[l].Paragraph.LineSpacingMode)
                        {
                            case PdfFormattedParagraphLineSpacing.Single:
                                heights[p] += _rows[l].Ascent;
                                break;
                            case PdfFormattedParagraphLineSpacing.Exact:
                                heights[p] += _rows[l].Paragraph.LineSpacing;
                                break;
                            case PdfFormattedParagraphLineSpacing.Multiple:
                                heights[p] += _rows[l].Ascent * _rows[l].Paragraph.LineSpacing;
                                break;
                            default:
                                break;
                        }
                    }

                    if (_rows[l].IsParagraphEnd)
                    {
                        heights[p] += _rows[l].Paragraph.SpacingAfter;
                    }
                }

                return heights;
            }
        }

        /// <summary>
        /// Rows from the last wrap or split; null until the first wrap.
        /// </summary>
        internal FormattedRowCollection Rows
        {
            get
            {
                return _rows;
            }
        }

        internal double WrapWidth
        {
            get
            {
                return _width;
            }
        }

        internal bool IsSplitResult
        {
            get
            {
                return _isSplitResult;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Splits the content by specified width and height.
        /// </summary>
        /// <param name="width">The width, which defines the wrapping width.</param>
        /// <param name="height">The height.</param>
        /// <returns>A new instance of formatted content object, containing the content that fits in the specified height. The remaining content stays in this object. Returns null if there is no content.</returns>
        public PdfFormattedContent SplitByBox(double width, double height)
        {
            // Leaves the paragraph list untouched, so a later wrap at another width rebuilds the
            // rows that were split off.
            return this.SplitByBox(width, height, false);
        }

        /// <summary>
        /// Splits the content by specified width and height.
        /// </summary>
        /// <param name="width">The width, which defines the wrapping width.</param>
        /// <param name="height">The height.</param>
        /// <param name="updateParagraphs">true to update paragraphs of content object after split, false to keep them unchanged.</param>
        /// <returns>A new instance of formatted content object, containing the content that fits in the specified height. The remaining content stays in this object. Returns null if there is no content.</returns>
        public PdfFormattedContent SplitByBox(double width, double height, bool updateParagraphs)
        {
            // When width matches the last wrap, the cached, already shortened rows are reused,
            // which is how repeated calls walk through the remaining content. A different width
            // rebuilds every row from the paragraphs.
            _rows = this.WrapRows(width);

            if (_rows.Count == 0)
            {
                // Returns null only when no rows remain. If rows remain but none fit the height,
                // the result is a content with zero rows.
                return null;
            }
            
            FormattedRowCollection fitContent = new FormattedRowCollection();
            // Example: rows of height 12 with no paragraph spacing and a height of 30 give 2,
            // since a third row would reach 36.
            int rowCount = GetFittingRowCount(height);
            for (int p = 0; p < rowCount; p++)
            {
                // Always takes row 0 and removes it, so rows move in order from the front of this
                // object into fitContent.
                fitContent.Add(_rows[0]);
                _rows.RemoveAt(0);
            }

            if (updateParagraphs)
            {
                // Drops paragraphs whose rows have all moved and rebuilds a partly moved one, so
                // the paragraph list matches the remaining rows.
                this.UpdateParagraphsAfterSplit();
            }

            // The result has no paragraphs. Its rows and _width are set directly, so Height and
            // ParagraphHeights work on it at once.
            PdfFormattedContent splitResult = new PdfFormattedContent();
            splitResult.SetRows(fitContent, width);
            splitResult._isSplitResult = true;

            return splitResult;
        }

        /// <summary>
        /// Wraps the content by specified width.
        /// </summary>
        /// <param name="width">The width.</param>
        public void Wrap(double width)
        {
            // Skips the call when the width is unchanged; WrapRows makes the same check, and it
            // also resolves a width of 0.
            if (_width == width)
            {
                return ;
            }

            _rows = this.WrapRows(width);
        }

        /// <summary>
        /// Clears wrapping state of the formatted content. It is done automatically when any properties are changed.
        /// </summary>
        public void ClearWordWrapState()
        {
            // Resetting _width makes the next Wrap or SplitByBox rebuild rows from the paragraphs,
            // and makes Height and ParagraphHeights throw until then.
            _width = -1;
            if (_rows != null)
            {
                _rows.Clear();
            }
        }

        /// <summary>
        /// Installs rows built elsewhere together with the width they were laid out for, so they
        /// count as a current wrap at that width.
        /// </summary>
        internal void SetRows(FormattedRowCollection rows, double width)
        {
            _rows = rows;
            _width = width;
        }

        private void UpdateParagraphsAfterSplit()
        {
            // Every row has moved out, so no paragraph has content left here.
            if (_rows.Count == 0)
            {
                _paragraphs.Clear();
                return ;
            }

            // Paragraphs before the one owning the first remaining row have moved out in full. The
            // object casts force a reference comparison regardless of any == overload.
            while (_paragraphs.Count > 0)
            {
                if ((object)_paragraphs[0] == (object)_rows[0].Paragraph)
                {
                    break;
                }
                _paragraphs.RemoveAt(0);
            }


            // The remaining rows begin on a paragraph boundary, so the existing paragraphs already
            // match them.
            if (_rows[0].IsParagraphStart)
            {
                return ;
            }

            // The first paragraph was cut partway through. Its remaining rows are moved onto a
            // fresh paragraph built from their blocks, and the original paragraph object stays
            // with the rows that moved out.
            PdfFormattedParagraph formattedParagraph = new PdfFormattedParagraph();
            PdfFormattedParagraph sourceFormattedParagraph = _rows[0].Paragraph;
            for (int r = 0; r < _rows.Count; r++)
            {
                // Stops at the first row of the next paragraph, so only rows of the cut paragraph
                // are reassigned.
                if ((object)_rows[r].Paragraph != (object)sourceFormattedParagraph)
                {
                    break;
                }
                _rows[r].Paragraph = formattedParagraph;
                
                for (int blockIndex = 0; blockIndex < _rows[r].Blocks.Count; blockIndex++)
                {
                    formattedParagraph.Blocks.Add(_rows[r].Blocks[blockIndex]);

                    PdfFormattedTextBlock textBlock = _rows[r].Blocks[blockIndex] as PdfFormattedTextBlock;
                    // WrapRows trims trailing whitespace from each row's last block, so a space is
                    // added back to keep adjacent blocks apart in the new paragraph's text.
                    if (textBlock != null && !textBlock.Text.EndsWith(" "))
                    {
                        textBlock.Text = textBlock.Text + " ";
                    }
                }
            }

            // First-line indent, bullet and SpacingBefore belong to the paragraph's first row,
            // which has already moved out, so the continuation gets none of them. The other layout
            // settings are copied from the source paragraph.
            formattedParagraph.FirstLineIndent = 0;
            formattedParagraph.Bullet = null;
            formattedParagraph.SpacingBefore = 0;
            formattedParagraph.LineSpacing = sourceFormattedParagraph.LineSpacing;
            formattedParagraph.LineSpacingMode = sourceFormattedParagraph.LineSpacingMode;
            formattedParagraph.SpacingAfter = sourceFormattedParagraph.SpacingAfter;
            formattedParagraph.LeftIndentation = sourceFormattedParagraph.LeftIndentation;
            formattedParagraph.RightIndentation = sourceFormattedParagraph.RightIndentation;
            formattedParagraph.HorizontalAlign = sourceFormattedParagraph.HorizontalAlign;
            formattedParagraph.StructureElement = sourceFormattedParagraph.StructureElement;
            // WrapRows set the bullet block's SplitMenu to its NavigateQueue, so this indents the
            // continuation to where text after the bullet began.
            if (sourceFormattedParagraph.Bullet != null)
            {
                formattedParagraph.LeftIndentation += sourceFormattedParagraph.Bullet.SplitMenu;
            }
            // The cut paragraph is at index 0 after the loop above, so it is replaced there.
            _paragraphs.RemoveAt(0);
            _paragraphs.Insert(0, formattedParagraph);
        }

        internal FormattedRowCollection WrapRows(double width)
        {
            // A width of 0 keeps the last wrap width if there is one; otherwise 999999 is used.
            if (width == 0)
            {
                if (_width > 0)
                {
                    width = _width;
                }
                else
                {
                    width = 999999;
                }
            }

            // Cache hit: the rows for this width are returned as they are, including after
            // SplitByBox has removed some of them.
            if (_width == width)
            {
                return _rows;
            }

            // _width is updated before the rows are built; Height and the other readers rely on
            // _rows and _width matching.
            _width = width;

            int columnIndex = 0;

            double cellWidth = width;
            double cellOriginalWidth = cellWidth;

            _rows = new FormattedRowCollection();

            bool isParagraphStart = true;

            System.Collections.Generic.List<PathDesigner> wrappedLines = null;
            PathDesigner wrappedLine = null;
            PdfStringLayoutOptions layoutOptions = new PdfStringLayoutOptions();

            for (int p = 0; p < _paragraphs.Count; p++)
            {
                _rows.Add(new FormattedRow());
                _rows[_rows.Count - 1].Paragraph = _paragraphs[p];
                _rows[_rows.Count - 1].IsParagraphStart = true;

                // Room for text in this paragraph: the wrap width minus both indentations, minus
                // the bullet's NavigateQueue if there is a bullet. The bullet is also placed as
                // the row's first block.
                cellWidth = width - _paragraphs[p].LeftIndentation - _paragraphs[p].RightIndentation;

                if (_paragraphs[p].Bullet != null)
                {
                    cellWidth -= _paragraphs[p].Bullet.NavigateQueue;
                    _rows[_rows.Count - 1].Blocks.Add(_paragraphs[p].Bullet);
                }

                // The width for every row after the first, taken before the first-line indent is
                // applied.
                cellOriginalWidth = cellWidth;

                // A zero or positive first-line indent narrows only the first row; a negative one
                // narrows the continuation rows instead, below. Example: width 500, indents 20 and
                // 10, no bullet and FirstLineIndent 15 give 455 for the first row and 470 for the
                // others.
                if (_paragraphs[p].FirstLineIndent >= 0)
                {
                    cellWidth -= _paragraphs[p].FirstLineIndent;
                }

                _rows[_rows.Count - 1].AvailableWidth = cellWidth;

                isParagraphStart = true;

                layoutOptions.HorizontalAlign = _paragraphs[p].HorizontalAlign;
                // The pieces placed one after another below; each piece's TestSymbol holds its
                // text blocks.
                wrappedLines = _paragraphs[p].SplitMenu;
                if (wrappedLines.Count == 0)
                {
                    // A paragraph with no pieces still gets a row with one text block. That block
                    // gives the row an Ascent and provides the text block that the trailing trim
                    // in the second pass expects at the end of the row.
                    _rows[_rows.Count - 1].Blocks.Add(new PdfFormattedTextBlock(" "));
                    _rows[_rows.Count - 1].IsParagraphEnd = true;
                }
                else
                {
                    bool isLineBreak = false;
                    columnIndex = 0;
                    for (; columnIndex < wrappedLines.Count; columnIndex++)
                    {
                        wrappedLine = wrappedLines[columnIndex];

                        // A new row starts when the piece is wider than the remaining width or the
                        // previous piece ended with a newline. The first piece never starts a row,
                        // so a piece wider than the first row stays on it.
                        if ((wrappedLine.NavigateQueue > cellWidth && columnIndex > 0) || isLineBreak)
                        {
                            _rows.Add(new FormattedRow());
                            _rows[_rows.Count - 1].Paragraph = _paragraphs[p];

                            // Continuation rows get cellOriginalWidth, narrowed by a negative
                            // first-line indent.
                            cellWidth = cellOriginalWidth;
                            if (_paragraphs[p].FirstLineIndent < 0)
                            {
                                cellWidth += _paragraphs[p].FirstLineIndent;
                            }

                            _rows[_rows.Count - 1].AvailableWidth = cellWidth;
                        }

                        PdfFormattedTextBlock firstTextBlock = wrappedLine.TestSymbol[0];
                        PdfFormattedTextBlock lastTextBlock = wrappedLine.TestSymbol[wrappedLine.TestSymbol.Count - 1];
                        // Read before the trimming below, so a newline at the end of the
                        // paragraph's last piece is still recorded on its row.
                        isLineBreak = lastTextBlock.Text.EndsWith("\n");

                        if (columnIndex == wrappedLines.Count - 1)
                        {
                            // Whitespace is stripped at the very end and the very start of the
                            // paragraph. Other pieces keep theirs, apart from the per-row trim of
                            // each row's last block in the second pass.
                            lastTextBlock.Text = lastTextBlock.Text.TrimEnd(new System.Char[] { '\r', '\n', ' ', '\t' });
                        }

                        if (isParagraphStart)
                        {
                            firstTextBlock.Text = firstTextBlock.Text.TrimStart(new System.Char[] { '\r', '\n', ' ', '\t' });
                        }

                        // Measured after trimming, while the fit test above used the piece before
                        // this iteration's trim.
                        cellWidth -= wrappedLine.NavigateQueue;

                        isParagraphStart = false;

                        FormattedRow reflowedPhysicalLine = _rows[_rows.Count - 1];
                        reflowedPhysicalLine.Paragraph = _paragraphs[p];

                        for (int blockIndex = 0; blockIndex < wrappedLine.TestSymbol.Count; blockIndex++)
                        {
                            reflowedPhysicalLine.Blocks.Add(wrappedLine.TestSymbol[blockIndex]);
                        }

                        reflowedPhysicalLine.EndsWithLineBreak = isLineBreak;
                    }

                    // Marks the row that holds the paragraph's last piece.
                    _rows[_rows.Count - 1].IsParagraphEnd = true;
                }
            }

            //handle line blocks
            PdfFormattedBlockCollection blocks = null;
            // Second pass over all rows: merge the blocks, position the row, trim its end, and
            // give each block a SplitMenu value.
            for (int r = 0; r < _rows.Count; r++)
            {
                // Merging first turns adjacent pieces with the same formatting into one block, so
                // the trim and the width share below work on whole runs.
                _rows[r].MergeBlocks();

                // OffsetX uses the row's Width after merging; alignment and indent handling are in
                // FormattedRow.ComputeOffsetX.
                _rows[r].OffsetX = FormattedRow.ComputeOffsetX(_rows[r], width);

                cellWidth = _rows[r].AvailableWidth;
                // The next step trims trailing whitespace from the row's last block, which it
                // treats as a text block.
                blocks = _rows[r].Blocks;
                ((PdfFormattedTextBlock)blocks[blocks.Count - 1]).Text = ((PdfFormattedTextBlock)blocks[blocks.Count - 1]).Text.TrimEnd(new System.Char[] { '\r', '\n', ' ', '\t' });

                bool[] isResizableSpaces = new System.Boolean[blocks.Count];
                double totalResizableWidth = 0;
                int bulletIndex = 0;

                // On a paragraph's first row with a bullet, block 0 is the bullet. It keeps its
                // NavigateQueue as SplitMenu and is left out of the width share, because
                // AvailableWidth already excludes it.
                if (_rows[r].IsParagraphStart && _rows[r].Paragraph.Bullet != null)
                {
                    bulletIndex = 1;
                    _rows[r].Blocks[0].SplitMenu = _rows[r].Blocks[0].NavigateQueue;
                }

                // Blocks whose IncreaseDeployment is true share the leftover room. Every other
                // block keeps its own NavigateQueue, which is subtracted from the available width.
                for (int b = bulletIndex; b < blocks.Count; b++)
                {
                    isResizableSpaces[b] = blocks[b].IncreaseDeployment;
                    if (!isResizableSpaces[b])
                    {
                        cellWidth -= blocks[b].NavigateQueue;
                    }
                    else
                    {
                        totalResizableWidth += blocks[b].NavigateQueue;
                    }
                }

                for (int b = bulletIndex; b < blocks.Count; b++)
                {
                    if (isResizableSpaces[b])
                    {
                        // Each block that shares gets the leftover width in proportion to its
                        // NavigateQueue. Example: AvailableWidth 200, fixed blocks totalling 140,
                        // and sharing blocks of 10 and 20 leave 60, giving SplitMenu values of 20
                        // and 40.
                        blocks[b].SplitMenu = cellWidth * (blocks[b].NavigateQueue / totalResizableWidth);
                    }
                    else
                    {
                        blocks[b].SplitMenu = blocks[b].NavigateQueue;
                    }
                }
            }

            return _rows;
        }

        internal int GetFittingRowCount(double height)
        {
            // Discards the measured height and returns only the count.
            double addedHeight = 0d;
            int requiredRowCount = this.GetFittingRowCount(height, out addedHeight);
            return requiredRowCount;
        }

        /// <summary>
        /// Counts the leading rows that fit in height, using the same per-row amounts as Height.
        /// heightResult is the height of the fitted rows without the last one's SpacingAfter.
        /// </summary>
        internal int GetFittingRowCount(double height, out double heightResult)
        {
            int requiredRowCount = 0;
            heightResult = 0;

            double rowHeight = 0;
            double totalHeight = 0;
            for (int r = 0; r < _rows.Count; r++)
            {
                rowHeight = 0;
                if (_rows[r].IsParagraphStart)
                {
                    rowHeight += _rows[r].Paragraph.SpacingBefore;
                }

                if (r == 0 || _rows[r].IsParagraphStart)
                {
                    rowHeight += _rows[r].Ascent;
                }
                else
                {
                    switch (_rows[r].Paragraph.LineSpacingMode)
                    {
                        case PdfFormattedParagraphLineSpacing.Single:
                            rowHeight += _rows[r].Ascent;
                            break;
                        case PdfFormattedParagraphLineSpacing.Exact:
                            rowHeight += _rows[r].Paragraph.LineSpacing;
                            break;
                        case PdfFormattedParagraphLineSpacing.Multiple:
                            rowHeight += _rows[r].Ascent * _rows[r].Paragraph.LineSpacing;
                            break;
                        default:
                            break;
                    }
                }

                // The check comes before SpacingAfter is added, so a row fits even if its
                // paragraph's SpacingAfter would pass height; that spacing still counts against
                // the next row. Example: height 30, rows with Ascent 12, and SpacingAfter 8 on row
                // 1: rows 0 and 1 fit at 24, and row 2 would need 24 + 8 + 12 = 44.
                if (totalHeight + rowHeight > height)
                {
                    // Stops at the first row that does not fit; later, smaller rows are not tried.
                    break;
                }

                heightResult = totalHeight + rowHeight;

                requiredRowCount++;

                if (_rows[r].IsParagraphEnd)
                {
                    rowHeight += _rows[r].Paragraph.SpacingAfter;
                }

                totalHeight += rowHeight;
            }

            return requiredRowCount;
        }
        /// <summary>
        /// Converts the value of this instance to a System.String.
        /// </summary>
        /// <returns>A string whose value is the System.Object.ToString() value of each item.</returns>
        public override string ToString()
        {
            // Paragraphs are joined by a carriage return and line feed, with none after the last
            // one.
            string result = "";

            for (int p = 0; p < _paragraphs.Count; p++)
            {
                if (p > 0)
                {
                    result += "\r\n";
                }
                result += _paragraphs[p].ToString();
            }

            return result;
        }

        #endregion
    }
}
