namespace Mivoza.Pdf.Content {
    /// <summary>
    /// Represents PDF image content object.
    /// </summary>
    public class PdfImageVisualObject : PdfVisualObject {
        /// <summary>
        /// Fixed at construction; there is no setter.
        /// </summary>
        private PdfVisualImage image;

        internal PdfImageVisualObject(PdfVisualImage image, PdfContentStreamContainer owner) : base(owner) {
            this.image = image;
            type = PdfVisualObjectType.Image;
        }

        /// <summary>
        /// Gets image drawn on page.
        /// </summary>
        public PdfVisualImage Image {
            get {
                return image;
            }
        }
    }
}
