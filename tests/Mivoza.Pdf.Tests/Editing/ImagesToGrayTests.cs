using System;
using System.IO;
using System.IO.Compression;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Example;
using Mivoza.Pdf.Graphics;
using Xunit;

namespace Mivoza.Pdf.Tests.Editing
{
    /// <summary>
    /// The images-gray job on images whose dictionary has /Decode or /DecodeParms.
    /// </summary>
    public class ImagesToGrayTests
    {
        /// <summary>
        /// ImageMagick's 16 x 8 CMYK JPEG (Adobe marker, inverted samples): left half white, right
        /// half black.
        /// </summary>
        private static readonly byte[] CmykJpeg = Convert.FromBase64String(
            "/9j/7gAOQWRvYmUAZAAAAAAC/9sAQwADAgIDAgIDAwMDBAMDBAUIBQUEBAUKBwcGCAwKDAwLCgsLDQ4SEA0OEQ4LCxAWEBETFBUVFQwPFxgWFBgSFBUU/9sAQwEDBAQFBAUJBQUJFA0LDRQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQU/8AAFAgACAAQBAERAAIRAQMRAQQRAP/EABYAAQEBAAAAAAAAAAAAAAAAAAkACv/EABQQAQAAAAAAAAAAAAAAAAAAAAD/xAAUAQEAAAAAAAAAAAAAAAAAAAAA/8QAFBEBAAAAAAAAAAAAAAAAAAAAAP/aAA4EAQACEQMRBAAAPwAqgKmgZV3/2Q==");

        /// <summary>
        /// The grey samples of the single image of a page with the given image, after images-gray.
        /// </summary>
        private static byte[] GrayAfterJob(PdfImage image)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(image, 0, 0, 160, 80);
            document = EditJobTests.Reopen(EditJobTests.Reopen(EditJobs.Transform(EditJobTests.Reopen(document), "images-gray")));

            PdfVisualImage gray = Assert.Single(new PdfContentExtractor(document.Pages[0]).ExtractImages(true));
            Assert.Equal(1, gray.ColorSpace.ColorComponentCount);
            byte[] samples = new byte[gray.Width * gray.Height];
            gray.ImageStream.Position = 0;
            Assert.Equal(samples.Length, gray.ImageStream.Read(samples, 0, samples.Length));
            return samples;
        }

        [Fact]
        public void ImagesToGray_ACmykJpegWithInvertedDecode_IsNotANegative()
        {
            byte[] gray = GrayAfterJob(new PdfJpegImage(new MemoryStream(CmykJpeg)));

            // First row: white on the left, black on the right (JPEG rounding allowed); CMYK black
            // is a dark grey, about 32, as poppler also renders it. A negative gives 0 and 223.
            Assert.InRange(gray[0], 245, 255);
            Assert.InRange(gray[15], 0, 50);
        }

        [Fact]
        public void ImagesToGray_AFlateImageWithPngPredictor_KeepsItsRows()
        {
            // 2 x 2 RGB, each row tagged "None": red, white / black, blue.
            byte[] rows = { 0, 255, 0, 0, 255, 255, 255, 0, 0, 0, 0, 0, 0, 255 };
            MemoryStream zlib = new MemoryStream();
            using (ZLibStream deflate = new ZLibStream(zlib, CompressionLevel.Optimal, true))
            {
                deflate.Write(rows, 0, rows.Length);
            }
            zlib.Position = 0;
            PdfRawImage image = new PdfRawImage(zlib, false);
            image.Width = 2;
            image.Height = 2;
            image.BitsPerComponent = 8;
            image.ColorSpace = new PdfRgbColorSpace();
            image.CosDictionary["/Filter"] = new PdfCosName("/FlateDecode");
            PdfCosDictionary parameters = new PdfCosDictionary();
            parameters["/Predictor"] = new PdfCosNumber(15);
            parameters["/Colors"] = new PdfCosNumber(3);
            parameters["/Columns"] = new PdfCosNumber(2);
            image.CosDictionary["/DecodeParms"] = parameters;

            // Luminance 0.21 R + 0.72 G + 0.07 B of each pixel, in place.
            Assert.Equal(new byte[] { 54, 255, 0, 18 }, GrayAfterJob(image));
        }
    }
}
