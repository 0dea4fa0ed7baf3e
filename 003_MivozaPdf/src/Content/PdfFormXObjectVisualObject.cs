using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content {
    /// <summary>
    /// Represents PDF form XObject content object.
    /// </summary>
    public class PdfFormXObjectVisualObject : PdfVisualObject {
        /// <summary>
        /// Assigned by the content reader through the internal setter; the constructor only fixes
        /// the type.
        /// </summary>
        private string formXObjectId;
        private double width;
        private double height;
        /// <summary>
        /// Objects drawn by the form's own content stream; their owner is the form, so
        /// StructureElement walks up to the page.
        /// </summary>
        private PdfVisualObjectCollection visualObjects;
        /// <summary>
        /// Corners of the form in page space; the array is handed out as stored, so callers that
        /// write into it change this object.
        /// </summary>
        private PdfPoint[] formXObjectCorners;
        /// <summary>
        /// Stays null when the form has no transparency group.
        /// </summary>
        private PdfGroupXObject transparencyGroup;

        internal PdfFormXObjectVisualObject(PdfContentStreamContainer owner) : base(owner) {
            type = PdfVisualObjectType.FormXObject;
        }

        /// <summary>
        /// Gets form XObject ID.
        /// </summary>
        public string FormXObjectID {
            get {
                return formXObjectId;
            }
            internal set {
                formXObjectId = value;
            }
        }

        /// <summary>
        /// Gets form XObject width.
        /// </summary>
        public double Width {
            get {
                return width;
            }
            internal set {
                width = value;
            }
        }

        /// <summary>
        /// Gets form XObject height.
        /// </summary>
        public double Height {
            get {
                return height;
            }
            internal set {
                height = value;
            }
        }

        /// <summary>
        /// Gets form XObject visual objects.
        /// </summary>
        public PdfVisualObjectCollection VisualObjects {
            get {
                return visualObjects;
            }
            internal set {
                visualObjects = value;
            }
        }

        /// <summary>
        /// Gets form XObject corners.
        /// </summary>
        public PdfPoint[] FormXObjectCorners {
            get {
                return formXObjectCorners;
            }
            internal set {
                formXObjectCorners = value;
            }
        }

        /// <summary>
        /// Gets XObject transparency group or null if there is none.
        /// </summary>
        public PdfGroupXObject TransparencyGroup {
            get {
                return transparencyGroup;
            }
            internal set {
                transparencyGroup = value;
            }
        }
    }
}
