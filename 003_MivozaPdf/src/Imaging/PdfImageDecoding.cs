using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Imaging
{
    /// <summary>
    /// Integer colour arithmetic on 0..255 values.
    /// </summary>
    internal static class PdfColorMath
    {
        /// <summary>
        /// a * b / 255, rounded.
        /// </summary>
        internal static int Multiply(int a, int b)
        {
            int t = a * b + 128;
            return (t + (t >> 8)) >> 8;
        }
    }

    /// <summary>
    /// Decodes the filters of an image stream.
    /// </summary>
    internal static class PdfFilterDecoder
    {
        internal static void DecodeStream(PdfStream stream, PdfCosArray filters, PdfCosArray decodeParameters, bool forceJpegDecoding, bool inline, ref PdfBlockStream result, ref int width, ref int height)
        {
            SymbolInvoker.DeleteDrive(stream, filters, decodeParameters, forceJpegDecoding, inline, ref result, ref width, ref height);
        }
    }

    /// <summary>
    /// DCT (JPEG) image decoder into ARGB pixels for rendering.
    /// </summary>
    internal class PdfJpegDecoder
    {
        private PdfCosStream image;

        internal PdfJpegDecoder(PdfCosStream image)
        {
            this.image = image;
        }

        /// <summary>
        /// Applies the Adobe colour transform to the decoded samples.
        /// </summary>
        internal bool ApplyTransform { get; set; }

        internal void Decode(PdfStream input, PdfArgbStream output, bool argb, bool invert)
        {
            // RGB and CMYK frames both come out as RGB; the Adobe colour transform of CMYK data is
            // the decoder's.
            JpegHeaderReader reader = new JpegHeaderReader(input);
            reader.ClonePciture(false, image.RegisterMemory(PdfNames.Height, -1));
            reader.Decode(output, BitMiracle.LibJpeg.Classic.J_COLOR_SPACE.JCS_RGB, invert, argb);
            output.Position = 0;
        }
    }
}
