using System;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Represents glyph in text fragment.
    /// </summary>
    public sealed class PdfTextGlyph
    {
        private int code = 0;
        /// <summary>
        /// Defaults to 1, both in the initializer and in the constructor. Exposed as
        /// GenerateBitmap.
        /// </summary>
        private int countAsChar = 1;
        private string text = null;
        /// <summary>
        /// Width is measured from corner 0 to corner 1, and Height from corner 0 to corner 3, so
        /// the corner order must be kept.
        /// </summary>
        private PdfPoint[] glyphCorners = new PdfPoint[4];

        internal PdfTextGlyph()
        {
            this.glyphCorners[0] = new PdfPoint();
            this.glyphCorners[1] = new PdfPoint();
            this.glyphCorners[2] = new PdfPoint();
            this.glyphCorners[3] = new PdfPoint();
            this.countAsChar = 1;
        }

        internal int DetachAspect
        {
            get { return this.code; }
            set { this.code = value; }
        }

        internal int GenerateBitmap
        {
            get { return this.countAsChar; }
            set { this.countAsChar = value; }
        }

        /// <summary>
        /// Gets text content of this glyph.
        /// </summary>
        public string Text
        {
            get { return this.text; }
            internal set { this.text = value; }
        }

        /// <summary>
        /// Gets glyph corners coordinates in text fragment space.
        /// </summary>
        public PdfPoint[] GlyphCorners
        {
            get { return this.glyphCorners; }
            internal set { this.glyphCorners = value; }
        }

        /// <summary>
        /// Gets glyph width.
        /// </summary>
        public double Width
        {
            // Straight-line distance, so a rotated glyph still reports its true width. Example:
            // corners (0,0) and (3,4) give 5.
            get { return System.Math.Sqrt(((glyphCorners[0].X - glyphCorners[1].X) * (glyphCorners[0].X - glyphCorners[1].X) + (glyphCorners[0].Y - glyphCorners[1].Y) * (glyphCorners[0].Y - glyphCorners[1].Y))); }
        }

        /// <summary>
        /// Gets glyph height.
        /// </summary>
        public double Height
        {
            // Same distance formula as Width, applied along the 0-to-3 edge.
            get { return System.Math.Sqrt(((glyphCorners[0].X - glyphCorners[3].X) * (glyphCorners[0].X - glyphCorners[3].X) + (glyphCorners[0].Y - glyphCorners[3].Y) * (glyphCorners[0].Y - glyphCorners[3].Y))); }
        }

        /// <summary>
        /// Returns System.String containing the content of this glyph. 
        /// </summary>
        /// <returns>System.String containing the content of this glyph.</returns>
        public override string ToString()
        {
            return this.text;
        }
    } // End public sealed class PdfTextGlyph
}
