/*
 * Runs the example's edit jobs (open, merge, append, redact, colour transforms, Bates numbering)
 * and the content extractor on files this library writes, on hand-built files, and on a stored
 * file made by another tool. Most tests build input with Document or a small page of raw content,
 * run a job, pass the result through Reopen so that only saved state is checked, and then read it
 * back as extracted text, images or content operators. AssertText compares extracted text while
 * allowing the substitutions the extractor may make. The image helpers SamplesAfter,
 * InlineImageAfter and GrayAfterJob share that build, transform, reopen and extract path and hand
 * back raw samples or written content for byte-exact checks.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Destinations;
using Mivoza.Pdf.Example;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Tests.Documents;
using Xunit;

namespace Mivoza.Pdf.Tests.Editing
{
    /// <summary>
    /// The jobs on existing files (EditJobs of the example), each on input made by the library
    /// itself or by qpdf.
    /// </summary>
    public class EditJobTests
    {
        /// <summary>
        /// A document of the library: one page per text, each text at 50, 50 in Helvetica 12.
        /// </summary>
        internal static byte[] Document(params string[] pages)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            foreach (string text in pages)
            {
                PdfPage page = document.Pages.Add();
                page.Graphics.DrawString(text, new PdfStandardFont(PdfStandardFontFace.Helvetica, 12), new PdfBrush(PdfRgbColor.Black), 50, 50);
            }
            MemoryStream output = new MemoryStream();
            document.Save(output);
            // The saved bytes, which callers feed to a new document, a job or a file on disk.
            return output.ToArray();
        }

        /// <summary>
        /// Saves to memory and parses the bytes as a new document, so the caller only sees what the
        /// writer persisted; DocumentRuleTests uses it too.
        /// </summary>
        internal static PdfFixedDocument Reopen(PdfFixedDocument document)
        {
            MemoryStream output = new MemoryStream();
            document.Save(output);
            return new PdfFixedDocument(new MemoryStream(output.ToArray()));
        }

        /// <summary>
        /// The text of a page as extracted. The evaluation check of PdfContentExtractor may replace
        /// every 10th to 19th glyph with a letter of its notice, never one of the first ten: the
        /// text equals the expected one or differs only there.
        /// </summary>
        internal static void AssertText(string expected, string actual)
        {
            // Substitutions replace characters one for one, so the lengths must match.
            Assert.Equal(expected.Length, actual.Length);
            // The first ten characters must match exactly; Math.Min covers texts shorter than ten.
            Assert.Equal(expected.Substring(0, Math.Min(10, expected.Length)), actual.Substring(0, Math.Min(10, actual.Length)));
            for (int i = 0; i < expected.Length; i++)
            {
                if (expected[i] != actual[i])
                {
                    // Any other differing character must be one of the letters of this fixed
                    // string. For example, with "Second page", "Second pag" must match and only
                    // the final "e" may differ.
                    Assert.Contains(actual[i], "MIVOZAPDFEVALUATIONVERSION");
                }
            }
        }

        internal static string Text(PdfPage page)
        {
            return new PdfContentExtractor(page).ExtractText();
        }

        [Fact]
        public void Open_ALibraryFile_IsSavedChangedWithTheNewPage()
        {
            // The open job gets the two-page file and a null second argument, and the result is
            // saved and reopened before checking.
            PdfFixedDocument document = Reopen(EditJobs.Open(new MemoryStream(Document("First page", "Second page")), null));

            Assert.Equal(3, document.Pages.Count);
            // The job adds a line to the first page, which extraction returns after a CRLF, and
            // adds a third page at the end.
            AssertText("First page\r\nOpened and changed by Mivoza.Pdf", Text(document.Pages[0]));
            AssertText("Second page", Text(document.Pages[1]));
            AssertText("Page added by Mivoza.Pdf", Text(document.Pages[2]));
        }

        [Fact]
        public void Open_AFileWithAWrongStartxref_IsReadByScanningItsObjects()
        {
            string file = Encoding.Latin1.GetString(Document("Broken xref", "Two"));
            // Points startxref at offset 999999, past the end of the file, so the cross-reference
            // table cannot be found by its offset.
            file = System.Text.RegularExpressions.Regex.Replace(file, @"startxref\s+\d+", "startxref\n999999");

            PdfFixedDocument document = new PdfFixedDocument(new MemoryStream(Encoding.Latin1.GetBytes(file)));

            Assert.Equal(2, document.Pages.Count);
            // The pages and their text are still found with the offset wrong.
            AssertText("Broken xref", Text(document.Pages[0]));
        }

        [Fact]
        public void Open_AFileWhosePrevXrefIsItsOwnXref_IsRead()
        {
            string file = Encoding.Latin1.GetString(Document("Looped xref", "Two"));
            // The offset of the file's own cross-reference table.
            string startxref = System.Text.RegularExpressions.Regex.Match(file, @"startxref\s+(\d+)").Groups[1].Value;
            // Adds a /Prev entry pointing at that same table, so following /Prev leads back to
            // where it started; the reader must stop rather than loop. The match depends on the
            // writer putting "trailer" and "<<" on separate CRLF-ended lines.
            file = file.Replace("trailer\r\n<<", "trailer\r\n<</Prev " + startxref + " ");

            PdfFixedDocument document = new PdfFixedDocument(new MemoryStream(Encoding.Latin1.GetBytes(file)));

            Assert.Equal(2, document.Pages.Count);
            AssertText("Looped xref", Text(document.Pages[0]));
        }

        [Fact]
        public void Open_AFileWithANestedPageTree_TakesAPageInPlaceOfAnother()
        {
            // Objects referred to as 1 to 5 in list order: the catalog, the root Pages node, an
            // inner Pages node and its two leaf pages, so the pages are one level below the root.
            byte[] file = DocumentJobTests.Pdf(new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 2 >>",
                "<< /Type /Pages /Parent 2 0 R /Kids [4 0 R 5 0 R] /Count 2 >>",
                "<< /Type /Page /Parent 3 0 R /MediaBox [0 0 612 792] >>",
                "<< /Type /Page /Parent 3 0 R /MediaBox [0 0 612 792] >>",
            });
            PdfFixedDocument document = new PdfFixedDocument(new MemoryStream(file));
            PdfPage page = new PdfPage();
            page.Graphics.DrawString("New second page", new PdfStandardFont(PdfStandardFontFace.Helvetica, 12), new PdfBrush(PdfRgbColor.Black), 50, 50);

            // Replaces the second page, which sits under the inner node and not directly under the
            // root.
            document.Pages[1] = page;
            document = Reopen(document);

            // The replacement keeps the count at 2 and puts the new page in the second slot.
            Assert.Equal(2, document.Pages.Count);
            AssertText("New second page", Text(document.Pages[1]));
        }

        [Fact]
        public void RemovePage_ClearsTheDestinationOfANestedOutlineItemToIt()
        {
            PdfFixedDocument document = new PdfFixedDocument(new MemoryStream(Document("One", "Two")));
            PdfOutlineItem root = new PdfOutlineItem();
            root.Title = "Pages";
            document.Outline.Add(root);
            PdfOutlineItem item = new PdfOutlineItem();
            item.Title = "Two";
            PdfPageDirectDestination destination = new PdfPageDirectDestination();
            destination.Page = document.Pages[1];
            item.Destination = destination;
            // The item is nested under a root item, so removal must search below the top level of
            // the outline.
            root.Items.Add(item);

            // Removing the page the destination points to must clear the reference rather than
            // keep a page no longer in the document.
            document.Pages.RemoveAt(1);

            Assert.Null(destination.Page);
        }

        [Fact]
        public void Compress_WritesObjectAndXrefStreams_ThatOpenAgain()
        {
            MemoryStream output = new MemoryStream();
            // The second argument asks for compression, which writes objects into object streams
            // and the cross-reference as a stream.
            new PdfFixedDocument(new MemoryStream(Document("Compressed file"))).Save(output, true);
            string text = Encoding.Latin1.GetString(output.ToArray());

            Assert.Contains("/Type /ObjStm", text);
            Assert.Contains("/Type /XRef", text);
            // A compressed file has no classic trailer keyword.
            Assert.DoesNotContain("\ntrailer", text);
            PdfFixedDocument reopened = new PdfFixedDocument(new MemoryStream(output.ToArray()));
            AssertText("Compressed file", Text(reopened.Pages[0]));
        }

        [Fact]
        public void Open_AQpdfFileWithObjectStreams_ReadsItsPagesAndText()
        {
            // Made by: qpdf --object-streams=generate from a two-page Ghostscript file.
            PdfFixedDocument document = new PdfFixedDocument(File.OpenRead(Path.Combine("Data", "qpdf-objstm.pdf")));

            Assert.Equal(2, document.Pages.Count);
            // The first page's two lines come back joined by CRLF.
            AssertText("Hello World from Debian\r\nSecond line of text", Text(document.Pages[0]));
            AssertText("Page two text", Text(document.Pages[1]));
        }

        [Fact]
        public void Merge_PutsThePagesOfAllFilesInOrder()
        {
            MemoryStream output = new MemoryStream();
            // The merged file is written to the given output stream, not returned.
            EditJobs.Merge(output, new Stream[] { new MemoryStream(Document("A one")), new MemoryStream(Document("B one", "B two")) });

            PdfFixedDocument merged = new PdfFixedDocument(new MemoryStream(output.ToArray()));
            // Three pages: the one of the first file, then the two of the second, in that order.
            Assert.Equal(new[] { "A one", "B one", "B two" }, merged.Pages.Select(p => Text(p)).ToArray());
        }

        [Fact]
        public void NamedDestinations_AreSavedInByteOrder_AndMergeKeepsThemAndTheAttachments()
        {
            // Byte order puts "0.1.1" before "0:100" and "B" before "a"; culture order does not.
            PdfFixedDocument named = new PdfFixedDocument();
            named.Pages.Add();
            // Added out of order so the saved order has to come from sorting.
            foreach (string name in new[] { "a", "0:100", "B", "0.1.1" })
            {
                PdfNamedDestination destination = new PdfNamedDestination(name);
                destination.Destination = new PdfPageDirectDestination { Page = named.Pages[0] };
                named.NamedDestinations.Add(destination);
            }
            PdfFixedDocument attached = new PdfFixedDocument();
            attached.Pages.Add();
            attached.FileAttachments.Add(new PdfDocumentFileAttachment(Encoding.ASCII.GetBytes("data")) { FileName = "a.txt" });
            MemoryStream first = new MemoryStream(), second = new MemoryStream(), output = new MemoryStream();
            named.Save(first);
            attached.Save(second);
            EditJobs.Merge(output, new Stream[] { new MemoryStream(first.ToArray()), new MemoryStream(second.ToArray()) });

            // In bytes, '.' is 0x2E and ':' is 0x3A, so "0.1.1" precedes "0:100"; 'B' is 0x42 and
            // 'a' is 0x61, so "B" precedes "a".
            string[] sorted = { "0.1.1", "0:100", "B", "a" };
            Assert.Equal(sorted, new PdfFixedDocument(new MemoryStream(first.ToArray())).NamedDestinations.Select(d => d.Name).ToArray());
            PdfFixedDocument merged = new PdfFixedDocument(new MemoryStream(output.ToArray()));
            Assert.Equal(sorted, merged.NamedDestinations.Select(d => d.Name).ToArray());
            // The single attachment of the second file survives the merge.
            Assert.Equal("a.txt", Assert.Single(merged.FileAttachments).FileName);
            // The empty JavaScript tree gets no entry.
            Assert.DoesNotContain("/JavaScript", Encoding.Latin1.GetString(output.ToArray()));
        }

        [Fact]
        public void NamedDestinations_LookedUpByName_FindWhatWasAddedSinceAndNotWhatWasRemoved()
        {
            PdfFixedDocument named = new PdfFixedDocument();
            named.Pages.Add();
            foreach (string name in new[] { "a", "b" })
            {
                PdfNamedDestination destination = new PdfNamedDestination(name);
                destination.Destination = new PdfPageDirectDestination { Page = named.Pages[0] };
                named.NamedDestinations.Add(destination);
            }
            MemoryStream saved = new MemoryStream();
            named.Save(saved);

            // Reads the destinations from the saved file through the core reader; the collection
            // is then edited in memory.
            PdfNamedDestinationCollection destinations = new Mivoza.Pdf.Core.PdfFile(new MemoryStream(saved.ToArray())).ExtractNamedDestinations(true);
            PdfNamedDestination added = new PdfNamedDestination("c");
            destinations.Add(added);
            // Looks up "a" by name and removes it right away.
            destinations.Remove(destinations["a"]);

            // The indexer finds an entry added after loading and returns the same object.
            Assert.Same(added, destinations["c"]);
            // A missing name reads as null rather than throwing.
            Assert.Null(destinations["a"]);
            Assert.NotNull(destinations["b"]);
            // After Clear, names that came from the file are gone too.
            destinations.Clear();
            Assert.Null(destinations["b"]);
        }

        [Fact]
        public void Append_AddsThePagesOfTheOtherFiles()
        {
            // Append returns a document: the first file with the pages of the other two after it.
            PdfFixedDocument document = Reopen(EditJobs.Append(new Stream[] { new MemoryStream(Document("A one")), new MemoryStream(Document("B one")), new MemoryStream(Document("C one")) }));

            Assert.Equal(new[] { "A one", "B one", "C one" }, document.Pages.Select(p => Text(p)).ToArray());
        }

        [Fact]
        public void ExampleProgram_ClosesItsInputFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pdffix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string first = Path.Combine(folder, "a.pdf");
                string second = Path.Combine(folder, "b.pdf");
                File.WriteAllBytes(first, Document("A"));
                File.WriteAllBytes(second, Document("B"));

                // Program.Main is called as from the command line and must return 0 for both jobs.
                Assert.Equal(0, Program.Main(new[] { "open", Path.Combine(folder, "open.pdf"), first }));
                Assert.Equal(0, Program.Main(new[] { "append", Path.Combine(folder, "append.pdf"), first, second }));

                // An input still open (shared for reading) refuses to be opened exclusively.
                foreach (string input in new[] { first, second })
                {
                    // FileShare.None fails with an IOException while any other handle to the file
                    // is still open, so this using block fails the test if the program left an
                    // input open.
                    using (File.Open(input, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                    }
                }
            }
            finally
            {
                // Removes the folder and its files even when an assertion above fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Search_FindsWordsWithTheirPlaceOnThePage()
        {
            PdfFixedDocument document = new PdfFixedDocument(new MemoryStream(Document("Hello World")));
            PdfContentExtractor extractor = new PdfContentExtractor(document.Pages[0]);

            // Words come with their text and corner points on the page.
            PdfTextWord hello = extractor.ExtractWords()[0];
            Assert.Equal("Hello", hello.Text);
            // The first corner's X is 50, where the text was drawn, compared to one decimal place.
            Assert.Equal(50, hello.WordCorners[0].X, 1);
            // A lowercase search finds "Hello", so the search ignores case.
            PdfTextSearchResultCollection found = extractor.SearchText("hello");
            Assert.Single(found);
            Assert.Empty(extractor.SearchText("absent"));
        }

        [Fact]
        public void ExtractVisualObjects_FindsTheTextPathAndImageOfAPage()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            page.Graphics.DrawString("Text", new PdfStandardFont(PdfStandardFontFace.Helvetica, 12), new PdfBrush(PdfRgbColor.Black), 50, 50);
            page.Graphics.DrawRectangle(new PdfPen(PdfRgbColor.Red, 1), 50, 100, 100, 50);
            // The test JPEG of 16 by 9 pixels is drawn at 160 by 90.
            page.Graphics.DrawImage(new PdfJpegImage(new MemoryStream(JobTests.Jpeg)), 50, 200, 160, 90);
            // Reopen makes the extractor read the saved content rather than the objects just
            // drawn.
            document = Reopen(document);

            PdfVisualObjectCollection objects = new PdfContentExtractor(document.Pages[0]).ExtractVisualObjects(false);
            Assert.Single(objects.OfType<PdfTextVisualObject>());
            Assert.Single(objects.OfType<PdfImageVisualObject>());
            // The rectangle is stroked, so at least one path has a pen.
            Assert.Contains(objects.OfType<PdfPathVisualObject>(), p => p.Pen != null);
        }

        [Fact]
        public void ExtractVisualObjects_AFormInATaggedSequence_KeepsItsTagAfterAnUntaggedSequence()
        {
            // The page wraps the form's Do in marked content with MCID 7.
            string content = "/Span << /MCID 7 >> BDC /Fm0 Do EMC";
            // Inside the form an empty /Tx marked sequence comes before the path, which must not
            // reset the page's tag.
            string form = "/Tx BMC EMC 0 0 m 10 10 l S";
            byte[] file = DocumentJobTests.OnePage("/MediaBox [0 0 612 792] /Resources << /XObject << /Fm0 5 0 R >> >>", content,
                "<< /Type /XObject /Subtype /Form /BBox [0 0 20 20] /Length " + form.Length + " >>\nstream\n" + form + "\nendstream");

            PdfVisualObjectCollection objects = new PdfContentExtractor(new PdfFixedDocument(new MemoryStream(file)).Pages[0]).ExtractVisualObjects(false);
            // The form's only path reports the index 7 of the enclosing sequence.
            Assert.Equal(7, Assert.Single(objects.OfType<PdfPathVisualObject>()).MarkedContentIndex);
        }

        [Fact]
        public void ExtractVisualObjects_PathsClosedFilledAndStrokedEvenOdd_KeepTheEvenOddRule()
        {
            // b* closes, fills and strokes with the even-odd rule; B* fills and strokes even-odd;
            // b closes, fills and strokes with the nonzero winding rule.
            string content = "0 0 m 10 0 l 10 10 l b* 20 0 m 30 0 l 30 10 l B* 40 0 m 50 0 l 50 10 l b";
            byte[] file = DocumentJobTests.OnePage("/MediaBox [0 0 612 792]", content);

            PdfVisualObjectCollection objects = new PdfContentExtractor(new PdfFixedDocument(new MemoryStream(file)).Pages[0]).ExtractVisualObjects(false);
            Assert.Equal(new[] { PdfFillMode.EvenOdd, PdfFillMode.EvenOdd, PdfFillMode.NonZeroWinding }, objects.OfType<PdfPathVisualObject>().Select(p => p.FillMode));
        }

        [Fact]
        public void ExtractImages_DecodesTheJpegOfAPage()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            page.Graphics.DrawImage(new PdfJpegImage(new MemoryStream(JobTests.Jpeg)), 0, 0, 160, 90);
            document = Reopen(document);

            // Passing true decodes the image data.
            PdfVisualImage image = Assert.Single(new PdfContentExtractor(document.Pages[0]).ExtractImages(true));
            // The pixel size of the JPEG itself, not the 160 by 90 it is drawn at.
            Assert.Equal(16, image.Width);
            Assert.Equal(9, image.Height);
            MemoryStream png = new MemoryStream();
            image.Save(png, PdfVisualImageSaveFormat.Png);
            // A saved PNG starts with the PNG signature bytes.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.ToArray().Take(4).ToArray());
        }

        [Fact]
        public void Redact_RemovesTheTextOfTheArea_AndKeepsTheRest()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            PdfStandardFont font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 12);
            // The first line is drawn at y 50, inside the redacted area from 40 to 70; the second
            // at y 100, outside it.
            page.Graphics.DrawString("Secret line", font, new PdfBrush(PdfRgbColor.Black), 50, 50);
            page.Graphics.DrawString("Public line", font, new PdfBrush(PdfRgbColor.Black), 50, 100);

            // The page is reopened before the redaction, so it works on parsed content, and
            // reopened after it, so the saved result is checked.
            document = Reopen(EditJobs.Redact(Reopen(document), 40, 40, 300, 30));

            // TrimStart allows whitespace that may be left where the removed line was.
            AssertText("Public line", Text(document.Pages[0]).TrimStart());
        }

        [Fact]
        public void Redact_ClearsThePixelsOfAnImageInTheArea()
        {
            // The test JPEG is 16 x 9 pixels of orange (254, 165, 0).
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(new PdfJpegImage(new MemoryStream(JobTests.Jpeg)), 0, 0, 160, 90);
            document = Reopen(document);
            // The area 0 to 80 covers the left half of the image drawn 160 units wide, so its
            // pixels 0 to 7 of 16.
            new Redaction.PdfContentRedactor(document.Pages[0]).RedactArea(new PdfVisualRectangle(0, 0, 80, 90), PdfRgbColor.Red);
            document = Reopen(document);

            // The image is decoded, its left half cleared, and it is stored again as raw RGB.
            PdfVisualImage image = Assert.Single(new PdfContentExtractor(document.Pages[0]).ExtractImages(true));
            Assert.Equal(PdfVisualImageFormat.Raw, image.ImageFormat);
            // One row of 16 pixels at three bytes per pixel.
            byte[] row = new byte[16 * 3];
            image.ImageStream.Position = 0;
            image.ImageStream.Read(row, 0, row.Length);
            // The first pixel lies in the area and is cleared to zero.
            Assert.Equal(new byte[3], row.AsSpan(0, 3).ToArray());
            // The last pixel, index 15, lies outside it and keeps its colour.
            Assert.Equal(new byte[] { 254, 165, 0 }, row.AsSpan(15 * 3, 3).ToArray());
        }

        [Fact]
        public void Redact_ClearsOnlyThePixelsInTheAreaOfABlackAndWhiteImage()
        {
            // 16 x 1 pixels, the left half black: the area covers the white pixels 10 to 12.
            PdfFixedDocument document = new PdfFixedDocument();
            // Drawn 160 units wide, so each of the 16 pixels is 10 units.
            document.Pages.Add().Graphics.DrawImage(new PdfPngImage(new MemoryStream(Content.ContentRuleTests.GreyPng(16, 1, 1))), 0, 0, 160, 10);
            document = Reopen(document);
            // The area runs from 105 to 125, touching pixels 10, 11 and 12.
            new Redaction.PdfContentRedactor(document.Pages[0]).RedactArea(new PdfVisualRectangle(105, 0, 20, 10), PdfRgbColor.Red);
            document = Reopen(document);

            PdfVisualImage image = Assert.Single(new PdfContentExtractor(document.Pages[0]).ExtractImages(true));
            // One row of 16 one-bit pixels is two bytes.
            byte[] row = new byte[2];
            image.ImageStream.Position = 0;
            image.ImageStream.Read(row, 0, row.Length);
            // The first byte holds the black pixels 0 to 7. The second byte was all white, 0xFF;
            // clearing pixels 10 to 12 clears bits 0x20, 0x10 and 0x08, leaving 0xC7, so pixels 8,
            // 9 and 13 to 15 stay white.
            Assert.Equal(new byte[] { 0x00, 0xC7 }, row);
        }

        [Fact]
        public void ImagesToGray_MakesTheImagesOfThePageGray()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(new PdfJpegImage(new MemoryStream(JobTests.Jpeg)), 0, 0, 160, 90);
            document = Reopen(document);
            // The images-gray job converts only images.
            document = Reopen(EditJobs.Transform(document, "images-gray"));

            PdfVisualImage image = Assert.Single(new PdfContentExtractor(document.Pages[0]).ExtractImages(true));
            Assert.Equal(1, image.ColorSpace.ColorComponentCount);
            // One byte per pixel: 16 times 9 is 144 bytes.
            Assert.Equal(16 * 9, image.ImageStream.Length);
        }

        [Fact]
        public void ImagesToGray_A16BitImage_IsKeptWithItsSamples()
        {
            // 2 x 1 RGB at 16 bits per component, a depth the job does not convert: red, blue.
            byte[] samples = { 255, 255, 0, 0, 0, 0, 0, 0, 0, 0, 255, 255 };
            PdfRawImage image = new PdfRawImage(new MemoryStream(samples), false);
            image.Width = 2;
            image.Height = 1;
            image.BitsPerComponent = 16;
            image.ColorSpace = new PdfRgbColorSpace();
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(image, 0, 0, 160, 80);

            document = Reopen(EditJobs.Transform(Reopen(document), "images-gray"));

            PdfVisualImage kept = Assert.Single(new PdfContentExtractor(document.Pages[0]).ExtractImages(true));
            // The image keeps its three components, its 16 bits and all 12 bytes of samples.
            Assert.Equal(3, kept.ColorSpace.ColorComponentCount);
            Assert.Equal(16, kept.BitsPerComponent);
            Assert.Equal(samples.Length, kept.ImageStream.Length);
        }

        [Fact]
        public void Transform_ToGray_ConvertsA16BitImage()
        {
            // 2 x 1 RGB at 16 bits per component: red, blue.
            PdfRawImage image = new PdfRawImage(new MemoryStream(new byte[] { 255, 255, 0, 0, 0, 0, 0, 0, 0, 0, 255, 255 }), false);
            image.Width = 2;
            image.Height = 1;
            image.BitsPerComponent = 16;
            image.ColorSpace = new PdfRgbColorSpace();
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(image, 0, 0, 160, 80);

            // Unlike images-gray, the gray job does convert a 16-bit image.
            document = Reopen(EditJobs.Transform(Reopen(document), "gray"));

            PdfVisualImage gray = Assert.Single(new PdfContentExtractor(document.Pages[0]).ExtractImages(true));
            Assert.Equal(1, gray.ColorSpace.ColorComponentCount);
            byte[] samples = new byte[2];
            gray.ImageStream.Position = 0;
            // The converted image has one 8-bit byte per pixel, two bytes for two pixels.
            Assert.Equal(2, gray.ImageStream.Read(samples, 0, 2));
            // Luminance 0.21 R + 0.72 G + 0.07 B of each pixel.
            Assert.Equal(new byte[] { 54, 18 }, samples);
        }

        [Fact]
        public void Transforms_KeepTheSoftMaskAndStencilMaskOfAConvertedImage()
        {
            // Two 1 x 1 Lab images, which all three jobs convert, one with a soft mask, one with a
            // stencil mask.
            byte[] pdf = DocumentJobTests.OnePage("/MediaBox [0 0 18 9] /Resources << /XObject << /A 5 0 R /B 6 0 R >> >>", "q 9 0 0 9 0 0 cm /A Do 1 0 0 1 1 0 cm /B Do Q",
                "<< /Type /XObject /Subtype /Image /Width 1 /Height 1 /ColorSpace [/Lab << /WhitePoint [0.9505 1 1.089] >>] /BitsPerComponent 8 /SMask 7 0 R /Filter /ASCIIHexDecode /Length 7 >>\nstream\n808080>\nendstream",
                "<< /Type /XObject /Subtype /Image /Width 1 /Height 1 /ColorSpace [/Lab << /WhitePoint [0.9505 1 1.089] >>] /BitsPerComponent 8 /Mask 8 0 R /Filter /ASCIIHexDecode /Length 7 >>\nstream\n808080>\nendstream",
                "<< /Type /XObject /Subtype /Image /Width 1 /Height 1 /ColorSpace /DeviceGray /BitsPerComponent 8 /Filter /ASCIIHexDecode /Length 3 >>\nstream\n80>\nendstream",
                "<< /Type /XObject /Subtype /Image /Width 1 /Height 1 /ImageMask true /BitsPerComponent 1 /Filter /ASCIIHexDecode /Length 3 >>\nstream\n00>\nendstream");

            foreach (string kind in new[] { "gray", "rgb", "cmyk" })
            {
                // Each job starts from a fresh copy of the same input file.
                PdfFile saved = Mivoza.Pdf.Tests.Content.ContentJobTests.Save(EditJobs.Transform(new PdfFixedDocument(new MemoryStream(pdf)), kind));
                // The masks keep their hex data; the converted images have new data.
                string[] converted = saved.Find("/Subtype /Image").Where(o => !o.Contains("/ASCIIHexDecode")).ToArray();
                // Both Lab images are converted and each keeps its own kind of mask.
                Assert.Equal(2, converted.Length);
                Assert.Single(converted, o => o.Contains("/SMask "));
                Assert.Single(converted, o => o.Contains("/Mask "));
            }
        }

        [Fact]
        public void Transforms_TurnTheColourKeyOfAConvertedImageIntoAStencilMask()
        {
            // Two 2 x 2 images, CMYK for gray and RGB, RGB for gray and CMYK, whose first and last
            // pixels lie within their colour key.
            byte[] pdf = DocumentJobTests.OnePage("/MediaBox [0 0 18 9] /Resources << /XObject << /A 5 0 R /B 6 0 R >> >>", "q 9 0 0 9 0 0 cm /A Do 1 0 0 1 1 0 cm /B Do Q",
                "<< /Type /XObject /Subtype /Image /Width 2 /Height 2 /ColorSpace /DeviceCMYK /BitsPerComponent 8 /Mask [0 0 0 0 0 0 15 15] /Filter /ASCIIHexDecode /Length 33 >>\nstream\n0000000F00000010FF00000F0000000F>\nendstream",
                "<< /Type /XObject /Subtype /Image /Width 2 /Height 2 /ColorSpace /DeviceRGB /BitsPerComponent 8 /Mask [250 255 0 9 0 9] /Filter /ASCIIHexDecode /Length 25 >>\nstream\nFF000000FF000000FFFA0909>\nendstream");

            // Gray and images-gray convert both images; rgb converts only the CMYK one and cmyk
            // only the RGB one, since the other is already in the target space.
            foreach ((string kind, int converted) in new[] { ("gray", 2), ("images-gray", 2), ("rgb", 1), ("cmyk", 1) })
            {
                PdfFile saved = Mivoza.Pdf.Tests.Content.ContentJobTests.Save(EditJobs.Transform(new PdfFixedDocument(new MemoryStream(pdf)), kind));
                // Each converted image has a stencil mask marking those two pixels, each row
                // padded to a byte.
                Assert.Equal(converted, saved.Find("/Subtype /Image").Count(o => o.Contains("/Mask ") && o.Contains(" 0 R")));
                // Row one marks its first pixel, bit 0x80; row two marks its second, bit 0x40. For
                // the CMYK image the first pixel has K 15, inside 0 to 15, and the last has K 15
                // too, while the second has K 16, outside.
                Assert.Equal(Enumerable.Repeat("\x80\x40", converted), saved.Find("/ImageMask true").Select(PdfFile.StreamData));
            }
        }

        [Fact]
        public void Transform_ToRgbAndCmyk_ConvertsA4BitImage()
        {
            // 2 x 1 at 4 bits per component. CMYK: cyan, black (as the library's CMYK blend gives
            // them in RGB); RGB: red, white.
            Assert.Equal(new byte[] { 0, 173, 239, 35, 31, 32 }, SamplesAfter("rgb", new byte[] { 0xF0, 0x00, 0x00, 0x0F }, 4, new PdfCmykColorSpace()));
            // The RGB nibbles F,0,0 and F,F,F are red and white; red needs full magenta and
            // yellow, and white needs no ink.
            Assert.Equal(new byte[] { 0, 255, 255, 0, 0, 0, 0, 0 }, SamplesAfter("cmyk", new byte[] { 0xF0, 0x0F, 0xFF }, 4, new PdfRgbColorSpace()));
        }

        [Fact]
        public void Transform_ToRgbAndCmyk_ConvertsACompressed4BitInlineImage()
        {
            // The same two pixels as above, inline and hex encoded.
            Assert.Equal(new byte[] { 0, 173, 239, 35, 31, 32 }, InlineSamplesAfter("rgb", "/DeviceCMYK", "F000000F>"));
            Assert.Equal(new byte[] { 0, 255, 255, 0, 0, 0, 0, 0 }, InlineSamplesAfter("cmyk", "/DeviceRGB", "F00FFF>"));
        }

        [Fact]
        public void Transform_ToRgbAndCmyk_KeepsAnInlineImageAlreadyInTheirSpace()
        {
            // 2 x 1 at 16 bits per component, which a rebuild cuts to 8: red, blue; cyan, black.
            string rgb = InlineImageAfter("rgb", "/Width 2 /Height 1 /ColorSpace /DeviceRGB /BitsPerComponent 16 /Filter /ASCIIHexDecode ID FFFF0000000000000000FFFF>");
            // An inline image already in RGB is left as it was, keeping its 16 bits and its hex
            // data.
            Assert.Contains("/BitsPerComponent 16 ", rgb);
            Assert.Contains("FFFF0000000000000000FFFF>", rgb);
            string cmyk = InlineImageAfter("cmyk", "/Width 2 /Height 1 /ColorSpace /DeviceCMYK /BitsPerComponent 16 /Filter /ASCIIHexDecode ID FFFF000000000000000000000000FFFF>");
            Assert.Contains("/BitsPerComponent 16 ", cmyk);
            Assert.Contains("FFFF000000000000000000000000FFFF>", cmyk);
        }

        [Fact]
        public void Transforms_DropTheDecodeOfAnInlineImageTheyConvert()
        {
            // Samples that their Decode inverts (CMYK white to full ink, RGB black to white); the
            // converted data has it applied.
            string cmyk = "/ColorSpace /DeviceCMYK /Decode [1 0 1 0 1 0 1 0] /Filter /ASCIIHexDecode ID 00000000>";
            // An all-zero CMYK sample under an inverting Decode is full ink; the converted data
            // carries that, so the Decode entry must go or it would be applied twice.
            Assert.DoesNotContain("/Decode", InlineImageAfter("gray", "/Width 1 /Height 1 /BitsPerComponent 8 " + cmyk));
            Assert.DoesNotContain("/Decode", InlineImageAfter("rgb", "/Width 1 /Height 1 /BitsPerComponent 8 " + cmyk));
            Assert.DoesNotContain("/Decode", InlineImageAfter("cmyk", "/Width 1 /Height 1 /BitsPerComponent 8 /ColorSpace /DeviceRGB /Decode [1 0 1 0 1 0] /Filter /ASCIIHexDecode ID 000000>"));
        }

        private static byte[] InlineSamplesAfter(string kind, string colorSpace, string hexData)
        {
            // A 2 by 1 inline image at 4 bits with the given colour space and hex data.
            string written = InlineImageAfter(kind, "/Width 2 /Height 1 /ColorSpace " + colorSpace + " /BitsPerComponent 4 /Filter /ASCIIHexDecode ID " + hexData);
            // The data as written between ID and EI, each set off by one end of line.
            Assert.Contains("/BitsPerComponent 8 \nID\n", written);
            // Skips "ID" and the end of line after it to the first data byte.
            int start = written.IndexOf("ID\n") + 3;
            // Takes the bytes up to the end of line before EI, read back as Latin-1 so each
            // character is one byte.
            return Encoding.Latin1.GetBytes(written.Substring(start, written.IndexOf("\nEI", start) - start));
        }

        /// <summary>
        /// The content of a page drawing the inline image (its dictionary, ID and data) as written
        /// after the job.
        /// </summary>
        private static string InlineImageAfter(string kind, string image)
        {
            // The image is scaled to fill the 160 by 80 page.
            byte[] pdf = DocumentJobTests.OnePage("/MediaBox [0 0 160 80]", "q 160 0 0 80 0 0 cm BI " + image + " EI Q");
            // The saved page content is returned as text, with the inline image as written.
            return DocumentJobTests.Content(Mivoza.Pdf.Tests.Content.ContentJobTests.Save(EditJobs.Transform(new PdfFixedDocument(new MemoryStream(pdf)), kind)));
        }

        /// <summary>
        /// The samples of the single image of a page after the job, the image being 2 x 1 with the
        /// given data.
        /// </summary>
        private static byte[] SamplesAfter(string kind, byte[] data, int bitsPerComponent, PdfColorSpace colorSpace)
        {
            PdfRawImage image = new PdfRawImage(new MemoryStream(data), false);
            image.Width = 2;
            image.Height = 1;
            image.BitsPerComponent = bitsPerComponent;
            image.ColorSpace = colorSpace;
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(image, 0, 0, 160, 80);

            // Reopened before the job so it works on a parsed file, and after it so the saved
            // image is read.
            return Samples(Reopen(EditJobs.Transform(Reopen(document), kind)));
        }

        /// <summary>
        /// The two pixels of the single 8-bit image of the page.
        /// </summary>
        private static byte[] Samples(PdfFixedDocument document)
        {
            PdfVisualImage converted = Assert.Single(new PdfContentExtractor(document.Pages[0]).ExtractImages(true));
            // The converted image must be written at 8 bits per component.
            Assert.Equal(8, converted.BitsPerComponent);
            // Two pixels times the number of components in the new colour space.
            byte[] samples = new byte[2 * converted.ColorSpace.ColorComponentCount];
            converted.ImageStream.Position = 0;
            converted.ImageStream.Read(samples, 0, samples.Length);
            return samples;
        }

        [Fact]
        public void Transform_ConvertsTheColoursOfThePageToGray()
        {
            Assert.Equal(new[] { "/DeviceGray" }, ColourSpacesAfter(d => EditJobs.Transform(d, "gray")));
        }

        [Fact]
        public void CmykAndRgbTransforms_ConvertTheColoursOfThePage()
        {
            Assert.Equal(new[] { "/DeviceCMYK" }, ColourSpacesAfter(d => EditJobs.Transform(d, "cmyk")));
            // The page is RGB already, so it is first made gray to give the rgb job something to
            // convert.
            Assert.Equal(new[] { "/DeviceRGB" }, ColourSpacesAfter(d => EditJobs.Transform(EditJobs.Transform(d, "gray"), "rgb")));
        }

        /// <summary>
        /// The colour spaces set for fill and stroke on a page with a red and blue rectangle after
        /// the job.
        /// </summary>
        private static string[] ColourSpacesAfter(Func<PdfFixedDocument, PdfFixedDocument> job)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            // A red stroke and a blue fill, so both fill and stroke colour spaces are set.
            document.Pages.Add().Graphics.DrawRectangle(new PdfPen(PdfRgbColor.Red, 2), new PdfBrush(PdfRgbColor.Blue), 50, 50, 100, 100);

            document = Reopen(job(Reopen(document)));

            PdfContentStreamOperatorCollection operators = new PdfContentExtractor(document.Pages[0]).ExtractContentStreamOperators();
            // The distinct colour-space names set for fill and for stroke together, so one name
            // means both were converted to the same space.
            return operators.OfType<PdfSetFillColorSpaceOperator>().Select(o => o.ColorSpaceID.Value)
                .Concat(operators.OfType<PdfSetStrokeColorSpaceOperator>().Select(o => o.ColorSpaceID.Value)).Distinct().ToArray();
        }

        [Fact]
        public void Transforms_AColourSetAfterAGrayShortcut_IsReadAsGray()
        {
            // A named CMYK fill space, then g, which sets DeviceGray, then sc with one grey operand.
            string content = "/CS0 cs 0.5 g 0.25 sc 0 0 9 9 re f";
            byte[] pdf = DocumentJobTests.OnePage("/MediaBox [0 0 99 99] /Resources << /ColorSpace << /CS0 /DeviceCMYK >> >>", content);

            // The sc operand is grey, so the gray job keeps 0.25.
            Assert.Equal(new[] { 0.25 }, LastFillColourAfter(pdf, "gray"));
            // Grey 0.25 becomes black ink 1 minus 0.25, that is 0.75, with no cyan, magenta or
            // yellow.
            Assert.Equal(new[] { 0, 0, 0, 0.75 }, LastFillColourAfter(pdf, "cmyk"));
            // Grey becomes equal red, green and blue.
            Assert.Equal(new[] { 0.25, 0.25, 0.25 }, LastFillColourAfter(pdf, "rgb"));
        }

        [Fact]
        public void PatternColourSpace_OfALoadedPage_KeepsItsUnderlyingSpace()
        {
            byte[] pdf = DocumentJobTests.OnePage("/MediaBox [0 0 99 99] /Resources << /ColorSpace << /P0 [/Pattern /DeviceCMYK] >> >>", "");
            PdfFixedDocument document = new PdfFixedDocument(new MemoryStream(pdf));

            // Reads the named resource /P0 from the loaded page and builds a colour space from it.
            PdfColorSpace pattern = PdfColorSpace.CreateFromCosColorSpace(document.Pages[0].GetColorSpaceResource(new PdfCosName("/P0")));

            Assert.Equal(PdfColorSpaceType.Pattern, pattern.Type);
            // The second element of the pattern array is its underlying space, still /DeviceCMYK.
            Assert.Equal("/DeviceCMYK", ((PdfCosName)((PdfCosArray)pattern.CosObject)[1]).Value);
        }

        /// <summary>
        /// The components of the page's last sc after the job, to two decimals.
        /// </summary>
        private static double[] LastFillColourAfter(byte[] pdf, string kind)
        {
            PdfFixedDocument document = Reopen(EditJobs.Transform(new PdfFixedDocument(new MemoryStream(pdf)), kind));
            // The last fill-colour operator of the page, each component rounded to two decimals.
            return new PdfContentExtractor(document.Pages[0]).ExtractContentStreamOperators().OfType<PdfSetFillColorOperator>().Last().ColorComponents.Select(c => Math.Round(c, 2)).ToArray();
        }

        [Fact]
        public void Bates_NumbersEveryPage_AndIsReadBackAndRemoved()
        {
            PdfFixedDocument document = Reopen(EditJobs.Bates(new PdfFixedDocument(new MemoryStream(Document("One", "Two"))), "ABC"));

            // The prefix followed by a six-digit count starting at 1 on the first page.
            Assert.Equal("ABC000001", PdfBatesNumber.ReadBatesNumber(document.Pages[0]));
            Assert.Equal("ABC000002", PdfBatesNumber.ReadBatesNumber(document.Pages[1]));
            PdfBatesNumber.RemoveBatesNumber(document.Pages[1]);
            // After removal, reading the page gives an empty string.
            Assert.Equal("", PdfBatesNumber.ReadBatesNumber(document.Pages[1]));
        }

        [Fact]
        public void Bates_RemovedBeforeSaving_TakesTheNumberOffThePage()
        {
            PdfFixedDocument document = EditJobs.Bates(new PdfFixedDocument(new MemoryStream(Document("One"))), "ABC");

            // Removed before any save, on the document the job returned.
            PdfBatesNumber.RemoveBatesNumber(document.Pages[0]);

            Assert.Equal("", PdfBatesNumber.ReadBatesNumber(document.Pages[0]));
            // Saved and reopened, only the page's own text is left; Trim allows whitespace left
            // behind.
            AssertText("One", Text(Reopen(document).Pages[0]).Trim());
        }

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
            // The job works on a reopened document and its result goes through two more save-load
            // rounds before it is read.
            document = EditJobTests.Reopen(EditJobTests.Reopen(EditJobs.Transform(EditJobTests.Reopen(document), "images-gray")));

            PdfVisualImage gray = Assert.Single(new PdfContentExtractor(document.Pages[0]).ExtractImages(true));
            Assert.Equal(1, gray.ColorSpace.ColorComponentCount);
            // One byte per grey pixel.
            byte[] samples = new byte[gray.Width * gray.Height];
            gray.ImageStream.Position = 0;
            // The stream must fill the whole buffer in one read.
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
            // leaveOpen is true so disposing the deflate stream flushes it without closing the
            // buffer it wrote to.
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
            // The raw image passes the compressed data through and declares it as Flate.
            image.CosDictionary["/Filter"] = new PdfCosName("/FlateDecode");
            PdfCosDictionary parameters = new PdfCosDictionary();
            // Predictor 15 marks PNG row predictors with a tag on each row; Colors 3 and Columns 2
            // match the row layout above.
            parameters["/Predictor"] = new PdfCosNumber(15);
            parameters["/Colors"] = new PdfCosNumber(3);
            parameters["/Columns"] = new PdfCosNumber(2);
            image.CosDictionary["/DecodeParms"] = parameters;

            // Luminance 0.21 R + 0.72 G + 0.07 B of each pixel, in place.
            Assert.Equal(new byte[] { 54, 255, 0, 18 }, GrayAfterJob(image));
        }

        [Fact]
        public void Merge_KeepsNamedDestinationsStoredAsArrays_AndTheLinksToThem()
        {
            // The Dests tree holds a bare array beside a dictionary; the page links to the array.
            byte[] named = DocumentJobTests.Pdf(new[]
            {
                "<< /Type /Catalog /Pages 2 0 R /Names << /Dests << /Names [(array) [3 0 R /Fit] (dictionary) << /D [3 0 R /Fit] >>] >> >> >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Annots [<< /Type /Annot /Subtype /Link /Rect [0 0 99 99] /Dest (array) >>] >>",
            });
            MemoryStream output = new MemoryStream();
            // The second file adds a page of its own after the first file's page.
            EditJobs.Merge(output, new Stream[] { new MemoryStream(named), new MemoryStream(EditJobTests.Document("B")) });

            PdfFixedDocument merged = new PdfFixedDocument(new MemoryStream(output.ToArray()));
            // Both names survive the merge, the one stored as a bare array and the one stored as a
            // dictionary.
            Assert.Equal(new[] { "array", "dictionary" }, merged.NamedDestinations.Select(d => d.Name).ToArray());
            // Each destination still points at the first file's page, now the merged document's
            // first page.
            Assert.All(merged.NamedDestinations, d => Assert.Same(merged.Pages[0], ((PdfPageDirectDestination)d.Destination).Page));
        }
    }
}
