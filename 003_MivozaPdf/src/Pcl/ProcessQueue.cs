/*
 * Applies a uniform opacity to an image XObject through its /SMask soft mask. When the image has
 * no mask, a new 8-bit DeviceGray mask is filled with the alpha; otherwise the existing mask's
 * decoded bytes are rewritten. Both paths store the data through SymbolInvoker.CopyMenuItem and
 * refresh /Length.
 */
using System.Linq;

namespace Mivoza.Pdf.Pcl
{
    internal class ProcessQueue
    {
        /// <summary>
        /// Sets the soft mask of an image to a single alpha value.
        /// </summary>
        /// <param name="image">The image stream.</param>
        /// <param name="value">The alpha value, from 0 to 1.</param>
        internal static void DeleteDrive(Mivoza.Pdf.Core.Cos.PdfCosStream image, double value)
        {
            // Width and Height default to 0, which produces an empty new mask.
            int width = image.RegisterMemory("/Width", 0);
            int height = image.RegisterMemory("/Height", 0);

            Mivoza.Pdf.Core.Cos.PdfCosStream smask = image[Core.PdfNames.SMask] as Mivoza.Pdf.Core.Cos.PdfCosStream;

            if (smask == null)
            {  
                Mivoza.Pdf.Core.PdfBlockStream stream = new Mivoza.Pdf.Core.PdfBlockStream();

                for (int i = 0; i < width * height; i++)
                {
                    // Alpha is rounded to the nearest byte: a value of 0.5 gives 127.5 + 0.5 =
                    // 128, and a value of 1 gives 255.
                    stream.WriteByte((byte)(255 * value + .5));
                }

                smask = new Mivoza.Pdf.Core.Cos.PdfCosStream();

                smask[Core.PdfNames.Width] = new Core.Cos.PdfCosNumber(width);
                smask[Core.PdfNames.Height] = new Core.Cos.PdfCosNumber(height);
                smask[Core.PdfNames.BitsPerComponent] = new Core.Cos.PdfCosNumber(8);
                smask[Core.PdfNames.Filter] = Core.PdfNames.FlateDecode;
                smask[Core.PdfNames.Subtype] = Core.PdfNames.Image;
                smask[Core.PdfNames.ColorSpace] = Core.PdfNames.DeviceGray;

                smask.InternalStream = SymbolInvoker.CopyMenuItem(stream);

                smask[Core.PdfNames.Length] = new Core.Cos.PdfCosNumber(smask.Stream.Length);

                image[Core.PdfNames.SMask] = smask;
            }
            else
            {
                Mivoza.Pdf.Core.PdfStream stream = smask.DecodedStream;

                byte alpha = (byte)(255 * value + .5);

                for (int i = 0; i < stream.Length; i++)
                {
                    // Zero bytes are skipped with ReadByte so fully transparent pixels stay
                    // transparent. Every other byte is overwritten with the new alpha, and the
                    // write advances the position.
                    if (stream.Peek() != 0)
                    {
                        stream.WriteByte(alpha);
                    }
                    else
                    {
                        stream.ReadByte();
                    }
                }

                smask.InternalStream = SymbolInvoker.CopyMenuItem(stream);

                smask[Core.PdfNames.Length] = new Core.Cos.PdfCosNumber(smask.Stream.Length);
            }
        }
    }
}
