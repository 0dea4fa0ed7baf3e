using System;
using System.IO;
using System.Text;

using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Redaction;
using Mivoza.Pdf.Transforms;
using Mivoza.Pdf.Utilities;

namespace Mivoza.Pdf.Example
{
    /// <summary>
    /// The jobs on existing PDF files: open and save changed, encrypt, merge, append, extract,
    /// redact, transform and Bates numbering.
    ///   open OUT.pdf IN.pdf [PASSWORD]                           opens, stamps a line on page 1, adds a page
    ///   encrypt OUT.pdf IN.pdf rc4-40|rc4-128|aes-128|aes-256 USER OWNER
    ///   merge OUT.pdf A.pdf B.pdf ...                            one file of all pages (PdfMerger)
    ///   append OUT.pdf A.pdf B.pdf ...                           the pages of B... appended to A
    ///   compress OUT.pdf IN.pdf                                  saved with object and cross-reference streams
    ///   text OUT.txt IN.pdf [PASSWORD]                           the text of each page
    ///   search OUT.txt IN.pdf WORD                               the words of each page and where WORD stands
    ///   extract-images OUTDIR IN.pdf                             the images of each page as PNG files
    ///   redact OUT.pdf IN.pdf LEFT TOP WIDTH HEIGHT              removes the area of page 1
    ///   transform OUT.pdf IN.pdf gray|cmyk|rgb|images-gray       every page transformed
    ///   bates OUT.pdf IN.pdf PREFIX                              Bates numbers on every page
    /// </summary>
    public static class EditJobs
    {
        public static bool Handles(string job)
        {
            switch (job)
            {
                case "open":
                case "encrypt":
                case "merge":
                case "append":
                case "compress":
                case "text":
                case "search":
                case "extract-images":
                case "redact":
                case "transform":
                case "bates":
                    return true;
            }
            return false;
        }

        public static int Run(string[] args)
        {
            string output = args[1];
            switch (args[0])
            {
                case "open":
                    using (FileStream input = File.OpenRead(args[2]))
                    {
                        Save(Open(input, args.Length > 3 ? args[3] : null), output);
                    }
                    break;
                case "encrypt":
                    using (FileStream input = File.OpenRead(args[2]))
                    using (FileStream stream = File.Create(output))
                    {
                        new PdfFixedDocument(input).Save(stream, Security(args[3], args[4], args[5]));
                    }
                    break;
                case "merge":
                    using (FileStream stream = File.Create(output))
                    {
                        Stream[] inputs = Inputs(args, 2);
                        Merge(stream, inputs);
                        Close(inputs);
                    }
                    break;
                case "append":
                    {
                        Stream[] inputs = Inputs(args, 2);
                        Save(Append(inputs), output);
                        Close(inputs);
                    }
                    break;
                case "compress":
                    using (FileStream input = File.OpenRead(args[2]))
                    using (FileStream stream = File.Create(output))
                    {
                        new PdfFixedDocument(input).Save(stream, true);
                    }
                    break;
                case "text":
                    using (FileStream input = File.OpenRead(args[2]))
                    {
                        File.WriteAllText(output, Text(new PdfFixedDocument(input, args.Length > 3 ? args[3] : null)));
                    }
                    break;
                case "search":
                    using (FileStream input = File.OpenRead(args[2]))
                    {
                        File.WriteAllText(output, Search(new PdfFixedDocument(input), args[3]));
                    }
                    break;
                case "extract-images":
                    Directory.CreateDirectory(output);
                    using (FileStream input = File.OpenRead(args[2]))
                    {
                        int count = Images(new PdfFixedDocument(input), output);
                        Console.WriteLine(output + ": " + count + " image(s)");
                    }
                    return 0;
                case "redact":
                    using (FileStream input = File.OpenRead(args[2]))
                    {
                        Save(Redact(new PdfFixedDocument(input), double.Parse(args[3]), double.Parse(args[4]),
                            double.Parse(args[5]), double.Parse(args[6])), output);
                    }
                    break;
                case "transform":
                    using (FileStream input = File.OpenRead(args[2]))
                    {
                        Save(Transform(new PdfFixedDocument(input), args[3]), output);
                    }
                    break;
                case "bates":
                    using (FileStream input = File.OpenRead(args[2]))
                    {
                        Save(Bates(new PdfFixedDocument(input), args[3]), output);
                    }
                    break;
            }
            Console.WriteLine(output);
            return 0;
        }

        private static void Save(PdfFixedDocument document, string output)
        {
            using (FileStream stream = File.Create(output))
            {
                document.Save(stream);
            }
        }

        private static Stream[] Inputs(string[] args, int first)
        {
            Stream[] inputs = new Stream[args.Length - first];
            for (int i = first; i < args.Length; i++)
            {
                inputs[i - first] = File.OpenRead(args[i]);
            }
            return inputs;
        }

        private static void Close(Stream[] inputs)
        {
            foreach (Stream input in inputs)
            {
                input.Dispose();
            }
        }

