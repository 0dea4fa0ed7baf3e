namespace Mivoza.Pdf
{
    /// <summary>
    /// Specifies features enabling and disabling options for PDF document.
    /// </summary>
    public class PdfDocumentFeatures
    {
        /// <summary>
        /// The fields carry no initializers, so any field a constructor leaves unset starts as
        /// false.
        /// </summary>
        bool enablePages;
        bool enablePageGraphics;
        bool enablePageAnnotations;
        bool enableDocumentOutline;
        bool enableDocumentFormFields;
        bool enableDocumentJavaScriptFragments;
        bool enableDocumentFileAttachments;
        bool enableDocumentNamedDestinations;
        bool openStream;
        bool formatClient;

        /// <summary>
        /// Initialize new instance of PdfDocumentFeatures class with default settings.
        /// </summary>
        public PdfDocumentFeatures()
        {
            // Only pages default to on; every other feature stays at the bool default of false, so
            // a caller must opt in to graphics, annotations, outline, form fields, scripts,
            // attachments and named destinations one by one.
            this.openStream = false;
            this.formatClient = false;
            this.enablePages = true;
        }

        /// <summary>
        /// Sets every switch, including the internal OpenStream and FormatClient, to the one value,
        /// so true turns on everything and false turns off even pages, unlike the public
        /// constructor.
        /// </summary>
        internal PdfDocumentFeatures(bool value)
        {
            this.enableDocumentFileAttachments = value;
            this.enableDocumentFormFields = value;
            this.enableDocumentJavaScriptFragments = value;
            this.enableDocumentNamedDestinations = value;
            this.enableDocumentOutline = value;
            this.formatClient = value;
            this.openStream = value;
            this.enablePageAnnotations = value;
            this.enablePageGraphics = value;
            this.enablePages = value;
        }

        /// <summary>
        /// Get or set value indicating if pages are enabled.
        /// </summary>
        public bool EnablePages
        {
            get
            {
                return this.enablePages;
            }
            set
            {
                this.enablePages = value;
            }
        }

        /// <summary>
        /// Get or set value indication if page graphics is enabled.
        /// </summary>
        public bool EnablePageGraphics
        {
            get
            {
                return this.enablePageGraphics;
            }
            set
            {
                this.enablePageGraphics = value;
            }
        }

        /// <summary>
        /// Get or set value indication if page annotations is enabled.
        /// </summary>
        public bool EnablePageAnnotations
        {
            get
            {
                return this.enablePageAnnotations;
            }
            set
            {
                this.enablePageAnnotations = value;
            }
        }

        /// <summary>
        /// Get or set value indication if outline is enabled.
        /// </summary>
        public bool EnableDocumentOutline
        {
            get
            {
                return this.enableDocumentOutline;
            }
            set
            {
                this.enableDocumentOutline = value;
            }
        }

        /// <summary>
        /// Get or set value indication if form is enabled.
        /// </summary>
        public bool EnableDocumentFormFields
        {
            get
            {
                return this.enableDocumentFormFields;
            }
            set
            {
                this.enableDocumentFormFields = value;
            }
        }

        /// <summary>
        /// Get or set value indication if JavaScript fragments are enabled.
        /// </summary>
        public bool EnableDocumentJavaScriptFragments
        {
            get
            {
                return this.enableDocumentJavaScriptFragments;
            }
            set
            {
                this.enableDocumentJavaScriptFragments = value;
            }
        }

        /// <summary>
        /// Get or set value indication if document level file attachements are enabled.
        /// </summary>
        public bool EnableDocumentFileAttachments
        {
            get
            {
                return this.enableDocumentFileAttachments;
            }
            set
            {
                this.enableDocumentFileAttachments = value;
            }
        }

        /// <summary>
        /// Get or set value indication if document level named destinations are enabled.
        /// </summary>
        public bool EnableDocumentNamedDestinations
        {
            get
            {
                return this.enableDocumentNamedDestinations;
            }
            set
            {
                this.enableDocumentNamedDestinations = value;
            }
        }

        /// <summary>
        /// Internal only, and left out of the public default; it is turned on only through the
        /// internal constructor with true or by setting it here.
        /// </summary>
        internal bool OpenStream
        {
            get
            {
                return this.openStream;
            }
            set
            {
                this.openStream = value;
            }
        }

        /// <summary>
        /// Internal only, like OpenStream; the public constructor sets it to false explicitly,
        /// which matches the field default.
        /// </summary>
        internal bool FormatClient
        {
            get
            {
                return this.formatClient;
            }
            set
            {
                this.formatClient = value;
            }
        }
    }
}
