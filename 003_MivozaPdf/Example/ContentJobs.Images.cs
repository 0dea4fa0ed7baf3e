using System;
using System.IO;

using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Svg;

namespace Mivoza.Pdf.Example
{
    public static partial class ContentJobs
    {
        /// <summary>
        /// One page per PNG, GIF, TIFF (every frame) or SVG file, the picture drawn in the middle
        /// of a letter page over a grey band, so transparency shows.
        /// </summary>
        public static PdfFixedDocument Pictures(string[] files, int first)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            for (int i = first; i < files.Length; i++)
            {
                using (FileStream input = File.OpenRead(files[i]))
                {
                    string extension = Path.GetExtension(files[i]).ToLowerInvariant();
                    if (extension == ".svg")
                    {
                        PdfSvgDrawing drawing = new PdfSvgDrawing(input);
                        // Rendering sizes the drawing from the root <svg> element.
                        drawing.RenderSvgDrawing();
                        PdfPage page = document.Pages.Add();
                        page.Graphics.DrawFormXObject(drawing, 50, 50, 400, 400 * drawing.Height / drawing.Width);
                        continue;
                    }

                    PdfImage image;
                    if (extension == ".png")
                    {
                        image = new PdfPngImage(input);
                    }
                    else if (extension == ".gif")
                    {
                        image = new PdfGifImage(input);
                    }
                    else
                    {
                        PdfTiffImage tiff = new PdfTiffImage(input);
                        for (int frame = 0; frame < tiff.FrameCount; frame++)
                        {
                            tiff.ActiveFrame = frame;
                            DrawPicture(document, tiff);
                        }
                        continue;
                    }
                    DrawPicture(document, image);
                }
            }
            return document;
        }

        /// <summary>
        /// A page with the first PNG drawn four times over a grey band: with its yellow made
        /// transparent by a colour mask, through a stencil mask made from the 1-bit PNG, through a
        /// soft mask made from the 8-bit grey PNG, and with the grey PNG as its alternate for
        /// printing.
        /// </summary>
        public static PdfFixedDocument Masks(string imageFile, string stencilFile, string maskFile)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            page.Graphics.DrawRectangle(new PdfBrush(PdfRgbColor.LightGray), 0, 100, page.Width, 100);

            PdfPngImage colorMasked = new PdfPngImage(File.OpenRead(imageFile));
            colorMasked.Mask = new PdfColorMask(new PdfRgbColor(250, 250, 0), new PdfRgbColor(255, 255, 10));
            page.Graphics.DrawImage(colorMasked, 20, 50, 130, 100);

            PdfPngImage stencilled = new PdfPngImage(File.OpenRead(imageFile));
            stencilled.Mask = new PdfStencilMask(new PdfPngImage(File.OpenRead(stencilFile)));
            page.Graphics.DrawImage(stencilled, 160, 50, 130, 100);

            PdfPngImage softMasked = new PdfPngImage(File.OpenRead(imageFile));
            softMasked.Mask = new PdfSoftMask(new PdfPngImage(File.OpenRead(maskFile)));
            page.Graphics.DrawImage(softMasked, 300, 50, 130, 100);

            PdfPngImage withAlternate = new PdfPngImage(File.OpenRead(imageFile));
            PdfAlternateImage alternate = new PdfAlternateImage(new PdfPngImage(File.OpenRead(maskFile)));
            alternate.DefaultForPrinting = true;
            withAlternate.AlternateImages = new PdfAlternateImageCollection();
            withAlternate.AlternateImages.Add(alternate);
            page.Graphics.DrawImage(withAlternate, 440, 50, 130, 100);
            return document;
        }

        private static void DrawPicture(PdfFixedDocument document, PdfImage image)
        {
            PdfPage page = document.Pages.Add();
            page.Graphics.DrawRectangle(new PdfBrush(PdfRgbColor.LightGray), 0, 100, page.Width, 100);
            double width = 400;
            double height = width * image.Height / image.Width;
            page.Graphics.DrawImage(image, 100, 50, width, height);
        }
    }
}
