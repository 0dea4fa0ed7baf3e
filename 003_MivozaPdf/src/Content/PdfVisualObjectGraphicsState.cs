namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Represents PDF visual object graphics state.
    /// </summary>
    public class PdfVisualObjectGraphicsState
    {
        /// <summary>
        /// Instances are created only inside the library; the internal setters let only the library
        /// fill in the state.
        /// </summary>
        internal PdfVisualObjectGraphicsState()
        {

        }

        /// <summary>
        /// Alpha values are stored as given; no range check is made here.
        /// </summary>
        private double fillAlpha;

        /// <summary>
        /// Gets or sets fill visual object alpha.
        /// </summary>
        public double FillAlpha
        {
            get { return fillAlpha; }
            internal set { fillAlpha = value; }
        }

        private double strokeAlpha;
        /// <summary>
        /// Gets or sets stroke visual object alpha.
        /// </summary>
        public double StrokeAlpha
        {
            get { return strokeAlpha; }
            internal set { strokeAlpha = value; }
        }

        /// <summary>
        /// Null when the object has no clipping path.
        /// </summary>
        private PdfPathVisualObject clipping;

        /// <summary>
        /// Gets or sets visual object clipping path.
        /// </summary>
        public PdfPathVisualObject ClippingPath
        {
            get { return clipping; }
            internal set { clipping = value; }
        }

        private string aspect;

        /// <summary>
        /// Gets or sets object aspect.
        /// </summary>
        internal string DetachAspect
        {
            get { return aspect; }
            set { aspect = value; }
        }
    }
}
