/*
 * Serves as the base for pattern types and builds a pattern object from a pattern dictionary read
 * from a document. CheckView returns a colored or uncolored tiling pattern for /PatternType 1 with
 * /PaintType 1 or 2. Every other combination, including shading patterns, returns null.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a pattern.
    /// </summary>
    public abstract class PdfPattern
    {
        #region Constructors and Destructor

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        protected PdfPattern()
        {
        }

        #endregion Constructors and Destructor

        /// <summary>
        /// The base returns null; tiling and shading patterns override it to return their
        /// dictionary.
        /// </summary>
        internal virtual PdfCosDictionaryContainer DisconnectServer
        {
            get
            {
                return null;
            }
        }

        internal static PdfPattern CheckView(PdfCosDictionary cosDictionary)
        {
            PdfPattern pattern = null;

            // PatternType is read through RegisterMemory with 0 as the second argument; 0 falls to
            // the default case, which returns null.
            int i = cosDictionary.RegisterMemory(PdfNames.PatternType, 0);

            switch (i)
            {
                case 1: // Tiling pattern
                    var patternContainer = new PdfFormXObject(cosDictionary as PdfCosStream);

                    int paintType = cosDictionary.RegisterMemory(PdfNames.PaintType, 0);

                    switch (paintType)
                    {
                        case 1: // Colored
                            // The 1 by 1 container built by the constructor is replaced at once by
                            // one that wraps the parsed stream, so Width, Height, XStep, YStep and
                            // Matrix report the document's values.
                            pattern = new PdfColoredTilingPattern(1, 1);
                            ((PdfColoredTilingPattern)pattern).PatternContainer = patternContainer;
                            break;
                        case 2: // Uncolored
                            pattern = new PdfUncoloredTilingPattern(1, 1);
                            ((PdfUncoloredTilingPattern)pattern).PatternContainer = patternContainer;
                            break;
                        default:
                            break;
                    }
                    break;

                case 2: // Shading pattern
                    break;

                default:
                    break;
            }

            return pattern;
        }
    }
}
