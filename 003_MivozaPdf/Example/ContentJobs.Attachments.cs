/*
 * Two example builders that package the files of an argument array from index first onward.
 * Attachments writes a one-page fixed document stating how many files it carries and adds each
 * file as a document-level attachment. Portfolio builds a portfolio shown in details mode, with a
 * numeric "Number" attribute on each item. Both read whole files into memory with
 * File.ReadAllBytes.
 */
using System;
using System.IO;

using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Portfolios;

namespace Mivoza.Pdf.Example
{
    public static partial class ContentJobs
    {
        /// <summary>
        /// A one-page document with the given files attached to the document.
        /// </summary>
        public static PdfFixedDocument Attachments(string[] files, int first)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            // The count excludes entries before first. For example, five entries with first = 2
            // give "3 file(s)".
            page.Graphics.DrawString("This document has " + (files.Length - first) + " file(s) attached.",
                new PdfStandardFont(PdfStandardFontFace.Helvetica, 12), new PdfBrush(PdfRgbColor.Black), 50, 50);

            for (int i = first; i < files.Length; i++)
            {
                PdfDocumentFileAttachment attachment = new PdfDocumentFileAttachment(File.ReadAllBytes(files[i]));
                attachment.FileName = Path.GetFileName(files[i]);
                // Numbering starts at 1 from first: i = first gives "Attached file 1".
                attachment.Description = "Attached file " + (i - first + 1);
                attachment.MimeType = "application/octet-stream";
                attachment.CreationDate = File.GetCreationTime(files[i]);
                attachment.ModifyDate = File.GetLastWriteTime(files[i]);
                attachment.RelationshipToOwner = PdfFileAttachmentRelationship.Data;
                document.FileAttachments.Add(attachment);
            }

            return document;
        }

        /// <summary>
        /// A portfolio of the given files: the first one at the root and the startup document, the
        /// others in a folder, with a custom attribute shown in details mode.
        /// </summary>
        public static PdfPortfolio Portfolio(string[] files, int first)
        {
            PdfPortfolio portfolio = new PdfPortfolio();
            portfolio.DisplayMode = PdfPortfolioDisplayMode.Details;

            PdfPortfolioAttributeDefinition number = new PdfPortfolioAttributeDefinition();
            number.Name = "Number";
            number.Type = PdfPortfolioAttributeDefinitionType.Number;
            number.Order = 1;
            number.Visible = true;
            portfolio.AttributeDefinitions = new PdfPortfolioAttributeDefinitions();
            // The key "number" is what each item's Attributes uses, so it must match the key used
            // for the items. "Number" is only the shown name.
            portfolio.AttributeDefinitions["number"] = number;

            PdfPortfolioFolder folder = new PdfPortfolioFolder("More files");
            portfolio.Folders.Add(folder);

            for (int i = first; i < files.Length; i++)
            {
                PdfPortfolioItem item = new PdfPortfolioItem();
                item.Payload = File.ReadAllBytes(files[i]);
                item.FileName = Path.GetFileName(files[i]);
                item.Description = "Item " + (i - first + 1);
                item.Attributes = new PdfPortfolioItemAttributes();
                // Each item's attribute value is its 1-based position, matching the Number type of
                // the definition.
                item.Attributes["number"] = new PdfCosNumber(i - first + 1);
                // Only the first item stays at the root; every later one goes into the "More
                // files" folder.
                if (i > first)
                {
                    item.Folder = folder;
                }
                portfolio.Items.Add(item);
            }
            // This needs first < files.Length so that an item exists at index 0. The first file is
            // the one opened at startup.
            portfolio.StartupDocument = portfolio.Items[0];

            return portfolio;
        }
    }
}
