using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents Type3 PDF font glyph.
    /// </summary>
    public class PdfType3Glyph : PdfContentStreamContainer
    {
        private byte code;
        private PdfGraphics graphics;
        private PdfSize size;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfType3Glyph"/> class.
        /// </summary>
        /// <param name="code">The character code.</param>
        public PdfType3Glyph(byte code)
            : this(code, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfType3Glyph"/> class.
        /// </summary>
        /// <param name="code">The character code.</param>
        /// <param name="size">The glyph size.</param>
        public PdfType3Glyph(byte code, PdfSize size)
            : this(code, size, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfType3Glyph"/> class.
        /// </summary>
        /// <param name="code">The character code.</param>
        /// <param name="size">The glyph size.</param>
        /// <param name="bbox">The glyph bounding box.</param>
        public PdfType3Glyph(byte code, PdfSize size, PdfStandardRectangle bbox)
            : this(code, size, bbox, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfType3Glyph"/> class.
        /// </summary>
        /// <param name="code">The character code.</param>
        /// <param name="size">The glyph size.</param>
        /// <param name="bbox">The glyph bounding box.</param>
        /// <param name="coloredGlyph">Indicates that glyph is colored.</param>
        public PdfType3Glyph(byte code, PdfSize size, PdfStandardRectangle bbox, bool coloredGlyph)
            : base(new PdfCosStream())
        {
            this.code = code;
            // A null size becomes 0 x 0 and a null bbox becomes an empty rectangle, so the writes
            // below never dereference null.
            if (size == null)
            {
                size = new PdfSize(0, 0);
            }

            this.size = size;
            if (bbox == null)
            {
                bbox = new PdfStandardRectangle();
            }

            // The graphics draw into this glyph's own stream, whose internal buffer is replaced
            // with a fresh one before any operator is written.
            this.graphics = new PdfGraphics(this);
            this.graphics.AllocateDrive = this.contentStreamContainer as PdfCosStream;
            this.graphics.AllocateDrive.InternalStream = new PdfBlockStream();

            // A PDF Type3 glyph stream must begin with d0 or d1. A colored glyph writes "width 0
            // d0" and sets its own colors. Otherwise d1 also carries the bbox, and color comes
            // from the text state. For example, width 500 with bbox 0 0 500 700 gives 500 0 0 0
            // 500 700 d1.
            if (coloredGlyph)
            {
                ControlSerializer.DetachAspect(this.graphics.AllocateDrive.InternalStream, new double[] { size.Width });
                ControlSerializer.AddToolbar(this.graphics.AllocateDrive.InternalStream, " 0 d0\n");
            }
            else
            {
                ControlSerializer.DetachAspect(this.graphics.AllocateDrive.InternalStream, new double[] { size.Width, 0, bbox.LLX, bbox.LLY, bbox.URX, bbox.URY });
                ControlSerializer.AddToolbar(this.graphics.AllocateDrive.InternalStream, " d1\n");
            }

            // Runs after the d0/d1 line so that operator stays first in the stream.
            FormConverter.IncreaseDeployment(this.graphics.AllocateDrive.InternalStream, 0, 0, size.Width, size.Height, 0);
        }

        #region Internal Properties

        /// <summary>
        /// Used by the glyph collection to build this glyph's CharProcs key.
        /// </summary>
        internal byte Code
        {
            get
            {
                return this.code;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets draw surface.
        /// </summary>
        /// <value>A <see cref="PdfGraphics"/> object.</value>
        public PdfGraphics Graphics
        {
            get
            {
                return this.graphics;
            }
        }

        /// <summary>
        /// Gets glyph size.
        /// </summary>
        /// <value>Glyph size.</value>
        public PdfSize Size
        {
            get
            {
                return this.size;
            }
        }

        #endregion
    }
}
