using System;
using System.IO;

using Mivoza.Pdf;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Example
{
    /// <summary>
    /// Runs the library's jobs on the files given on the command line and writes the PDFs.
    /// Usage: Mivoza.Pdf.Example JOB OUTPUT.pdf [INPUT...]
    ///   images OUT.pdf A.jpg B.jpg ...  one page per JPEG image, the image filling the page
    ///   drawing OUT.pdf                 a page with Standard-14 text and vector graphics
    ///   fonts OUT.pdf FONT.ttf          TrueType (WinAnsi and Unicode) and laid-out text
    ///   pictures OUT.pdf A.png B.gif C.tif D.svg ...  one page per picture (TIFF: per frame)
    ///   masks OUT.pdf A.png 1BIT.png GREY.png  A.png with colour, stencil and soft masks, an alternate
    ///   barcodes OUT.pdf LIST.txt       one 1D barcode per line "TYPE DATA" (TYPE: Code128, Ean13...)
    ///   annotations OUT.pdf FILE        links, notes, markup, attachment (FILE), outline, labels
    ///   form OUT.pdf DATA.xfdf [flatten] form fields filled from DATA, read back, optionally flattened
    ///   flow OUT.pdf IMAGE.jpg          flow document: headings, text, tables, headers/footers, contents
    ///   attachments OUT.pdf FILE...     a document with the files attached
    ///   portfolio OUT.pdf FILE...       a portfolio (collection) of the files, the rest in a folder
    ///   pdfa OUT.pdf FONT.ttf PROFILE.icc IMAGE.jpg  a PDF/A-3b document (output intent, XMP)
    ///   structure OUT.pdf               a tagged document (structure tree) with layers
    ///   signatures OUT.pdf IN.pdf CERT.der  prints the signatures of IN, adds CERT to its security store
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Mivoza.Pdf.Example JOB OUTPUT.pdf [INPUT...]; JOB: images, drawing, fonts, pictures, masks, barcodes, annotations, form, flow, structure, signatures, attachments, portfolio, pdfa, open, encrypt, merge, append, compress, text, search, extract-images, redact, transform, bates");
                return 2;
            }

            // Jobs on existing files: open, encrypt, merge, append, compress, text, search,
            // extract-images, redact, transform, bates (EditJobs.cs).
            if (EditJobs.Handles(args[0]))
            {
                return EditJobs.Run(args);
            }

            PdfFixedDocument document;
            switch (args[0])
            {
                case "images":
                    document = Jobs.ImagePages(args, 2);
                    break;
                case "drawing":
                    document = Jobs.Drawing();
                    break;
                case "fonts":
                    document = ContentJobs.Text(args[2]);
                    break;
                case "pictures":
                    document = ContentJobs.Pictures(args, 2);
                    break;
                case "masks":
                    document = ContentJobs.Masks(args[2], args[3], args[4]);
                    break;
                case "barcodes":
                    document = ContentJobs.Barcodes(args[2]);
                    break;
                case "annotations":
                    document = ContentJobs.Annotations(args[2]);
                    break;
                case "form":
                    document = ContentJobs.Form(args[2], args.Length > 3 && args[3] == "flatten");
                    break;
                case "flow":
                    document = ContentJobs.Flow(args[2]);
                    break;
                case "structure":
                    document = ContentJobs.Structure();
                    break;
                case "signatures":
                    document = ContentJobs.Signatures(args[2], args[3]);
                    break;
                case "attachments":
                    document = ContentJobs.Attachments(args, 2);
                    break;
                case "portfolio":
                    using (FileStream output = File.Create(args[1]))
                    {
                        ContentJobs.Portfolio(args, 2).Save(output);
                    }
                    Console.WriteLine(args[1] + ": portfolio");
                    return 0;
                case "pdfa":
                    ContentJobs.PdfA(args[1], args[2], args[3], args[4]);
                    Console.WriteLine(args[1] + ": PDF/A-3b");
                    return 0;
                default:
                    Console.Error.WriteLine("unknown job: " + args[0]);
                    return 2;
            }

            using (FileStream output = File.Create(args[1]))
            {
                document.Save(output);
            }

            Console.WriteLine(args[1] + ": " + document.Pages.Count + " page(s)");
            return 0;
        }
    }

    /// <summary>
    /// The jobs, each building a document.
    /// </summary>
    public static class Jobs
    {
        /// <summary>
        /// One page per JPEG file, the page sized to the image and the image drawn over it, as the
        /// app's document upload does.
        /// </summary>
        public static PdfFixedDocument ImagePages(string[] files, int first)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            for (int i = first; i < files.Length; i++)
            {
                using (FileStream input = File.OpenRead(files[i]))
                {
                    PdfJpegImage image = new PdfJpegImage(input);
                    PdfPage page = document.Pages.Add();
                    page.Width = image.Width;
                    page.Height = image.Height;
                    page.Graphics.DrawImage(image, 0, 0, page.Width, page.Height);
                }
            }
            return document;
        }

        /// <summary>
        /// A letter page with text in the Standard-14 fonts, lines, rectangles, an ellipse, a
        /// Bezier path and an axial shading.
        /// </summary>
        public static PdfFixedDocument Drawing()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();

            PdfBrush black = new PdfBrush(PdfRgbColor.Black);
            page.Graphics.DrawString("Mivoza.Pdf", new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 24), black, 50, 50);
            page.Graphics.DrawString("Helvetica, Times and Courier", new PdfStandardFont(PdfStandardFontFace.TimesRoman, 14), black, 50, 90);
            page.Graphics.DrawString("Courier 12 pt", new PdfStandardFont(PdfStandardFontFace.Courier, 12), black, 50, 115);

            PdfPen red = new PdfPen(PdfRgbColor.Red, 2);
            PdfBrush blue = new PdfBrush(PdfRgbColor.LightBlue);
            page.Graphics.DrawLine(red, 50, 150, 550, 150);
            page.Graphics.DrawRectangle(red, blue, 50, 180, 200, 100);
            page.Graphics.DrawEllipse(new PdfPen(PdfRgbColor.DarkGreen, 3), 300, 180, 200, 100);

            PdfPath path = new PdfPath();
            path.StartSubpath(50, 400);
            path.AddBezierTo(150, 300, 250, 500, 350, 400);
            path.AddLineTo(350, 450);
            path.CloseSubpath();
            page.Graphics.DrawPath(new PdfPen(PdfRgbColor.Black, 1), new PdfBrush(PdfRgbColor.Orange), path);

            // An axial shading from blue to yellow, clipped to a rectangle.
            PdfAxialShading shading = new PdfAxialShading();
            shading.StartColor = new PdfRgbColor(0, 0, 255);
            shading.EndColor = new PdfRgbColor(255, 255, 0);
            shading.StartPoint = new PdfPoint(50, 500);
            shading.EndPoint = new PdfPoint(550, 500);
            PdfPath clip = new PdfPath();
            clip.AddRectangle(50, 480, 500, 80);
            page.Graphics.SaveGraphicsState();
            page.Graphics.SetClip(clip);
            page.Graphics.DrawShading(shading);
            page.Graphics.RestoreGraphicsState();

            return document;
        }
    }
}
