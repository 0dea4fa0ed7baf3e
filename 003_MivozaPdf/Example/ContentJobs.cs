using System;
using System.IO;

using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.FormattedContent;

namespace Mivoza.Pdf.Example
{
    /// <summary>
    /// The jobs of text, images, barcodes, annotations, forms and navigation, each building a
    /// document from the files given.
    /// </summary>
    public static partial class ContentJobs
    {
        /// <summary>
        /// A page of text in a TrueType font file, once with the WinAnsi (simple) font and once
        /// with the Unicode (Identity-H) font, both embedded as subsets, next to Standard-14 text
        /// laid out in a rectangle and a formatted text block.
        /// </summary>
        public static PdfFixedDocument Text(string fontFile)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            PdfBrush black = new PdfBrush(PdfRgbColor.Black);

            using (FileStream input = File.OpenRead(fontFile))
            {
                PdfAnsiTrueTypeFont ansi = new PdfAnsiTrueTypeFont(input, 16, true);
                page.Graphics.DrawString("TrueType text: Größe café", ansi, black, 50, 50);
            }

            using (FileStream input = File.OpenRead(fontFile))
            {
                PdfUnicodeTrueTypeFont unicode = new PdfUnicodeTrueTypeFont(input, 16, true);
                page.Graphics.DrawString("Unicode text: Ελληνικά, Кириллица", unicode, black, 50, 80);
            }

            PdfStandardFont helvetica = new PdfStandardFont(PdfStandardFontFace.Helvetica, 12);
            PdfStringAppearanceOptions appearance = new PdfStringAppearanceOptions(helvetica, null, black);
            PdfStringLayoutOptions layout = new PdfStringLayoutOptions();
            layout.X = 50;
            layout.Y = 120;
            layout.Width = 200;
            layout.HorizontalAlign = PdfStringHorizontalAlign.Justified;
            page.Graphics.DrawString("Text laid out in a box of 200 points: the words wrap at the right edge and the lines are justified.",
                appearance, layout);

            PdfFormattedContent content = new PdfFormattedContent();
            PdfFormattedParagraph paragraph = new PdfFormattedParagraph();
            paragraph.Blocks.Add(new PdfFormattedTextBlock("Formatted ", new PdfStandardFont(PdfStandardFontFace.TimesRoman, 14)));
            paragraph.Blocks.Add(new PdfFormattedTextBlock("bold ", new PdfStandardFont(PdfStandardFontFace.TimesRomanBold, 14)));
            paragraph.Blocks.Add(new PdfFormattedTextBlock("and italic text.", new PdfStandardFont(PdfStandardFontFace.TimesRomanItalic, 14)));
            content.Paragraphs.Add(paragraph);
            page.Graphics.DrawFormattedContent(content, 300, 120, 250, 100);

            return document;
        }
    }
}
