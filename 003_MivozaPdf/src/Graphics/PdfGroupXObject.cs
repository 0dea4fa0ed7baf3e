/*
 * Wraps a PDF group dictionary, either building a new one tagged /Type /Group or adopting an
 * existing one. CreateFromCosDictionary picks the class from the /S entry: dictionaries with
 * subtype /Transparency become PdfTransparencyGroup, and all others become the plain base class.
 */
namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents group XObject defined in PDF specification.
    /// </summary>
    public class PdfGroupXObject
    {
        #region Fields
        /// <summary>
        /// The Cos dictionary.
        /// </summary>
        protected Core.Cos.PdfCosDictionary cosGroup;
        #endregion

        #region Constructors
        internal PdfGroupXObject()
        {
            cosGroup = new Core.Cos.PdfCosDictionaryContainer();
            cosGroup[Core.PdfNames.Type] = Core.PdfNames.Group;
        }

        internal PdfGroupXObject(Core.Cos.PdfCosDictionary dict)
        {
            cosGroup = dict;
        }
        #endregion

        #region Properties
        internal Core.Cos.PdfCosDictionary CosDictionary
        {
            get { return this.cosGroup; }
        }
        #endregion

        #region Methods
        internal static PdfGroupXObject CreateFromCosDictionary(Core.Cos.PdfCosDictionary dict)
        {
            PdfGroupXObject result = null;

            // The comparison uses the name's written form with its leading slash. A missing /S
            // yields the empty default, so it falls to the base class.
            if (dict.GetKeyValueAsString(Core.PdfNames.S, "") == "/Transparency")
            {
                result = new PdfTransparencyGroup(dict);
            }
            else
                result = new PdfGroupXObject(dict);

            return result;
        }
        #endregion
    }
}
