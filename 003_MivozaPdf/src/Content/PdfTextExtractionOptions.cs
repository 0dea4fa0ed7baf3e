using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Represents options used during text extraction and text searching.
    /// </summary>
    public class PdfTextExtractionOptions
    {
        /// <summary>
        /// Null until assigned, either through VisualExtractionBounds or through the constructor
        /// that takes a rectangle.
        /// </summary>
        private PdfVisualRectangle visualExtractionBounds = null;
        private PdfStandardRectangle standardExtractionBounds = null;
        private bool allowPartialWords = true;

        /// <summary>
        /// Initializes instance of PdfTextExtractionOptions class.
        /// </summary>
        public PdfTextExtractionOptions()
        {
            // Partial matches are included by default. The rectangle constructor chains here, so
            // it keeps the same default.
            this.allowPartialWords = true;
        }

        /// <summary>
        /// Initializes instance of PdfTextExtractionOptions class with specified visual extraction bounds rectangle.
        /// </summary>
        /// <param name="visualExtractionBounds">Visual extraction rectangle.</param>
        public PdfTextExtractionOptions(PdfVisualRectangle visualExtractionBounds)
            : this()
        {
            this.visualExtractionBounds = visualExtractionBounds;
        }

        /// <summary>
        /// Gets or sets the visual extraction bounds rectangle. Text outside rectangle will not be extracted.
        /// </summary>
        public PdfVisualRectangle VisualExtractionBounds
        {
            get { return this.visualExtractionBounds; }
            set { this.visualExtractionBounds = value; }
        }

        /// <summary>
        /// Gets or sets the standard extraction bounds rectangle.
        /// </summary>
        internal PdfStandardRectangle CheckView
        {
            // CheckView stores a separate field from VisualExtractionBounds. Setting one never
            // changes the other.
            get { return this.standardExtractionBounds; }
            set { this.standardExtractionBounds = value; }
        }

        /// <summary>
        /// Gets or sets value indicating whether to include text fragments that are not completely within visual extraction bounds rectangle.
        /// </summary>
        public bool IncludePartialMatches
        {
            // IncludePartialMatches and allowPartialWords are the same value under two names.
            get { return this.allowPartialWords; }
            set { this.allowPartialWords = value; }
        }
    } // End public class PdfTextExtractionOptions
}