        /// <summary>
        /// Opens a file (with the user or owner password if it is encrypted), writes a line on its
        /// first page and adds a page at the end.
        /// </summary>
        public static PdfFixedDocument Open(Stream input, string password)
        {
            PdfFixedDocument document = new PdfFixedDocument(input, password);
            PdfBrush black = new PdfBrush(PdfRgbColor.Black);
            document.Pages[0].Graphics.DrawString("Opened and changed by Mivoza.Pdf", new PdfStandardFont(PdfStandardFontFace.Helvetica, 12), black, 50, 20);
            PdfPage page = document.Pages.Add();
            page.Graphics.DrawString("Page added by Mivoza.Pdf", new PdfStandardFont(PdfStandardFontFace.Helvetica, 12), black, 50, 50);
            return document;
        }

        /// <summary>
        /// The security handler of an encryption name: rc4-40, rc4-128, aes-128 or aes-256.
        /// </summary>
        public static PdfStandardSecurityHandler Security(string encryption, string userPassword, string ownerPassword)
        {
            PdfStandardSecurityHandler handler;
            if (encryption.StartsWith("aes"))
            {
                handler = new PdfAesSecurityHandler();
            }
            else
            {
                handler = new PdfRc4SecurityHandler();
            }
            handler.KeySize = int.Parse(encryption.Substring(encryption.IndexOf('-') + 1));
            handler.UserPassword = userPassword;
            handler.OwnerPassword = ownerPassword;
            return handler;
        }

        public static void Merge(Stream output, Stream[] inputs)
        {
            PdfMerger.MergeFiles(output, inputs);
        }

        public static PdfFixedDocument Append(Stream[] inputs)
        {
            PdfFixedDocument document = new PdfFixedDocument(inputs[0]);
            for (int i = 1; i < inputs.Length; i++)
            {
                document.AppendFile(inputs[i]);
            }
            return document;
        }

        public static string Text(PdfFixedDocument document)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < document.Pages.Count; i++)
            {
                text.AppendLine("Page " + (i + 1) + ":");
                text.AppendLine(new PdfContentExtractor(document.Pages[i]).ExtractText());
            }
            return text.ToString();
        }

        /// <summary>
        /// The words of each page with their corners, and the places where the word stands.
        /// </summary>
        public static string Search(PdfFixedDocument document, string word)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < document.Pages.Count; i++)
            {
                PdfContentExtractor extractor = new PdfContentExtractor(document.Pages[i]);
                PdfTextWordCollection words = extractor.ExtractWords();
                for (int w = 0; w < words.Count; w++)
                {
                    PdfPoint corner = words[w].WordCorners[0];
                    text.AppendLine(string.Format("page {0} word {1} at {2:0.#},{3:0.#}", i + 1, words[w].Text, corner.X, corner.Y));
                }
                PdfTextSearchResultCollection results = extractor.SearchText(word);
                for (int r = 0; r < results.Count; r++)
                {
                    text.AppendLine(string.Format("page {0} found {1}", i + 1, results[r].Text));
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Writes the images of each page as PNG files into the folder; returns their number.
        /// </summary>
        public static int Images(PdfFixedDocument document, string folder)
        {
            int count = 0;
            for (int i = 0; i < document.Pages.Count; i++)
            {
                PdfVisualImageCollection images = new PdfContentExtractor(document.Pages[i]).ExtractImages(true);
                for (int k = 0; k < images.Count; k++)
                {
                    using (FileStream stream = File.Create(Path.Combine(folder, string.Format("page{0}-image{1}.png", i + 1, k + 1))))
                    {
                        images[k].Save(stream, PdfVisualImageSaveFormat.Png);
                    }
                    count++;
                }
            }
            return count;
        }

        public static PdfFixedDocument Redact(PdfFixedDocument document, double left, double top, double width, double height)
        {
            PdfContentRedactor redactor = new PdfContentRedactor(document.Pages[0]);
            redactor.RedactArea(new PdfVisualRectangle(left, top, width, height), PdfRgbColor.Black);
            return document;
        }

        /// <summary>
        /// Applies a transform to every page: gray, cmyk, rgb (the colours of the page) or
        /// images-gray (its images).
        /// </summary>
        public static PdfFixedDocument Transform(PdfFixedDocument document, string kind)
        {
            for (int i = 0; i < document.Pages.Count; i++)
            {
                PdfPageTransform transform = kind == "cmyk" ? new PdfConvertToCmykTransform()
                    : kind == "rgb" ? new PdfConvertToRgbTransform()
                    : kind == "images-gray" ? new PdfConvertImagesToGrayTransform()
                    : (PdfPageTransform)new PdfConvertToGrayTransform();
                new PdfPageTransformer(document.Pages[i]).ApplyTransform(transform);
            }
            return document;
        }

        public static PdfFixedDocument Bates(PdfFixedDocument document, string prefix)
        {
            PdfBatesNumberProvider provider = new PdfBatesNumberProvider();
            provider.Prefix = prefix;
            provider.StartNumber = 1;
            provider.NumberOfDigits = 6;
            PdfBatesNumberAppearance appearance = new PdfBatesNumberAppearance();
            appearance.Font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            appearance.Brush = new PdfBrush(PdfRgbColor.Black);
            appearance.Location = new PdfPoint(20, 20);
            PdfBatesNumber.WriteBatesNumber(document, provider, appearance);
            return document;
        }
    }
}
