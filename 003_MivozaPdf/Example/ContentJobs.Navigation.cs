/*
 * Builds two demonstration documents in memory and returns them unsaved. One stacks barcodes read
 * from a text list: it creates each barcode class by reflection from a name in the list and starts
 * a new page when the next code would cross the bottom margin. The other fills three pages with
 * link, note, markup, shape, attachment and media annotations, then adds outline entries, page
 * labels, viewer settings and a document script. The input files are only read; saving is left to
 * the caller.
 */
using System;
using System.IO;

using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Destinations;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Example
{
    public static partial class ContentJobs
    {
        /// <summary>
        /// One barcode per line of the input file ("Code128 ABC-123": the type name between Pdf
        /// and Barcode, then the data), stacked down the pages.
        /// </summary>
        public static PdfFixedDocument Barcodes(string listFile)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            double y = 40;
            foreach (string line in File.ReadAllLines(listFile))
            {
                // Split with a limit of 2 keeps spaces inside the data, so "QR A B" gives the name
                // "QR" and the data "A B"; a blank line or one with no space gives fewer than two
                // parts and is skipped.
                string[] parts = line.Trim().Split(new char[] { ' ' }, 2);
                if (parts.Length < 2)
                {
                    continue;
                }
                // With throwOnError true, an unknown name such as "Foo" (looked up as
                // Mivoza.Pdf.Graphics.PdfFooBarcode) throws TypeLoadException and ends the whole
                // run rather than skipping the line; the type also needs a constructor taking one
                // string, or CreateInstance throws MissingMethodException.
                Type type = typeof(PdfBarcode).Assembly.GetType("Mivoza.Pdf.Graphics.Pdf" + parts[0] + "Barcode", true);
                PdfBarcode barcode = (PdfBarcode)Activator.CreateInstance(type, parts[1]);
                // Keeps a 40-point margin at top and bottom: on a page 792 points high, a 60-point
                // barcode at y 700 would end at 760, past 752, so it starts at y 40 on a new page
                // instead.
                if (y + barcode.Height > page.Height - 40)
                {
                    page = document.Pages.Add();
                    y = 40;
                }
                page.Graphics.DrawBarcode(barcode, 50, y);
                y += barcode.Height + 20;
            }
            return document;
        }

        /// <summary>
        /// Three pages with links (to a web address and to page 3), a note, a highlight, a polygon,
        /// a polyline and a file attachment holding the given file; an outline with go-to, named
        /// and JavaScript actions; page labels (i, ii, then "A-1"), viewer preferences and a
        /// document-level script.
        /// </summary>
        public static PdfFixedDocument Annotations(string attachmentFile)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfStandardFont font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 14);
            PdfBrush black = new PdfBrush(PdfRgbColor.Black);
            // Pages are created first so that the link to page 3 and the outline destinations
            // below can take pages by index.
            for (int i = 0; i < 3; i++)
            {
                document.Pages.Add().Graphics.DrawString("Page " + (i + 1), font, black, 50, 50);
            }
            PdfPage first = document.Pages[0];

            PdfLinkAnnotation web = new PdfLinkAnnotation();
            first.Annotations.Add(web);
            // The rectangle runs 50 to 250 across and 100 to 120 down from the top, and the label
            // drawn at y 102 lies inside it; likewise the second link's label at 132 lies inside
            // 130 to 150.
            web.VisualRectangle = new PdfVisualRectangle(50, 100, 200, 20);
            web.Action = new PdfUriAction("https://www.example.com/");
            first.Graphics.DrawString("Web link", font, new PdfBrush(PdfRgbColor.Blue), 50, 102);

            PdfLinkAnnotation toPage = new PdfLinkAnnotation();
            first.Annotations.Add(toPage);
            toPage.VisualRectangle = new PdfVisualRectangle(50, 130, 200, 20);
            PdfPageDirectDestination third = new PdfPageDirectDestination();
            third.Page = document.Pages[2];
            third.ZoomMode = PdfDestinationZoomMode.Fit;
            // Unlike the web link, this one carries a destination instead of an action: it opens
            // page 3 fitted to the window.
            toPage.Destination = third;
            first.Graphics.DrawString("Go to page 3", font, new PdfBrush(PdfRgbColor.Blue), 50, 132);

            PdfTextAnnotation note = new PdfTextAnnotation();
            first.Annotations.Add(note);
            note.Contents = "A note on the first page.";
            note.Author = "Mivoza.Pdf";
            note.VisualRectangle = new PdfVisualRectangle(300, 100, 20, 20);

            first.Graphics.DrawString("Highlighted words", font, black, 50, 180);
            PdfTextMarkupAnnotation highlight = new PdfTextMarkupAnnotation();
            first.Annotations.Add(highlight);
            highlight.TextMarkupType = PdfTextMarkupAnnotationType.Highlight;
            highlight.TextMarkupColor = PdfRgbColor.Yellow;
            highlight.VisualRectangle = new PdfVisualRectangle(48, 178, 120, 18);
            // The quadrilateral of the words in PDF coordinates (origin at the bottom left).
            double top = first.Height - 178, bottom = first.Height - 196;
            highlight.QuadPoints = new double[] { 48, top, 168, top, 48, bottom, 168, bottom };

            PdfPolygonAnnotation polygon = new PdfPolygonAnnotation();
            first.Annotations.Add(polygon);
            polygon.Points = new PdfPoint[] { new PdfPoint(50, 300), new PdfPoint(150, 250), new PdfPoint(250, 300), new PdfPoint(150, 350) };
            polygon.LineColor = PdfRgbColor.Red;
            polygon.InteriorColor = PdfRgbColor.LightGreen;

            PdfPolylineAnnotation polyline = new PdfPolylineAnnotation();
            first.Annotations.Add(polyline);
            polyline.Points = new PdfPoint[] { new PdfPoint(300, 300), new PdfPoint(350, 250), new PdfPoint(400, 300), new PdfPoint(450, 250) };
            polyline.LineColor = PdfRgbColor.Blue;

            PdfFileAttachmentAnnotation attachment = new PdfFileAttachmentAnnotation();
            first.Annotations.Add(attachment);
            attachment.FileName = Path.GetFileName(attachmentFile);
            // The file is read whole into memory here and read again for each media annotation on
            // page 2, so a large file ends up embedded three times.
            attachment.Payload = File.ReadAllBytes(attachmentFile);
            attachment.VisualRectangle = new PdfVisualRectangle(300, 130, 20, 20);

            // Page 2: a screen annotation playing the file as a media clip and a rich media
            // annotation holding it as its asset.
            PdfPage second = document.Pages[1];
            PdfScreenAnnotation screen = new PdfScreenAnnotation();
            second.Annotations.Add(screen);
            screen.VisualRectangle = new PdfVisualRectangle(50, 100, 200, 150);
            screen.Title = "Media clip";
            screen.MovieFile = Path.GetFileName(attachmentFile);
            // The clip is labelled text/plain whatever the file holds, and the rich media
            // annotation below takes the same bytes as its asset.
            screen.MimeType = "text/plain";
            screen.MoviePayload = File.ReadAllBytes(attachmentFile);
            PdfRichMediaAnnotation richMedia = new PdfRichMediaAnnotation();
            second.Annotations.Add(richMedia);
            richMedia.VisualRectangle = new PdfVisualRectangle(300, 100, 200, 150);
            richMedia.FlashPayload = File.ReadAllBytes(attachmentFile);
            richMedia.FlashFile = Path.GetFileName(attachmentFile);

            PdfOutlineItem root = new PdfOutlineItem();
            root.Title = "Pages";
            document.Outline.Add(root);
            for (int i = 0; i < 3; i++)
            {
                PdfOutlineItem item = new PdfOutlineItem();
                item.Title = "Page " + (i + 1);
                PdfPageDirectDestination destination = new PdfPageDirectDestination();
                destination.Page = document.Pages[i];
                // XYZ with Top 0 opens each page at its top edge; left and zoom are left unset.
                destination.ZoomMode = PdfDestinationZoomMode.XYZ;
                destination.Top = 0;
                PdfGoToAction goTo = new PdfGoToAction();
                goTo.Destination = destination;
                item.Action = goTo;
                root.Items.Add(item);
            }
            // Open once it has its items: the sign of its count tells.
            root.Expanded = true;
            PdfOutlineItem last = new PdfOutlineItem();
            last.Title = "Last page";
            // A named action asks the viewer for its last page, so this entry holds no reference
            // to a page.
            PdfNamedAction lastPage = new PdfNamedAction();
            lastPage.NamedAction = PdfActionName.LastPage;
            last.Action = lastPage;
            document.Outline.Add(last);
            PdfOutlineItem script = new PdfOutlineItem();
            script.Title = "Say hello";
            // The script runs when the entry is clicked; it calls app.alert itself and does not
            // use the hello function added at document level below.
            PdfJavaScriptAction hello = new PdfJavaScriptAction();
            hello.Script = "app.alert('Hello');";
            script.Action = hello;
            document.Outline.Add(script);

            PdfPageLabelingRange roman = new PdfPageLabelingRange();
            // DocumentPageNumber is a zero-based page index: this range labels indexes 0 and 1 as
            // i and ii, and the range from index 2 ends it, so LabelPageNumber 1 makes the third
            // page read A-1.
            roman.DocumentPageNumber = 0;
            roman.PageLabelNumberStyle = PdfPageLabelNumberStyle.LowercaseRoman;
            document.PageLabelingRanges.Add(roman);
            PdfPageLabelingRange appendix = new PdfPageLabelingRange();
            appendix.DocumentPageNumber = 2;
            appendix.Prefix = "A-";
            appendix.LabelPageNumber = 1;
            appendix.PageLabelNumberStyle = PdfPageLabelNumberStyle.Arabic;
            document.PageLabelingRanges.Add(appendix);

            document.ViewerPreferences = new PdfViewerPreferences();
            document.ViewerPreferences.HideToolbar = true;
            document.ViewerPreferences.DisplayDocumentTitle = true;
            // The document opens with the outline panel shown, so the entries built above are
            // visible at once.
            document.DisplayMode = PdfDisplayMode.UseOutlines;
            document.JavaScriptBlocks.Add("function hello() { app.alert('Hello'); }");
            return document;
        }
    }
}
