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
    ///   text OUT.pdf FONT.ttf           TrueType (WinAnsi and Unicode) and laid-out text
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Mivoza.Pdf.Example images|drawing OUTPUT.pdf [INPUT...]");
                return 2;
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
                case "text":
                    document = ContentJobs.Text(args[2]);
                    break;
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
        /// A letter page with text in the Standard-14 fonts, lines, rectangles, an ellipse and a
        /// Bezier path.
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

            return document;
        }
    }
}
