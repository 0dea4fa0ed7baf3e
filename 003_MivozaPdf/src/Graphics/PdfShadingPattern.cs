/*
 * Builds a shading pattern as a standalone dictionary with /Type /Pattern and /PatternType 2. The
 * assigned PdfShading is kept in a field, and its dictionary is stored under /Shading. Matrix is
 * converted between a PdfMatrix and a six-number /Matrix array in the same dictionary, and
 * DisconnectServer hands that dictionary to internal callers.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a shading pattern.
    /// </summary>
    public class PdfShadingPattern : PdfPattern
    {
        #region Constructors and Destructor

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        public PdfShadingPattern()
        {
            patternDictionary = new PdfCosDictionaryContainer();
            patternDictionary[PdfNames.Type] = PdfNames.Pattern;
            // /PatternType 2 is a case that PdfPattern.CheckView does not turn into an object.
            patternDictionary[PdfNames.PatternType] = new PdfCosNumber(2);
        }

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="shading"></param>
        public PdfShadingPattern(PdfShading shading)
            : this()
        {
            Shading = shading;
        }

        #endregion // end of #region Constructors and Destructor

        #region Properties

        /// <summary>
        /// Gets or sets a shading assigned to shading pattern.
        /// </summary>
        public PdfShading Shading
        {
            get
            {
                return shading;
            }

            set
            {
                shading = value;

                // A null shading stores null under /Shading instead of dereferencing it, which
                // keeps the field and the dictionary in step.
                if (shading != null)
                {
                    patternDictionary[PdfNames.Shading] = shading.Dictionary;
                }
                else
                {
                    patternDictionary[PdfNames.Shading] = null;
                }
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

                var cosMatrix = patternDictionary[PdfNames.Matrix] as PdfCosArray;

                // Returns null when /Matrix is absent or is not an array.
                if (cosMatrix != null)
                {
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
                    // The order follows the PDF matrix array [a b c d e f]; for example, a
                    // translation by 10, 20 with no scaling is written as [1 0 0 1 10 20].
                    var matrixValues = new double[6] { value.M11, value.M12, value.M21, value.M22, value.TX, value.TY };
                    cosMatrix = new PdfCosArray(matrixValues);
                }

                // Assigning a null matrix stores null under /Matrix.
                patternDictionary[PdfNames.Matrix] = cosMatrix;
            }
        }
        #endregion // end of #region Properties

        #region Fields

        PdfCosDictionaryContainer patternDictionary;
        private PdfShading shading;

        #endregion

        #region Internal Members

        /// <summary>
        /// Gets pattern's container object.
        /// </summary>
        internal override PdfCosDictionaryContainer DisconnectServer
        {
            get
            {
                // Returns the same dictionary instance that Shading and Matrix write to.
                return patternDictionary;
            }
        }

        #endregion
    }
}
