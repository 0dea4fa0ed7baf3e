/*
 * Builds a tiling pattern on top of a form XObject. The pattern cell is drawn through that
 * XObject's Graphics, and its stream dictionary is rewritten into a pattern dictionary. Width and
 * Height come from the XObject, while XStep, YStep and Matrix are read from and written to its
 * dictionary, so every property follows the PatternContainer currently assigned. Subclasses add
 * /PaintType after this constructor has run.
 */
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a tiling pattern.
    /// </summary>
    public abstract class PdfTilingPattern : PdfPattern
    {
        #region Constructors and Destructor

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public PdfTilingPattern(double width, double height)
            : base()
        {
            patternContainer = new PdfFormXObject(width, height);
            // Turns the XObject's dictionary into a pattern: /Type becomes /Pattern, /Subtype is
            // set to null, /PatternType 1 marks a tiling pattern, and /TilingType is set to 1.
            patternContainer.ContentStreamContainer[PdfNames.Type] = PdfNames.Pattern;
            patternContainer.ContentStreamContainer[PdfNames.Subtype] = null;
            patternContainer.ContentStreamContainer[PdfNames.PatternType] = new PdfCosNumber(1);
            patternContainer.ContentStreamContainer[PdfNames.TilingType] = new PdfCosNumber(1);

            // Steps equal to the cell size place cells edge to edge. For example, a 20 by 10 cell
            // gives XStep 20 and YStep 10, and raising XStep to 30 leaves a 10-unit gap between
            // columns.
            patternContainer.ContentStreamContainer[PdfNames.XStep] = new PdfCosNumber(width);
            patternContainer.ContentStreamContainer[PdfNames.YStep] = new PdfCosNumber(height);
        }

        #endregion // end of #region Constructors and Destructor

        #region Properties

        /// <summary>
        /// Gets or sets pattern's container object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfFormXObject PatternContainer
        {
            get
            {
                return patternContainer;
            }

            set
            {
                // Replacing the container redirects Width, Height, Graphics, the steps, Matrix and
                // DisconnectServer to the new object; PdfPattern.CheckView relies on this to
                // attach a parsed stream.
                this.patternContainer = value;
            }
        }

        /// <summary>
        /// Gets the graphics for drawing pattern.
        /// </summary>
        public PdfGraphics Graphics
        {
            get
            {
                // Anything drawn through this object becomes the content of the pattern cell.
                return this.patternContainer.Graphics;
            }
        }

        /// <summary>
        /// Gets a pattern's width.
        /// </summary>
        public double Width
        {
            get
            {
                return patternContainer.Width;
            }
        }

        /// <summary>
        /// Gets a pattern's height.
        /// </summary>
        public double Height
        {
            get
            {
                return patternContainer.Height;
            }
        }

        /// <summary>
        /// Gets or sets horizontal spacing between pattern cells.
        /// </summary>
        public double XStep
        {
            get
            {
                // Reads /XStep through GenerateMemory with 0 as the second argument; YStep reads
                // /YStep the same way.
                return patternContainer.ContentStreamContainer.GenerateMemory("/XStep", 0);
            }

            set
            {
                patternContainer.ContentStreamContainer[PdfNames.XStep] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets vertical spacing between pattern cells.
        /// </summary>
        public double YStep
        {
            get
            {
                return patternContainer.ContentStreamContainer.GenerateMemory("/YStep", 0);
            }

            set
            {
                patternContainer.ContentStreamContainer[PdfNames.YStep] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets pattern's transformation matrix.
        /// </summary>
        public PdfMatrix Matrix
        {
            get
            {
                PdfMatrix value = null;

                var cosMatrix = patternContainer.ContentStreamContainer[PdfNames.Matrix] as PdfCosArray;

                if (cosMatrix != null)
                {
                    // Returns null when /Matrix is missing or is not an array.
                    var matrixValues = cosMatrix.LoadConfig();
                    value = new PdfMatrix(matrixValues);
                }

                return value;
            }

            set
            {
                PdfCosArray cosMatrix = null;

                if (value != null)
                {
                    // Written in the order M11, M12, M21, M22, TX, TY, the same six-number layout
                    // that PdfShadingPattern uses.
                    var matrixValues = new double[6] { value.M11, value.M12, value.M21, value.M22, value.TX, value.TY };
                    cosMatrix = new PdfCosArray(matrixValues);
                }

                patternContainer.ContentStreamContainer[PdfNames.Matrix] = cosMatrix;
            }
        }
        #endregion // end of #region Properties

        #region Fields

        protected PdfFormXObject patternContainer;

        #endregion

        #region Internal Members

        internal override PdfCosDictionaryContainer DisconnectServer
        {
            get
            {
                // Returns the XObject's stream dictionary, which holds the pattern entries.
                return patternContainer.ContentStreamContainer;
            }
        }

        #endregion
    }
}
