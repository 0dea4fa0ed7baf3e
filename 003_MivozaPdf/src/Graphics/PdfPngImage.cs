using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents PNG image used in PDF documents.
    /// </summary>
    public class PdfPngImage : PdfImage
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of PdfPngImage class.
        /// </summary>
        /// <param name="stream">The <see cref="System.IO.Stream">Stream</see> which contains image data.</param>
        public PdfPngImage(System.IO.Stream stream)
        {
            Initialize(stream);
        }
        #endregion

        #region Methods
        private void Initialize(System.IO.Stream stream)
        {
            // The reader parses the whole PNG stream and then yields a ready image dictionary.
            PngImageDecoder reader = new PngImageDecoder();
            reader.Decode(stream);

            // Width, Height and ColorSpace are all read from the dictionary the reader produced.
            this.FormatClient = reader.BuildImage();

            // The color space comes from the dictionary entry rather than being set separately.
            this.colorSpace = PdfColorSpace.CreateFromCosColorSpace(FormatClient[Core.PdfNames.ColorSpace]);
        }
        #endregion

        /// <summary>
        /// Gets or sets image width in pixels.
        /// </summary>
        public override int Width
        {
            get { return FormatClient.RegisterMemory("/Width", 0); }
            set
            {
                if (value <= 0)
                    throw new System.ArgumentOutOfRangeException("Width", "Width cannot be less than or equal to zero.");
                FormatClient[Core.PdfNames.Width] = new Core.Cos.PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets image height in pixels.
        /// </summary>
        public override int Height
        {
            get { return FormatClient.RegisterMemory("/Height", 0); }
            set
            {
                if (value <= 0)
                    throw new System.ArgumentOutOfRangeException("Height", "Height cannot be less than or equal to zero.");
                FormatClient[Core.PdfNames.Height] = new Core.Cos.PdfCosNumber(value);
            }
        }
    }
}
