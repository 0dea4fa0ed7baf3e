/*
 * Lays out a multi-page document with the flow API and returns it converted to a fixed document.
 * Content is added in reading order: a heading with eight long paragraphs, a heading with the
 * table, then a closing heading and paragraph. The default header and footer and the PageCreated
 * handler decorate each page the layout produces. Formatted and Paragraph wrap a string in a
 * single-block formatted paragraph, and Paragraph adds outer margins on top. The table of contents
 * is generated after all headings are added, and the current page is closed before
 * GetFixedDocument.
 */
using System;
using System.IO;
using System.Linq;

using Mivoza.Pdf.FlowDocument;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.FormattedContent;

namespace Mivoza.Pdf.Example
{
    public static partial class ContentJobs
    {
        /// <summary>
        /// A flow document: headings, paragraphs that run over pages, a table with header rows,
        /// column and row spans, borders, an image cell (JPEG file), a form XObject cell and a
        /// composite cell, a header and footer on every page, and a table of contents (outline
        /// and contents page).
        /// </summary>
        public static PdfFixedDocument Flow(string imageFile)
        {
            PdfFlowDocumentDefaults defaults = new PdfFlowDocumentDefaults();
            defaults.PageDefaults.Margins = new PdfFlowContentMargins(50);
            PdfFlowDocument document = new PdfFlowDocument(defaults);

            PdfStandardFont text = new PdfStandardFont(PdfStandardFontFace.Helvetica, 11);
            PdfStandardFont bold = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 16);

            PdfFlowDocumentHeader header = new PdfFlowDocumentHeader();
            header.Content.Add(Paragraph("Mivoza.Pdf flow document", new PdfStandardFont(PdfStandardFontFace.TimesRomanItalic, 9)));
            document.HeadersFooters.DefaultHeader = header;
            PdfFlowDocumentFooter footer = new PdfFlowDocumentFooter();
            footer.Content.Add(Paragraph("Footer", new PdfStandardFont(PdfStandardFontFace.TimesRomanItalic, 9)));
            document.HeadersFooters.DefaultFooter = footer;
            // Runs for each page the flow layout creates and draws a small grey "Example" at (500,
            // 20) on it.
            document.PageCreated += (sender, e) => e.Page.Graphics.DrawString("Example",
                new PdfStandardFont(PdfStandardFontFace.Helvetica, 8), new PdfBrush(PdfRgbColor.Gray), 500, 20);

            // Level-1 headings like this are the entries the generated contents page and outline
            // list.
            document.AddContent(new PdfFlowHeadingContent(Formatted("1. Text", bold), 1));
            for (int i = 0; i < 8; i++)
            {
                // Each paragraph repeats the sentence 12 times, so the eight together run past one
                // page.
                document.AddContent(Paragraph("Paragraph " + (i + 1) + ": " + string.Concat(Enumerable.Repeat(
                    "The flow document lays the text out line by line and carries it over to the next page when the page is full. ", 12)), text));
            }

            document.AddContent(new PdfFlowHeadingContent(Formatted("2. Table", bold), 1));
            // Three fixed columns totalling 420 points (120 + 150 + 150).
            PdfFlowTableContent table = new PdfFlowTableContent(new PdfFlowTableColumn[] {
                new PdfFlowTableColumn(120), new PdfFlowTableColumn(150), new PdfFlowTableColumn(150) });
            table.Border = new PdfPen(PdfRgbColor.Black, 0.5);
            table.OuterMargins = new PdfFlowContentMargins(0, 0, 10, 10);
            // Added to HeaderRows rather than Rows, with a light grey background.
            PdfFlowTableRow headerRow = table.HeaderRows.AddRowWithCells("Name", "Quantity", "Note");
            headerRow.Background = new PdfBrush(PdfRgbColor.LightGray);
            // Forty body rows make the table longer than the space left on its first page.
            for (int i = 0; i < 40; i++)
            {
                table.Rows.AddRowWithCells("Item " + (i + 1), (i * 3).ToString(), "note " + i);
            }
            PdfFlowTableRow spanRow = table.Rows.AddRowWithCells("spans two columns", "third");
            // With ColSpan 2 the first cell covers columns one and two, which is why this row has
            // only two cells.
            spanRow.Cells[0].ColSpan = 2;
            spanRow.Cells[0].Borders = new PdfFlowContentBorders(new PdfPen(PdfRgbColor.Red, 1));
            PdfFlowTableRow rowSpanRow = table.Rows.AddRowWithCells("spans two rows", "a", "b");
            // RowSpan 2 makes the first cell also fill column one of the next row, so the
            // following row supplies only two cells, "c" and "d".
            rowSpanRow.Cells[0].RowSpan = 2;
            table.Rows.AddRowWithCells("c", "d");

