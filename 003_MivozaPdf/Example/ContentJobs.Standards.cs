/*
 * Builds a one-page document with an embedded TrueType font, a JPEG image, an ICC output intent
 * and an attached source file, then writes it through the PDF/A formatter as PDF/A-3b. If the
 * formatter rejects the document, each reported error is printed before the exception is passed
 * on.
 */
using System;
using System.IO;

using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Standards;

namespace Mivoza.Pdf.Example
{
    public static partial class ContentJobs
    {
        /// <summary>
        /// Saves a PDF/A-3b document: text in an embedded TrueType font, an RGB image, the sRGB
        /// output intent from the ICC profile file, XMP metadata written by the formatter and an
        /// attached file (allowed by PDF/A-3).
        /// </summary>
        public static void PdfA(string output, string fontFile, string iccFile, string imageFile)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            // The information and XMP objects start empty; only the title and author are set here.
            document.DocumentInformation = new PdfDocumentInformation();
            document.DocumentInformation.Title = "PDF/A example";
            document.DocumentInformation.Author = "Mivoza.Pdf";
            document.XmpMetadata = new PdfXmpMetadata();
            PdfPage page = document.Pages.Add();

            using (FileStream input = File.OpenRead(fontFile))
            {
                // The font is read while its file is open and used only inside this block; true
                // asks for embedding, which PDF/A requires for every font.
                PdfUnicodeTrueTypeFont font = new PdfUnicodeTrueTypeFont(input, 16, true);
                page.Graphics.DrawString("PDF/A-3b: embedded fonts, output intent, XMP.", font, new PdfBrush(PdfRgbColor.Black), 50, 50);
            }
            using (FileStream input = File.OpenRead(imageFile))
            {
                page.Graphics.DrawImage(new PdfJpegImage(input), 50, 100, 200, 150);
            }
            page.Graphics.DrawRectangle(new PdfPen(PdfRgbColor.Blue, 2), 50, 300, 200, 50);

            PdfIccColorSpace profile = new PdfIccColorSpace();
            profile.IccProfile = File.ReadAllBytes(iccFile);
            PdfOutputIntent intent = new PdfOutputIntent();
            intent.Type = PdfOutputIntentType.PdfA1;
            // The Info text always names sRGB, whatever profile the ICC file actually holds.
            intent.Info = "sRGB IEC61966-2.1";
            intent.OutputConditionIdentifier = "Custom";
            intent.DestinationOutputProfile = profile;
            document.OutputIntents = new PdfOutputIntentCollection();
            document.OutputIntents.Add(intent);

            PdfDocumentFileAttachment attachment = new PdfDocumentFileAttachment(System.Text.Encoding.UTF8.GetBytes("source data"));
            attachment.FileName = "source.txt";
            attachment.MimeType = "text/plain";
            // Source marks the attachment as the data this document was made from; PDF/A-3 allows
            // arbitrary attached files, which earlier parts of the standard do not.
            attachment.RelationshipToOwner = PdfFileAttachmentRelationship.Source;
            document.FileAttachments.Add(attachment);

            using (FileStream stream = File.Create(output))
            {
                try
                {
                    PdfAFormatter.Save(document, stream, PdfAFormat.PdfA3b);
                }
                catch (PdfAAggregateException e)
                {
                    foreach (PdfAException error in e.InnerExceptions)
                    {
                        Console.Error.WriteLine(error.ErrorCode + ": " + error.Message);
                    }
                    throw;
                }
            }
        }
    }
}
