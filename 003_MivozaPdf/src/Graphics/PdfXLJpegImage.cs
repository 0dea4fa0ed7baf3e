/*
 * Wraps a JPEG stream as a DCT-encoded PDF image without re-encoding it. Initialize hands the
 * stream to an EmulatorTable, which becomes the image dictionary. It then reads the JPEG header to
 * fill in size, orientation, decode array and color space from the component count, and finally
 * rewinds the stream. DoSetup is subscribed to the table's cancelCount event and receives a
 * stream, a helper and a size.
 */
namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents JPEG image used in PDF documents.
    /// </summary>
    public class PdfXLJpegImage : PdfImage
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of PdfXLJpegImage class.
        /// </summary>
        /// <param name="stream">The <see cref="System.IO.Stream">Stream</see> which contains image data.</param>
        public PdfXLJpegImage(System.IO.Stream stream) : this(stream, false)
        {
        }

        /// <summary>
        /// Creates a new instance of PdfXLJpegImage class.
        /// </summary>
        /// <param name="stream">The <see cref="System.IO.Stream">Stream</see> which contains image data.</param>
        /// <param name="disposeStream"><c>true</c> to dispose stream when document is disposed; otherwise, <c>false</c>.</param>
        public PdfXLJpegImage(System.IO.Stream stream, bool disposeStream)
        {
            if (stream == null)
                throw new System.ArgumentNullException("stream");
            Initialize(stream, disposeStream);
        }
        #endregion

        #region Methods
        private void Initialize(System.IO.Stream stream, bool disposeStream)
        {
            // The header reader advances the stream, so the starting position is saved here and
            // restored after the header is read, leaving the stream where it was found.
            long position = stream.Position;
            Mivoza.Pdf.Pcl.EmulatorTable macroLib = new Mivoza.Pdf.Pcl.EmulatorTable(stream, disposeStream);
            macroLib.cancelCount += DoSetup;
            this.FormatClient = macroLib;

            this.FormatClient[Core.PdfNames.Subtype] = Core.PdfNames.Image;
            this.FormatClient[Core.PdfNames.Filter] = Core.PdfNames.DCTDecode;

            Mivoza.Pdf.Pcl.JpegHeaderReader pclImage = new Mivoza.Pdf.Pcl.JpegHeaderReader(stream);
            pclImage.DeployGroup();
            stream.Position = position;

            int min = 0;
            int max = 1;
            // A four-component JPEG with ToggleForm set gets an inverted decode range. For
            // example, UpdateSymbol 4 gives Decode [1 0 1 0 1 0 1 0] instead of [0 1 0 1 0 1 0 1].
            if (pclImage.ToggleForm && pclImage.UpdateSymbol == 4)
            {
                min = 1;
                max = 0;
            }

            Core.Cos.PdfCosArray decode = new Core.Cos.PdfCosArray();
            // Adds one min/max pair per component, so a single-component image gets a two-entry
            // array.
            for (int i = 0; i < pclImage.UpdateSymbol; i++)
            {
                decode.Add(new Core.Cos.PdfCosNumber(min));
                decode.Add(new Core.Cos.PdfCosNumber(max));
            }
            this.FormatClient[Core.PdfNames.Decode] = decode;

            // Width and Height are assigned through the property setters, so a zero or negative
            // dimension from the header throws ArgumentOutOfRangeException.
            Orientation = (PdfImageOrientation)pclImage.ShowActivator;
            Width = pclImage.DisposeBuilder;
            Height = pclImage.RebuildToolbar;

            this.FormatClient[Core.PdfNames.BitsPerComponent] = new Core.Cos.PdfCosNumber(8);
            switch (pclImage.UpdateSymbol)
            {
                case 1:
                    this.ColorSpace = new PdfGrayColorSpace();
                    break;
                // Two components match none of the color spaces, so ColorSpace is left unset;
                // counts outside 1 to 4 likewise set none.
                case 2:
                    break;
                case 3:
                    this.ColorSpace = new PdfRgbColorSpace();
                    break;
                case 4:
                    this.ColorSpace = new PdfCmykColorSpace();
                    break;
            }
        }

        private void DoSetup(System.IO.Stream stream, Mivoza.Pdf.Pcl.DockingPaneHelper create, long size)
        {
            create.SecurityHandler.ChangeToolbox(stream, create.InputStream, (int)size, 0);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets image width in pixels.
        /// </summary>
        public override int Width
        {
            get { return FormatClient.RegisterMemory("/Width", 0); }
            set
            {
                // Rejects zero and negative values before writing; the getter falls back to 0 when
                // /Width is absent.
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
        #endregion
    }
}
