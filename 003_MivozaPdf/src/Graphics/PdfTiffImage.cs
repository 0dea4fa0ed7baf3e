namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents TIFF image used in PDF documents.
    /// </summary>
    public class PdfTiffImage : PdfImage
    {
        #region Fields
        private Mivoza.Pdf.Pcl.ActivityScope driveCatalog;
        private int tifImages;
        private int selectedCatalog;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of PdfTiffImage class.
        /// </summary>
        /// <param name="stream">The <see cref="System.IO.Stream">Stream</see> which contains image data.</param>
        public PdfTiffImage(System.IO.Stream stream) : this(stream, 0) { }

        /// <summary>
        /// Creates a new instance of PdfTiffImage class.
        /// </summary>
        /// <param name="stream">The <see cref="System.IO.Stream">Stream</see> which contains image data.</param>
        /// <param name="frameIndex">Zero based index of TIFF image frame.</param>
        public PdfTiffImage(System.IO.Stream stream, int frameIndex)
        {
            Initialize(stream, frameIndex);
        }
        #endregion

        #region Methods
        private void Initialize(System.IO.Stream stream, int frameIndex)
        {
            this.driveCatalog = new Mivoza.Pdf.Pcl.ActivityScope();
            // All frames are parsed once here; later ActiveFrame changes only pick a different
            // frame.
            this.driveCatalog.DisconnectServer(stream);
            this.tifImages = this.driveCatalog.AddToolbar.Count;
            // -1 never equals a clamped index, so the ActiveFrame assignment below always loads a
            // frame, even for index 0.
            this.selectedCatalog = -1;
            this.ActiveFrame = frameIndex;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets frame count in current TIFF image.
        /// </summary>
        public int FrameCount
        {
            get { return this.tifImages; }
        }

        /// <summary>
        /// Gets or sets active frame in current TIF image.
        /// </summary>
        public int ActiveFrame
        {
            get { return this.selectedCatalog; }
            set
            {
                // Setting the current index again does nothing and keeps the existing dictionary.
                if (value != this.selectedCatalog)
                {
                    this.selectedCatalog = value;

                    // Out-of-range values are clamped, so reading ActiveFrame back may differ from
                    // the value assigned.
                    if (this.selectedCatalog > this.driveCatalog.AddToolbar.Count - 1)
                        this.selectedCatalog = this.driveCatalog.AddToolbar.Count - 1;

                    if (this.selectedCatalog < 0)
                        this.selectedCatalog = 0;

                    Mivoza.Pdf.Pcl.DriveInfo tf = this.driveCatalog.AddToolbar[this.selectedCatalog];

                    if (tf.SplitMenu.ContainsKey(Mivoza.Pdf.Pcl.ReferenceToken.dataList))
                    {
                        Mivoza.Pdf.Pcl.DeploymentScope e = tf.SplitMenu[Mivoza.Pdf.Pcl.ReferenceToken.dataList];

                        Mivoza.Pdf.Pcl.ViewSettings id = (Mivoza.Pdf.Pcl.ViewSettings)e.CopyMenuItem;

                        // Frames using one of these compression modes are refused, and the
                        // previous dictionary is not restored.
                        if (id == Mivoza.Pdf.Pcl.ViewSettings.dataList ||
                            id == Mivoza.Pdf.Pcl.ViewSettings.cancelInstance ||
                            id == Mivoza.Pdf.Pcl.ViewSettings.outputHeader)
                        {
                            throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException("Unsupported compression mode in TIFF image.");
                        }
                    }

                    int width = tf.DeployFile;
                    int height = tf.IncreaseClient;

                    if (width * height == 0)
                        throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException("Invalid TIFF image, width or height is zero.");

                    // Each frame switch builds a fresh dictionary, and the stream is never passed
                    // as owned.
                    this.FormatClient = tf.AllocateDeployment(false);

                    this.colorSpace = PdfColorSpace.CreateFromCosColorSpace(FormatClient[Core.PdfNames.ColorSpace]);
                }
            }
        }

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

        /// <summary>
        /// Gets source image horizontal resolution in dots per inch (DPI).
        /// </summary>
        public double SourceXResolution
        {
            // Uses the currently active frame, so the value follows ActiveFrame changes.
            get { return this.driveCatalog.AddToolbar[this.selectedCatalog].ConnectRegistry; }
        }

        /// <summary>
        /// Gets source image vertical resolution in dots per inch (DPI).
        /// </summary>
        public double SourceYResolution
        {
            get { return this.driveCatalog.AddToolbar[this.selectedCatalog].CleanEditor; }
        }
        #endregion
    }
}
