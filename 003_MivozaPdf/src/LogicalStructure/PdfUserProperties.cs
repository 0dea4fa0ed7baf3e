using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents the User Properties structure element.
    /// </summary>
    public class PdfUserProperties : PdfStructureElementAttribute
    {
        //==================================
        // private fields
        PdfUserPropertyCollection userProperties;

        //==================================
        // constructors

        /// <summary>
        /// Initializes a new instance of the PdfUserProperties class.
        /// </summary>
        public PdfUserProperties()
        {
            // The owner O is set to UserProperties and P is the property array, kept in sync by
            // the collection.
            this.CosDictionary[PdfNames.O] = PdfNames.UserProperties;

            this.userProperties = new PdfUserPropertyCollection();
            this.CosDictionary[PdfNames.P] = userProperties.CosArray;
        }


        /// <summary>
        /// Properties wraps the existing P array, and stays null only when there is none.
        /// </summary>
        internal PdfUserProperties(PdfCosDictionary cosDictionary)
            : base(cosDictionary)
        {
            PdfCosArray properties = cosDictionary[PdfNames.P] as PdfCosArray;
            if (properties != null)
            {
                this.userProperties = new PdfUserPropertyCollection(properties);
            }
        }

        /// <summary>
        /// Gets PdfUserPropertyCollection in this PSD-defined property.
        /// </summary>
        public PdfUserPropertyCollection Properties
        {
            get
            {
                return this.userProperties;
            }
        }
    }
}
