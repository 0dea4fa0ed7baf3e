using System;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents Raw image used in PDF documents.
    /// </summary>
    public class PdfRawImage : PdfImage
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of PdfRawImage class.
        /// </summary>
        /// <param name="stream">The <see cref="System.IO.Stream">Stream</see> which contains image data.</param>
        public PdfRawImage(System.IO.Stream stream) : this(stream, true) { }

        /// <summary>
        /// Creates a new instance of PdfRawImage class.
        /// </summary>
        /// <param name="stream">The <see cref="System.IO.Stream">Stream</see> which contains image data.</param>
        /// <param name="compress"><c>true</c> to compress image data with Flate encoding; otherwise, <c>false</c>.</param>
        public PdfRawImage(System.IO.Stream stream, bool compress)
        {
            Initialize(stream, compress);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Width, Height and the color space are not set here; callers set them before the image is
        /// used.
        /// </summary>
        private void Initialize(System.IO.Stream stream, bool compress)
        {
            PdfBlockStream image = null;

            // With compression the data is re-encoded and the Flate filter name is recorded so
            // readers decode it.
            if (compress)
            {
                image = Mivoza.Pdf.Pcl.SymbolInvoker.CopyMenuItem(stream);
                // The filter entry must describe the stored bytes; the uncompressed branch adds no
                // filter.
                FormatClient[PdfNames.Filter] = PdfNames.FlateDecode;
            }
            else
                image = new PdfBlockStream(stream);

            // The stream becomes the image content in either case.
            this.FormatClient.InternalStream = image;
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
