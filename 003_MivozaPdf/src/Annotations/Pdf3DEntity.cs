using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a base for all the 3D entities.
    /// </summary>
    public abstract class Pdf3DEntity
    {
        //============================================================//
        #region Constructors
        //============================================================//

        /// <summary>
        /// Initializes a new instance of the <see cref="Pdf3DEntity"/> class.
        /// </summary>
        public Pdf3DEntity()
        {
            // A new entity starts with its own empty dictionary.
            this.addToolbar = new PdfCosDictionaryContainer();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Pdf3DEntity"/> class by using the specified dictionary.
        /// </summary>
        /// <param name="three3d">
        /// The dictionary representing a pdf 3d entitty.
        /// </param>
        internal Pdf3DEntity(PdfCosDictionary three3d)
        {
            // The given dictionary is wrapped without copying, so property changes write straight
            // into the document's object.
            this.addToolbar = three3d;
        }

        #endregion

        //============================================================//
        #region Properties
        //============================================================//

        /// <summary>
        /// Gets or sets the dictionary representing the pdf 3d entity.
        /// </summary>
        internal PdfCosDictionary AddToolbar
        {
            get
            {
                return this.addToolbar;
            }

            set
            {
                // Replacing the dictionary redirects all later reads and writes of derived
                // properties.
                this.addToolbar = value;
            }
        }

        #endregion

        private PdfCosDictionary addToolbar;
    }
}
