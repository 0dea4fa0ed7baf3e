/*
 * Tests each stream decode filter by building a bare PdfCosStream with /Filter and optional
 * /DecodeParms set by hand, then reading its DecodedStream back as bytes. The input data comes
 * from one of four sources: it is compressed in the test with ZLibStream, encoded with
 * CcittEncoder, assembled segment by segment as JBIG2, or written as literal bytes or read from
 * the Data folder. Expected results are worked out by hand, so each test pins one filter rule: the
 * PNG and TIFF predictors, LZW, the hex and base-85 text filters, CCITT Group 4, JPEG 2000, JBIG2
 * and run length.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Xunit;

namespace Mivoza.Pdf.Tests.Editing
{
    /// <summary>
    /// The decode filters of streams read from files (PdfCosStream.DecodedStream).
    /// </summary>
    public class FilterTests
    {
        /// <summary>
        /// Also used outside this class, since it is internal. Setting Position to 0 before the
        /// copy makes the result start at the first decoded byte, whatever position DecodedStream
        /// is left at.
        /// </summary>
        internal static byte[] Decode(byte[] data, string filter, PdfCosDictionary parameters = null)
        {
            PdfCosStream stream = new PdfCosStream();
            stream.Stream = data;
            stream["/Filter"] = new PdfCosName(filter);
            if (parameters != null)
            {
                stream["/DecodeParms"] = parameters;
            }
            MemoryStream result = new MemoryStream();
            PdfStream decoded = stream.DecodedStream;
            decoded.Position = 0;
            decoded.CopyTo(result);
            return result.ToArray();
        }

        private static readonly byte[] Text = Encoding.ASCII.GetBytes("Hello, filters of Mivoza.Pdf! Hello, filters of Mivoza.Pdf!");

        [Fact]
        public void Flate_InflatesZlibData()
        {
            MemoryStream zlib = new MemoryStream();
            // Disposing the ZLibStream writes the last block and the checksum. leaveOpen true
            // keeps the MemoryStream open after that.
            using (ZLibStream deflate = new ZLibStream(zlib, CompressionLevel.Optimal, true))
            {
                deflate.Write(Text, 0, Text.Length);
            }

            Assert.Equal(Text, Decode(zlib.ToArray(), "/FlateDecode"));
        }

        [Fact]
        public void Flate_WithPngPredictor_UndoesTheRowFilters()
        {
            // Two rows of 3 bytes: row 1 "Sub" filtered, row 2 "Up" filtered.
            byte[] rows = { 1, 10, 5, 5, 2, 1, 1, 1 };
            MemoryStream zlib = new MemoryStream();
            using (ZLibStream deflate = new ZLibStream(zlib, CompressionLevel.Optimal, true))
            {
                deflate.Write(rows, 0, rows.Length);
            }
            PdfCosDictionary parameters = new PdfCosDictionary();
            // Any predictor of 10 or more means PNG, where each row starts with its own filter
            // byte, so each row here is 1+3 bytes. Row 1, Sub (1), adds the left neighbour: 10,
            // 10+5=15, 15+5=20. Row 2, Up (2), adds the byte above: 10+1=11, 15+1=16, 20+1=21.
            parameters["/Predictor"] = new PdfCosNumber(12);
            parameters["/Columns"] = new PdfCosNumber(3);

            Assert.Equal(new byte[] { 10, 15, 20, 11, 16, 21 }, Decode(zlib.ToArray(), "/FlateDecode", parameters));
        }

        [Fact]
        public void Flate_WithTiffPredictor_Adds16BitSamplesToTheirLeftNeighbour()
        {
            // One row of three 16-bit samples: 0x01FF, +0x0001, +0x0100 (big-endian).
            byte[] row = { 0x01, 0xFF, 0x00, 0x01, 0x01, 0x00 };
            MemoryStream zlib = new MemoryStream();
            using (ZLibStream deflate = new ZLibStream(zlib, CompressionLevel.Optimal, true))
            {
                deflate.Write(row, 0, row.Length);
            }
            PdfCosDictionary parameters = new PdfCosDictionary();
            parameters["/Predictor"] = new PdfCosNumber(2);
            // Predictor 2 is TIFF. With one colour component and 16 bits, each sample adds to the
            // one on its left: 0x01FF, then 0x01FF+0x0001=0x0200, then 0x0200+0x0100=0x0300.
            parameters["/BitsPerComponent"] = new PdfCosNumber(16);
            parameters["/Columns"] = new PdfCosNumber(3);

            Assert.Equal(new byte[] { 0x01, 0xFF, 0x02, 0x00, 0x03, 0x00 }, Decode(zlib.ToArray(), "/FlateDecode", parameters));
        }

        [Fact]
        public void Lzw_DecodesTheExampleOfThePdfReference()
        {
            // No /DecodeParms is given, so /EarlyChange keeps its PDF default of 1 while the LZW
            // codes grow in width.
            byte[] data = { 0x80, 0x0B, 0x60, 0x50, 0x22, 0x0C, 0x0C, 0x85, 0x01 };

            Assert.Equal("-----A---B", Encoding.ASCII.GetString(Decode(data, "/LZWDecode")));
        }

        /// <summary>
        /// The cases cover spaces and mixed-case hex digits ended by &gt;, the /AHx short name with
        /// a line break and no end marker, and base-85 ended by ~&gt;. Each must give Hello.
        /// </summary>
        [Theory]
        [InlineData("/ASCIIHexDecode", "48 65 6C6c 6F>")]
        [InlineData("/AHx", "4865\n6c6c6f")]
        [InlineData("/ASCII85Decode", "87cURDZ~>")]
        public void AsciiFilters_DecodeTheirText(string filter, string data)
        {
            Assert.Equal("Hello", Encoding.ASCII.GetString(Decode(Encoding.ASCII.GetBytes(data), filter)));
        }

        [Fact]
        public void Ccitt_DecodesGroup4Data()
        {
            // At 16 columns a row is 2 bytes, so 8 bytes make 4 rows. K -1 selects pure
            // two-dimensional (Group 4) coding, and the decode must return the rows exactly as
            // they went into the encoder.
            byte[] rows = { 0xFF, 0x00, 0x00, 0xFF, 0xF0, 0x0F, 0x00, 0x00 };
            MemoryStream g4 = new MemoryStream();
            new Core.Filters.CcittEncoder(16, 4, new PdfBlockStream(new MemoryStream(rows))).Encode().CopyTo(g4);
            PdfCosDictionary parameters = new PdfCosDictionary();
            parameters["/K"] = new PdfCosNumber(-1);
            parameters["/Columns"] = new PdfCosNumber(16);
            parameters["/Rows"] = new PdfCosNumber(4);
            parameters["/BlackIs1"] = new PdfCosBoolean(true);

            Assert.Equal(rows, Decode(g4.ToArray(), "/CCITTFaxDecode", parameters));
        }

        [Fact]
        public void Jpx_DecodesTheSamplesOfAJpeg2000Image()
        {
            // Made by: convert -size 8x4 xc:'rgb(200,100,50)' -depth 8 (ImageMagick with OpenJPEG).
            byte[] decoded = Decode(File.ReadAllBytes(Path.Combine("Data", "magick-8x4.jp2")), "/JPXDecode");

            // 8 x 4 pixels with three 8-bit samples each gives 96 bytes. The first pixel must be
            // the solid colour the image was made with.
            Assert.Equal(8 * 4 * 3, decoded.Length);
            Assert.Equal(new byte[] { 200, 100, 50 }, decoded.AsSpan(0, 3).ToArray());
        }

        [Fact]
        public void Jbig2_DecodesAnEmbeddedStream_BlackAsZero()
        {
            // A 16 x 4 page: page information, an immediate generic region coded with MMR (group 4,
            // 1 for black), end of page.
            byte[] rows = { 0xFF, 0x00, 0x00, 0xFF, 0xFF, 0xFF, 0x00, 0x00 };
            MemoryStream mmr = new MemoryStream();
            new Core.Filters.CcittEncoder(16, 4, new PdfBlockStream(new MemoryStream(rows))).Encode().CopyTo(mmr);
            MemoryStream jbig2 = new MemoryStream();
            // Page information: width 16, height 4, two resolutions of 0, then the flags byte and
            // the two striping bytes, all 0.
            Segment(jbig2, 0, 48, Concat(Int(16), Int(4), Int(0), Int(0), new byte[3]));
            // Region information holds width, height, x, y and a zero combination byte. Then comes
            // the generic region flags byte, where 1 selects MMR, and after it the Group 4 data.
            Segment(jbig2, 1, 38, Concat(Int(16), Int(4), Int(0), Int(0), new byte[] { 0, 1 }, mmr.ToArray()));
            Segment(jbig2, 2, 49, new byte[0]);

            // The expected bytes are the input rows with every bit inverted, because the filter
            // writes black as 0.
            Assert.Equal(new byte[] { 0x00, 0xFF, 0xFF, 0x00, 0x00, 0x00, 0xFF, 0xFF }, Decode(jbig2.ToArray(), "/JBIG2Decode"));
        }

        private static void Segment(MemoryStream stream, int number, byte type, byte[] data)
        {
            // The header fields, in order: a 4-byte segment number, a flags byte that here is only
            // the type, 0 for no referred-to segments, a one-byte page association of 1, and the
            // 4-byte data length.
            byte[] header = Concat(Int(number), new byte[] { type, 0, 1 }, Int(data.Length));
            stream.Write(header, 0, header.Length);
            stream.Write(data, 0, data.Length);
        }

        private static byte[] Int(int value)
        {
            // Big-endian, most significant byte first; for example, 16 gives 0, 0, 0, 16.
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private static byte[] Concat(params byte[][] parts)
        {
            MemoryStream result = new MemoryStream();
            foreach (byte[] part in parts)
            {
                result.Write(part, 0, part.Length);
            }
            return result.ToArray();
        }

        [Fact]
        public void RunLength_ExpandsLiteralAndRepeatedRuns()
        {
            byte[] data = { 2, (byte)'a', (byte)'b', (byte)'c', 254, (byte)'x', 128 };

            // Length byte 2 copies the next 3 bytes as they are (abc). 254 repeats the next byte
            // 257-254=3 times (xxx). 128 ends the data.
            Assert.Equal("abcxxx", Encoding.ASCII.GetString(Decode(data, "/RunLengthDecode")));
        }
    }
}
