/*
 * Builds documents with the example's ContentJobs and saves each one to memory with Save. Each
 * test then reads the written PDF back as text through PdfFile. Find picks the objects that
 * contain a marker, Objects maps object numbers to object text, and StreamData cuts out a stream's
 * data. Inflate unpacks a Flate stream, Content joins every stream written without a filter, and
 * Referenced follows an indirect reference from one object to another. The barcode tests go
 * further and decode symbols again from the coordinates of the drawn bars. Input files are written
 * to temporary paths, while the font is read from a fixed system path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mivoza.Pdf.Example;
using Mivoza.Pdf.Graphics;
using Xunit;

namespace Mivoza.Pdf.Tests.Content
{
    /// <summary>
    /// The example's text, picture, barcode, annotation and form jobs, each saved and read back.
    /// </summary>
    public class ContentJobTests
    {
        /// <summary>DejaVu Sans, from Debian's fonts-dejavu-core (installed on the CI machine).</summary>
        internal const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        /// <summary>
        /// Nothing touches the disk: MemoryStream.ToArray copies only the written length, not the
        /// buffer's spare capacity, so PdfFile gets exactly the saved file.
        /// </summary>
        internal static PdfFile Save(PdfFixedDocument document)
        {
            MemoryStream output = new MemoryStream();
            document.Save(output);
            return new PdfFile(output.ToArray());
        }

        internal static byte[] Inflate(string streamObject)
        {
            // StreamData returns the stream bytes as a string, and Latin1 maps each char from 0 to
            // 255 back to the same byte, so binary data survives as long as each char holds one
            // byte. ZLibStream, unlike DeflateStream, expects the two-byte zlib header that
            // /FlateDecode data carries.
            byte[] data = Encoding.Latin1.GetBytes(PdfFile.StreamData(streamObject));
            using (ZLibStream zlib = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                MemoryStream result = new MemoryStream();
                zlib.CopyTo(result);
                return result.ToArray();
            }
        }

        internal static string Content(PdfFile pdf)
        {
            // Any object whose text has "stream" and no "/Filter" counts, and they are joined in
            // the order Objects.Values yields them, so a regex over the result can see streams of
            // more than one object.
            return string.Concat(pdf.Objects.Values.Where(o => o.Contains("stream") && !o.Contains("/Filter")).Select(PdfFile.StreamData));
        }

        private static string Referenced(PdfFile pdf, string body, string key)
        {
            // Reads the object number after "key " in an indirect reference: for a body holding
            // "/ToUnicode 12 0 R", at points at '1', the next space ends "12", and Objects[12] is
            // returned. If key is absent, IndexOf gives -1, at becomes key.Length, and the number
            // is read from that offset of body instead.
            int at = body.IndexOf(key + " ", StringComparison.Ordinal) + key.Length + 1;
            int number = int.Parse(body.Substring(at, body.IndexOf(' ', at) - at));
            return pdf.Objects[number];
        }

        [Fact]
        public void Text_EmbedsTrueTypeSubsetsWithWidthsAndUnicodeMap()
        {
            // One job draws with both kinds of TrueType font from the same file, so exactly one
            // WinAnsi font and one Type0 font with its CIDFontType2 descendant are expected.
            PdfFile pdf = Save(ContentJobs.Text(FontFile));

            string ansi = Assert.Single(pdf.Find("/Subtype /TrueType"));
            // A subset font's BaseFont starts with a tag of six capital letters and a '+', so this
            // match proves that the ANSI font was subset and not embedded whole.
            Assert.Matches(@"/BaseFont /[A-Z]{6}\+DejaVuSans", ansi);
            Assert.Contains("/Encoding /WinAnsiEncoding", ansi);
            Assert.Contains("/FirstChar 32", ansi);

            string type0 = Assert.Single(pdf.Find("/Subtype /Type0"));
            Assert.Contains("/Encoding /Identity-H", type0);
            string cidFont = Assert.Single(pdf.Find("/Subtype /CIDFontType2"));
            Assert.Contains("/CIDToGIDMap /Identity", cidFont);

            // Each font program is a TrueType file, smaller than the font it was cut from.
            List<string> programs = pdf.Objects.Values.Where(o => o.Contains("/Length1")).ToList();
            // /Length1 appears only in the dictionaries of embedded TrueType programs, one for
            // each of the two fonts.
            Assert.Equal(2, programs.Count);
            foreach (string program in programs)
            {
                byte[] font = Inflate(program);
                // 00 01 00 00 is the sfnt version that opens a TrueType font file, so the inflated
                // data is a font and not, for example, a CFF program.
                Assert.Equal(new byte[] { 0, 1, 0, 0 }, font.Take(4).ToArray());
                // Half the size of the source file is the bound that each subset must stay under.
                Assert.True(font.Length < new FileInfo(FontFile).Length / 2);
            }

            // The ToUnicode map gives the characters of the Identity-H glyph codes back.
            string toUnicode = Encoding.ASCII.GetString(Inflate(Referenced(pdf, type0, "/ToUnicode")));
            // The map's destinations are Unicode values in hex, so these two entries show that the
            // text's non-Latin characters can be copied back out.
            Assert.Contains("<0395>", toUnicode);
            Assert.Contains("<041A>", toUnicode);

            string content = Content(pdf);
            // The WinAnsi line is written as one literal string in a TJ array, with its accented
            // letters kept as single characters.
            Assert.Contains("[(TrueType text: Gr\u00F6\u00DFe caf\u00E9)] TJ", content);
            Assert.Contains("(Text)", content);
            Assert.Contains("[(bold )] TJ", content);
        }

        [Fact]
        public void Pictures_DrawPngGifTiffAndSvg()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string[] files = new string[]
            {
                Write(folder, "a.png", ContentRuleTests.Png(2, 2, true)),
                Write(folder, "b.gif", ContentRuleTests.Gif),
                Write(folder, "c.tif", ContentRuleTests.Tiff(2, 2)),
                Write(folder, "d.svg", Encoding.UTF8.GetBytes(ContentRuleTests.Svg)),
            };

            // Four files are given to the job, and each is expected on its own page.
            PdfFile pdf = Save(ContentJobs.Pictures(files, 0));

            List<string> images = pdf.Find("/Subtype /Image");
            // The PNG, its alpha mask, the GIF and the TIFF.
            Assert.Equal(4, images.Count);
            // Of the four images, only the RGBA PNG has an alpha mask, and only the GIF's palette
            // makes an /Indexed image.
            Assert.Single(images, i => i.Contains("/SMask "));
            Assert.Single(images, i => i.Contains("/Indexed"));
            // The trailing slash keeps "/Type /Pages" from matching, so only the page objects are
            // counted.
            Assert.Equal(4, pdf.Find("/Type /Page/").Count);
            // The SVG becomes a form XObject, and its circle path starts at cx + r, y = cy: 140 +
            // 30 = 170 and 40.
            Assert.Contains(pdf.Find("/Subtype /Form"), o => o.Contains("170 40 m"));
        }

        [Fact]
        public void Masks_WriteColourStencilAndSoftMasksAndAnAlternate()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            PdfFile pdf = Save(ContentJobs.Masks(
                Write(folder, "a.png", ContentRuleTests.Png(4, 4, false)),
                Write(folder, "stencil.png", ContentRuleTests.GreyPng(4, 4, 1)),
                Write(folder, "soft.png", ContentRuleTests.GreyPng(4, 4, 8))));

            List<string> images = pdf.Find("/Subtype /Image");
            // A colour-key mask gives one min/max pair per channel: 250 to 255 for red and for
            // green, and 0 to 10 for blue. The text must match exactly, double spaces included, as
            // the writer prints the array.
            Assert.Contains(images, i => i.Contains("/Mask [250  255  250  255  0  10  ]"));
            Assert.Single(images, i => i.Contains("/ImageMask true"));
            Assert.Single(images, i => i.Contains("/SMask "));
            Assert.Single(images, i => i.Contains("/Alternates ["));
            // /DefaultForPrinting true marks the alternate image that is used for printing.
            Assert.Contains(pdf.Objects.Values, o => o.Contains("/DefaultForPrinting true"));
        }

        private static string Write(string folder, string name, byte[] data)
        {
            // Overwrites any file of that name in the folder and returns the full path for the job
            // to open.
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void Barcodes_DrawEachListedSymbology()
        {
            string list = Path.GetTempFileName();
            // Each line holds a symbology name and then its data after the first space, spaces
            // included, as "(Mivoza 128)" below shows.
            File.WriteAllLines(list, new[] { "Code39 MIVOZA-39", "Code128 Mivoza 128", "Ean13 590123412345", "PostNet 12345" });

            PdfFile pdf = Save(ContentJobs.Barcodes(list));

            string content = Content(pdf);
            Assert.Contains("(MIVOZA-39)", content);
            Assert.Contains("(Mivoza 128)", content);
            // Bars are filled paths.
            Assert.True(content.Split(" l\n").Length > 400);
        }

        [Fact]
        public void Annotations_WriteLinksMarkupMediaAttachmentOutlineLabelsAndPreferences()
        {
            string attachment = Path.GetTempFileName();
            File.WriteAllText(attachment, "hello attachment");

            // One call writes every annotation, action and viewer setting, so each Find below
            // expects a fixed count or a single object.
            PdfFile pdf = Save(ContentJobs.Annotations(attachment));

            Assert.Contains("/URI (https://www.example.com/)", Assert.Single(pdf.Find("/S /URI")));
            Assert.Equal(2, pdf.Find("/Subtype /Link").Count);
            Assert.Contains("/QuadPoints", Assert.Single(pdf.Find("/Subtype /Highlight")));
            Assert.Single(pdf.Find("/Subtype /Text"));
            Assert.Single(pdf.Find("/Subtype /Polygon"));
            Assert.Single(pdf.Find("/Subtype /PolyLine"));
            Assert.Single(pdf.Find("/Subtype /FileAttachment"));
            Assert.Contains("/S /Rendition", pdf.Text);
            Assert.Contains("/Assets ", Assert.Single(pdf.Find("/Type /RichMediaContent")));
            Assert.Contains(pdf.Find("/Type /Filespec"), o => o.Contains("/EF <</F "));
            // A named action whose name is LastPage jumps to the document's last page.
            Assert.Contains("/N /LastPage", Assert.Single(pdf.Find("/S /Named")));
            Assert.Equal(2, pdf.Find("/S /JavaScript").Count);
            Assert.Equal(3, pdf.Find("/S /GoTo").Count);
            Assert.Contains("/Type /Outlines", pdf.Text);
            Assert.Contains("/P (A-)", pdf.Text);
            Assert.Contains("/HideToolbar true", pdf.Text);
            // /PageMode /UseOutlines opens the file with the outline panel shown, and /HideToolbar
            // lives in the viewer preferences.
            Assert.Contains("/PageMode /UseOutlines", pdf.Text);
        }

        [Fact]
        public void Form_IsFilledFromXfdf_ReadBack_AndFlattened()
        {
            string data = Path.GetTempFileName();
            // The XFDF sets a text value "Ana", a check value "Yes" and a choice "M" by field
            // name.
            File.WriteAllText(data, "<?xml version=\"1.0\"?><xfdf xmlns=\"http://ns.adobe.com/xfdf/\"><fields>"
                + "<field name=\"name\"><value>Ana</value></field><field name=\"agree\"><value>Yes</value></field>"
                + "<field name=\"size\"><value>M</value></field></fields></xfdf>");

            // With false the fields stay live, so their values can be read straight from the form
            // before saving.
            PdfFixedDocument document = ContentJobs.Form(data, false);
            Assert.Equal("Ana", document.Form.Fields["name"].Value);
            Assert.Equal("Yes", document.Form.Fields["agree"].Value);
            Assert.Equal("M", document.Form.Fields["size"].Value);
            PdfFile pdf = Save(document);
            // Button values are written as names (/V /M, /AS /Yes), while the text value is a
            // string (/V (Ana)).
            Assert.Contains(pdf.Find("/FT /Btn"), o => o.Contains("/V /M"));
            Assert.Contains(pdf.Objects.Values, o => o.Contains("/AS /Yes"));
            Assert.Contains(pdf.Objects.Values, o => o.Contains("/V (Ana)"));

            // With true the same data is filled in and then flattened, which removes every widget
            // annotation.
            PdfFile flat = Save(ContentJobs.Form(data, true));
            Assert.Empty(flat.Find("/Subtype /Widget"));
        }

        [Fact]
        public void ShippingBarcodes_DrawStartFnc1DigitPairsAndACheckCountingFnc1()
        {
            string list = Path.GetTempFileName();
            // In the Code128C line each 'ð' stands for FNC1, which the expected symbol value 102
            // in the middle of the last result shows.
            File.WriteAllLines(list, new[] { "FedExGround96 961234567890123456789", "UspsPic 912345678901234567890", "Scc14 1234567890123", "Sscc18 12345678901234567", "Code128C ð12345ð678" });
            string content = ContentJobTests.Content(ContentJobTests.Save(ContentJobs.Barcodes(list)));

            // Code 128 patterns (modules of bar, space, bar...) to symbol values; the stop is -1.
            Dictionary<string, int> values = new PdfCode128CBarcode().BarcodeSymbolsMap.Values.ToDictionary(s => string.Join(",", s.Bars), s => s.CheckValue);
            // A bar is a black fill "0 0 0 sc", a move to its left edge x0 at height y and a line
            // to its right edge x1. Grouping by y separates the five barcodes, which are drawn at
            // different heights.
            string[] read = Regex.Matches(content, @"0 0 0 sc\n(\S+) (\S+) m\n(\S+) \S+ l").GroupBy(m => m.Groups[2].Value).Select(barcode =>
            {
                double[][] bars = barcode.Select(m => new[] { double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) }).ToArray();
                // Widths alternate bar, space, bar: first the width of the first bar, then for
                // each later bar the gap to the previous bar and its own width. For example, bars
                // at 0 to 2 and 3 to 4 give 2, 1, 1.
                double[] widths = bars.SelectMany((b, i) => i == 0 ? new[] { b[1] - b[0] } : new[] { b[0] - bars[i - 1][1], b[1] - b[0] }).ToArray();
                // The narrowest element is one module, so dividing by it and rounding turns widths
                // into module counts and absorbs the coordinates' rounding.
                int[] modules = widths.Select(w => (int)Math.Round(w / widths.Min())).ToArray();
                // Six elements a symbol, seven for the stop.
                int count = (modules.Length - 1) / 6;
                // n symbols have 6n + 1 elements, hence count = (length - 1) / 6; for example, 67
                // elements give 11 symbols. Each group of 6 elements is looked up in values, and
                // the stop takes 7.
                int[] symbols = Enumerable.Range(0, count).Select(i => values[string.Join(",", modules.Skip(6 * i).Take(i == count - 1 ? 7 : 6))]).ToArray();

                // 105 is Start C and 102 is FNC1, the pair that every one of these codes must
                // begin with.
                Assert.Equal(new[] { 105, 102 }, symbols.Take(2));
                // The check is the start value plus each symbol times its position, modulo 103.
                // Positions 1 to count - 3 cover FNC1 and the data, count - 2 is the check and
                // count - 1 is the stop.
                Assert.Equal((105 + Enumerable.Range(1, count - 3).Sum(i => i * symbols[i])) % 103, symbols[count - 2]);
                // The data symbols, from after FNC1 up to the check, are printed as two digits
                // each, so value 1 reads "01".
                return string.Concat(symbols.Skip(2).Take(count - 4).Select(v => v.ToString("00")));
            }).ToArray();

            // Check digits are appended: "12345678901234567" becomes "00" + those 17 digits + "5",
            // and "1234567890123" becomes "01" + those + "1". The odd run "12345" is read as 01 23
            // 45.
            Assert.Equal(new[] { "9612345678901234567893", "9123456789012345678903", "0112345678901231", "00123456789012345675", "012345" + "102" + "0678" }, read);
        }

        [Fact]
        public void UspsPic_OfTwentyOneDigitsNotStartingWith91_ShowsThemAndItsCheckDigitInGroupsOfFour()
        {
            string list = Path.GetTempFileName();
            File.WriteAllLines(list, new[] { "UspsPic 921234567890123456789" });

            string content = ContentJobTests.Content(ContentJobTests.Save(ContentJobs.Barcodes(list)));

            // The 21 digits plus the check digit 1 make 22, shown in groups of four with a last
            // group of two.
            Assert.Contains("(9212 3456 7890 1234 5678 91)", content);
        }

        [Fact]
        public void Planet_OfElevenDigits_ReadsAsThemAndItsCheckDigit()
        {
            string list = Path.GetTempFileName();
            File.WriteAllLines(list, new[] { "Planet 12345678901" });

            string content = ContentJobTests.Content(ContentJobTests.Save(ContentJobs.Barcodes(list)));

            // Heights of the filled rectangles: the background, the frame bar, five bars a digit.
            double[] heights = Regex.Matches(content, @"\S+ (\S+) m\n\S+ \S+ l\n\S+ (\S+) l")
                .Select(m => double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) - double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
            // A Planet digit has two half bars, weighted 7 4 2 1 0 (7 + 4 is 0).
            int[] weights = { 7, 4, 2, 1, 0 };
            // There are twelve digits, eleven given and one check, and they start after the
            // background and the frame bar. A bar shorter than heights[1] is a half bar and adds
            // its weight, so digit 1 has half bars weighted 1 and 0, and 0 has 7 and 4, with 11 %
            // 11 = 0.
            string digits = string.Concat(Enumerable.Range(0, 12).Select(d => Enumerable.Range(0, 5).Where(b => heights[2 + 5 * d + b] < heights[1]).Sum(b => weights[b]) % 11));
            // The check digit 4 follows the eleven digits of the input.
            Assert.Equal("123456789014", digits);
            // Index 2 + 5 × 12 = 62 is the closing frame bar after the last digit, and it must be
            // as tall as the first.
            Assert.Equal(heights[1], heights[62]);
        }
    }
}
