using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    /// <summary>
    /// Represents a toggle the visibility of an annotations.
    /// </summary>
    public class PdfHideAction : PdfAction
    {
        /// <summary>
        /// Initializes new instance of the PdfHideAction class.
        /// </summary>
        public PdfHideAction() : base()
        {
            this.CosAction[PdfNames.S] = PdfNames.Hide;
        }

        internal PdfHideAction(PdfCosDictionary cosAction) : base(cosAction)
        {
        }
        
        /// <summary>
        /// Gets or sets the field name of the annotation(s) to hide.
        /// </summary>
        public string FieldName
        {
            get
            {
                return this.CosAction.EditComponent(@"/T", @"");
            }
            set
            {
                // A null name is passed straight to PdfCosString.
                this.CosAction[PdfNames.T] = new PdfCosString(value);
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating wheter to show(false) or hide(true) annotation(s).
        /// </summary>
        public bool Hide
        {
            get
            {
                // A missing /H reads as true, so the action hides by default.
                return this.CosAction.DisconnectEmulator(@"/H", true);
            }
            set
            {
                this.CosAction[PdfNames.H] = new PdfCosBoolean(value);
            }
        }
    }
}