            PdfFlowTableRow pictureRow = table.Rows.Add();
            // The JPEG image is created while the file is open; the stream is disposed at the end
            // of the block.
            using (FileStream input = File.OpenRead(imageFile))
            {
                PdfFlowTableImageCell imageCell = new PdfFlowTableImageCell(new PdfJpegImage(input));
                imageCell.ImageWidth = 100;
                imageCell.ImageHeight = 60;
                pictureRow.Cells.Add(imageCell);
            }
            // A 100 × 40 form XObject: a blue-outlined rectangle with the text "XObject", placed
            // as the row's second cell.
            PdfFormXObject form = new PdfFormXObject(100, 40);
            form.Graphics.DrawRectangle(new PdfPen(PdfRgbColor.Blue, 1), new PdfBrush(PdfRgbColor.LightBlue), 0, 0, 100, 40);
            form.Graphics.DrawString("XObject", text, new PdfBrush(PdfRgbColor.Black), 20, 15);
            pictureRow.Cells.Add(new PdfFlowTableFormXObjectCell(form));
            // A composite cell stacks flow contents, here two paragraphs, inside one cell.
            PdfFlowTableCompositeCell composite = new PdfFlowTableCompositeCell();
            composite.Content.Add(Paragraph("A composite cell", text));
            composite.Content.Add(Paragraph("holds flow contents.", text));
            pictureRow.Cells.Add(composite);
            document.AddContent(table);

            document.AddContent(new PdfFlowHeadingContent(Formatted("3. End", bold), 1));
            document.AddContent(Paragraph("The end.", text));

            PdfFlowDocumentTOCSettings toc = new PdfFlowDocumentTOCSettings();
            toc.GenerateContentsPage = true;
            toc.GenerateDocumentOutline = true;
            // Called after every heading is added, so both the contents page and the outline
            // include all three.
            document.GenerateTableOfContents(toc);

            // The last page is closed before the flow document is converted to a fixed document.
            document.CloseCurrentPage();
            return document.GetFixedDocument();
        }

        /// <summary>
        /// Builds one paragraph holding one text block in the given font. Headings use it directly,
        /// and Paragraph wraps it.
        /// </summary>
        private static PdfFormattedContent Formatted(string s, PdfFont font)
        {
            PdfFormattedContent content = new PdfFormattedContent();
            PdfFormattedParagraph paragraph = new PdfFormattedParagraph();
            paragraph.Blocks.Add(new PdfFormattedTextBlock(s, font));
            content.Paragraphs.Add(paragraph);
            return content;
        }

        /// <summary>
        /// Wraps the formatted text as flow content with outer margins (0, 0, 0, 6), spacing
        /// consecutive paragraphs.
        /// </summary>
        private static PdfFlowTextContent Paragraph(string s, PdfFont font)
        {
            PdfFlowTextContent content = new PdfFlowTextContent(Formatted(s, font));
            content.OuterMargins = new PdfFlowContentMargins(0, 0, 0, 6);
            return content;
        }
    }
}
