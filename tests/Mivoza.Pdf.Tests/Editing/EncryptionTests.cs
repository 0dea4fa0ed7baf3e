/*
 * Builds a one-page document holding "Locked text" with EditJobTests.Document, saves it through
 * EditJobs.Security with the user password "user" and the owner password "owner", and checks the
 * saved bytes. The checks read the algorithm and key size back, confirm the text is not stored in
 * the clear, and open the file with each password and with a wrong one. Other tests run the
 * example program's encrypt command, test the user and owner password checks on the same bytes,
 * open a file made by qpdf, and confirm that saving an opened encrypted document gives a plain
 * file. Each open reads from its own new MemoryStream over the byte array.
 */
using System.IO;
using CorePdfFile = Mivoza.Pdf.Core.PdfFile;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.Example;
using Xunit;

namespace Mivoza.Pdf.Tests.Editing
{
    /// <summary>
    /// Saving encrypted (EditJobs.Security) and opening encrypted files with the user and owner
    /// passwords; a wrong password is refused.
    /// </summary>
    public class EncryptionTests
    {
        /// <summary>
        /// Every call builds a new file from the same text document. The encryption name goes to
        /// EditJobs.Security unchanged, for example "aes-256".
        /// </summary>
        private static byte[] Encrypted(string encryption)
        {
            MemoryStream output = new MemoryStream();
            new PdfFixedDocument(new MemoryStream(EditJobTests.Document("Locked text"))).Save(output, EditJobs.Security(encryption, "user", "owner"));
            return output.ToArray();
        }

        [Theory]
        [InlineData("rc4-40", PdfEncryptionAlgorithm.RC4, 40)]
        [InlineData("rc4-128", PdfEncryptionAlgorithm.RC4, 128)]
        [InlineData("aes-128", PdfEncryptionAlgorithm.AES, 128)]
        [InlineData("aes-256", PdfEncryptionAlgorithm.AES, 256)]
        public void Encrypt_SavesAFileThatOpensWithEitherPassword(string encryption, PdfEncryptionAlgorithm algorithm, int keySize)
        {
            byte[] file = Encrypted(encryption);

            // The algorithm is read back from the saved bytes, and the key size comes through the
            // out parameter: "aes-256" must give AES and 256.
            Assert.Equal(algorithm, CorePdfFile.GetPdfFileEncryptionAlgorithm(new MemoryStream(file), out int size));
            Assert.Equal(keySize, size);
            // Latin1 maps each byte to exactly one char, so the whole file can be searched as
            // text. Not finding "Locked text" shows that the page content is not stored in the
            // clear.
            Assert.DoesNotContain("Locked text", System.Text.Encoding.Latin1.GetString(file));
            EditJobTests.AssertText("Locked text", EditJobTests.Text(new PdfFixedDocument(new MemoryStream(file), "user").Pages[0]));
            EditJobTests.AssertText("Locked text", EditJobTests.Text(new PdfFixedDocument(new MemoryStream(file), "owner").Pages[0]));
            // The wrong password must fail when the document is opened, with
            // PdfInvalidPasswordException, not later when the pages are read.
            Assert.Throws<PdfInvalidPasswordException>(() => new PdfFixedDocument(new MemoryStream(file), "wrong"));
        }

        [Fact]
        public void ExampleProgram_EncryptsAFile()
        {
            // A new GUID-named temp folder keeps repeated or parallel runs apart. The finally
            // block deletes it with its files even when an assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), "pdf12-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string input = Path.Combine(folder, "in.pdf");
                string output = Path.Combine(folder, "out.pdf");
                File.WriteAllBytes(input, EditJobTests.Document("Locked text"));

                // The program gets the command, the output path, the input path, the encryption
                // name and the two passwords, and must return exit code 0.
                Assert.Equal(0, Program.Main(new[] { "encrypt", output, input, "aes-256", "user", "owner" }));

                Assert.True(CorePdfFile.IsPdfFileEncrypted(new MemoryStream(File.ReadAllBytes(output))));
                // The output must be encrypted and still open with the owner password, keeping its
                // single page.
                Assert.Single(new PdfFixedDocument(new MemoryStream(File.ReadAllBytes(output)), "owner").Pages);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void PasswordChecks_TellTheUserFromTheOwnerPassword()
        {
            byte[] file = Encrypted("aes-256");

            // Each password must pass only its own check, so the user password is not taken as the
            // owner password and the owner password is not taken as the user password.
            Assert.True(CorePdfFile.IsPdfFileUserPassword(new MemoryStream(file), "user"));
            Assert.False(CorePdfFile.IsPdfFileUserPassword(new MemoryStream(file), "owner"));
            Assert.True(CorePdfFile.IsPdfFileOwnerPassword(new MemoryStream(file), "owner"));
            Assert.False(CorePdfFile.IsPdfFileOwnerPassword(new MemoryStream(file), "user"));
        }

        [Fact]
        public void Open_AQpdfAes256File_WithTheUserAndOwnerPasswords()
        {
            // Made by: qpdf --encrypt user owner 256 -- (revision 6) from a Ghostscript file.
            byte[] file = File.ReadAllBytes(Path.Combine("Data", "qpdf-aes256.pdf"));

            // The expected text joins the file's two lines with \r\n. Opening with the owner
            // password must see both of the file's pages.
            EditJobTests.AssertText("Hello World from Debian\r\nSecond line of text", EditJobTests.Text(new PdfFixedDocument(new MemoryStream(file), "user").Pages[0]));
            Assert.Equal(2, new PdfFixedDocument(new MemoryStream(file), "owner").Pages.Count);
            Assert.Throws<PdfInvalidPasswordException>(() => new PdfFixedDocument(new MemoryStream(file), "wrong"));
        }

        [Fact]
        public void Open_AnEncryptedFileSavedAgain_IsPlainAndKeepsItsText()
        {
            // The document is opened with the owner password and passed through Reopen, so the
            // text checked below comes from the document Reopen returns.
            PdfFixedDocument document = EditJobTests.Reopen(new PdfFixedDocument(new MemoryStream(Encrypted("rc4-128")), "owner"));

            // Saving without security options must drop the encryption. This is checked on the
            // saved bytes, not on the open document.
            Assert.False(CorePdfFile.IsPdfFileEncrypted(new MemoryStream(Save(document))));
            EditJobTests.AssertText("Locked text", EditJobTests.Text(document.Pages[0]));
        }

        /// <summary>
        /// Saves with no options into memory and returns the bytes.
        /// </summary>
        private static byte[] Save(PdfFixedDocument document)
        {
            MemoryStream output = new MemoryStream();
            document.Save(output);
            return output.ToArray();
        }
    }
}
