/*
 * Loads an existing PDF and reports each signature field and the document security store on the
 * console. It then adds a certificate to that store and a new, unsigned signature field to the
 * first page, and returns the changed document for the caller to save.
 */
using System;
using System.IO;

using Mivoza.Pdf.DigitalSignatures;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Example
{
    public static partial class ContentJobs
    {
        /// <summary>
        /// Opens a signed PDF, prints the signature fields with their signature properties and the
        /// document security store, adds the given certificate (DER) to the store and an empty
        /// signature field (locking every field when signed) to the first page, and returns the
        /// document to be saved.
        /// </summary>
        public static PdfFixedDocument Signatures(string inputFile, string certificateFile)
        {
            PdfFixedDocument document;
            using (FileStream input = File.OpenRead(inputFile))
            {
                document = new PdfFixedDocument(input);
            }

            for (int i = 0; i < document.Form.Fields.Count; i++)
            {
                // Fields of other kinds give null from the as cast and are passed over; a
                // signature field that has not been signed has a null Signature.
                PdfSignatureField field = document.Form.Fields[i] as PdfSignatureField;
                if (field == null)
                {
                    continue;
                }

                PdfDigitalSignature signature = field.Signature;
                if (signature == null)
                {
                    Console.WriteLine(field.Name + ": not signed");
                    continue;
                }

                // The "u" format writes the date as yyyy-MM-dd HH:mm:ssZ.
                Console.WriteLine(field.Name + ": signed by " + signature.Name + " on " + signature.SignatureDate.ToString("u") +
                    ", reason: " + signature.Reason + ", location: " + signature.Location + ", contact: " + signature.ContactInfo);
            }

            PdfDocumentSecurityStore store = document.DocumentSecurityStore;
            // A file with no security store, or a store with no certificate list, gets an empty
            // one, so the Count below and the Add after it never meet null; OCSP and CRL lists are
            // only counted, as 0 when absent.
            if (store == null)
            {
                store = new PdfDocumentSecurityStore();
                document.DocumentSecurityStore = store;
            }
            if (store.Certificates == null)
            {
                store.Certificates = new PdfDocumentSecurityStoreItemCollection();
            }
            Console.WriteLine("security store: " + store.Certificates.Count + " certificate(s), " +
                (store.OCSPs != null ? store.OCSPs.Count : 0) + " OCSP response(s), " +
                (store.CertificateRevocationLists != null ? store.CertificateRevocationLists.Count : 0) + " CRL(s)");

            store.Certificates.Add(new PdfDocumentSecurityStoreItem(File.ReadAllBytes(certificateFile)));

            PdfSignatureField approval = new PdfSignatureField("Approval");
            // The field is placed through its first widget, 200 by 50 at 300,50, and once signed
            // it locks every form field; the document must have at least one page for the Add
            // below.
            approval.Widgets[0].VisualRectangle = new PdfVisualRectangle(300, 50, 200, 50);
            approval.LockFieldAction = new PdfSignatureLockFieldAction();
            approval.LockFieldAction.SignatureLockType = PdfSignatureLockType.All;
            document.Pages[0].Fields.Add(approval);

            return document;
        }
    }
}
