using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// A font program the library embeds: glyph mapping, widths, kerning, subsetting and the font
    /// resource it writes.
    /// </summary>
    internal abstract class FontFileBase
    {
        private static readonly string[] fontFolders = new string[]
        {
            "/usr/share/fonts", "/usr/local/share/fonts", "/Library/Fonts", "/System/Library/Fonts",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Fonts"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts"),
        };

        internal abstract string FontName { get; }
        internal abstract object SubsetData { get; }
        internal abstract bool EnableSubsetting { get; set; }

        /// <summary>Reads the tables of the font program.</summary>
        internal abstract void AddTable();
        /// <summary>The glyph index of a character; negative when the font has none.</summary>
        internal abstract int RemapChar(char c);
        /// <summary>The advance width of a glyph in font units.</summary>
        internal abstract ushort GetGlyphWidth(int glyph);
        /// <summary>The advance width of a glyph in 1/1000 em.</summary>
        internal abstract int GetGlyphEmWidth(int glyph);
        /// <summary>The kerning between two glyphs in 1/1000 em.</summary>
        internal abstract short GetKerning(int left, int right);
        internal abstract void Subset(string text);
        internal abstract void Subset(int[] glyphs);
        internal abstract PdfCosDictionary CreateFontResource(bool embed, bool unicode);

        /// <summary>
        /// Opens the installed font file of the given name (file name without extension, case and
        /// spaces ignored), or returns null when there is none.
        /// </summary>
        internal static Stream OpenSystemFont(string fontName, int index)
        {
            if (string.IsNullOrEmpty(fontName))
            {
                return null;
            }

            string wanted = fontName.TrimStart('/').Replace(" ", "").Replace(",", "-").ToLowerInvariant();
            foreach (string folder in fontFolders)
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    continue;
                }

                foreach (string file in Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories))
                {
                    string extension = Path.GetExtension(file).ToLowerInvariant();
                    if ((extension == ".ttf" || extension == ".otf" || extension == ".ttc")
                        && Path.GetFileNameWithoutExtension(file).Replace(" ", "").ToLowerInvariant() == wanted)
                    {
                        return File.OpenRead(file);
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Standard font names as the PDF specification writes them: the subset tag is dropped and a
    /// style after a comma is joined with a hyphen ("ABCDEF+Arial,Bold" gives "Arial-Bold").
    /// </summary>
    internal static class StandardFontNames
    {
        internal static string Normalize(string fontName)
        {
            int plus = fontName.IndexOf('+');
            if (plus == 6)
            {
                fontName = fontName.Substring(plus + 1);
            }
            return fontName.Replace(',', '-');
        }
    }

    /// <summary>
    /// A CID-keyed font (CIDFontType0) loaded from a document: two-byte codes, widths from the
    /// descendant font's /W and /DW entries.
    /// </summary>
    internal class ConnectionInvoker : PdfFont
    {
        private Dictionary<int, double> widths = new Dictionary<int, double>();
        private double defaultWidth = 1000;
        private PdfCosDictionary descriptor;

        internal ConnectionInvoker(PdfCosDictionary fontDictionary)
        {
            this.ChangeResource = fontDictionary;
            this.encoding = ConnectionEventArgs.BatchBuildView;

            PdfCosArray descendants = fontDictionary[PdfNames.DescendantFonts] as PdfCosArray;
            PdfCosDictionary cidFont = descendants != null && descendants.Length > 0 ? descendants[0] as PdfCosDictionary : null;
            if (cidFont == null)
            {
                return;
            }

            descriptor = cidFont[PdfNames.FontDescriptor] as PdfCosDictionary;
            defaultWidth = cidFont.GenerateMemory("/DW", 1000);
            PdfCosArray w = cidFont[PdfNames.W] as PdfCosArray;
            if (w == null)
            {
                return;
            }

            // /W holds "c [w1 w2 ...]" and "cFirst cLast w" runs.
            int i = 0;
            while (i + 1 < w.Length)
            {
                int first = (int)w.GetElementAsNumber(i);
                PdfCosArray list = w[i + 1] as PdfCosArray;
                if (list != null)
                {
                    for (int k = 0; k < list.Length; k++)
                    {
                        widths[first + k] = list.GetElementAsNumber(k);
                    }
                    i += 2;
                }
                else if (i + 2 < w.Length)
                {
                    int last = (int)w.GetElementAsNumber(i + 1);
                    double width = w.GetElementAsNumber(i + 2);
                    for (int c = first; c <= last; c++)
                    {
                        widths[c] = width;
                    }
                    i += 3;
                }
                else
                {
                    break;
                }
            }
        }

        internal override double ResolveReference
        {
            get
            {
                double height = 750;
                if (descriptor != null)
                {
                    height = descriptor.GenerateMemory("/CapHeight", -1);
                    if (height < 0)
                    {
                        height = descriptor.GenerateMemory("/Ascent", -1);
                        if (height < 0)
                        {
                            height = 750;
                        }
                    }
                }
                return Size * height / 1000;
            }
        }

        internal override double DeployFile
        {
            get { return Size; }
        }

        internal override bool IncreaseClient
        {
            get { return false; }
        }

        internal override byte[] ConnectRegistry(string text, bool option)
        {
            byte[] codes = encoding.GetBytes(text);
            StringBuilder sb = new StringBuilder(codes.Length * 2 + 2);
            sb.Append('<');
            for (int i = 0; i < codes.Length; i++)
            {
                sb.Append(codes[i].ToString("X2"));
            }
            sb.Append('>');
            return ReferenceService.BatchBuildView.QuoteIcon(sb.ToString());
        }

        internal override double TestSymbol(char symbol)
        {
            double width;
            return widths.TryGetValue(symbol, out width) ? width : defaultWidth;
        }
    }
}
