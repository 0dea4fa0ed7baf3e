/*
 * Checks, by building documents and reading back what is saved, the layout rules of the flow
 * document, the refusals of the PDF/A formatter, and the round trip of portfolios, attachments,
 * tagged structure, page labels, user properties, layers and signature fields. Flow tests record
 * the bounds and pages the layout reports through its events during AddContent, then save and
 * search the page content for the written text operators. Round-trip tests save to a memory stream
 * and open the bytes again, so they see only what the writer put in the file. The shared helpers
 * of DocumentJobTests and EditJobTests do the parsing, content extraction and reopening.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.FlowDocument;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.FormattedContent;
using Mivoza.Pdf.Graphics.OptionalContent;
using Mivoza.Pdf.Portfolios;
using Mivoza.Pdf.Standards;
using Mivoza.Pdf.Tests.Content;
using Xunit;

namespace Mivoza.Pdf.Tests.Documents
{
    /// <summary>
    /// The rules the flow layout, PDF/A formatter, portfolios, layers and signatures rest on.
    /// </summary>
    public class DocumentRuleTests
    {
        /// <summary>
        /// Wraps one string as formatted content: a single paragraph holding one Helvetica text
        /// block at the given size, so each flow test can add plain text.
        /// </summary>
        private static PdfFormattedContent Text(string s, double size)
        {
            PdfFormattedContent content = new PdfFormattedContent();
            PdfFormattedParagraph paragraph = new PdfFormattedParagraph();
            paragraph.Blocks.Add(new PdfFormattedTextBlock(s, new PdfStandardFont(PdfStandardFontFace.Helvetica, size)));
            content.Paragraphs.Add(paragraph);
            return content;
        }

        [Fact]
        public void FlowTable_SpanningCellsCoverTheirColumnsAndRows_AndTextCellsSitInsideTheirCells()
        {
            PdfFlowDocument document = new PdfFlowDocument();
            // Three columns of 100, 150 and 50 units, so a cell spanning the first two is 250 wide
            // and the last column alone is 50.
            PdfFlowTableContent table = new PdfFlowTableContent(new[] { new PdfFlowTableColumn(100), new PdfFlowTableColumn(150), new PdfFlowTableColumn(50) });
            // The first cell is made to span two columns, so "c" lands in the third column and the
            // row holds only two cells.
            PdfFlowTableRow first = table.Rows.AddRowWithCells("two columns", "c");
            first.Cells[0].ColSpan = 2;
            // The first cell of the second row spans two rows, so the third row's cells "d" and
            // "e" fill only the second and third columns.
            PdfFlowTableRow second = table.Rows.AddRowWithCells("two rows", "a", "b");
            second.Cells[0].RowSpan = 2;
            table.Rows.AddRowWithCells("d", "e");
            Dictionary<string, PdfVisualRectangle> cells = new Dictionary<string, PdfVisualRectangle>();
            // Keys each drawn cell's bounds by its text, which requires every cell to be a string
            // cell; a text drawn twice keeps the last bounds.
            table.AfterCellDraw += (sender, e) => cells[((PdfFlowTableStringCell)e.Cell).Content] = e.CellBounds;
            // The assertions run right after AddContent and before Save, so layout and the
            // AfterCellDraw handler have already run inside this call.
            document.AddContent(table);

            Assert.Equal(250, cells["two columns"].Width);
            Assert.Equal(50, cells["c"].Width);
            // The row-spanning cell is as tall as the two rows it covers, the row of "a" plus the
            // row of "d".
            Assert.Equal(cells["a"].Height + cells["d"].Height, cells["two rows"].Height);
            Assert.Equal(cells["a"].Top, cells["two rows"].Top);
            // "d" sits in the second column because the first column of its row is taken by the
            // spanning cell, so it starts 100 units, the width of the first column, to the right
            // of that cell.
            Assert.Equal(cells["two rows"].Left + 100, cells["d"].Left);

            // The text of a cell aligned at the top lies below the cell's top edge (its baseline
            // one ascent down), not above it.
            MemoryStream output = new MemoryStream();
            document.Save(output);
            // Takes the page content as text so the written operators can be searched.
            string content = DocumentJobTests.Content(new PdfFile(output.ToArray()));
            int at = content.IndexOf("[(two columns)] TJ", StringComparison.Ordinal);
            // Cuts out the text between the last "BT" line before the cell's TJ and that TJ, takes
            // the line after BT and splits it into operands; the sixth operand of a six-operand
            // text matrix is its vertical offset.
            string[] tm = content.Substring(content.LastIndexOf("BT\n", at, StringComparison.Ordinal), at - content.LastIndexOf("BT\n", at, StringComparison.Ordinal)).Split('\n')[1].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            double baseline = double.Parse(tm[5], System.Globalization.CultureInfo.InvariantCulture);
            // The baseline must fall at least 5 units past the cell's top edge and no further than
            // its bottom, in the same numbers as the reported cell bounds.
            Assert.InRange(baseline, cells["two columns"].Top + 5, cells["two columns"].Top + cells["two columns"].Height);
        }

        [Fact]
        public void FlowText_LongerThanAPage_ContinuesOnTheNext_AndWhatFitsNoPageIsRefused()
        {
            PdfFlowDocument document = new PdfFlowDocument();
            int pagesCompleted = 0;
            document.PageCompleted += (sender, e) => pagesCompleted++;
            List<PdfPage> drawnOn = new List<PdfPage>();
            document.AfterContentDraw += (sender, e) => drawnOn.Add(e.Page);
            // 600 copies of a 33-character sentence at 12 points, roughly 19,800 characters, far
            // more than one page holds.
            PdfFlowTextContent text = new PdfFlowTextContent(Text(string.Concat(Enumerable.Repeat("Words that wrap over many lines. ", 600)), 12));
            int partsDrawn = 0;
            text.BeforeDraw += (sender, e) => partsDrawn++;
            document.AddContent(text);

            // One part of the text on each page, each page but the last one completed.
            Assert.True(document.GetFixedDocument().Pages.Count > 1);
            // PageCompleted fires for every page except the last one, which is still open when
            // AddContent returns.
            Assert.Equal(document.GetFixedDocument().Pages.Count - 1, pagesCompleted);
            // AfterContentDraw reports each page the text was drawn on, once and in page order,
            // matching the pages of the fixed document exactly.
            Assert.Equal(document.GetFixedDocument().Pages.ToList(), drawnOn);
            // BeforeDraw fires once for each part of the split text, one part per page.
            Assert.Equal(drawnOn.Count, partsDrawn);

            PdfFlowDocument small = new PdfFlowDocument();
            // A 2000-point line is taller than the page, so no page break can make it fit and
            // AddContent throws instead of looping.
            Assert.Throws<PdfInvalidFlowLayoutException>(() => small.AddContent(new PdfFlowTextContent(Text("Huge", 2000))));
            // Two 400-unit columns make 800 units, wider than the default 612-unit page, so the
            // table cannot be laid out.
            PdfFlowTableContent wide = new PdfFlowTableContent(new[] { new PdfFlowTableColumn(400), new PdfFlowTableColumn(400) });
            wide.Rows.AddRowWithCells("a", "b");
            Assert.Throws<PdfInvalidFlowLayoutException>(() => new PdfFlowDocument().AddContent(wide));
        }

        [Fact]
        public void FlowPages_TakeTheDefaultsAHandlerSets_AndTheFirstPageHeaderOnlyOnTheFirstPage()
        {
            PdfFlowDocument document = new PdfFlowDocument();
            // The handler changes the defaults of the page being created; the count test relies on
            // the new page already being in the fixed document when the event fires, so the second
            // page sees a count of 2.
            document.PageCreated += (sender, e) =>
            {
                // Landscape from the second page on.
                if (document.GetFixedDocument().Pages.Count > 1)
                {
                    // Swaps the default 612 by 792 portrait size, asserted below for the first
                    // page, for landscape.
                    e.PageDefaults.Width = 792;
                    e.PageDefaults.Height = 612;
                }
            };
            PdfFlowDocumentHeader first = new PdfFlowDocumentHeader();
            first.Content.Add(new PdfFlowTextContent(Text("First header", 10)));
            PdfFlowDocumentHeader other = new PdfFlowDocumentHeader();
            other.Content.Add(new PdfFlowTextContent(Text("Other header", 10)));
            // The first-page header is used on page one and the default header on every later
            // page.
            document.HeadersFooters.FirstPageHeader = first;
            document.HeadersFooters.DefaultHeader = other;
            document.AddContent(new PdfFlowTextContent(Text("one", 12)));
            // Forces the second text onto a new page, so there are exactly two pages.
            document.StartNewPage();
            document.AddContent(new PdfFlowTextContent(Text("two", 12)));

            PdfFixedDocument fixedDocument = document.GetFixedDocument();
            Assert.Equal(612, fixedDocument.Pages[0].Width);
            Assert.Equal(792, fixedDocument.Pages[1].Width);
            Assert.Equal(612, fixedDocument.Pages[1].Height);
            MemoryStream output = new MemoryStream();
            document.Save(output);
            string content = DocumentJobTests.Content(new PdfFile(output.ToArray()));
            // Splitting on the operator and subtracting one counts its occurrences: each header is
            // written exactly once, one per page.
            Assert.Equal(1, content.Split("[(First header)] TJ").Length - 1);
            Assert.Equal(1, content.Split("[(Other header)] TJ").Length - 1);
        }

        [Fact]
        public void FlowPages_TheFirstPageIsAnOddPage()
        {
            PdfFlowDocument document = new PdfFlowDocument();
            PdfFlowDocumentHeader odd = new PdfFlowDocumentHeader();
            odd.Content.Add(new PdfFlowTextContent(Text("Odd header", 10)));
            PdfFlowDocumentHeader even = new PdfFlowDocumentHeader();
            even.Content.Add(new PdfFlowTextContent(Text("Even header", 10)));
            // Only odd and even headers are set; the document has one page, numbered 1.
            document.HeadersFooters.OddPagesHeader = odd;
            document.HeadersFooters.EvenPagesHeader = even;
            document.AddContent(new PdfFlowTextContent(Text("one", 12)));

            MemoryStream output = new MemoryStream();
            document.Save(output);
            string content = DocumentJobTests.Content(new PdfFile(output.ToArray()));
            Assert.Contains("[(Odd header)] TJ", content);
            // Page one counts as odd, so the even header must not appear anywhere.
            Assert.DoesNotContain("[(Even header)] TJ", content);
        }

        [Fact]
        public void PdfA_ADocumentBreakingTheRules_IsRefusedWithEachError_AndNothingIsWritten()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            // An empty information dictionary, which gives the formatter no metadata to write.
            document.DocumentInformation = new PdfDocumentInformation();
            PdfPage page = document.Pages.Add();
            // A standard font is not embedded, which PDF/A refuses.
            page.Graphics.DrawString("Standard font", new PdfStandardFont(PdfStandardFontFace.Helvetica, 12), new PdfBrush(PdfRgbColor.Black), 50, 50);
            // Red is an RGB colour on a page that also carries other colour spaces, which the
            // formatter reports as a mix.
            page.Graphics.DrawLine(new PdfPen(PdfRgbColor.Red, 1), 50, 100, 200, 100);
            MemoryStream output = new MemoryStream();

            // Every broken rule is collected and thrown together as one aggregate exception
            // instead of stopping at the first.
            PdfAAggregateException error = Assert.Throws<PdfAAggregateException>(() => PdfAFormatter.Save(document, output, PdfAFormat.PdfA2b));

            Assert.Equal(PdfAError.InvalidPdfADocument, error.ErrorCode);
            // Each rule breach is one inner exception with its own error code.
            List<PdfAError> codes = error.InnerExceptions.Select(e => e.ErrorCode).ToList();
            Assert.Contains(PdfAError.DocumentMetadataIsMissing, codes);
            Assert.Contains(PdfAError.StandardPdfFontIsNotAllowed, codes);
            Assert.Contains(PdfAError.RgbCmykMixIsNotAllowed, codes);
            // The formatter checks before writing, so a refused document leaves the output stream
            // empty.
            Assert.Equal(0, output.Length);
        }

        [Fact]
        public void PdfA_DocumentOpenedAndSavedAgain_KeepsOneIdentificationInItsMetadata()
        {
            // A unique temporary path, so parallel or repeated runs never share a file.
            string output = Path.Combine(Path.GetTempPath(), "pdf13-" + Guid.NewGuid().ToString("N") + ".pdf");
            // The example job writes a PDF/A file to that path from the test font and two
            // temporary files, a colour profile and a JPEG.
            Example.ContentJobs.PdfA(output, ContentJobTests.FontFile, DocumentJobTests.TempFile("rgb.icc", new byte[128]), DocumentJobTests.TempFile("a.jpg", JobTests.Jpeg));

            PdfFixedDocument document = new PdfFixedDocument(new MemoryStream(File.ReadAllBytes(output)));
            MemoryStream again = new MemoryStream();
            // Opens the saved PDF/A file and formats it again, this time as PDF/A-3b.
            PdfAFormatter.Save(document, again, PdfAFormat.PdfA3b);

            PdfFile pdf = new PdfFile(again.ToArray());
            // Gathers the data of every XML metadata stream; the bytes are read back as Latin-1
            // characters and then decoded as UTF-8 to recover the XML text.
            string metadata = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(string.Concat(pdf.Find("/Subtype /XML").Select(PdfFile.StreamData))));
            // Saving again must replace the PDF/A part entry with 3 rather than add a second
            // identification next to the first.
            Assert.Equal(1, metadata.Split("<pdfaid:part>3</pdfaid:part>").Length - 1);
            // The document title shows up once, so the earlier metadata is not copied in beside
            // the new one.
            Assert.Equal(1, metadata.Split("PDF/A example").Length - 1);
        }

        [Fact]
        public void Portfolio_OpenedAgain_HasItsItemsInTheirFoldersAndItsStartupDocument()
        {
            string a = DocumentJobTests.TempFile("a.txt", Encoding.ASCII.GetBytes("first"));
            string b = DocumentJobTests.TempFile("b.txt", Encoding.ASCII.GetBytes("second"));
            MemoryStream output = new MemoryStream();
            // The example job builds a portfolio from the two text files and is saved to memory.
            Example.ContentJobs.Portfolio(new[] { "portfolio", "out.pdf", a, b }, 2).Save(output);

            // Opens the saved bytes as a portfolio, so folders, items and the startup document
            // come from the file.
            PdfPortfolio portfolio = new PdfPortfolio(new MemoryStream(output.ToArray()));

            Assert.Equal(2, portfolio.Items.Count);
            // Items are named in the file by their folder id and file name.
            PdfPortfolioItem inFolder = portfolio.Items["<1>" + Path.GetFileName(b)];
            Assert.Equal("More files", inFolder.Folder.Name);
            // The payload is the bytes of the second file, "second".
            Assert.Equal("second", Encoding.ASCII.GetString(inFolder.Payload));
            Assert.Equal(Path.GetFileName(a), portfolio.StartupDocument.FileName);
            // The startup document is the first file, kept at the top level with no folder.
            Assert.Null(portfolio.StartupDocument.Folder);
        }

        [Fact]
        public void PortfolioFolder_OpenedAgain_HasItsAttributesAndThumbnail()
        {
            PdfPortfolio portfolio = new PdfPortfolio();
            PdfPortfolioFolder folder = new PdfPortfolioFolder("Scans");
            folder.PortfolioAttributes = new PdfPortfolioItemAttributes();
            // An attribute holding a COS number, read back by key after reopening.
            folder.PortfolioAttributes["number"] = new PdfCosNumber(7);
            folder.Thumbnail = new PdfJpegImage(new MemoryStream(JobTests.Jpeg));
            portfolio.Folders.Add(folder);
            PdfPortfolioItem item = new PdfPortfolioItem();
            item.Payload = Encoding.ASCII.GetBytes("scan");
            item.FileName = "scan.txt";
            // Putting the item in the folder is what writes the folder with it, since the folder
            // is reached below only through the item.
            item.Folder = folder;
            portfolio.Items.Add(item);
            MemoryStream output = new MemoryStream();
            portfolio.Save(output);

            // The item of folder 1 is named with that folder id before its file name, as the
            // portfolio test above shows.
            PdfPortfolioFolder opened = new PdfPortfolio(new MemoryStream(output.ToArray())).Items["<1>scan.txt"].Folder;

            Assert.Equal(7, ((PdfCosNumber)opened.PortfolioAttributes["number"]).Value);
            // Comparing widths shows the thumbnail image was stored and read back.
            Assert.Equal(folder.Thumbnail.Width, opened.Thumbnail.Width);
        }

        [Fact]
        public void Attachment_OpenedAgain_KeepsItsDates()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add();
            PdfDocumentFileAttachment note = new PdfDocumentFileAttachment(Encoding.ASCII.GetBytes("note"));
            note.FileName = "note.txt";
            // Both dates are given in UTC so the comparison below does not depend on the machine's
            // time zone.
            note.CreationDate = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            note.ModifyDate = new DateTime(2026, 2, 3, 4, 5, 6, DateTimeKind.Utc);
            document.FileAttachments.Add(note);

            // Reopen saves and loads the document; exactly one attachment must come back.
            PdfDocumentFileAttachment opened = Assert.Single(Editing.EditJobTests.Reopen(document).FileAttachments);
            // The read date is turned to UTC first, since it may be returned in another kind than
            // it was set.
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), opened.CreationDate.ToUniversalTime());
            Assert.Equal(new DateTime(2026, 2, 3, 4, 5, 6, DateTimeKind.Utc), opened.ModifyDate.ToUniversalTime());
        }

        [Fact]
        public void Version20_IsWrittenAndReadAsPdf20()
        {
            // Each of the three types takes version 2.0 and returns it unchanged.
            PdfVersionExtension extension = new PdfVersionExtension();
            extension.PdfVersion = PdfVersion.Version20;
            PdfFixedDocument document = new PdfFixedDocument();
            document.PdfVersion = PdfVersion.Version20;
            PdfPortfolio portfolio = new PdfPortfolio();
            portfolio.PdfVersion = PdfVersion.Version20;

            Assert.Equal(PdfVersion.Version20, extension.PdfVersion);
            Assert.Equal(PdfVersion.Version20, document.PdfVersion);
            Assert.Equal(PdfVersion.Version20, portfolio.PdfVersion);
        }

        [Fact]
        public void TaggedDocument_OpenedAgain_HasItsStructure_AndTakesNewElements()
        {
            MemoryStream first = new MemoryStream();
            // The example job builds a tagged document with a role map, a figure and layers,
            // reused by the next tests.
            Example.ContentJobs.Structure().Save(first);

            PdfFixedDocument document = new PdfFixedDocument(new MemoryStream(first.ToArray()));
            Assert.True(document.MarkInformation.IsTaggedPdf);
            // The role map of the saved file maps the custom type "Title" to H1.
            Assert.Equal("H1", document.StructureTree.RoleMap["Title"]);
            // The tree's top level is a single element, not a collection.
            Mivoza.Pdf.LogicalStructure.PdfStructureElement root = Assert.IsType<Mivoza.Pdf.LogicalStructure.PdfStructureElement>(document.StructureTree.StructureElements);
            Assert.Equal("Document", root.Type);

            Mivoza.Pdf.LogicalStructure.PdfStructureElement note = new Mivoza.Pdf.LogicalStructure.PdfStructureElement("Note");
            root.AppendChild(note);
            // The new marked content goes on the document's second page.
            PdfPage page = document.Pages[1];
            // Begin and End wrap the drawn text in marked content bound to the new element.
            page.Graphics.BeginStructureElement(note);
            page.Graphics.DrawString("added", new PdfStandardFont(PdfStandardFontFace.Helvetica, 10), new PdfBrush(PdfRgbColor.Black), 50, 300);
            page.Graphics.EndStructureElement();
            MemoryStream second = new MemoryStream();
            document.Save(second);

            PdfFile pdf = new PdfFile(second.ToArray());
            // The new element is written once and refers to its page through a /Pg entry.
            Assert.Contains("/Pg ", Assert.Single(pdf.Find("/S /Note")));
            // The existing figure and the tree root are each written once, not duplicated by
            // saving again.
            Assert.Single(pdf.Find("/S /Figure"));
            Assert.Single(pdf.Find("/Type /StructTreeRoot"));
        }

        [Fact]
        public void TaggedDocument_OpenedAgain_ListsTheAttributesOfAnElement_AndANewOneGoesAfterThem()
        {
            Func<PdfFixedDocument, Mivoza.Pdf.LogicalStructure.PdfStructureElementAttributeCollection> figureAttributes = opened =>
            {
                // Declared null first so the lambda can call itself through this variable.
                Func<object, Mivoza.Pdf.LogicalStructure.PdfStructureElement> find = null;
                // An element of type Figure is the answer; another element searches its children;
                // a collection searches its members in order and returns the first hit; anything
                // else gives null.
                find = c => c is Mivoza.Pdf.LogicalStructure.PdfStructureElement e ? (e.Type == "Figure" ? e : find(e.Children))
                    : (c as IEnumerable<Mivoza.Pdf.LogicalStructure.IPdfStructureElementContent>)?.Select(find).FirstOrDefault(f => f != null);
                return find(opened.StructureTree.StructureElements).Attributes;
            };
            MemoryStream first = new MemoryStream();
            Example.ContentJobs.Structure().Save(first);

            PdfFixedDocument document = new PdfFixedDocument(new MemoryStream(first.ToArray()));
            // The opened figure has exactly one attribute, whose /O entry, read through
            // EditComponent, is /Layout.
            Assert.Equal("/Layout", Assert.Single(figureAttributes(document)).CosDictionary.EditComponent("/O", ""));
            // The finder is run again on the same document, so the new attribute goes into the
            // collection that is saved.
            figureAttributes(document).Add(new Mivoza.Pdf.LogicalStructure.PdfStandardTableAttribute());
            MemoryStream second = new MemoryStream();
            document.Save(second);

            PdfFixedDocument again = new PdfFixedDocument(new MemoryStream(second.ToArray()));
            // After saving and reopening, the old attribute comes first and the new table
            // attribute after it.
            Assert.Equal(new[] { "/Layout", "/Table" }, figureAttributes(again).Select(a => a.CosDictionary.EditComponent("/O", "")).ToArray());
        }

        [Fact]
        public void PageLabelingRange_StartPageChangedInTheCollection_IsSaved()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add(); document.Pages.Add(); document.Pages.Add();
            // A range added with no page number set, which starts at page 0.
            document.PageLabelingRanges.Add(new PdfPageLabelingRange());
            PdfPageLabelingRange appendix = new PdfPageLabelingRange();
            document.PageLabelingRanges.Add(appendix);
            // The start page is changed after the range is already in the collection, and the
            // saved file must still carry the change.
            appendix.DocumentPageNumber = 1;
            MemoryStream first = new MemoryStream();
            document.Save(first);

            PdfFixedDocument opened = new PdfFixedDocument(new MemoryStream(first.ToArray()));
            Assert.Equal(new[] { 0, 1 }, opened.PageLabelingRanges.Select(r => r.DocumentPageNumber).ToArray());
            // The same change made on a reopened document, from 1 to 2, must also be saved.
            opened.PageLabelingRanges[1].DocumentPageNumber = 2;
            MemoryStream second = new MemoryStream();
            opened.Save(second);

            PdfFixedDocument again = new PdfFixedDocument(new MemoryStream(second.ToArray()));
            Assert.Equal(new[] { 0, 2 }, again.PageLabelingRanges.Select(r => r.DocumentPageNumber).ToArray());
        }

        [Fact]
        public void UserProperties_ReadFromTheirDictionary_ListTheirPropertiesAndTakeNewOnes()
        {
            Mivoza.Pdf.LogicalStructure.PdfUserProperties written = new Mivoza.Pdf.LogicalStructure.PdfUserProperties();
            Mivoza.Pdf.LogicalStructure.PdfUserProperty colour = new Mivoza.Pdf.LogicalStructure.PdfUserProperty();
            colour.Name = "Colour";
            written.Properties.Add(colour);

            // Builds a second instance over the first one's COS dictionary, so it reads the
            // properties written through the first.
            Mivoza.Pdf.LogicalStructure.PdfUserProperties read = new Mivoza.Pdf.LogicalStructure.PdfUserProperties(written.CosDictionary);
            Assert.Equal("Colour", Assert.Single(read.Properties).Name);
            read.Properties.Add(new Mivoza.Pdf.LogicalStructure.PdfUserProperty());
            // Adding through the read instance writes into the same /P array, which now holds two
            // entries.
            Assert.Equal(2, ((Mivoza.Pdf.Core.Cos.PdfCosArray)read.CosDictionary[Mivoza.Pdf.Core.PdfNames.P]).Length);
        }

        [Fact]
        public void DocumentWithLayers_OpenedWithoutPages_KeepsItsLayers_AndIsSaved()
        {
            MemoryStream first = new MemoryStream();
            Example.ContentJobs.Structure().Save(first);
            PdfDocumentFeatures features = new PdfDocumentFeatures();
            // With pages disabled the document loads without its page tree.
            features.EnablePages = false;

            PdfFixedDocument document = new PdfFixedDocument(new MemoryStream(first.ToArray()), features);
            // Pages is null rather than empty when page loading is off.
            Assert.Null(document.Pages);
            Assert.NotNull(document.OptionalContentProperties);
            MemoryStream second = new MemoryStream();
            document.Save(second);

            // The layer groups still reach the saved file as an /OCGs array.
            Assert.Contains("/OCGs [", Encoding.Latin1.GetString(second.ToArray()));
        }

        [Fact]
        public void Layer_OnAPageOutsideADocument_IsRefused()
        {
            PdfPage page = new PdfPage();
            PdfOptionalContentGroup layer = new PdfOptionalContentGroup();
            layer.Name = "Layer";

            // A page that belongs to no document has nowhere to register the layer, so beginning
            // the group throws.
            Assert.Throws<InvalidOperationException>(() => page.Graphics.BeginOptionalContentGroup(layer));
        }

        [Fact]
        public void Signature_UnsignedFieldHasNone_UndatedSignatureReadsMinValue_AndNoStoreReadsNull()
        {
            // The helper builds a file with one signature field and no signature, and with no
            // security store.
            PdfFixedDocument unsigned = new PdfFixedDocument(new MemoryStream(DocumentJobTests.SignedPdf(null, false)));
            Assert.Null(Assert.IsType<PdfSignatureField>(Assert.Single(unsigned.Form.Fields)).Signature);
            Assert.Null(unsigned.DocumentSecurityStore);

            // A signature dictionary with only a type and a name, no date and no reason.
            PdfFixedDocument undated = new PdfFixedDocument(new MemoryStream(DocumentJobTests.SignedPdf("<< /Type /Sig /Name (A) >>", false)));
            PdfSignatureField field = (PdfSignatureField)undated.Form.Fields[0];
            // A missing date reads as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, field.Signature.SignatureDate);
            // A missing reason reads as an empty string, not null.
            Assert.Equal("", field.Signature.Reason);
        }
    }
}
