/*
 * Holds one extracted run of text with its glyphs, font name and sizes, pen, brush, font
 * dictionary and four corner points. Setting Glyphs rebuilds Text by joining each glyph's Text,
 * but it leaves the corners alone; FormatClient then derives them from the first and last glyph. A
 * caller that replaces the glyphs should therefore call FormatClient afterwards, as OpenStream
 * does when it cuts out a sub-range. FriendlyFontName turns the PostScript name into a display
 * name by rewriting its suffixes. GetEmbeddedFontData reads the decoded font program from the
 * dictionary kept in QuoteIcon.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Represents text fragment.
    /// </summary>
    public sealed class PdfTextFragment
    {
        /// <summary>
        /// Kept in step with the glyphs by the Glyphs setter. It can also be set on its own, and
        /// then it need not match the glyphs.
        /// </summary>
        private string text = null;
        private string fontName = null;
        /// <summary>
        /// The FontSize setter copies its value into transformedFontSize, so the two differ only
        /// once TransformedFontSize is set after FontSize.
        /// </summary>
        private double fontSize = 0;
        private double transformedFontSize = 0;
        /// <summary>
        /// FormatClient fills these as follows: entry 0 from the first glyph's corner 0, entries 1
        /// and 2 from the last glyph's corners 1 and 2, and entry 3 from the first glyph's corner
        /// 3. FragmentCorners hands out this same array.
        /// </summary>
        private PdfPoint[] origCorners = new PdfPoint[4];
        private PdfTextGlyphCollection glyphs = null;
        private PdfPen pen = null;
        private PdfBrush brush = null;

        /// <summary>
        /// Font dictionary the fragment was drawn with. GetEmbeddedFontData reads it, and
        /// OpenStream passes it on to sub-fragments through QuoteIcon.
        /// </summary>
        private Mivoza.Pdf.Core.Cos.PdfCosDictionary fontDict = null;

        /// <summary>
        /// Every corner gets its own PdfPoint before any glyphs are known. FormatClient replaces
        /// them later.
        /// </summary>
        internal PdfTextFragment()
        {
            this.origCorners[0] = new PdfPoint();
            this.origCorners[1] = new PdfPoint();
            this.origCorners[2] = new PdfPoint();
            this.origCorners[3] = new PdfPoint();
        }

        /// <summary>
        /// Gets text content of this text fragment.
        /// </summary>
        public string Text
        {
            get { return this.text; }
            internal set { this.text = value; }
        }

        /// <summary>
        /// Gets PostScript font name of the font used in the text fragment.
        /// </summary>
        public string PostScriptFontName
        {
            get { return this.fontName; }
            internal set { this.fontName = value; }
        }

        /// <summary>
        /// Gets friendly font name to display to user.
        /// </summary>
        public string FriendlyFontName
        {
            // Works in a fixed order. Oblique forms become Italic, then one style suffix is
            // stripped and remembered, then a trailing MT and a trailing PS are stripped, and then
            // the first inner MT- is removed. Last, the style tags are appended after slashes.
            // Example: Sample-BoldOblique becomes Sample-BoldItalic, loses its 11-character suffix
            // and ends as Sample/Bold/Italic.
            get
            {
                string friendlyFontName = this.fontName;
                bool bold = false;
                bool italic = false;
                bool semiBold = false;

                // Oblique names are first rewritten as Italic, so the suffix checks below only
                // need to look for Italic.
                if (friendlyFontName.IndexOf("-BoldOblique") != -1)
                {
                    friendlyFontName = friendlyFontName.Replace("-BoldOblique", "-BoldItalic");
                }

                if (friendlyFontName.IndexOf("-Oblique") != -1)
                {
                    friendlyFontName = friendlyFontName.Replace("-Oblique", "-Italic");
                }

                // The combined suffix is tested before -Bold and -Italic. The counts 11, 5, 9 and
                // 7 are the lengths of the suffixes being cut.
                if (friendlyFontName.EndsWith("-BoldItalic"))
                {
                    bold = true;
                    italic = true;
                    friendlyFontName = friendlyFontName.Remove(friendlyFontName.Length - 11, 11);
                }

                if (friendlyFontName.EndsWith("-Bold"))
                {
                    bold = true;
                    friendlyFontName = friendlyFontName.Remove(friendlyFontName.Length - 5, 5);
                }

                if (friendlyFontName.EndsWith("-SemiBold"))
                {
                    semiBold = true;
                    friendlyFontName = friendlyFontName.Remove(friendlyFontName.Length - 9, 9);
                }

                if (friendlyFontName.EndsWith("-Italic"))
                {
                    italic = true;
                    friendlyFontName = friendlyFontName.Remove(friendlyFontName.Length - 7, 7);
                }

                // MT is stripped before PS, so a name ending in PSMT loses both. Example:
                // SamplePSMT-Bold becomes SamplePSMT, then SamplePS, then Sample, and returns
                // Sample/Bold.
                if (friendlyFontName.EndsWith("MT"))
                {
                    friendlyFontName = friendlyFontName.Remove(friendlyFontName.Length - 2, 2);
                }

                if (friendlyFontName.EndsWith("PS"))
                {
                    friendlyFontName = friendlyFontName.Remove(friendlyFontName.Length - 2, 2);
                }

                // All three characters, the hyphen included, are removed. Example: SampleMT-Light
                // becomes SampleLight.
                int mtIndex = friendlyFontName.IndexOf("MT-");

                if (mtIndex != -1)
                {
                    friendlyFontName = friendlyFontName.Remove(mtIndex, 3);
                }

                // Tags are appended in the order Bold, SemiBold, Italic.
                if (bold)
                {
                    friendlyFontName += "/Bold";
                }

                if (semiBold)
                {
                    friendlyFontName += "/SemiBold";
                }

                if (italic)
                {
                    friendlyFontName += "/Italic";
                }

                return friendlyFontName;
            }
        }

        /// <summary>
        /// Gets font size.
        /// </summary>
        public double FontSize
        {
            get { return this.fontSize; }
            // This setter also overwrites TransformedFontSize, so a different transformed size
            // must be set after FontSize.
            internal set { this.fontSize = value; this.transformedFontSize = this.fontSize; }
        }

        /// <summary>
        /// Gets transformed font size.
        /// </summary>
        public double TransformedFontSize
        {
            get { return this.transformedFontSize; }
            internal set { this.transformedFontSize = value; }
        }

        /// <summary>
        /// Gets fragment corners positions in untransformed state.
        /// </summary>
        public PdfPoint[] FragmentCorners
        {
            // Returns the live array, so a caller that changes its entries changes this fragment's
            // corners.
            get { return this.origCorners; }
            internal set { this.origCorners = value; }
        }

        /// <summary>
        /// Gets fragment glyphs.
        /// </summary>
        public PdfTextGlyphCollection Glyphs
        {
            get { return this.glyphs; }
            // Rebuilds Text by joining the Text of each glyph in order, and a glyph whose Text is
            // null adds nothing. Corners are not touched here, so FormatClient has to run
            // afterwards.
            internal set
            {
                this.glyphs = value;
                var sb = new System.Text.StringBuilder();

                for (int i = 0; i < this.glyphs.Count; i++)
                {
                    sb.Append(this.glyphs[i].Text);
                }

                this.text = sb.ToString();
            }
        }

        /// <summary>
        /// Gets pen associated with this instance.
        /// </summary>
        public Mivoza.Pdf.Graphics.PdfPen Pen
        {
            get { return this.pen; }
            internal set { this.pen = value; }
        }

        /// <summary>
        /// Gets brush associated with this instance.
        /// </summary>
        public Mivoza.Pdf.Graphics.PdfBrush Brush
        {
            get { return this.brush; }
            internal set { this.brush = value; }
        }

        /// <summary>
        /// Exposes the font dictionary field. Setting it changes neither Text nor the corners.
        /// </summary>
        internal Mivoza.Pdf.Core.Cos.PdfCosDictionary QuoteIcon
        {
            get { return this.fontDict; }
            set { this.fontDict = value; }
        }

        /// <summary>
        /// Returns System.String containing the content of this text fragment. 
        /// </summary>
        /// <returns>System.String containing the content of this text fragment.</returns>
        public override string ToString()
        {
            return this.text;
        }

        /// <summary>
        /// Gets embedded font program byte array. Embedded font programs may be in unknown format, for example CFF. Support for some font formats may be added in future releases of the product.
        /// </summary>
        /// <returns>Embedded font program if font program was found, otherwise null value.</returns>
        public byte[] GetEmbeddedFontData()
        {
            // When the font has a DescendantFonts array, the first descendant's dictionary is
            // searched instead of the top-level one. FontFile, FontFile2 and FontFile3 are then
            // tried in that order. The first stream found is returned decoded, and null is
            // returned when none is found.
            byte[] fontData = null;

            var dict = this.fontDict;
            var descendantFonts = dict[Mivoza.Pdf.Core.PdfNames.DescendantFonts] as Mivoza.Pdf.Core.Cos.PdfCosArray;

            if (descendantFonts != null)
            {
                if (descendantFonts.Length > 0)
                {
                    // If the first descendant is not a dictionary, dict becomes null and the
                    // method returns null.
                    dict = descendantFonts[0] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
                }
            }

            if (dict != null)
            {
                var fontDescriptor = dict[Mivoza.Pdf.Core.PdfNames.FontDescriptor] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;

                if (fontDescriptor != null)
                {
                    var fontFile = fontDescriptor[Mivoza.Pdf.Core.PdfNames.FontFile] as Mivoza.Pdf.Core.Cos.PdfCosStream;

                    if (fontFile == null)
                    {
                        fontFile = fontDescriptor[Mivoza.Pdf.Core.PdfNames.FontFile2] as Mivoza.Pdf.Core.Cos.PdfCosStream;
                        
                        if (fontFile == null)
                        {
                            fontFile = fontDescriptor[Mivoza.Pdf.Core.PdfNames.FontFile3] as Mivoza.Pdf.Core.Cos.PdfCosStream;
                        }
                    }

                    if (fontFile != null)
                    {
                        // Reads the decoded stream into a buffer of its full length, then sets its
                        // position back to 0.
                        var decodededFontFile = fontFile.DecodedStream;
                        fontData = new byte[decodededFontFile.Length];
                        decodededFontFile.Read(fontData, 0, fontData.Length);
                        decodededFontFile.Position = 0;
                    }
                }
            }

            return fontData;
        }

        /// <summary>
        /// Returns a fragment holding glyphs first through first+count-1. A negative first becomes
        /// 0, and a count that runs past the end is shortened. When the range covers every glyph,
        /// this same instance is returned rather than a new one. Example: with 10 glyphs, first 7
        /// and count 5 gives count 3, so glyphs 7 to 9 are returned.
        /// </summary>
        internal PdfTextFragment OpenStream(int first, int count)
        {
            if (first < 0)
            {
                first = 0;
            }

            if ((first + count) > this.glyphs.Count)
            {
                count = this.glyphs.Count - first;
            }

            if ((first == 0) && (count == this.glyphs.Count))
            {
                return this;
            }

            PdfTextFragment newFragment = new PdfTextFragment();
            newFragment.PostScriptFontName = this.fontName;
            // FontSize must come before TransformedFontSize, because its setter overwrites the
            // transformed size.
            newFragment.FontSize = this.fontSize;
            newFragment.TransformedFontSize = this.transformedFontSize;
            // The font dictionary, pen and brush are taken over from the source fragment
            // unchanged.
            newFragment.QuoteIcon = this.fontDict;
            newFragment.Pen = this.pen;
            newFragment.Brush = this.brush;

            var list = new List<PdfTextGlyph>();

            for (int i = first; i < (first + count); i++)
            {
                list.Add(this.glyphs[i]);
            }

            // Assigning Glyphs rebuilds the new fragment's Text, and FormatClient then sets its
            // corners from the cut glyphs.
            newFragment.Glyphs = new PdfTextGlyphCollection(list);
            newFragment.FormatClient();

            return newFragment;
        }

        /// <summary>
        /// Corners 0 and 3 come from the first glyph and corners 1 and 2 from the last glyph, so
        /// the fragment spans every glyph between them. With no glyphs, every corner is set to (0,
        /// 0).
        /// </summary>
        internal void FormatClient()
        {
            if (this.glyphs.Count > 0)
            {
                this.origCorners[0] = this.glyphs[0].GlyphCorners[0];
                this.origCorners[1] = this.glyphs[this.glyphs.Count - 1].GlyphCorners[1];
                this.origCorners[2] = this.glyphs[this.glyphs.Count - 1].GlyphCorners[2];
                this.origCorners[3] = this.glyphs[0].GlyphCorners[3];
            }
            else
            {
                this.origCorners[0] = new PdfPoint(0, 0);
                this.origCorners[1] = new PdfPoint(0, 0);
                this.origCorners[2] = new PdfPoint(0, 0);
                this.origCorners[3] = new PdfPoint(0, 0);
            }
        }
    } // End public sealed class PdfTextFragment
}
