using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content {
    /// <summary>
    /// Represents PDF shading pattern content object.
    /// </summary>
    public class PdfShadingVisualObject : PdfVisualObject {
        private string shadingId;
        private PdfShading shading;

        /// <summary>
        /// ShadingID and Shading are filled in later through the internal setters.
        /// </summary>
        internal PdfShadingVisualObject(PdfContentStreamContainer owner) : base(owner) {
            type = PdfVisualObjectType.Shading;
        }

        /// <summary>
        /// Gets shading ID.
        /// </summary>
        public string ShadingID {
            get {
                return shadingId;
            }
            internal set {
                shadingId = value;
            }
        }

        /// <summary>
        /// Gets PdfShading object.
        /// </summary>
        public PdfShading Shading {
            get {
                return shading;
            }
            internal set {
                shading = value;
            }
        }
    }
}
