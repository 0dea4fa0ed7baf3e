namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// The defaults of a flow document.
    /// </summary>
    public class PdfFlowDocumentDefaults
    {
        /// <summary>
        /// Initializes new defaults: Letter pages, no tagging.
        /// </summary>
        public PdfFlowDocumentDefaults()
        {
            PageDefaults = new PdfFlowPageDefaults();
        }

        /// <summary>
        /// Gets or sets the defaults of the pages.
        /// </summary>
        public PdfFlowPageDefaults PageDefaults { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the content is tagged (structure elements, artifacts).
        /// </summary>
        public bool EnableAutomaticTagging { get; set; }
    }

    /// <summary>
    /// The size, rotation and margins of the pages of a flow document.
    /// </summary>
    public class PdfFlowPageDefaults
    {
        /// <summary>
        /// Initializes new page defaults: a 612 x 792 page (Letter) with 36 point margins.
        /// </summary>
        public PdfFlowPageDefaults()
        {
            Width = 612;
            Height = 792;
            Margins = new PdfFlowContentMargins(36);
        }

        /// <summary>
        /// Initializes new page defaults as a copy of others.
        /// </summary>
        public PdfFlowPageDefaults(PdfFlowPageDefaults source)
        {
            Width = source.Width;
            Height = source.Height;
            Rotation = source.Rotation;
            Margins = new PdfFlowContentMargins(source.Margins);
        }

        public double Width { get; set; }

        public double Height { get; set; }

        public int Rotation { get; set; }

        public PdfFlowContentMargins Margins { get; set; }
    }
}
