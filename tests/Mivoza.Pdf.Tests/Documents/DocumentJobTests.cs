/*
 * Builds small PDF files by hand as text, runs the example's document jobs on them or on temporary
 * input files, and checks each saved result. Checks use PdfFile for the raw object text, and
 * PdfFixedDocument where attachments and signatures must read back as values. TempFile, Pdf,
 * OnePage and SignedPdf make the inputs, and Content gathers the decoded stream text that the
 * drawing assertions search. Pdf numbers objects from 1 in array order, so callers put the catalog
 * first and refer to every other object by its array position plus one.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Mivoza.Pdf.DigitalSignatures;
using Mivoza.Pdf.Example;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Tests.Content;
using Xunit;

namespace Mivoza.Pdf.Tests.Documents
{
    /// <summary>
    /// The example's flow document, attachment, portfolio, PDF/A, structure and signature jobs,
    /// each saved and read back.
    /// </summary>
    public class DocumentJobTests
    {
        internal static string TempFile(string name, byte[] data)
        {
            // A new GUID in "N" format (32 hex digits, no dashes) keeps names apart across tests
            // and runs, and the given name goes last so its extension is kept; the file is not
            // deleted here.
            string path = Path.Combine(Path.GetTempPath(), "pdf13-" + Guid.NewGuid().ToString("N") + "-" + name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// A PDF with a signed signature field (the signature dictionary with its read-only
        /// properties, /Contents zeros) and a security store with one certificate, as a signing
        /// tool writes them.
        /// </summary>
        internal static byte[] SignedPdf(string signatureDictionary, bool withStore)
        {
            // Objects are numbered by position: catalog 1, pages 2, page 3, widget field 4,
            // signature dictionary 5, certificate stream 6. With no dictionary, object 5 is
            // written as null and the field gets no /V, so it is unsigned; withStore adds a /DSS
            // whose /Certs points at object 6, whose /Length 4 matches the four bytes of CERT.
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R /AcroForm << /Fields [4 0 R] /SigFlags 3 >>" + (withStore ? " /DSS << /Type /DSS /Certs [6 0 R] >>" : "") + " >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Annots [4 0 R] >>",
                "<< /FT /Sig /T (Signature1) /Type /Annot /Subtype /Widget /Rect [50 700 250 750] /P 3 0 R /F 4" + (signatureDictionary != null ? " /V 5 0 R" : "") + " >>",
                signatureDictionary ?? "null",
                "<< /Length 4 >>\nstream\nCERT\nendstream",
            };
            return Pdf(objects);
        }

        /// <summary>A PDF of the given objects, the first the catalog, with its cross-reference table.</summary>
        internal static byte[] Pdf(string[] objects)
        {
            // Offsets are character counts of the builder, and Latin-1 writes each character as
            // one byte, so they equal byte offsets as long as the object text stays within U+0000
            // to U+00FF.
            StringBuilder pdf = new StringBuilder("%PDF-1.7\n");
            int[] offsets = new int[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                // The offset is taken before the "n 0 obj" header, since a cross-reference entry
                // points at the header; the 9-character "%PDF-1.7\n" line makes the first entry
                // 0000000009.
                offsets[i] = pdf.Length;
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // The subsection starts at object 0 and holds one entry more than there are objects:
            // entry 0 is the head of the free list with generation 65535. Every entry is 20 bytes,
            // a 10-digit offset, a 5-digit generation and a type letter.
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            // /Size counts entry 0 as well, so six objects give /Size 7, and startxref holds the
            // offset of the "xref" keyword taken just before the table.
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// A file of one page (object 3) with the given entries and content (object 4); the other
        /// objects follow from object 5 on.
        /// </summary>
        internal static byte[] OnePage(string pageEntries, string content, params string[] objects)
        {
            // The /Length is the string length, which matches the byte count only for Latin-1
            // text. Extra objects are numbered from 5, so the first one can be referred to in
            // pageEntries as 5 0 R.
            return Pdf(new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R " + pageEntries + " /Contents 4 0 R >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
            }.Concat(objects).ToArray());
        }

        /// <summary>The data of every Flate or unfiltered stream (content, forms, CMaps) as text.</summary>
        internal static string Content(PdfFile pdf)
        {
            StringBuilder content = new StringBuilder();
            // Only objects that contain endstream are streams; "/Length 0 " ones are skipped as
            // empty. The matching is by substring, so spacing in the writer's output matters.
            foreach (string body in pdf.Objects.Values.Where(o => o.Contains("endstream") && !o.Contains("/Length 0 ")))
            {
                if (!body.Contains("/Filter"))
                {
                    content.Append(PdfFile.StreamData(body));
                }
                else if (body.Contains("/Filter /FlateDecode") && !body.Contains("/Subtype /Image"))
                {
                    content.Append(Encoding.Latin1.GetString(ContentJobTests.Inflate(body)));
                }
            }
            // Stream texts are joined with no separator, so tests count occurrences across all
            // pages at once.
            return content.ToString();
        }

        /// <summary>
        /// The timestamp carries a +01'00' offset, so the UTC value checked in the signature test
        /// is one hour earlier than the local time written here.
        /// </summary>
        internal const string Signature = "<< /Type /Sig /Filter /Adobe.PPKLite /SubFilter /adbe.pkcs7.detached /Name (Jane Driver) /Reason (Delivery accepted) /Location (Valletta) /ContactInfo (+356 2123 4567) /M (D:20261213101500+01'00') /ByteRange [0 100 200 300] /Contents <0000> >>";

        [Fact]
        public void Flow_TextAndTableRunOverPages_WithHeadersFootersAndContents()
        {
            // The flow job is given a JPEG file for its image; Save writes the document and parses
            // it back.
            PdfFile pdf = ContentJobTests.Save(ContentJobs.Flow(TempFile("a.jpg", JobTests.Jpeg)));

            string pages = Assert.Single(pdf.Find("/Type /Pages"));
            Assert.Contains("/Count 4 ", pages);
            string content = Content(pdf);
            // Header and footer on each of the 4 pages; the table's header row repeated on the
            // page the table continues on.
            Assert.Equal(4, content.Split("[(Mivoza.Pdf flow document)] TJ").Length - 1);
            Assert.Equal(4, content.Split("[(Footer)] TJ").Length - 1);
            // Two table header rows means the header was drawn once on the first page of the table
            // and again on the page it continues on.
            Assert.Equal(2, content.Split("[(Name)] TJ").Length - 1);
            Assert.Contains("[(Item 40)] TJ", content);
            Assert.Contains("[(spans two columns)] TJ", content);
            Assert.Contains("[(A composite cell)] TJ", content);
            Assert.Contains("[(XObject)] TJ", content);
            // The contents page (first) lists the headings with their page numbers, and the
            // outline links them.
            Assert.Contains("(1. Text)", string.Concat(pdf.Find("/Title")));
            Assert.Contains(pdf.Objects.Values, o => o.Contains("(HC1)") && o.Contains("(HC3)"));
            Assert.Contains("[(3. End)] TJ", content);
            Assert.Single(pdf.Find("/Subtype /Image"));
        }

        [Fact]
        public void Attachments_AreEmbeddedFilesWithTheirData()
        {
            string note = TempFile("note.txt", Encoding.ASCII.GetBytes("hello attachment"));
            MemoryStream output = new MemoryStream();
            // The inputs follow two leading entries, the job name and the output name; one file
            // gives one file specification.
            ContentJobs.Attachments(new[] { "attachments", "out.pdf", note }, 2).Save(output);
            PdfFile pdf = new PdfFile(output.ToArray());

            string spec = Assert.Single(pdf.Find("/Type /Filespec"));
            Assert.Contains("/UF (" + Path.GetFileName(note) + ")", spec);
            Assert.Contains("/AFRelationship /Data", spec);
            Assert.Contains(pdf.Objects.Values, o => o.Contains("/EmbeddedFiles"));

            // Reading back through the library checks the name, the description and that the
            // payload bytes round-trip.
            PdfFixedDocument read = new PdfFixedDocument(new MemoryStream(output.ToArray()));
            PdfDocumentFileAttachment attachment = Assert.Single(read.FileAttachments);
            Assert.Equal(Path.GetFileName(note), attachment.FileName);
            Assert.Equal("Attached file 1", attachment.Description);
            Assert.Equal("hello attachment", Encoding.ASCII.GetString(attachment.Payload));
        }

        [Fact]
        public void Portfolio_IsACollectionWithFolderStartupDocumentAndSchema()
        {
            string a = TempFile("a.txt", Encoding.ASCII.GetBytes("first"));
            string b = TempFile("b.txt", Encoding.ASCII.GetBytes("second"));
            MemoryStream output = new MemoryStream();
            ContentJobs.Portfolio(new[] { "portfolio", "out.pdf", a, b }, 2).Save(output);
            PdfFile pdf = new PdfFile(output.ToArray());

            string catalog = Assert.Single(pdf.Find("/Type /Catalog"));
            // The exact "<</Type" spacing is what the writer produces, so a change in formatting
            // breaks this match.
            Assert.Contains("/Collection <</Type /Collection", catalog);
            Assert.Contains("/D (" + Path.GetFileName(a) + ")", catalog);
            Assert.Contains("/View /D", catalog);
            Assert.Contains("/Type /CollectionSchema", catalog);
            Assert.Contains("/PageMode /UseAttachments", catalog);
            // The second file lies in the folder, whose id prefixes its name.
            Assert.Contains(pdf.Objects.Values, o => o.Contains("/Type /Folder") && o.Contains("/Name (More files)"));
            // The folder's id 1 is written as "<1>" before the second file's name, which is how
            // the file is placed in the folder.
            Assert.Contains(pdf.Objects.Values, o => o.Contains("(<1>" + Path.GetFileName(b) + ")"));
            // One collection item per file, two in all.
            Assert.Equal(2, pdf.Find("/Type /CollectionItem").Count);
        }

        [Fact]
        public void PdfA_HasEmbeddedFontOutputIntentAndPdfAIdentification()
        {
            // The PdfA job writes to a path rather than a stream, so a unique temporary path is
            // made for it.
            string output = Path.Combine(Path.GetTempPath(), "pdf13-" + Guid.NewGuid().ToString("N") + ".pdf");
            ContentJobs.PdfA(output, ContentJobTests.FontFile, TempFile("rgb.icc", new byte[128]), TempFile("a.jpg", JobTests.Jpeg));
            PdfFile pdf = new PdfFile(File.ReadAllBytes(output));

            Assert.Single(pdf.Find("/FontFile2"));
            string intent = Assert.Single(pdf.Find("/Type /OutputIntent"));
            Assert.Contains("/S /GTS_PDFA1", intent);
            string metadata = PdfFile.StreamData(Assert.Single(pdf.Find("/Subtype /XML")));
            // The byte order mark is expected as the three characters U+00EF U+00BB U+00BF, the
            // UTF-8 bytes of the mark read one character per byte.
            Assert.StartsWith("<?xpacket begin=\"\u00EF\u00BB\u00BF\"", metadata);
            // Part 3 with conformance B; the single file specification below must be marked as the
            // source of the document.
            Assert.Contains("<pdfaid:part>3</pdfaid:part>", metadata);
            Assert.Contains("<pdfaid:conformance>B</pdfaid:conformance>", metadata);
            Assert.Contains("PDF/A example", metadata);
            Assert.Contains("/AFRelationship /Source", Assert.Single(pdf.Find("/Type /Filespec")));
        }

        [Fact]
        public void Structure_IsTaggedWithTableElementsRoleMapAndAttributes_AndHasTwoLayersOneOff()
        {
            PdfFile pdf = ContentJobTests.Save(ContentJobs.Structure());

            string catalog = Assert.Single(pdf.Find("/Type /Catalog"));
            Assert.Contains("/StructTreeRoot", catalog);
            Assert.Contains(pdf.Objects.Values, o => o.Contains("/Marked true"));
            foreach (string type in new[] { "/S /Document", "/S /Part", "/S /H1", "/S /Title", "/S /Table", "/S /TR", "/S /TH", "/S /TD", "/S /Figure" })
            {
                Assert.NotEmpty(pdf.Find(type));
            }
            // A paragraph for the text, one for each of the 7 string cells and one for the text in
            // the composite cell.
            Assert.Equal(9, pdf.Objects.Values.Count(o => System.Text.RegularExpressions.Regex.IsMatch(o, @"/S /P\b(?!art)")));
            string figure = Assert.Single(pdf.Find("/S /Figure"));
            Assert.Contains("/Alt (A red circle)", figure);
            Assert.Contains("/ID (circle)", figure);
            Assert.Contains(pdf.Objects.Values, o => o.Contains("/O /Layout") && o.Contains("/Placement /Block"));
            Assert.Contains(pdf.Objects.Values, o => o.Contains("/Title /H1"));
            Assert.Contains(pdf.Objects.Values, o => o.Contains("(circle)") && o.Contains("/Names"));
            Assert.Equal(2, pdf.Find("/Type /OCG").Count);
            string content = Content(pdf);
            // One optional-content marked sequence per layer, two in all, and the /OFF array in
            // some object holds the layer that starts hidden.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(content, @"/OC /\S+ BDC").Count);
            // /MCID 0 ties the first marked content on the page to its structure element.
            Assert.Contains("/MCID 0", content);
            Assert.Contains(pdf.Objects.Values, o => o.Contains("/OFF ["));
        }

        [Fact]
        public void Signatures_AreReadFromASignedPdf_AndACertificateAndAnEmptySignatureFieldAreAdded()
        {
            // The input is the signed PDF with its security store, plus a small DER certificate
            // file to add.
            PdfFixedDocument document = ContentJobs.Signatures(TempFile("signed.pdf", SignedPdf(Signature, true)), TempFile("cert.der", new byte[] { 0x30, 0x03, 0x02, 0x01, 0x01 }));

            PdfSignatureField field = Assert.IsType<PdfSignatureField>(document.Form.Fields[0]);
            PdfDigitalSignature signature = field.Signature;
            Assert.Equal("Jane Driver", signature.Name);
            Assert.Equal("Delivery accepted", signature.Reason);
            Assert.Equal("Valletta", signature.Location);
            Assert.Equal("+356 2123 4567", signature.ContactInfo);
            // The local time written in the dictionary, shifted by its +01'00' offset, gives 09:15
            // UTC.
            Assert.Equal(new DateTime(2026, 12, 13, 9, 15, 0, DateTimeKind.Utc), signature.SignatureDate.ToUniversalTime());

            MemoryStream output = new MemoryStream();
            document.Save(output);
            PdfFixedDocument saved = new PdfFixedDocument(new MemoryStream(output.ToArray()));
            // Two certificates: the one already in the input store, still first with its CERT
            // data, and the one the job adds.
            Assert.Equal(2, saved.DocumentSecurityStore.Certificates.Count);
            Assert.Equal("CERT", new StreamReader(saved.DocumentSecurityStore.Certificates[0].Data).ReadToEnd());
            Assert.Equal("Jane Driver", ((PdfSignatureField)saved.Form.Fields[0]).Signature.Name);
            // The job appends an unsigned field named Approval after the existing signed one, set
            // to lock all fields when signed.
            PdfSignatureField approval = Assert.IsType<PdfSignatureField>(saved.Form.Fields[1]);
            Assert.Equal("Approval", approval.Name);
            Assert.Null(approval.Signature);
            Assert.Equal(PdfSignatureLockType.All, approval.LockFieldAction.SignatureLockType);
        }
    }
}
