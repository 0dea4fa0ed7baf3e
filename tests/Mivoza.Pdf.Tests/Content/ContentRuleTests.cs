/*
 * Tests the rules beneath the content jobs, building every input in memory. PNGs are assembled
 * chunk by chunk from zlib data with a CRC-32, TIFFs are written field by field with BinaryWriter
 * through TiffIfd and Entry, GIF and TIFF LZW streams are coded bit by bit, and a few fax and
 * 16-bit TIFFs are held as base64. Most tests draw into a PdfFixedDocument and compare the saved
 * PDF's operators or stream bytes through ContentJobTests.Save, Content and Inflate. Others check
 * fonts, barcode tables, destinations, actions, rich media collections and form fields through
 * their properties, some after a save and reopen.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mivoza.Pdf.Destinations;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.FormattedContent;
using Mivoza.Pdf.Graphics.Svg;
using Mivoza.Pdf.Imaging.Png;
using Mivoza.Pdf.Imaging.Tiff;
using Mivoza.Pdf.Spatial;
using Xunit;

namespace Mivoza.Pdf.Tests.Content
{
    /// <summary>
    /// The rules the text, picture, barcode and form jobs rest on, with small inputs written here.
    /// </summary>
    public class ContentRuleTests
    {
        /// <summary>A 1 x 1 GIF with a two-colour palette.</summary>
        internal static readonly byte[] Gif = Convert.FromBase64String("R0lGODlhAQABAIAAAP///wAAACwAAAAAAQABAAACAkQBADs=");

        /// <summary>
        /// A 200 × 120 drawing of one orange circle, centred at 140, 40 with radius 30.
        /// </summary>
        internal const string Svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"200\" height=\"120\">"
            + "<circle cx=\"140\" cy=\"40\" r=\"30\" fill=\"orange\"/></svg>";

        /// <summary>An 8-bit RGB or RGBA PNG of a colour gradient.</summary>
        internal static byte[] Png(int width, int height, bool alpha)
        {
            // Each pixel offers four bytes, of which only the first channels are written, so the
            // fixed alpha 200 is dropped for RGB. Red rises with x and green with y: in a 2 × 2
            // image they are 0 or 255 × 1 / 2 = 127 in integer division.
            int channels = alpha ? 4 : 3;
            MemoryStream rows = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                // Every scanline opens with filter type 0 (None), so the rows hold raw samples.
                rows.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    rows.Write(new byte[] { (byte)(255 * x / width), (byte)(255 * y / height), 128, 200 }, 0, channels);
                }
            }
            // Colour type 6 is RGBA and 2 is RGB, both at 8 bits a sample.
            return Png(width, height, (byte)(alpha ? 6 : 2), 8, rows.ToArray());
        }

        /// <summary>A grey PNG of the given bit depth (1 or 8) whose left half is black.</summary>
        internal static byte[] GreyPng(int width, int height, int bitDepth)
        {
            // Rows round up to whole bytes: width 4 at 1 bit is (4 + 7) / 8 = 1 byte, and at 8
            // bits it is 4 bytes.
            int rowBytes = (width * bitDepth + 7) / 8;
            MemoryStream rows = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                rows.WriteByte(0);
                byte[] row = new byte[rowBytes];
                // Pixels from width / 2 onwards are set white, leaving the left half at zero,
                // which is black in greyscale.
                for (int x = width / 2; x < width; x++)
                {
                    if (bitDepth == 1)
                    {
                        // At 1 bit the leftmost pixel is the high bit: x = 2 sets 0x80 >> 2 = 0x20
                        // and x = 3 sets 0x10, so a row 4 wide is the byte 0x30.
                        row[x >> 3] |= (byte)(0x80 >> (x & 7));
                    }
                    else
                    {
                        row[x] = 255;
                    }
                }
                rows.Write(row);
            }
            // Colour type 0 is greyscale.
            return Png(width, height, 0, (byte)bitDepth, rows.ToArray());
        }

        private static byte[] Png(int width, int height, byte colorType, byte bitDepth, byte[] rows)
        {
            MemoryStream idat = new MemoryStream();
            // leaveOpen true keeps idat usable after the block, and disposing the ZLibStream is
            // what writes the last compressed block and the Adler checksum into it.
            using (ZLibStream zlib = new ZLibStream(idat, CompressionLevel.Optimal, true))
            {
                zlib.Write(rows);
            }

            MemoryStream png = new MemoryStream();
            // The eight-byte PNG signature.
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            byte[] header = new byte[13];
            BigEndian(header, 0, width);
            BigEndian(header, 4, height);
            // Bytes 10 to 12 (compression, filter and interlace methods) stay zero: deflate,
            // adaptive filtering and no interlace.
            header[8] = bitDepth;
            header[9] = colorType;
            // PNG needs IHDR first and IEND last, with the image data between them.
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] length = new byte[4];
            BigEndian(length, 0, data.Length);
            png.Write(length);
            // The CRC covers the chunk type and the data, not the length.
            byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(body);
            // Bitwise CRC-32 with the reflected polynomial 0xEDB88320, starting from all ones and
            // complemented at the end, as PNG requires.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            byte[] check = new byte[4];
            // The cast to int only reuses BigEndian; the 32 bits are written unchanged.
            BigEndian(check, 0, (int)~crc);
            png.Write(check);
        }

        private static void BigEndian(byte[] buffer, int offset, int value)
        {
            // Most significant byte first, the order PNG uses for lengths, sizes and CRCs.
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        /// <summary>
        /// A little-endian, uncompressed RGB TIFF with the given number of frames.
        /// </summary>
        internal static byte[] Tiff(int width, int height, int frames = 1)
        {
            MemoryStream tiff = new MemoryStream();
            BinaryWriter w = new BinaryWriter(tiff);
            // "II" marks little-endian, 42 identifies TIFF, and 8 is the offset of the first IFD,
            // which follows straight after.
            w.Write((byte)'I'); w.Write((byte)'I'); w.Write((ushort)42); w.Write(8u);
            for (int f = 0; f < frames; f++)
            {
                long ifd = tiff.Position;
                int entries = 9;
                // Each frame is laid out as the IFD (a 2-byte count, 9 entries of 12 bytes and a
                // 4-byte next offset), 6 bytes of BitsPerSample values, then the pixels. For the
                // first IFD at 8: extra = 8 + 2 + 108 + 4 = 122 and pixels = 128.
                long extra = ifd + 2 + entries * 12 + 4;
                long pixels = extra + 6;
                ushort[][] tags = new ushort[][] { };
                w.Write((ushort)entries);
                // The entries are ImageWidth, ImageLength, BitsPerSample (three values, stored at
                // extra) and Compression 1 (none). Then come Photometric 2 (RGB), StripOffsets,
                // SamplesPerPixel 3, RowsPerStrip equal to the height (so one strip) and
                // StripByteCounts.
                Entry(w, 256, 3, 1, (uint)width);
                Entry(w, 257, 3, 1, (uint)height);
                Entry(w, 258, 3, 3, (uint)extra);
                Entry(w, 259, 3, 1, 1);
                Entry(w, 262, 3, 1, 2);
                Entry(w, 273, 4, 1, (uint)pixels);
                Entry(w, 277, 3, 1, 3);
                Entry(w, 278, 3, 1, (uint)height);
                Entry(w, 279, 4, 1, (uint)(width * height * 3));
                long next = pixels + width * height * 3;
                // The next IFD starts right after this frame's pixels, and the last frame writes 0
                // to end the chain.
                w.Write(f == frames - 1 ? 0u : (uint)next);
                // These are the three BitsPerSample values that the entry for tag 258 points at.
                w.Write((ushort)8); w.Write((ushort)8); w.Write((ushort)8);
                for (int i = 0; i < width * height; i++)
                {
                    // Red changes with the frame, by 50 each, so frames differ, and blue changes
                    // with the pixel index.
                    w.Write(new byte[] { (byte)(50 * f), 200, (byte)(10 * i) });
                }
            }
            return tiff.ToArray();
        }

        /// <summary>
        /// Starts a little-endian TIFF whose one IFD, at offset 8, holds the given number of
        /// entries; returns the offset just after the IFD, where the test's own values and data go.
        /// </summary>
        private static uint TiffIfd(BinaryWriter w, int entries)
        {
            w.Write((byte)'I'); w.Write((byte)'I'); w.Write((ushort)42); w.Write(8u);
            w.Write((ushort)entries);
            // For 9 entries this is 8 + 2 + 108 + 4 = 122. The caller still writes the entries and
            // the 4-byte next-IFD offset itself before writing data there.
            return (uint)(8 + 2 + entries * 12 + 4);
        }

        private static void Entry(BinaryWriter w, ushort tag, ushort type, uint count, uint value)
        {
            w.Write(tag);
            w.Write(type);
            w.Write(count);
            // A single SHORT sits in the first two bytes of the value field, padded with zero.
            // Anything else writes a 32-bit number, which is an offset when the values need more
            // than four bytes, such as 3 SHORTs or 2 LONGs.
            if (type == 3 && count == 1)
            {
                w.Write((ushort)value);
                w.Write((ushort)0);
            }
            else
            {
                w.Write(value);
            }
        }

        [Fact]
        public void TrueTypeFont_NotEmbedded_KeepsItsNameAndHasNoFontProgram()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            using (FileStream input = File.OpenRead(ContentJobTests.FontFile))
            {
                // With false the font is not embedded, so the saved font has its bare name without
                // a subset tag and no FontFile2 program.
                PdfAnsiTrueTypeFont font = new PdfAnsiTrueTypeFont(input, 12, false);
                Assert.Equal("DejaVuSans", font.Name);
                document.Pages.Add().Graphics.DrawString("Hello", font, new PdfBrush(PdfRgbColor.Black), 10, 10);
            }

            PdfFile pdf = ContentJobTests.Save(document);
            Assert.Contains("/BaseFont /DejaVuSans", Assert.Single(pdf.Find("/Subtype /TrueType")));
            Assert.Empty(pdf.Find("/FontFile2"));
        }

        [Fact]
        public void TrueTypeFont_MeasuresWithTheGlyphWidths()
        {
            using (FileStream input = File.OpenRead(ContentJobTests.FontFile))
            {
                // Widths add glyph by glyph with no pair adjustment, so "ii" must be exactly twice
                // "i" to six decimals.
                PdfUnicodeTrueTypeFont font = new PdfUnicodeTrueTypeFont(input, 10, true);
                // Widths are in 1/1000 em: each character adds its glyph's advance.
                double a = Mivoza.Pdf.Graphics.Text.PdfTextEngine.MeasureString("A", font).Width;
                double ii = Mivoza.Pdf.Graphics.Text.PdfTextEngine.MeasureString("ii", font).Width;
                Assert.InRange(a, 6, 8);
                Assert.True(ii < a);
                Assert.Equal(2 * Mivoza.Pdf.Graphics.Text.PdfTextEngine.MeasureString("i", font).Width, ii, 6);
            }
        }

        [Fact]
        public void TrueTypeFont_Copy_KeepsTheNameWidthsAndSettingsOfItsSource()
        {
            using (FileStream input = File.OpenRead(ContentJobTests.FontFile))
            {
                // The copy takes its source and a new size of 12, while the name and the text-copy
                // setting come from the source.
                PdfUnicodeTrueTypeFont copy = new PdfUnicodeTrueTypeFont(new PdfUnicodeTrueTypeFont(input, 10, true), 12);
                Assert.Equal("DejaVuSans", copy.Name);
                Assert.True(copy.EnableTextCopy);
                copy.AllowSubsetting = false;
                // AllowSubsetting on the copy is passed straight through to its low-level
                // EnableSubsetting.
                Assert.False(copy.TrueTypeFontLowLevel.EnableSubsetting);

                // A font read from its resource, with no font program, measures with its Widths.
                input.Position = 0;
                // This font is built from another font's ChangeResource with false, and it and its
                // copy must still measure with real per-glyph widths, 'i' narrower than 'W'.
                PdfAnsiTrueTypeFont loaded = new PdfAnsiTrueTypeFont(new PdfAnsiTrueTypeFont(input, 12, false).ChangeResource, false);
                PdfAnsiTrueTypeFont loadedCopy = new PdfAnsiTrueTypeFont(loaded, 12);
                Assert.Equal("DejaVuSans", loadedCopy.Name);
                Assert.True(Mivoza.Pdf.Graphics.Text.PdfTextEngine.MeasureString("i", loadedCopy).Width < Mivoza.Pdf.Graphics.Text.PdfTextEngine.MeasureString("W", loadedCopy).Width);
            }
        }

        [Fact]
        public void TrueTypeFont_GlyphEmWidth_IsInThousandthsOfAnEm()
        {
            using (FileStream input = File.OpenRead(ContentJobTests.FontFile))
            {
                PdfUnicodeTrueTypeFont font = new PdfUnicodeTrueTypeFont(input, 10, true);
                // At size 10 a thousandth of an em is 0.01 point.
                double a = Mivoza.Pdf.Graphics.Text.PdfTextEngine.MeasureString("A", font).Width;
                // At size 10 one thousandth of an em is 0.01 point, so a width of 7 points would
                // be 700 units. RemapChar turns 'A' into the glyph index that GetGlyphEmWidth
                // takes.
                Assert.Equal(a * 100, font.GetGlyphEmWidth(font.TrueTypeFontLowLevel.RemapChar('A')), 6);
            }
        }

        [Fact]
        public void JustifiedText_WhoseLineIsWiderThanTheBox_NarrowsItsSpacesWithAValidNumber()
        {
            // A double space carried to the next line is drawn but not measured, so that line is a
            // little wider than the box and its spaces take a positive TJ number.
            string text = "aa bb  cc dd  ee ff  gg hh  ii jj  kk ll  mm nn  oo";
            using (FileStream input = File.OpenRead(ContentJobTests.FontFile))
            {
                // Each font gets its own box width, 76 for Helvetica and 175 for DejaVu Sans at
                // size 12, so that the wrapping described above happens for both.
                foreach ((PdfFont font, double width) in new[] { ((PdfFont)new PdfStandardFont(PdfStandardFontFace.Helvetica, 12), 76.0), (new PdfUnicodeTrueTypeFont(input, 12, true), 175.0) })
                {
                    PdfFixedDocument document = new PdfFixedDocument();
                    PdfStringLayoutOptions layout = new PdfStringLayoutOptions { X = 10, Y = 10, Width = width, HorizontalAlign = PdfStringHorizontalAlign.Justified };
                    document.Pages.Add().Graphics.DrawString(text, new PdfStringAppearanceOptions(font, null, new PdfBrush(PdfRgbColor.Black)), layout);
                    string content = ContentJobTests.Content(ContentJobTests.Save(document));
                    // A "--" would be a number written with two minus signs in a TJ array.
                    Assert.DoesNotContain("--", content);
                    // A number between a closing ) or > and an opening ( or < is a positive TJ
                    // adjustment, which moves the next glyphs left and so narrows a space.
                    Assert.Matches(@"[)>]\d[\d.]*[(<]", content);
                }
            }
        }

        [Fact]
        public void UnderlinedText_DrawnWithAPenAlone_GetsItsUnderlineInThePenColour()
        {
            PdfStandardFont font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 12);
            font.Underline = true;
            // A pen and no brush means the text is stroked, not filled.
            PdfStringAppearanceOptions appearance = new PdfStringAppearanceOptions(font, new PdfPen(PdfRgbColor.Red, 1), null);
            PdfStringLayoutOptions layout = new PdfStringLayoutOptions();
            layout.X = 50;
            layout.Y = 50;
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            page.Graphics.DrawString("one line", appearance, layout);
            // The first string has no width and is laid out as one line, while the second gets a
            // box 200 wide and goes through the wrapping layout.
            layout.Width = 200;
            page.Graphics.DrawString("wrapped", appearance, layout);

            // After ET, "1 0 0 SC" sets red as the stroke colour, then a line width, a move, a
            // line and S stroke the underline, so one match is expected for each string.
            string content = ContentJobTests.Content(ContentJobTests.Save(document));
            // Each text is stroked, then its underline is stroked in red.
            Assert.Equal(2, Regex.Matches(content, @"ET\n1 0 0 SC\n\S+ w\n\S+ \S+ m\n\S+ \S+ l\nS").Count);
        }

        [Fact]
        public void PatternPen_IsCopiedWithItsWidthPatternAndPaintColour()
        {
            PdfPatternColorSpace pattern = new PdfPatternColorSpace(new PdfUncoloredTilingPattern(4, 4));
            PdfPatternPen pen = new PdfPatternPen(new PdfPatternColor(pattern), 3);
            pen.UncoloredPatternPaintColor = PdfRgbColor.Red;

            PdfPatternPen copy = new PdfPatternPen(pen);
            Assert.Equal(3, copy.Width);
            // The copy shares the same pattern colour space object rather than a new one.
            Assert.Same(pattern, copy.Color.ColorSpace);
            Assert.NotNull(copy.UncoloredPatternPaintColor);
            // A plain PdfPen cannot be built from a pattern pen; that constructor throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new PdfPen(pen));
        }

        [Fact]
        public void RightAlignedParagraph_WithAFirstLineIndent_EndsAtTheRightEdge()
        {
            PdfFormattedParagraph paragraph = new PdfFormattedParagraph();
            paragraph.HorizontalAlign = PdfStringHorizontalAlign.Right;
            paragraph.FirstLineIndent = 20;
            paragraph.Blocks.Add(new PdfFormattedTextBlock("Hello", new PdfStandardFont(PdfStandardFontFace.Helvetica, 10)));
            PdfFormattedContent content = new PdfFormattedContent();
            content.Paragraphs.Add(paragraph);
            PdfFixedDocument document = new PdfFixedDocument();
            // The box starts at 100, 100 and is 200 wide. "Hello" in Helvetica is 722 + 556 + 222
            // + 222 + 556 = 2278 thousandths, or 22.78 at size 10, and the indent of 20 does not
            // move the right-aligned line.
            document.Pages.Add().Graphics.DrawFormattedContent(content, 100, 100, 200, 50);

            // "Hello" is 22.78 wide, so it starts at 200 - 22.78 of the box.
            Assert.Contains("177.22 0 Td\n", ContentJobTests.Content(ContentJobTests.Save(document)));
        }

        [Fact]
        public void DataThatIsNoFont_IsRefused()
        {
            // 64 zero bytes are no font, and any exception type is accepted.
            Assert.ThrowsAny<Exception>(() => new PdfAnsiTrueTypeFont(new MemoryStream(new byte[64]), 12, true));
        }

        [Fact]
        public void Png_WithAlpha_GetsASoftMask_AndDataThatIsNoPng_IsRefused()
        {
            PdfPngImage opaque = new PdfPngImage(new MemoryStream(Png(3, 2, false)));
            Assert.Equal(3, opaque.Width);
            Assert.Equal(2, opaque.Height);
            // An opaque RGB PNG has no /SMask entry, while the RGBA one gets one.
            Assert.Null(opaque.CosDictionary["/SMask"]);
            PdfPngImage transparent = new PdfPngImage(new MemoryStream(Png(3, 2, true)));
            Assert.NotNull(transparent.CosDictionary["/SMask"]);

            // GIF bytes given to the PNG reader throw PngDecodeException.
            Assert.Throws<PngDecodeException>(() => new PdfPngImage(new MemoryStream(Gif)));
        }

        [Fact]
        public void Png_With16BitAlpha_TakesTheHighByteForTheSoftMask()
        {
            // One RGBA pixel of 16-bit samples, alpha 0xB333.
            byte[] png = Png(1, 1, 6, 16, new byte[] { 0, 0xFF, 0xFF, 0, 0, 0, 0, 0xB3, 0x33 });
            // The sample bytes are filter 0, then red 0xFFFF, green 0, blue 0 and alpha 0xB333,
            // each stored big-endian.
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(new PdfPngImage(new MemoryStream(png)), 0, 0, 10, 10);

            PdfFile pdf = ContentJobTests.Save(document);
            // The soft mask is the only DeviceGray image, and every sample of it must be 0xB3, the
            // high byte of the alpha.
            string mask = Assert.Single(pdf.Find("/ColorSpace /DeviceGray"));
            Assert.All(ContentJobTests.Inflate(mask), alpha => Assert.Equal(0xB3, alpha));
        }

        [Fact]
        public void Png_4BitIndexedWithTransparencyAndAnOddWidth_SkipsTheRowPaddingInTheSoftMask()
        {
            // 3 x 2 pixels of indexes 0 1 2 and 1 0 2, each row padded by a nibble; index 0 is
            // transparent, 1 half transparent.
            byte[] png = Png(3, 2, 3, 4, new byte[] { 0, 0x01, 0x20, 0, 0x10, 0x20 });
            // PLTE (three black entries) and tRNS (alphas 0, 0x80, 0xFF) must come after IHDR and
            // before IDAT. 33 bytes is the signature (8) plus IHDR (4 + 4 + 13 + 4 = 25), so they
            // are spliced in right there.
            MemoryStream chunks = new MemoryStream();
            Chunk(chunks, "PLTE", new byte[9]);
            Chunk(chunks, "tRNS", new byte[] { 0, 0x80, 0xFF });
            png = png.Take(33).Concat(chunks.ToArray()).Concat(png.Skip(33)).ToArray();
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(new PdfPngImage(new MemoryStream(png)), 0, 0, 30, 20);

            string mask = Assert.Single(ContentJobTests.Save(document).Find("/ColorSpace /DeviceGray"));
            // Rows 0 1 2 and 1 0 2 map through tRNS to 0 80 FF and 80 0 FF, one byte a pixel, and
            // the padding nibble of each row adds nothing.
            Assert.Equal(new byte[] { 0, 0x80, 0xFF, 0x80, 0, 0xFF }, ContentJobTests.Inflate(mask));
        }

        [Fact]
        public void Gif_WithACommentHoldingBlockMarkers_IsDecoded()
        {
            // The comment ",;!" goes before the image descriptor.
            byte[] gif = Gif.Take(19).Concat(new byte[] { 0x21, 0xFE, 3, 0x2C, 0x3B, 0x21, 0 }).Concat(Gif.Skip(19)).ToArray();

            // 19 bytes are the header (6), the screen descriptor (7) and the two-colour table (6).
            // The inserted comment extension is 0x21 0xFE, one sub-block of 3 bytes (',', ';',
            // '!') and a 0 terminator.
            PdfGifImage image = new PdfGifImage(new MemoryStream(gif));

            Assert.Equal(1, image.Width);
            Assert.Equal(1, image.Height);
        }

        [Fact]
        public void Svg_WithAViewBoxOfCommasAndSpacesNotAtTheOrigin_PlacesItsContentAndItsUseElement()
        {
            string svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" viewBox=\"100, 50, 200, 100\">"
                + "<defs><rect id=\"r\" width=\"10\" height=\"10\"/></defs><rect x=\"150\" y=\"60\" width=\"20\" height=\"20\"/>"
                + "<use xlink:href=\"#r\" x=\"200\" y=\"100\"/></svg>";
            PdfSvgDrawing drawing = new PdfSvgDrawing(new MemoryStream(Encoding.UTF8.GetBytes(svg)));
            drawing.RenderSvgDrawing();
            // The size comes from the view box's 200 and 100, read although its numbers are
            // separated by commas and spaces.
            Assert.Equal(200, drawing.Width);
            Assert.Equal(100, drawing.Height);
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawFormXObject(drawing, 0, 0, drawing.Width, drawing.Height);

            // Of the saved forms, the one that contains a path move is the drawing.
            string content = Assert.Single(ContentJobTests.Save(document).Find("/Subtype /Form"), f => f.Contains(" m\n"));
            // The view box origin moves to 0 0, and the use element moves its rectangle to x, y.
            Assert.Contains("1 0 0 1 -100 -50 cm\n", content);
            // The use element is drawn inside q with its own translation to 200, 100 and a black
            // fill, and its rect, having no x or y, starts at 0 0.
            Assert.Contains("q\n1 0 0 1 200 100 cm\n0 0 0 sc\n0 0 m\n", content);
        }

        [Fact]
        public void Gif_WhoseCodesGoOnAfterTheCodeTableIsFull_IsDecoded()
        {
            // 80 x 50 pixels of indexes 0, 1, 0, 1...: 8-bit LZW of literal codes only, so the table
            // fills up after 3839 codes and the rest follow without a clear code (a deferred clear).
            MemoryStream lzw = new MemoryStream();
            // bits buffers pending bits and count is how many it holds. size is the code width, 9
            // for 8-bit data with clear 256 and end 257, and next is the next table slot. put
            // appends each code least significant bit first, as GIF packs them.
            int bits = 0, count = 0, size = 9, next = 258;
            Action<int> put = code =>
            {
                bits |= code << count;
                for (count += size; count >= 8; count -= 8, bits >>= 8)
                {
                    lzw.WriteByte((byte)bits);
                }
            };
            put(256);
            for (int i = 0; i < 80 * 50; i++)
            {
                put(i % 2);
                // Each literal after the first adds one table entry. When next reaches 1 << size
                // the width grows, for example to 10 bits at 512, up to 12 bits, and from 4096
                // entries on nothing grows and no clear code is sent.
                if (i > 0 && next < 4096 && ++next == 1 << size && next < 4096)
                {
                    size++;
                }
            }
            // End of information (257), then a zero code whose bits push the last partial byte
            // out.
            put(257);
            put(0);
            MemoryStream gif = new MemoryStream();
            gif.Write(Encoding.ASCII.GetBytes("GIF89a"));
            // A logical screen of 80 × 50 (little-endian) with flags 0x80 for a global table of 2
            // colours, then background and aspect bytes. Then the palette black and white, and an
            // image descriptor at 0, 0 of 80 × 50 with no local table, followed by the LZW minimum
            // code size 8.
            gif.Write(new byte[] { 80, 0, 50, 0, 0x80, 0, 0, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0x2C, 0, 0, 0, 0, 80, 0, 50, 0, 0, 8 });
            byte[] data = lzw.ToArray();
            // The data goes out in sub-blocks of at most 255 bytes, each preceded by its length.
            for (int offset = 0; offset < data.Length; offset += 255)
            {
                gif.WriteByte((byte)Math.Min(255, data.Length - offset));
                gif.Write(data, offset, Math.Min(255, data.Length - offset));
            }
            // A zero-length block ends the image data, and 0x3B is the GIF trailer.
            gif.Write(new byte[] { 0, 0x3B });

            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(new PdfGifImage(new MemoryStream(gif.ToArray())), 0, 0, 80, 50);

            byte[] pixels = ContentJobTests.Inflate(Assert.Single(ContentJobTests.Save(document).Find("/Indexed")));
            // All 4000 indexes must alternate 0 and 1, including those after the table filled up.
            Assert.Equal(Enumerable.Range(0, 80 * 50).Select(i => (byte)(i % 2)), pixels);
        }

        [Fact]
        public void Tiff_ListsEveryFrame_AndDataThatIsNoTiff_IsRefused()
        {
            PdfTiffImage tiff = new PdfTiffImage(new MemoryStream(Tiff(4, 3, 2)));
            Assert.Equal(2, tiff.FrameCount);
            // Switching to the second frame still gives that frame's 4 × 3 size.
            tiff.ActiveFrame = 1;
            Assert.Equal(4, tiff.Width);
            Assert.Equal(3, tiff.Height);

            // GIF bytes given to the TIFF reader throw TiffDecodeException.
            Assert.Throws<TiffDecodeException>(() => new PdfTiffImage(new MemoryStream(Gif)));
        }

        [Fact]
        public void Jpeg2000_TakesTheSizeOfItsHeader_AndDataThatIsNoJpeg2000_IsRefused()
        {
            // Reads a stored test file from the Data folder next to the test binaries.
            PdfJpeg2000Image image = new PdfJpeg2000Image(new MemoryStream(File.ReadAllBytes(Path.Combine("Data", "magick-8x4.jp2"))));
            Assert.Equal(8, image.Width);
            Assert.Equal(4, image.Height);

            Assert.Throws<Core.Exceptions.PdfInvalidDataException>(() => new PdfJpeg2000Image(new MemoryStream(Gif)));
        }

        /// <summary>A 32 x 16 fax image (a disc and a bar), group 4 and group 3 coded.</summary>
        private static readonly byte[] TiffGroup4 = Convert.FromBase64String("SUkqAB4AAAAmr/J30H0+n/p//39drtdhcYAIAIAADQAAAQMAAQAAACAAAAABAQMAAQAAABAAAAACAQMAAQAAAAEAAAADAQMAAQAAAAQAAAAGAQMAAQAAAAAAAAAKAQMAAQAAAAEAAAARAQQAAQAAAAgAAAASAQMAAQAAAAEAAAAVAQMAAQAAAAEAAAAWAQMAAQAAABAAAAAXAQQAAQAAABUAAAAcAQMAAQAAAAEAAAApAQMAAgAAAAAAAQAAAAAA");
        private static readonly byte[] TiffGroup3 = Convert.FromBase64String("SUkqAFYAAAAAATVmAAE1ZgABNWd6AAE1dBkAATVzEQABNX4U4AE1fhTgATV8CUABNXwJQAE1fAlAATV+HoABNX4U4AE1cxEAATV0GQABNWd6AAE1ZgAOAAABAwABAAAAIAAAAAEBAwABAAAAEAAAAAIBAwABAAAAAQAAAAMBAwABAAAAAwAAAAYBAwABAAAAAAAAAAoBAwABAAAAAQAAABEBBAABAAAACAAAABIBAwABAAAAAQAAABUBAwABAAAAAQAAABYBAwABAAAAEAAAABcBBAABAAAATgAAABwBAwABAAAAAQAAACQBBAABAAAABAAAACkBAwACAAAAAAABAAAAAAA=");

        [Fact]
        public void FaxTiff_IsDecodedAndWrittenAsGroup4()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            foreach (byte[] tiff in new[] { TiffGroup4, TiffGroup3 })
            {
                document.Pages.Add().Graphics.DrawImage(new PdfTiffImage(new MemoryStream(tiff)), 0, 0, 32, 16);
            }

            PdfFile pdf = ContentJobTests.Save(document);
            string[] images = pdf.Find("/Filter /CCITTFaxDecode").ToArray();
            Assert.Equal(2, images.Length);
            // /K -1 in the CCITTFaxDecode parameters means pure two-dimensional (group 4) coding.
            Assert.Contains("/K -1", images[0]);
            // Both codings decode to the same picture, which is coded again as the file's own
            // group 4 strip (21 bytes from offset 8).
            byte[] strip = TiffGroup4.Skip(8).Take(21).ToArray();
            // The stream data is compared without Inflate, since its only filter is the fax coding
            // itself.
            Assert.Equal(strip, Encoding.Latin1.GetBytes(PdfFile.StreamData(images[0])));
            Assert.Equal(strip, Encoding.Latin1.GetBytes(PdfFile.StreamData(images[1])));
        }

        /// <summary>
        /// A little-endian 2 x 1 RGB TIFF of 16-bit samples, LZW coded with the horizontal predictor
        /// (ImageMagick): (0x0102, 0xA0B0, 0xFF01) and (0x0201, 0x0001, 0x0000).
        /// </summary>
        private static readonly byte[] Tiff16Predicted = Convert.FromBase64String("SUkqABgAAACAAIArBQAF/v8AFEvwiAgAEAAAAQMAAQAAAAIAAAABAQMAAQAAAAEAAAACAQMAAwAAAN4AAAADAQMAAQAAAAUAAAAGAQMAAQAAAAIAAAAKAQMAAQAAAAEAAAARAQQAAQAAAAgAAAASAQMAAQAAAAEAAAAVAQMAAQAAAAMAAAAWAQMAAQAAAAEAAAAXAQQAAQAAAA8AAAAcAQMAAQAAAAEAAAApAQMAAgAAAAAAAQA9AQMAAQAAAAIAAAA+AQUAAgAAABQBAAA/AQUABgAAAOQAAAAAAAAAEAAQABAAhetRAAAAgADD9agAAAAAAs3MTAAAAAABzcxMAAAAgADNzEwAAAAAAo/C9QAAAAAQNxqgAAAAAAIrhwoAAAAgAA==");

        [Fact]
        public void Tiff16BitWithPredictor_IsWrittenAsItsBigEndianSamples()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(new PdfTiffImage(new MemoryStream(Tiff16Predicted)), 0, 0, 20, 10);

            string image = Assert.Single(ContentJobTests.Save(document).Find("/Subtype /Image"));
            Assert.Contains("/BitsPerComponent 16 ", image);
            // Each 16-bit sample is written high byte first, so 0x0102 becomes 01 02. The 12 bytes
            // are the two pixels' six samples with the horizontal differences added back.
            Assert.Equal(new byte[] { 0x01, 0x02, 0xA0, 0xB0, 0xFF, 0x01, 0x02, 0x01, 0x00, 0x01, 0x00, 0x00 }, ContentJobTests.Inflate(image));
        }

        [Fact]
        public void XLTiff_GreyLzwWithPredictor_IsReadFromTheFileWhenSaved()
        {
            // A little-endian 3 x 2 grey TIFF (8 bits) of rows 10 20 30 and 40 40 40, stored as
            // their horizontal differences in 9-bit LZW codes (clear, literals, end: nine bytes).
            MemoryStream lzw = new MemoryStream();
            // TIFF LZW packs codes most significant bit first, unlike GIF: each code is shifted in
            // at the bottom and whole bytes are taken from the top. 8 codes × 9 bits = 72 bits,
            // nine bytes, and the differences 10 10 10 and 40 0 0 add up to 10 20 30 and 40 40 40.
            int bits = 0, count = 0;
            foreach (int code in new[] { 256, 10, 10, 10, 40, 0, 0, 257 })
            {
                bits = (bits << 9) | code;
                for (count += 9; count >= 8; count -= 8)
                {
                    lzw.WriteByte((byte)(bits >> (count - 8)));
                }
            }
            MemoryStream tiff = new MemoryStream();
            BinaryWriter w = new BinaryWriter(tiff);
            // The strip begins right after the IFD, at the offset TiffIfd returns, once the
            // entries and the 0 next offset are written.
            uint pixels = TiffIfd(w, 9);
            Entry(w, 256, 3, 1, 3);
            Entry(w, 257, 3, 1, 2);
            Entry(w, 258, 3, 1, 8);
            // Compression 5 is LZW, photometric 1 is grey with black as zero, and tag 317 value 2
            // selects the horizontal predictor.
            Entry(w, 259, 3, 1, 5);
            Entry(w, 262, 3, 1, 1);
            Entry(w, 273, 4, 1, pixels);
            Entry(w, 278, 3, 1, 2);
            Entry(w, 279, 4, 1, (uint)lzw.Length);
            Entry(w, 317, 3, 1, 2);
            w.Write(0u);
            w.Write(lzw.ToArray());

            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(new PdfXLTiffImage(new MemoryStream(tiff.ToArray())), 0, 0, 30, 20);

            string image = Assert.Single(ContentJobTests.Save(document).Find("/Subtype /Image"));
            Assert.Equal(new byte[] { 10, 20, 30, 40, 40, 40 }, ContentJobTests.Inflate(image));
        }

        [Fact]
        public void TiledTiff_IsLoadedFromItsTileTags()
        {
            // A little-endian 32 x 2 grey TIFF (8 bits, uncompressed) in two 16 x 16 tiles; pixel
            // (x, y) is x + 100 y, the tile rows below the image are 255 and are cropped.
            MemoryStream tiff = new MemoryStream();
            BinaryWriter w = new BinaryWriter(tiff);
            // tables is where the two TileOffsets (4 bytes each) and the two TileByteCounts go.
            // The tiles follow at tables + 16 and tables + 16 + 256, each 16 × 16 pixels at one
            // byte.
            uint tables = TiffIfd(w, 9);
            Entry(w, 256, 3, 1, 32);
            Entry(w, 257, 3, 1, 2);
            Entry(w, 258, 3, 1, 8);
            Entry(w, 259, 3, 1, 1);
            Entry(w, 262, 3, 1, 1);
            // Tags 322 and 323 are TileWidth and TileLength, while 324 and 325 are TileOffsets and
            // TileByteCounts, two LONGs each, stored at an offset.
            Entry(w, 322, 3, 1, 16);
            Entry(w, 323, 3, 1, 16);
            Entry(w, 324, 4, 2, tables);
            Entry(w, 325, 4, 2, tables + 8);
            w.Write(0u);
            w.Write(tables + 16); w.Write(tables + 16 + 256);
            w.Write(256u); w.Write(256u);
            for (int t = 0; t < 2; t++)
            {
                for (int i = 0; i < 256; i++)
                {
                    // Only the first 32 bytes of each tile, its two rows inside the 2-row image,
                    // carry pixels. For example, tile 1 at i = 17 is x = 16 + 1 = 17 and y = 1, so
                    // its value is 117.
                    w.Write(i < 32 ? (byte)(16 * t + i % 16 + 100 * (i / 16)) : (byte)255);
                }
            }

            PdfTiffImage image = new PdfTiffImage(new MemoryStream(tiff.ToArray()));
            Assert.Equal(32, image.Width);
            Assert.Equal(2, image.Height);

            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(image, 0, 0, 32, 2);
            string saved = Assert.Single(ContentJobTests.Save(document).Find("/Subtype /Image"));
            // Cropped to 32 × 2, there are 64 samples of p % 32 + 100 × (p / 32), with the 255
            // padding gone.
            Assert.Equal(Enumerable.Range(0, 64).Select(p => (byte)(p % 32 + 100 * (p / 32))), ContentJobTests.Inflate(saved));
        }

        [Fact]
        public void PaletteTiff_ReadsItsColourMapInTheFileByteOrder()
        {
            // A little-endian 2 x 1 palette TIFF (8 bits) with two colours: (0x1000, 0x8000,
            // 0xFF00) and (0xFFFF, 0, 0x00FF) in 16-bit colour-map values.
            MemoryStream tiff = new MemoryStream();
            BinaryWriter w = new BinaryWriter(tiff);
            uint map = TiffIfd(w, 9);
            // The colour map is 3 × 256 SHORTs, 1536 bytes after the IFD, and the two pixel bytes
            // follow it.
            uint pixels = map + 256 * 3 * 2;
            Entry(w, 256, 3, 1, 2);
            Entry(w, 257, 3, 1, 1);
            Entry(w, 258, 3, 1, 8);
            Entry(w, 259, 3, 1, 1);
            Entry(w, 262, 3, 1, 3);
            Entry(w, 273, 4, 1, pixels);
            Entry(w, 278, 3, 1, 1);
            Entry(w, 279, 4, 1, 2);
            // ColorMap lists all red values, then all greens, then all blues, so its count is 3 ×
            // 256 for 8-bit indexes.
            Entry(w, 320, 3, 256 * 3, map);
            w.Write(0u);
            ushort[][] colours = { new ushort[] { 0x1000, 0xFFFF }, new ushort[] { 0x8000, 0 }, new ushort[] { 0xFF00, 0x00FF } };
            foreach (ushort[] channel in colours)
            {
                for (int i = 0; i < 256; i++)
                {
                    w.Write(i < 2 ? channel[i] : (ushort)0);
                }
            }
            w.Write(new byte[] { 0, 1 });

            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(new PdfTiffImage(new MemoryStream(tiff.ToArray())), 0, 0, 20, 10);

            PdfFile pdf = ContentJobTests.Save(document);
            string image = Assert.Single(pdf.Find("/Subtype /Image"));
            // /Indexed with hival 255 gives 256 palette entries.
            Assert.Contains("/Indexed /DeviceRGB 255 ", image);
            // The lookup table is the Flate stream without /Subtype that inflates to 768 bytes, 3
            // for each of 256 entries.
            string lookup = pdf.Objects.Values.First(o => o.Contains("/Filter /FlateDecode") && !o.Contains("/Subtype") && ContentJobTests.Inflate(o).Length == 768);
            // The bytes fit each value × 255 / 65535 rounded: 0x1000 to 16, 0x8000 to 128, 0xFF00
            // to 254, and 0x00FF to 1. Read big-endian, 0x1000 would have been 0x0010 and given 0.
            Assert.Equal(new byte[] { 16, 128, 254, 255, 0, 1 }, ContentJobTests.Inflate(lookup).Take(6).ToArray());
        }

        [Fact]
        public void RgbaTiff_InTwoStripsOneOpaque_KeepsTheAlphaOfEveryRowInItsSoftMask()
        {
            // A little-endian 2 x 2 RGBA TIFF (8 bits, uncompressed, unassociated alpha) of one
            // row per strip; one row is half transparent, the other opaque, in either order.
            foreach (byte[] alphas in new[] { new byte[] { 0x80, 0x40, 0xFF, 0xFF }, new byte[] { 0xFF, 0xFF, 0x80, 0x40 } })
            {
                MemoryStream tiff = new MemoryStream();
                BinaryWriter w = new BinaryWriter(tiff);
                // bits is where the four BitsPerSample values go (8 bytes), followed by the two
                // strip offsets at bits + 8 and the two byte counts at bits + 16. The strips
                // themselves go at bits + 24 and bits + 32, 8 bytes each (2 pixels × 4 samples).
                uint bits = TiffIfd(w, 10);
                Entry(w, 256, 3, 1, 2);
                Entry(w, 257, 3, 1, 2);
                Entry(w, 258, 3, 4, bits);
                Entry(w, 259, 3, 1, 1);
                Entry(w, 262, 3, 1, 2);
                Entry(w, 273, 4, 2, bits + 8);
                Entry(w, 277, 3, 1, 4);
                Entry(w, 278, 3, 1, 1);
                Entry(w, 279, 4, 2, bits + 16);
                // Tag 338 ExtraSamples with value 2 marks the fourth sample as unassociated alpha.
                Entry(w, 338, 3, 1, 2);
                w.Write(0u);
                w.Write(new ushort[] { 8, 8, 8, 8 }.SelectMany(BitConverter.GetBytes).ToArray());
                w.Write(bits + 24); w.Write(bits + 32);
                w.Write(8u); w.Write(8u);
                for (int i = 0; i < 4; i++)
                {
                    w.Write(new byte[] { 200, 100, (byte)(10 * i), alphas[i] });
                }

                PdfFixedDocument document = new PdfFixedDocument();
                document.Pages.Add().Graphics.DrawImage(new PdfTiffImage(new MemoryStream(tiff.ToArray())), 0, 0, 20, 20);

                string mask = Assert.Single(ContentJobTests.Save(document).Find("/ColorSpace /DeviceGray"));
                // The soft mask must hold each row's alpha, the opaque row as well, whichever
                // strip comes first.
                Assert.Equal(alphas, ContentJobTests.Inflate(mask));
            }
        }

        [Fact]
        public void Barcode_WithDataItsSymbologyCannotHold_IsRefused()
        {
            // Letters in EAN-13 data make the constructor throw ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new PdfEan13Barcode("12AB"));
        }

        [Fact]
        public void Codabar_EndsWithTheStopSymbolB()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawBarcode(new PdfCodabarBarcode("40156"), 50, 40);
            string content = ContentJobTests.Content(ContentJobTests.Save(document));

            // Each bar is a black rectangle "x0 y m x1 y l ..."; the last four bars and the
            // spaces between them are the stop symbol, B = 1-2-1-2-1-1-2 narrow/wide units.
            double[][] bars = Regex.Matches(content, @"0 0 0 sc\n(\S+) \S+ m\n(\S+) \S+ l").TakeLast(4)
                .Select(m => new[] { double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) }).ToArray();
            double[] widths = bars.SelectMany((b, i) => i == 0 ? new[] { b[1] - b[0] } : new[] { b[0] - bars[i - 1][1], b[1] - b[0] }).ToArray();
            Assert.Equal(new[] { 1, 2, 1, 2, 1, 1, 2 }, widths.Select(w => (int)Math.Round(w / widths.Min())).ToArray());
        }

        [Fact]
        public void Code128_OfOneCharacterOrNone_DrawsTheCheckSymbolOfItsSum()
        {
            // Start A (103) + 'A' (33) leaves 33, start B (104) + 'a' (65) leaves 66, start A alone leaves 0.
            foreach ((string data, int value) in new[] { ("A", 33), ("a", 66), ("", 0) })
            {
                PdfCode128Barcode barcode = new PdfCode128Barcode(data);
                // GetCheckSumSymbols gives the key of the check symbol, whose CheckValue is the
                // sum modulo 103. For example, 104 + 65 = 169 and 169 - 103 = 66.
                Assert.Equal(value, barcode.BarcodeSymbolsMap[barcode.GetCheckSumSymbols()[0]].CheckValue);
                // Drawing must also succeed for the empty data and its check symbol of value 0.
                new PdfFixedDocument().Pages.Add().Graphics.DrawBarcode(barcode, 50, 40);
            }
        }

        /// <summary>
        /// In the map the stop symbol is keyed by the character 'ÿ', and it is the only entry
        /// allowed 10 modules.
        /// </summary>
        [Fact]
        public void Code93_EverySymbolIsThreeBarsAndThreeSpacesOfNineModules()
        {
            // The stop symbol alone has a seventh element, its closing bar.
            Assert.All(new PdfCode93Barcode().BarcodeSymbolsMap.Values, s => Assert.Equal(s.Character == 'ÿ' ? 10 : 9, s.Bars.Sum(b => b)));
        }

        [Fact]
        public void ZoomModeOfOneDestination_LeavesNewDestinationsAtXyz()
        {
            PdfPageDirectDestination fit = new PdfPageDirectDestination();
            fit.ZoomMode = PdfDestinationZoomMode.Fit;

            // Setting Fit on one instance leaves the default of a new one at XYZ.
            Assert.Equal(PdfDestinationZoomMode.XYZ, new PdfPageDirectDestination().ZoomMode);
            Assert.Equal(PdfDestinationZoomMode.Fit, fit.ZoomMode);
        }

        [Fact]
        public void NumberFormat_ReduceFraction_IsTheOppositeOfTheForceDenominatorFlag()
        {
            PdfNumberFormat format = new PdfNumberFormat();
            Assert.True(format.ReduceFraction);
            format.ReduceFraction = false;
            // ReduceFraction false is written as /FD true, and a dictionary that already holds /FD
            // true reads back as false.
            Assert.True(((Core.Cos.PdfCosBoolean)format.CosDictionary["/FD"]).Value);

            Core.Cos.PdfCosDictionary forced = new Core.Cos.PdfCosDictionary();
            forced["/FD"] = new Core.Cos.PdfCosBoolean(true);
            Assert.False(new PdfNumberFormat(forced).ReduceFraction);
        }

        [Fact]
        public void JavaScriptAction_ShortenedScript_ReadsAsTheShortScript()
        {
            Actions.PdfJavaScriptAction shortened = new Actions.PdfJavaScriptAction();
            shortened.Script = "app.alert('A script long enough to be stored compressed.');";
            // The long script is replaced by the short one, whose read-back text must equal that
            // of a script set only once.
            shortened.Script = "app.alert('Hi');";
            Actions.PdfJavaScriptAction written = new Actions.PdfJavaScriptAction();
            written.Script = "app.alert('Hi');";

            Assert.Equal(written.Script, shortened.Script);
        }

        [Fact]
        public void RichMedia_ReadAfterAnEntryItSkips_EditsTheEntriesOfItsOwnItems()
        {
            // An asset name tree whose first pair has no string name, then assets a and b.
            Core.Cos.PdfCosDictionary a = new Core.Cos.PdfCosDictionary(), b = new Core.Cos.PdfCosDictionary();
            Core.Cos.PdfCosArray names = new Core.Cos.PdfCosArray();
            names.Add(new Core.Cos.PdfCosNumber(7)); names.Add(new Core.Cos.PdfCosDictionary());
            names.Add(new Core.Cos.PdfCosString("a")); names.Add(a);
            names.Add(new Core.Cos.PdfCosString("b")); names.Add(b);
            Core.Cos.PdfCosDictionary tree = new Core.Cos.PdfCosDictionary();
            tree["/Names"] = names;
            Annotations.PdfRichMediaAssetCollection assets = new Annotations.PdfRichMediaAssetCollection(tree);

            // Asset a, the first pair with a string name, is removed, and the leading number and
            // dictionary pair is skipped but kept at names[0]. b then becomes item 0 of the
            // collection and is replaced by c at names[2], which leaves 4 entries.
            assets.RemoveAt(0);
            assets[0] = new Annotations.PdfRichMediaAsset("c", new byte[] { 1 });
            Assert.Equal(4, names.Length);
            Assert.IsType<Core.Cos.PdfCosNumber>(names[0]);
            Assert.Equal("c", ((Core.Cos.PdfCosString)names[2]).Value);

            // A configurations array whose first entry is no dictionary.
            Core.Cos.PdfCosArray configurations = new Core.Cos.PdfCosArray();
            configurations.Add(new Core.Cos.PdfCosNumber(7)); configurations.Add(new Core.Cos.PdfCosDictionary());
            Core.Cos.PdfCosDictionary content = new Core.Cos.PdfCosDictionary();
            content["/Configurations"] = configurations;
            // The first item of the collection is the dictionary, so removing it leaves the
            // number, which is no dictionary, in place.
            new Annotations.PdfRichMediaContent(content).Configurations.RemoveAt(0);
            Assert.IsType<Core.Cos.PdfCosNumber>(configurations[0]);
        }

        [Fact]
        public void CheckBox_ValueNotAnExportValue_UnchecksIt()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            PdfCheckBoxField agree = new PdfCheckBoxField("agree");
            PdfCheckBoxWidget widget = new PdfCheckBoxWidget();
            agree.Widgets.Add(widget);
            page.Fields.Add(agree);

            agree.Value = "Yes";
            Assert.True(widget.Checked);
            // A value matching no export value unchecks the widget and reads back as null.
            agree.Value = "Maybe";
            Assert.False(widget.Checked);
            Assert.Null(agree.Value);
        }

        [Fact]
        public void ListBox_SelectionSaved_IsSelectedAgainWhenOpened()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            PdfListBoxField sizes = new PdfListBoxField("sizes");
            sizes.Items.Add(new PdfListItem("Small", "S"));
            sizes.Items.Add(new PdfListItem("Medium", "M"));
            page.Fields.Add(sizes);
            // Index 1 is "Medium", whose export value "M" is what Value returns after reopening.
            sizes.SelectedIndex = 1;
            MemoryStream output = new MemoryStream();
            document.Save(output);

            PdfListField opened = (PdfListField)new PdfFixedDocument(new MemoryStream(output.ToArray())).Form.Fields["sizes"];

            Assert.Equal(1, opened.SelectedIndex);
            Assert.Equal("M", opened.Value);
        }

        [Fact]
        public void EditableComboBox_KeepsATypedValueThatIsNoItem()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            PdfComboBoxField city = new PdfComboBoxField("city");
            city.Items.Add(new PdfListItem("Valletta", "Valletta"));
            page.Fields.Add(city);
            city.Editable = true;
            // Selecting item 0 first shows that the typed value of the editable box drops the
            // selection to -1.
            city.SelectedIndex = 0;

            city.Value = "Mdina";

            Assert.Equal("Mdina", city.Value);
            Assert.Equal(-1, city.SelectedIndex);
        }

        [Fact]
        public void CalculatedFields_OfAnOpenedForm_AreItsCalculationOrder_AndANewOneGoesLast()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            PdfTextBoxField total = new PdfTextBoxField("total");
            PdfTextBoxField tax = new PdfTextBoxField("tax");
            page.Fields.Add(total);
            page.Fields.Add(tax);
            // Only total is put in the calculation order, while tax is a field but not calculated.
            document.Form.CalculatedFields.Add(total);
            MemoryStream output = new MemoryStream();
            document.Save(output);

            PdfFixedDocument opened = new PdfFixedDocument(new MemoryStream(output.ToArray()));
            Assert.Equal("total", Assert.Single(opened.Form.CalculatedFields).Name);
            // A field added to an opened form's calculated fields goes after the ones read from
            // the file, and that order survives another save and reopen.
            opened.Form.CalculatedFields.Add(opened.Form.Fields["tax"]);
            output = new MemoryStream();
            opened.Save(output);

            PdfFixedDocument again = new PdfFixedDocument(new MemoryStream(output.ToArray()));
            Assert.Equal(new[] { "total", "tax" }, again.Form.CalculatedFields.Select(f => f.Name).ToArray());
        }
    }
}
