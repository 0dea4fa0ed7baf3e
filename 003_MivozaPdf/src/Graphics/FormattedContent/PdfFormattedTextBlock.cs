/*
 * Models a run of text with a font, text and background brushes, a background offset, and lists of
 * superscript and subscript blocks. It supplies the measurements the row layout reads: OpenStream
 * and FormatClient come from the font, and NavigateQueue comes from the font's ExitAssembly of the
 * text plus the scripts. SplitMenu holds a value set during wrapping. SplitIntoWords cuts the text
 * into pieces through BuildDatabase, which copies the formatting. ToggleSelection decides whether
 * a following block may be merged into this one, BatchBuildView performs the merge, and
 * FormattedRow.MergeBlocks calls them in that order.
 */
using System.Collections.Generic;

namespace Mivoza.Pdf.Graphics.FormattedContent
{
    /// <summary>
    /// Represents a formatted text block.
    /// </summary>
    public class PdfFormattedTextBlock : PdfFormattedBlock
    {
        #region Fields

        /// <summary>
        /// Backs SplitMenu. It is not derived from the text; it holds whatever WrapRows assigns and
        /// starts at 0.
        /// </summary>
        private System.Double _width;
        /// <summary>
        /// Never null: every constructor and the Text setter replace null with an empty string.
        /// </summary>
        protected System.String text;
        private PdfFont _font;
        private PdfBrush _textColor;
        private PdfBrush _backgroundColor;
        private double _backgroundBaselineOffset;
        private System.Collections.Generic.List<PdfFormattedTextBlock> _superscript;
        private System.Collections.Generic.List<PdfFormattedTextBlock> _subscript;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormattedTextBlock"/> class.
        /// </summary>
        public PdfFormattedTextBlock()
            : this("")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormattedTextBlock"/> class.
        /// </summary>
        /// <param name="text">The text content.</param>
        public PdfFormattedTextBlock(System.String text)
        {
            this.text = text != null ? text : "";
            // Defaults are Helvetica at size 10 and a black text brush, with no background brush.
            _font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            _textColor = new PdfBrush(PdfRgbColor.Black);

            _superscript = new List<PdfFormattedTextBlock>();
            _subscript = new List<PdfFormattedTextBlock>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormattedTextBlock"/> class.
        /// </summary>
        /// <param name="text">The text content.</param>
        /// <param name="font">The font.</param>
        public PdfFormattedTextBlock(System.String text, PdfFont font)
        {
            this.text = text != null ? text : "";
            // Stored as given, even when null, unlike the Font setter. The font-based properties
            // below check for null and then contribute 0.
            _font = font;
            _textColor = new PdfBrush(PdfRgbColor.Black);

            _superscript = new List<PdfFormattedTextBlock>();
            _subscript = new List<PdfFormattedTextBlock>();
        }

        /// <summary>
        /// Takes the same font, brush, action and structure element references as the source. The
        /// script lists are new lists holding the source's blocks, so later adds or removes do not
        /// touch the source's lists, while the blocks themselves are shared. SplitMenu is not
        /// carried over.
        /// </summary>
        internal PdfFormattedTextBlock(PdfFormattedTextBlock source)
        {
            this.text = source.Text;
            _font = source.Font;
            _textColor = source.TextColor;
            _backgroundColor = source.BackgroundColor;
            this._backgroundBaselineOffset = source._backgroundBaselineOffset;
            this.action = source.Action;
            this.StructureElement = source.StructureElement;
            _superscript = new List<PdfFormattedTextBlock>();
            _superscript.AddRange(source.Superscript);
            _subscript = new List<PdfFormattedTextBlock>();
            _subscript.AddRange(source.Subscript);
        }

        #endregion

        #region Properties

        internal override double OpenStream
        {
            get
            {
                // Without a font, a row containing this block takes 0 from it for Ascent.
                if (_font == null)
                {
                    return 0;
                }

                return _font.DeployFile;
            }
        }

        internal override double FormatClient
        {
            get
            {
                if (_font == null)
                {
                    return 0;
                }
                return _font.ResolveReference;
            }
        }

        internal override double NavigateQueue
        {
            get
            {
                double width = 0;

                if (_font != null && text != null)
                {
                    // The text is measured only when there is a font; without one, only the script
                    // part remains.
                    width = _font.ExitAssembly(text);
                }

                // Only the larger of the superscript and subscript totals is added, not their sum.
                // Example: text 40, superscripts 5 and 3, and a subscript of 6 give 40 + max(8, 6)
                // = 48.
                width += System.Math.Max(this.SuperscriptWidth, this.SubscriptWidth);

                return width;
            }
        }

        internal System.Double SuperscriptWidth
        {
            get
            {
                double superWidth = 0;

                for (int i = 0; i < _superscript.Count; i++)
                {
                    superWidth += _superscript[i].NavigateQueue;
                }

                return superWidth;
            }
        }

        internal System.Double SuperscriptBaselineOffset
        {
            get
            {
                double maxSuperscriptAscent = 0;

                for (int i = 0; i < _superscript.Count; i++)
                {
                    // Uses the largest FormatClient among the superscripts; with none, the result
                    // is this block's own FormatClient.
                    maxSuperscriptAscent = System.Math.Max(_superscript[i].FormatClient, maxSuperscriptAscent);
                }

                // Example: FormatClient 8 with a largest superscript FormatClient of 6 gives 8 -
                // 0.65 * 6 = 4.1.
                return this.FormatClient - 0.65 * maxSuperscriptAscent;
            }
        }

        internal System.Double SubscriptWidth
        {
            get
            {
                double subWidth = 0;

                for (int i = 0; i < _subscript.Count; i++)
                {
                    subWidth += _subscript[i].NavigateQueue;
                }

                return subWidth;
            }
        }

        internal System.Double SubscriptBaselineOffset
        {
            get
            {
                double maxSubscriptAscent = 0;

                for (int i = 0; i < _subscript.Count; i++)
                {
                    maxSubscriptAscent = System.Math.Max(_subscript[i].FormatClient, maxSubscriptAscent);
                }

                // Depends only on the subscripts, not on this block: a largest subscript
                // FormatClient of 6 gives -1.8, and no subscripts give 0.
                return -0.3 * maxSubscriptAscent;
            }
        }

        internal override double SplitMenu
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        /// <summary>
        /// True when the text contains at least one space; WrapRows stretches such blocks to share
        /// a row's leftover width. Empty text gives false.
        /// </summary>
        internal override bool IncreaseDeployment
        {
            get
            {
                for (int c = 0; c < text.Length; c++)
                {
                    if (text[c] == ' ')
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the text content.
        /// </summary>
        /// <value>The text.</value>
        public System.String Text
        {
            get
            {
                return text;
            }
            set
            {
                // Null becomes an empty string, so the width and space checks never see null text.
                text = value != null ? value : "";
            }
        }

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        /// <value>The font.</value>
        public PdfFont Font
        {
            get
            {
                return _font;
            }
            set
            {
                // Rejects null, though the two-argument constructor can still leave the font null.
                if (value == null)
                {
                    throw new System.ArgumentNullException("Font");
                }

                _font = value;
            }
        }

        /// <summary>
        /// Gets or sets the text color.
        /// </summary>
        /// <value>The color of the text.</value>
        public PdfBrush TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                _textColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the background color of the text.
        /// </summary>
        /// <value>The color of the text background.</value>
        public PdfBrush BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            set
            {
                _backgroundColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the offset of top line of background from baseline. Negative values calculated downwards from baseline.
        /// </summary>
        public double BackgroundBaselineOffset
        {
            get
            {
                return _backgroundBaselineOffset;
            }
            set
            {
                _backgroundBaselineOffset = value;
            }
        }

        /// <summary>
        /// Gets the list of text blocks rendered as superscript.
        /// </summary>
        public List<PdfFormattedTextBlock> Superscript
        {
            get
            {
                return _superscript;
            }
        }

        /// <summary>
        /// Gets the list of text blocks rendered with subscript.
        /// </summary>
        public List<PdfFormattedTextBlock> Subscript
        {
            get
            {
                return _subscript;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Converts the value of this instance to a System.String.
        /// </summary>
        /// <returns>A string whose value is the System.Object.ToString() value of each item.</returns>
        public override string ToString()
        {
            return text;
        }

        internal virtual PdfFormattedTextBlock BuildDatabase(int start, int length)
        {
            // Starts from a formatting copy and then clears both script lists, so pieces never
            // carry superscripts or subscripts. Substring throws if start and length fall outside
            // the text.
            PdfFormattedTextBlock _block = new PdfFormattedTextBlock(this);
            _block.Text = this.Text.Substring(start, length);
            _block.Superscript.Clear();
            _block.Subscript.Clear();
            return _block;
        }

        internal System.Collections.Generic.List<PdfFormattedTextBlock> SplitIntoWords()
        {
            List<PdfFormattedTextBlock> result = new List<PdfFormattedTextBlock>();
            PdfFormattedTextBlock lineTextBlock = null;
            int lineStartIndex = 0;
            int lineEndIndex = -1;
            // Carriage returns are dropped and tabs become spaces, so only spaces and newlines
            // separate pieces.
            string text = this.text.Replace("\r", "");
            text = text.Replace("\t", " ");

            // The pieces are cut from this copy, which carries the normalized text and has its
            // scripts cleared by BuildDatabase.
            PdfFormattedTextBlock wholeLineTextBlock = this.BuildDatabase(0, this.Text.Length);
            wholeLineTextBlock.Text = text;

            char[] separators = { ' ', '\n' };

            // Each pass cuts one piece: a word with all the spaces after it, plus the following
            // newline if the spaces end on one. Example: "ab  cd\nef" gives "ab  ", "cd\n" and
            // "ef".
            while (lineStartIndex != lineEndIndex)
            {
                lineEndIndex = text.IndexOfAny(separators, lineStartIndex);

                // No separator is left, so the rest of the text is the last piece, and setting
                // lineEndIndex to lineStartIndex ends the loop. When the text ends in a separator
                // this piece is empty and is dropped below.
                if (lineEndIndex == -1)
                {
                    lineTextBlock = wholeLineTextBlock.BuildDatabase(lineStartIndex, text.Length - (lineStartIndex));
                    lineEndIndex = lineStartIndex;
                }
                else
                {
                    // Extends over the whole run of spaces starting at the separator position.
                    while (lineEndIndex < text.Length && text[lineEndIndex] == ' ')
                    {
                        lineEndIndex++;
                    }

                    // If the run is followed by a newline, the newline joins the piece. Otherwise
                    // lineEndIndex steps back onto the last space, keeping the next word out.
                    if (lineEndIndex >= text.Length || text[lineEndIndex] != '\n')
                    {
                        lineEndIndex--;
                    }

                    lineTextBlock = wholeLineTextBlock.BuildDatabase(lineStartIndex, lineEndIndex - (lineStartIndex) + 1);
                    lineStartIndex = lineEndIndex + 1;
                }

                // Empty pieces are skipped, such as the one after a trailing separator, so empty
                // text returns an empty list.
                if (lineTextBlock.Text.Length > 0)
                {
                    result.Add(lineTextBlock);
                }
            }

            // The source's scripts go onto the last piece only.
            if (result.Count > 0)
            {
                result[result.Count - 1].Superscript.AddRange(_superscript);
                result[result.Count - 1].Subscript.AddRange(_subscript);
            }

            return result;
        }

        /// <summary>
        /// Merge test used by MergeBlocks. It is true only when the other block is a text block
        /// with the same font, text brush, background brush and action references, when this block
        /// has no superscripts or subscripts, and when the other block has no superscripts.
        /// </summary>
        internal override bool ToggleSelection(PdfFormattedBlock block)
        {
            bool result = false;
            PdfFormattedTextBlock textBlock = block as PdfFormattedTextBlock;
            if (textBlock != null)
            {
                result = ((object)this._font == (object)textBlock.Font) && ((object)_textColor == (object)textBlock.TextColor) && ((object)this._backgroundColor == (object)textBlock.BackgroundColor) && ((object)this.action == (object)textBlock.Action);
                result = result && _superscript.Count == 0 && _subscript.Count == 0 && textBlock._superscript.Count == 0 && textBlock._superscript.Count == 0;
            }

            // A MenuEditor block never merges, even if the checks above passed.
            if (block is Mivoza.Pdf.Pcl.MenuEditor)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Appends the other text block's text and script blocks to this one; a non-text block
        /// changes nothing. MergeBlocks removes the other block afterwards.
        /// </summary>
        internal override void BatchBuildView(PdfFormattedBlock value)
        {
            PdfFormattedTextBlock textBlock = value as PdfFormattedTextBlock;
            if (textBlock != null)
            {
                this.text += textBlock.Text;
                _superscript.AddRange(textBlock._superscript);
                _subscript.AddRange(textBlock._subscript);
            }
        }

        #endregion
    }
}
