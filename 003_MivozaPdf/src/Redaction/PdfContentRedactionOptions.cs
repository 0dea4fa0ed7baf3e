namespace Mivoza.Pdf.Redaction
{
    /// <summary>
    /// Represents options for content redaction.
    /// </summary>
    public class PdfContentRedactionOptions
    {
        private bool m_includePartialCharacters;
        private Graphics.PdfColor m_redactionColor;
        private PdfContentRedactType m_contentRedactType;

        /// <summary>
        /// Initializes new instance of PdfContentRedactionOptions class.
        /// </summary>
        public PdfContentRedactionOptions()
        {
            // Partly covered characters are removed unless this is turned off.
            m_includePartialCharacters = true;
            // A null colour means no fill is drawn over redacted areas.
            m_redactionColor = null;
            // Both text and images are affected by default; the value is a flag set, so either
            // kind can be left out.
            m_contentRedactType = PdfContentRedactType.Text | PdfContentRedactType.Image;
        }

        /// <summary>
        /// Gets or sets whether to include characters which are only partially inside redaction rectangle.
        /// </summary>
        public bool IncludePartialCharacters
        {
            get { return m_includePartialCharacters; }
            set { m_includePartialCharacters = value; }
        }

        /// <summary>
        /// Gets or sets redaction color. If null, redaction color is not used.
        /// </summary>
        public Graphics.PdfColor RedactionColor
        {
            get { return m_redactionColor; }
            set { m_redactionColor = value; }
        }

        /// <summary>
        /// Gets or sets content type which should be affected by redaction.
        /// </summary>
        public PdfContentRedactType ContentRedactType
        {
            get { return m_contentRedactType; }
            set { m_contentRedactType = value; }
        }
    }
}
