namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents TIFF image used in PDF documents.
    /// </summary>
    public class PdfXLTiffImage : PdfImage
    {
        #region Fields
        private Mivoza.Pdf.Pcl.ActivityScope driveCatalog;
        private int selectedCatalog;
        private int tifImages;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of PdfXLTiffImage class.
        /// </summary>
        /// <param name="stream">The <see cref="System.IO.Stream">Stream</see> which contains image data.</param>
        public PdfXLTiffImage(System.IO.Stream stream) : this(stream, 0) { }

        /// <summary>
        /// Creates a new instance of PdfXLTiffImage class.
        /// </summary>
        /// <param name="stream">The <see cref="System.IO.Stream">Stream</see> which contains image data.</param>
        /// <param name="disposeStream"><c>true</c> to dispose stream when document is disposed; otherwise, <c>false</c>.</param>
        public PdfXLTiffImage(System.IO.Stream stream, bool disposeStream) : this(stream, 0, disposeStream) { }

        /// <summary>
        /// Creates a new instance of PdfXLTiffImage class.
        /// </summary>
        /// <param name="stream">The <see cref="System.IO.Stream">Stream</see> which contains image data.</param>
        /// <param name="frameIndex">Zero based index of TIFF image frame.</param>
        public PdfXLTiffImage(System.IO.Stream stream, int frameIndex) : this(stream, frameIndex, false) { }

        /// <summary>
        /// Creates a new instance of PdfXLTiffImage class.
        /// </summary>
        /// <param name="stream">The <see cref="System.IO.Stream">Stream</see> which contains image data.</param>
        /// <param name="frameIndex">Zero based index of TIFF image frame.</param>
        /// <param name="disposeStream"><c>true</c> to dispose stream when document is disposed; otherwise, <c>false</c>.</param>
        public PdfXLTiffImage(System.IO.Stream stream, int frameIndex, bool disposeStream)
        {
            Initialize(stream, frameIndex, disposeStream);
        }
        #endregion

        #region Methods
        private void Initialize(System.IO.Stream stream, int frameIndex, bool disposeStream)
        {
            // All frames are parsed up front so FrameCount and frame selection can work from the
            // catalog.
            this.driveCatalog = new Mivoza.Pdf.Pcl.ActivityScope();
            this.driveCatalog.DisconnectServer(stream, 0, false, true);
            // The frame count is captured once after parsing and is not refreshed later.
            this.tifImages = this.driveCatalog.AddToolbar.Count;
            // The frame index is clamped inside SetActiveFrame, so an out-of-range index selects
            // the nearest valid frame.
            SetActiveFrame(frameIndex, disposeStream);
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
            // Reads the resolution of the frame chosen at construction; selectedCatalog is set
            // only by SetActiveFrame.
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

        #region Methods
        /// <summary>
        /// Clamps the index into range; the upper clamp comes first, so with no frames the index
        /// ends up at 0.
        /// </summary>
        private void SetActiveFrame(int value, bool disposeStream)
        {
            if (value > this.driveCatalog.AddToolbar.Count - 1)
                value = this.driveCatalog.AddToolbar.Count - 1;

            if (value < 0)
                value = 0;

            this.selectedCatalog = value;

            Mivoza.Pdf.Pcl.DriveInfo tf = this.driveCatalog.AddToolbar[value];

            // Frames whose compression tag names one of the three listed modes are refused before
            // any image dictionary is built.
            if (tf.SplitMenu.ContainsKey(Mivoza.Pdf.Pcl.ReferenceToken.dataList))
            {
                Mivoza.Pdf.Pcl.DeploymentScope e = tf.SplitMenu[Mivoza.Pdf.Pcl.ReferenceToken.dataList];

                Mivoza.Pdf.Pcl.ViewSettings id = (Mivoza.Pdf.Pcl.ViewSettings)e.CopyMenuItem;

                if (id == Mivoza.Pdf.Pcl.ViewSettings.dataList ||
                    id == Mivoza.Pdf.Pcl.ViewSettings.cancelInstance ||
                    id == Mivoza.Pdf.Pcl.ViewSettings.outputHeader)
                {
                    throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException("Unsupported compression mode in TIFF image.");
                }
            }

            int width = tf.DeployFile;
            int height = tf.IncreaseClient;

            // A zero width or height makes the product zero and is rejected before the dictionary
            // is built.
            if (width * height == 0)
                throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException("Invalid TIFF image, width or height is zero.");

            // The dictionary for this frame replaces FormatClient, and the dispose flag passes to
            // it.
            this.FormatClient = tf.AllocateDeployment(disposeStream);

            // The color space is derived from the frame's own dictionary, so it matches the
            // selected frame.
            this.colorSpace = PdfColorSpace.CreateFromCosColorSpace(FormatClient[Core.PdfNames.ColorSpace]);
        }
        #endregion
    }
}
