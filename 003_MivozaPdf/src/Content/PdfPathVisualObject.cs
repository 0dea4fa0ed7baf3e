using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content {
    /// <summary>
    /// Represents PDF path content object.
    /// </summary>
    public class PdfPathVisualObject : PdfVisualObject {
        /// <summary>
        /// ToString and GetPathString throw if this is still null.
        /// </summary>
        private PdfPathItemCollection pathItems;
        private PdfFillMode fillMode;
        private PdfPen pen;
        private PdfBrush brush;
        /// <summary>
        /// A clipping path restricts later drawing; Pen and Brush may still be set from the
        /// graphics state.
        /// </summary>
        private bool isClippingPath;

        /// <summary>
        /// Unlike the other visual object types, this constructor leaves the type at its default
        /// value.
        /// </summary>
        internal PdfPathVisualObject(PdfContentStreamContainer owner) : base(owner) {}

        /// <summary>
        /// Gets path items collection.
        /// </summary>
        public PdfPathItemCollection PathItems {
            get {
                return pathItems;
            }
            internal set {
                pathItems = value;
            }
        }

        /// <summary>
        /// Gets fill mode for given path.
        /// </summary>
        public PdfFillMode FillMode {
            get {
                return fillMode;
            }
            internal set {
                fillMode = value;
            }
        }

        /// <summary>
        /// Gets pen used to stroke this path.
        /// </summary>
        public PdfPen Pen {
            get {
                return pen;
            }
            internal set {
                pen = value;
            }
        }

        /// <summary>
        /// Gets brush used to fill this path.
        /// </summary>
        public PdfBrush Brush {
            get {
                return brush;
            }
            internal set {
                brush = value;
            }
        }

        /// <summary>
        /// Gets value indicating whether this path is a clipping path.
        /// </summary>
        public bool IsClippingPath {
            get {
                return isClippingPath;
            }
            internal set {
                isClippingPath = value;
            }
        }

        /// <inheritdoc/>
        public override string ToString() {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = 0; (i < pathItems.Count); i++) {
                builder.Append((pathItems[i].ToString() + "\r\n"));
            }

            return builder.ToString();
        }

        /// <summary>
        /// One operator per line with CRLF endings, ordered as in PathItems, so the output can be
        /// read again as path construction operators.
        /// </summary>
        internal string GetPathString() {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = 0; (i < pathItems.Count); i++) {
                builder.Append((pathItems[i].GetPathItemString() + "\r\n"));
            }

            return builder.ToString();
        }
    }
}
