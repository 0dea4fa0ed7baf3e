/*
 * Describes one piece of drawn text: the text fragment it came from plus the text state in force
 * when it was drawn, such as rendering mode, spacing, scaling, leading, rise and the text matrix.
 * The state values are filled in through internal setters and only read publicly; the font
 * identifier and font dictionary stay internal.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Text;

namespace Mivoza.Pdf.Content {
    /// <summary>
    /// Represents PDF text content object.
    /// </summary>
    public class PdfTextVisualObject : PdfVisualObject {
        /// <summary>
        /// Set only by the constructor and may be null, which ToString allows for.
        /// </summary>
        private PdfTextFragment textFragment;
        private PdfTextRenderingMode renderingMode;
        private double characterSpacing;
        private double wordSpacing;
        private double horizontalScaling;
        private double textLeading;
        private double textRise;
        /// <summary>
        /// Kept apart from the CTM inherited from the base class; both are assigned from outside
        /// this class.
        /// </summary>
        private PdfMatrix textMatrix;
        private string textID;
        private PdfCosDictionary fontDictionary;

        /// <summary>
        /// Marks the object as text; the type field lives in the base class, whose constructor
        /// leaves it at its default.
        /// </summary>
        internal PdfTextVisualObject(PdfTextFragment textFragment, PdfContentStreamContainer owner) : base(owner) {
            this.textFragment = textFragment;
            type = PdfVisualObjectType.Text;
        }

        /// <summary>
        /// Gets text fragment.
        /// </summary>
        public PdfTextFragment TextFragment {
            get {
                return textFragment;
            }
        }

        /// <summary>
        /// Gets text rendering mode.
        /// </summary>
        public PdfTextRenderingMode RenderingMode {
            get {
                return renderingMode;
            }
            internal set {
                renderingMode = value;
            }
        }

        /// <summary>
        /// Gets character spacing used.
        /// </summary>
        public double CharacterSpacing {
            get {
                return characterSpacing;
            }
            internal set {
                characterSpacing = value;
            }
        }

        /// <summary>
        /// Gets word spacing used.
        /// </summary>
        public double WordSpacing {
            get {
                return wordSpacing;
            }
            internal set {
                wordSpacing = value;
            }
        }

        /// <summary>
        /// Gets horizontal scaling used.
        /// </summary>
        public double HorizontalScaling {
            get {
                return horizontalScaling;
            }
            internal set {
                horizontalScaling = value;
            }
        }

        /// <summary>
        /// Gets text leading used.
        /// </summary>
        public double TextLeading {
            get {
                return textLeading;
            }
            internal set {
                textLeading = value;
            }
        }

        /// <summary>
        /// Gets text rise.
        /// </summary>
        public double TextRise {
            get {
                return textRise;
            }
            internal set {
                textRise = value;
            }
        }

        /// <summary>
        /// Gets text matrix.
        /// </summary>
        public PdfMatrix TextMatrix {
            get {
                return textMatrix;
            }
            internal set {
                textMatrix = value;
            }
        }

        /// <summary>
        /// The font identifier is kept in the textID field; there is no separate font field.
        /// </summary>
        internal string FontID {
            get {
                return textID;
            }
            set {
                textID = value;
            }
        }

        /// <summary>
        /// Internal only, so the low-level font dictionary is not handed to public callers through
        /// this object.
        /// </summary>
        internal PdfCosDictionary FontDictionary {
            get {
                return fontDictionary;
            }
            set {
                fontDictionary = value;
            }
        }

        /// <inheritdoc/>
        public override string ToString() {
            // Text without a fragment prints as an empty string rather than null, so callers can
            // concatenate the result directly.
            if ((textFragment == null)) {
                return "";
            }
            return textFragment.ToString();
        }
    }
}
