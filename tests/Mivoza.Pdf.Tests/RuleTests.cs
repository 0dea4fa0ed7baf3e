/*
 * Tests the PDF library's low-level rules: how numbers and dates are written as text, zlib
 * compression in both directions, a PostScript calculator function, the WinAnsi encoding,
 * standard-font widths, and what the JPEG reader takes from a file's header segments.
 * JpegHeaderTests builds small JPEG files in memory from its Segment and Jpeg helpers, so each
 * test controls exactly which markers the reader sees. The number test switches the current
 * culture and restores it in a finally block, whatever the outcome.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.PdfFunctions;
using Xunit;

namespace Mivoza.Pdf.Tests
{
    public class SyntaxRuleTests
    {
        [Theory]
        [InlineData(12.0, "12")]
        [InlineData(-0.5, "-0.5")]
        [InlineData(1.0 / 3, "0.33333")]
        [InlineData(-0.000001, "0")]
        [InlineData(123456789.25, "123456789.25")]
        [InlineData(double.NaN, "0")]
        public void Numbers_AreWrittenInPdfSyntax(double value, string text)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture uses a comma as its decimal separator, so the expected dots show that
            // the writer ignores the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                MemoryStream stream = new MemoryStream();
                // The writer adds a space after each number. 1/3 is cut to five decimals,
                // -0.000001 rounds to "0" with no minus sign, and NaN is written as 0.
                ControlSerializer.DetachAspect(stream, value);
                Assert.Equal(text + " ", Encoding.ASCII.GetString(stream.ToArray()));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Dates_UsePdfDateFormat_AndReadBack()
        {
            // A UTC time is written with Z followed by a zero 00'00' offset.
            Assert.Equal("D:20261213140506Z00'00'", Component.GenerateBitmap(new DateTime(2026, 12, 13, 14, 5, 6, DateTimeKind.Utc)));
            // The +01'00' offset is taken off when reading, so 14:05:06 local becomes 13:05:06
            // UTC.
            Assert.Equal(new DateTime(2026, 12, 13, 13, 5, 6, DateTimeKind.Utc), Component.AllocateDrive("D:20261213140506+01'00'").ToUniversalTime());
            // When only the year is given, the missing month and day default to the first of each.
            Assert.Equal(new DateTime(2026, 1, 1), Component.AllocateDrive("D:2026"));
            // Text that does not parse gives DateTime.MinValue instead of throwing.
            Assert.Equal(DateTime.MinValue, Component.AllocateDrive("not a date"));
        }

        [Fact]
        public void Deflate_WritesZlibThatSystemIoCompressionReads_AndReadsItBack()
        {
            // 500 copies of an 18-byte line make 9000 bytes, repetitive enough to compress to less
            // than a tenth of that size.
            byte[] data = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("0 0 m 100 100 l S\n", 500)));

            MemoryStream compressed = new MemoryStream();
            ResourceDictionary deflater = new ResourceDictionary(compressed, WindowSet.currentUserData, MemoryType.parentCategory);
            // Writing in two chunks of 4000 and 5000 bytes checks that the compressor keeps its
            // state across calls.
            deflater.NavigateQueue(data, 0, 4000);
            deflater.NavigateQueue(data, 4000, data.Length - 4000);
            // Both calls come before the stream is read, and the assertions below check the bytes
            // they leave in it.
            deflater.SplitMenu();
            deflater.IncreaseDeployment();
            byte[] zlib = compressed.ToArray();
            // 0x78 0x9C is the zlib header for a 32 KB window at default compression, so the
            // output is zlib framing and not raw deflate.
            Assert.Equal(new byte[] { 0x78, 0x9C }, zlib.Take(2).ToArray());
            Assert.True(zlib.Length < data.Length / 10);

            MemoryStream roundTrip = new MemoryStream();
            // Decompressing with the framework's ZLibStream shows that any standard zlib reader
            // accepts the output.
            new ZLibStream(new MemoryStream(zlib), CompressionMode.Decompress).CopyTo(roundTrip);
            Assert.Equal(data, roundTrip.ToArray());

            MemoryStream inflated = new MemoryStream();
            ResourceDictionary inflater = new ResourceDictionary(inflated, WindowSet.nameID, MemoryType.parentCategory);
            // Splitting after 10 bytes makes the header and the start of the deflate data cross a
            // write boundary. No closing call follows, so the inflated bytes must be in the stream
            // as soon as the last chunk is written.
            inflater.NavigateQueue(zlib, 0, 10);
            inflater.NavigateQueue(zlib, 10, zlib.Length - 10);
            Assert.Equal(data, inflated.ToArray());
        }

        [Fact]
        public void PostScriptFunction_RunsItsConditionalsAndWhatFollowsThem()
        {
            // x above 0.5 is doubled, else tripled; a result above 1 gets 1 added; then 10 times it, cvi.
            PdfPostScriptFunction function = new PdfPostScriptFunction(Encoding.ASCII.GetBytes(
                "{ dup 0.5 gt { 2 mul } { 3 mul } ifelse dup 1 gt { 1 add } if 10 mul cvi }"));
            function.Domain = new double[] { 0, 1 };
            // A range of 0 to 100 leaves both results below unclipped.
            function.Range = new double[] { 0, 100 };

            // 0.75 is above 0.5, so it doubles to 1.5. That is above 1 and becomes 2.5, and times
            // 10 gives 25.
            Assert.Equal(new double[] { 25 }, function.Calculate(new double[] { 0.75 }));
            // 0.25 triples to 0.75, which is not above 1. Times 10 gives 7.5, and cvi truncates it
            // to 7.
            Assert.Equal(new double[] { 7 }, function.Calculate(new double[] { 0.25 }));
        }

        [Fact]
        public void WinAnsi_EncodesTheWindows1252Characters()
        {
            // The euro sign and é map to their Windows-1252 bytes and A stays ASCII. A character
            // outside the code page becomes 0x3F, the question mark.
            Assert.Equal(new byte[] { 0x80, 0xE9, 0x41, 0x3F }, ReferenceService.BatchBuildView.GetBytes("\u20AC\u00E9A\u4E2D"));
            // Decoding maps the other way: 0x92 gives the right single quote and 0xFC gives ü.
            Assert.Equal("\u2019\u00FC", ReferenceService.BatchBuildView.OpenStream(new byte[] { 0x92, 0xFC }, 0, 2));
        }

        [Fact]
        public void StandardFonts_MeasureWithTheAfmWidths()
        {
            // Helvetica H e l l o: 722 + 556 + 222 + 222 + 556 = 2278 / 1000 em.
            Assert.Equal(22.78, new PdfStandardFont(PdfStandardFontFace.Helvetica, 10).ExitAssembly("Hello"), 6);
            // Every Courier glyph is 600 units wide, so three letters at 12 points give 600 × 3 ×
            // 12 / 1000 = 21.6.
            Assert.Equal(600 * 3 * 12 / 1000.0, new PdfStandardFont(PdfStandardFontFace.CourierBold, 12).ExitAssembly("abc"), 6);
            // Times-Roman W = 944.
            Assert.Equal(9.44, new PdfStandardFont(PdfStandardFontFace.TimesRoman, 10).ExitAssembly("W"), 6);
        }

        [Fact]
        public void StandardFontOfAFile_WithItsOwnEncoding_LeavesTheAfmWidthsOfOthers()
        {
            // Helvetica without a font descriptor, code 65 (A) drawn as W.
            string content = "BT /F1 12 Tf 50 50 Td (A) Tj ET";
            // OnePage, from another test class, builds a one-page PDF with this page dictionary
            // and content stream.
            byte[] file = Tests.Documents.DocumentJobTests.OnePage("/MediaBox [0 0 612 792] /Resources << /Font << /F1 << /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding << /Differences [65 /W] >> >> >> >>", content);
            // Extracting the text loads the file's Helvetica with its own Differences. The result
            // is discarded, and the assertion after it checks that a new Helvetica still measures
            // with the unchanged widths.
            new Mivoza.Pdf.Content.PdfContentExtractor(new PdfFixedDocument(new MemoryStream(file)).Pages[0]).ExtractText();

            // Helvetica A = 667.
            Assert.Equal(6.67, new PdfStandardFont(PdfStandardFontFace.Helvetica, 10).ExitAssembly("A"), 6);
        }
    }

    public class JpegHeaderTests
    {
        /// <summary>
        /// Builds a marker segment: 0xFF, the marker byte, then a big-endian length that counts its
        /// own two bytes, so 5 data bytes give a length of 7.
        /// </summary>
        private static byte[] Segment(int marker, params byte[] data)
        {
            int length = data.Length + 2;
            return new byte[] { 0xFF, (byte)marker, (byte)(length >> 8), (byte)length }.Concat(data).ToArray();
        }

        /// <summary>
        /// SOI, the given segments, a baseline frame header of 40 x 30 with the given components,
        /// and the start of the scan.
        /// </summary>
        private static byte[] Jpeg(int components, params byte[][] segments)
        {
            // The frame header holds 8-bit precision, then height 30 and width 40 as big-endian
            // pairs, then the component count. Each component follows as its id, sampling 0x11 and
            // quantisation table 0.
            byte[] frame = new byte[] { 8, 0, 30, 0, 40, (byte)components }
                .Concat(Enumerable.Range(1, components).SelectMany(i => new byte[] { (byte)i, 0x11, 0 })).ToArray();
            // The 0xC0 segment makes the frame baseline. A scan header, one data byte and the
            // end-of-image marker then close the file, which is enough for a reader that only
            // looks at headers.
            return new byte[] { 0xFF, 0xD8 }.Concat(segments.SelectMany(s => s)).Concat(Segment(0xC0, frame))
                .Concat(Segment(0xDA, 1, 1, 0, 0, 63, 0)).Concat(new byte[] { 0, 0xFF, 0xD9 }).ToArray();
        }

        [Fact]
        public void AdobeCmykJpeg_IsInverted()
        {
            // An APP14 segment tagged "Adobe", followed by its version, flag and transform bytes.
            byte[] adobe = Segment(0xEE, Encoding.ASCII.GetBytes("Adobe").Concat(new byte[] { 0, 100, 0, 0, 0, 0, 2 }).ToArray());
            PdfJpegImage image = new PdfJpegImage(new MemoryStream(Jpeg(4, adobe)));

            Assert.Equal(40, image.Width);
            Assert.Equal(30, image.Height);
            Assert.IsType<PdfCmykColorSpace>(image.ColorSpace);
            PdfCosArray decode = (PdfCosArray)image.FormatClient[Mivoza.Pdf.Core.PdfNames.Decode];
            // Each of the four components gets the reversed range 1 0, giving eight values and
            // marking the CMYK data as inverted.
            Assert.Equal(new double[] { 1, 0, 1, 0, 1, 0, 1, 0 }, decode.LoadConfig());
        }

        [Fact]
        public void ExifOrientation_IsRead()
        {
            // Big-endian TIFF header, one IFD entry: Orientation (0x0112), SHORT, 1, value 6.
            byte[] exif = Encoding.ASCII.GetBytes("Exif\0\0MM").Concat(new byte[] { 0, 42, 0, 0, 0, 8, 0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, 6, 0, 0, 0, 0, 0, 0 }).ToArray();
            PdfJpegImage image = new PdfJpegImage(new MemoryStream(Jpeg(3, Segment(0xE1, exif))));

            // The Orientation value 6 read from the IFD entry maps to RightTop.
            Assert.Equal(PdfImageOrientation.RightTop, image.Orientation);
            // Three components with no Adobe segment are read as RGB.
            Assert.IsType<PdfRgbColorSpace>(image.ColorSpace);
        }

        [Fact]
        public void DataThatIsNoJpeg_IsRefused()
        {
            // The GIF signature is not a JPEG start-of-image marker, so the constructor throws
            // instead of returning an image.
            Assert.Throws<PdfUnsupportedDataException>(() => new PdfJpegImage(new MemoryStream(Encoding.ASCII.GetBytes("GIF89a....."))));
        }
    }
}
