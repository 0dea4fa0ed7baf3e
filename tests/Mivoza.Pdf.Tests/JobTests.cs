/*
 * Saves two documents, parses the bytes with PdfFile, and searches the text of its objects. The
 * first is one page with a JPEG drawn over it, as the app uploads it; the second is the drawing
 * built by Jobs.Drawing. The assertions match exact operator text and dictionary entries, spacing
 * and decimals included, so any change in how the writer formats numbers or whitespace makes them
 * fail.
 */
using System;
using System.IO;
using System.Linq;
using Mivoza.Pdf.Example;
using Mivoza.Pdf.Graphics;
using Xunit;

namespace Mivoza.Pdf.Tests
{
    public class JobTests
    {
        /// <summary>A 16 x 9 RGB baseline JPEG.</summary>
        internal static readonly byte[] Jpeg = Convert.FromBase64String(
            "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAYEBQYFBAYGBQYHBwYIChAKCgkJChQODwwQFxQYGBcUFhYaHSUfGhsjHBYWICwgIyYnKSopGR8tMC0oMCUoKSj/2wBDAQcHBwoIChMKChMoGhYaKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCj/wAARCAAJABADASIAAhEBAxEB/8QAFQABAQAAAAAAAAAAAAAAAAAAAAb/xAAUEAEAAAAAAAAAAAAAAAAAAAAA/8QAFAEBAAAAAAAAAAAAAAAAAAAAB//EABQRAQAAAAAAAAAAAAAAAAAAAAD/2gAMAwEAAhEDEQA/ALwAHkJ//9k=");

        [Fact]
        public void JpegPage_AsTheAppSavesIt_IsAPdfWithTheImage()
        {
            // The app's upload: one 800 x 1200 page, the JPEG drawn over the whole page.
            PdfFixedDocument doc = new PdfFixedDocument();
            PdfPage page = doc.Pages.Add();
            page.Width = 800;
            page.Height = 1200;
            PdfJpegImage image = new PdfJpegImage(new MemoryStream(Jpeg));
            // The image is drawn at 0,0 over the full page. Its XObject keeps the JPEG's own 16 x
            // 9 pixel size, and only the drawing matrix scales it.
            page.Graphics.DrawImage(image, 0, 0, page.Width, page.Height);
            MemoryStream output = new MemoryStream();
            doc.Save(output);

            PdfFile pdf = new PdfFile(output.ToArray());
            string xobject = Assert.Single(pdf.Find("/Subtype /Image"));
            Assert.Contains("/Filter /DCTDecode", xobject);
            Assert.Contains("/Width 16 ", xobject);
            Assert.Contains("/Height 9 ", xobject);
            Assert.Contains("/ColorSpace /DeviceRGB", xobject);
            // Latin1 turns the stream body back into the same bytes, so the JPEG must be embedded
            // byte for byte as DCTDecode data.
            Assert.Equal(Jpeg, System.Text.Encoding.Latin1.GetBytes(PdfFile.StreamData(xobject)));
            // The double spaces are the writer's exact output for an array.
            Assert.Contains("/MediaBox [0  0  800  1200  ]", Assert.Single(pdf.Find("/Type /Page/")));
            // The cm matrix scales the unit image to 800 wide with a y scale of -1200, and Do
            // paints it.
            Assert.Contains(pdf.Objects.Values, o => o.Contains("800 0 0 -1200 0 0 cm") && o.Contains("Do"));
        }

        [Fact]
        public void Drawing_HasStandardFontsTextVectorGraphicsAndShading()
        {
            MemoryStream output = new MemoryStream();
            Jobs.Drawing().Save(output);

            PdfFile pdf = new PdfFile(output.ToArray());
            foreach (string font in new[] { "/Helvetica-Bold", "/Times-Roman", "/Courier" })
            {
                // Each of the three fonts must appear exactly once, as a standard Type 1 font with
                // WinAnsi encoding.
                string dictionary = Assert.Single(pdf.Find("/BaseFont " + font));
                Assert.Contains("/Subtype /Type1", dictionary);
                Assert.Contains("/Encoding /WinAnsiEncoding", dictionary);
            }

            // Joins the bodies of all stream objects, so an operator is found whichever stream
            // holds it.
            string content = string.Concat(pdf.Objects.Values.Where(o => o.Contains("stream")).Select(PdfFile.StreamData));
            Assert.Contains("/F0 24 Tf\n[(Mivoza.Pdf)] TJ", content);
            // This sets the RGB stroke colour space, a red stroke colour and line width 2. Below,
            // " c\n" is a Bézier curve segment and " sh\n" paints a shading.
            Assert.Contains("/DeviceRGB CS\n1 0 0 SC\n2 w", content);
            Assert.Contains("50 150 m\n550 150 l\nS", content);
            Assert.Contains(" c\n", content);
            Assert.Contains("0.67843 0.84706 0.90196 sc", content);
            Assert.Contains(" sh\n", content);
            // The type 2 (axial) shading must run from 50,500 to 550,500.
            Assert.Contains("/Coords [50  500  550  500  ]", Assert.Single(pdf.Find("/ShadingType 2 ")));
        }
    }
}
