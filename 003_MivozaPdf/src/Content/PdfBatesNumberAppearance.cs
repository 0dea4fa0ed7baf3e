/*
 * Holds the font, brush, position and alignment used to draw a Bates number string.
 * WriteBatesNumber reads these values for every page it stamps, so one appearance serves the whole
 * document. Font, Brush and Location reject null, while the two alignments are plain enum values.
 */
using System;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content
{
    public class PdfBatesNumberAppearance
    {
        private PdfFont font = null;
        private PdfBrush brush = null;
        private PdfPoint location = null;
        private PdfStringHorizontalAlign horizontalAlign;
        private PdfStringVerticalAlign verticalAlign;

        /// <summary>
        /// The defaults are Helvetica at size 8, a brush of a default-constructed RGB color and the
        /// point (0, 0). The alignments keep their enum defaults.
        /// </summary>
        public PdfBatesNumberAppearance()
        {
            font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 8);
            brush = new PdfBrush(new PdfRgbColor());
            location = new PdfPoint(0, 0);
        }

        public PdfFont Font
        {
            get
            {
                return font;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Font");
                }

                font = value;
            }
        }

        public PdfBrush Brush
        {
            get
            {
                return brush;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Brush");
                }

                brush = value;
            }
        }

        /// <summary>
        /// WriteBatesNumber copies X and Y into each page's layout options, so the point is read at
        /// the time of the call.
        /// </summary>
        public PdfPoint Location
        {
            get
            {
                return location;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Location");
                }

                location = value;
            }
        }

        /// <summary>
        /// Both alignments are copied into the string layout options next to Location when each
        /// page is stamped.
        /// </summary>
        public PdfStringHorizontalAlign HorizontalAlign
        {
            get
            {
                return horizontalAlign;
            }

            set
            {
                horizontalAlign = value;
            }
        }

        public PdfStringVerticalAlign VerticalAlign
        {
            get
            {
                return verticalAlign;
            }

            set
            {
                verticalAlign = value;
            }
        }
    }
}
