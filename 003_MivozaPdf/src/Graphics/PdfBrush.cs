using System;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a brush.
    /// </summary>
    public class PdfBrush
    {
        #region Constructors and Destructor

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        public PdfBrush()
            : this(new PdfRgbColor(0, 0, 0))
        {
        }

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="color"></param>
        public PdfBrush(PdfColor color)
        {
            Color = color;
        }

        #endregion // end of #region Constructors and Destructor

        #region Properties

        /// <summary>
        /// Gets or sets the brush color.
        /// </summary>
        public virtual PdfColor Color
        {
            get
            {
                return color;
            }

            set
            {
                // Pattern colours are refused here; any other colour, null included, is accepted.
                var patternColor = value as PdfPatternColor;
                if (patternColor != null)
                {
                    throw new ArgumentException("A pattern color can be used only with a pattern brush.");
                }

                color = value;
            }
        }
        #endregion // end of #region Properties

        #region Fields

        /// <summary>
        /// Represents the Color of the PdfBrush
        /// </summary>
        protected PdfColor color;

        #endregion
    }
}
