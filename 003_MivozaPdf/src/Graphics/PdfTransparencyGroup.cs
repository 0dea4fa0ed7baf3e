using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents transparency group XObject defined in PDF specification.
    /// </summary>
    public class PdfTransparencyGroup : PdfGroupXObject
    {
        #region Fields
        private PdfColorSpace currentColorSpace;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of PdfTransparencyGroup class.
        /// </summary>
        public PdfTransparencyGroup()
        {
            // The base constructor has already created the dictionary and set /Type; this adds the
            // subtype.
            cosGroup[PdfNames.S] = PdfNames.Transparency;
        }

        internal PdfTransparencyGroup(PdfCosDictionary dict) : base(dict)
        {
            // The color space is optional; without a /CS entry ColorSpace stays null.
            PdfCosObject cs = dict[PdfNames.CS];
            if (cs != null)
                currentColorSpace = PdfColorSpace.CreateFromCosColorSpace(cs);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets group color space.
        /// </summary>
        public PdfColorSpace ColorSpace
        {
            get { return currentColorSpace; }
            set
            {
                currentColorSpace = value;
                // Assigning null writes a null entry for /CS instead of a color space.
                if (currentColorSpace != null)
                {
                    cosGroup[PdfNames.CS] = currentColorSpace.DeployFile;
                }
                else
                    cosGroup[PdfNames.CS] = null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the group has been isolated. An isolated group begins with the fully transparent image as a backdrop; a non-isolated one begins with a backdrop that is inherited from the parent's group. Default value: false.
        /// </summary>
        public bool Isolated
        {
            // A missing /I entry reads as false, which matches the documented default.
            get { return cosGroup.GetKeyValueAsBool(PdfNames.I, false); }
            set { cosGroup[PdfNames.I] = new PdfCosBoolean(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the members of the transparency group are composed with the initial backdrop of the group (the backdrop of the group object). Default value: false.
        /// </summary>
        public bool Knockout
        {
            // A missing /K entry reads as false as well.
            get { return cosGroup.GetKeyValueAsBool(PdfNames.K, false); }
            set { cosGroup[PdfNames.K] = new PdfCosBoolean(value); }
        }
        #endregion
    }
}
