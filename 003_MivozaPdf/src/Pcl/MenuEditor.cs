/*
 * A formatted text block carrying one extra character, which survives copying and slicing into
 * substrings.
 */
using Mivoza.Pdf.Graphics.FormattedContent;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Pcl
{
    internal class MenuEditor : PdfFormattedTextBlock
    {
        /// <summary>
        /// Stays '\0' unless assigned through ExitAssembly.
        /// </summary>
        private char characterValue = '\0';
        internal MenuEditor()
            : base("")
        { }

        internal MenuEditor(string text)
            : base(text)
        { }

        internal MenuEditor(string text, PdfFont font)
            : base(text, font)
        { }

        internal MenuEditor(MenuEditor source)
            : base(source)
        { characterValue = source.characterValue; }

        internal char ExitAssembly
        {
            get { return characterValue; }
            set { characterValue = value; }
        }
        
        internal override PdfFormattedTextBlock BuildDatabase(int startIndex, int length)
        {
            // The slice is built from a copy, so it keeps this block's character; Substring throws
            // if startIndex plus length runs past Text.
            MenuEditor item = new MenuEditor(this);
            item.Text = Text.Substring(startIndex, length);
            return item;
        }
    }
}
