using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Annotations;

namespace Mivoza.Pdf.Actions
{
    /// <summary>
    /// Represents an action for switching to specific 3D view of 3D annotation.
    /// </summary>
    public class PdfGoTo3DViewAction : PdfAction
    {
        private Pdf3DView pdf3DView;
        private Pdf3DAnnotation pdf3DAnnotation;

        /// <summary>
        /// Initializes new instance of PdfGoTo3DViewAction.
        /// </summary>
        public PdfGoTo3DViewAction() : base()
        {
            // New actions get their /S type so CreateAction recognises them when read back.
            this.CosAction[PdfNames.S] = PdfNames.GoTo3DView;
        }

        internal PdfGoTo3DViewAction(PdfCosDictionary cosAction) : base(cosAction)
        {
        }

        /// <summary>
        /// Gets or sets the Pdf3DView to activate.
        /// </summary>
        public Pdf3DView View
        {
            get
            {
                return pdf3DView;
            }
            set
            {
                pdf3DView = value;
                // View, ViewIndex and ViewName all write the same /V entry, so the last one set
                // wins.
                if (value != null)
                {
                    this.CosAction[PdfNames.V] = value.CopyMenuItem;
                }
                else
                {
                    this.CosAction[PdfNames.V] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the zero-based index of the Pdf3DView to activate.
        /// If View is set to Pdf3DView activates the view with matching 3DViewName.
        /// </summary>
        public int ViewIndex
        {
            get
            {
                // A missing /V reads as -1.
                double index = this.CosAction.RegisterMemory(@"/V", -1);
                return (int)index;
            }
            set
            {
                // Any negative index removes /V.
                if (value >= 0)
                {
                    this.CosAction[PdfNames.V] = new PdfCosNumber(value);
                }
                else
                {
                    this.CosAction[PdfNames.V] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the activated Pdf3DView object.
        /// Use value from Pdf3DAnnotation.Names.
        /// If View is set to Pdf3DView activates the view with matching 3DViewName.
        /// If ViewIndex is set activate the Pdf3DView at index.
        /// </summary>
        public string ViewName
        {
            get
            {
                return this.CosAction.EditComponent(@"/V", @"");
            }
            set
            {
                if (value != null)
                {
                    // These five values are written as names, not strings.
                    if (value == @"/F" || value == @"/L" || value == @"/N" ||
                        value == @"/P" || value == @"/D")
                    {
                        this.CosAction[PdfNames.V] = new PdfCosName(value);
                    }
                    else
                    {
                        this.CosAction[PdfNames.V] = new PdfCosString(value);
                    }
                }
                else
                {
                    this.CosAction[PdfNames.V] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets Pdf3DAnnotation on which to switch the activated view. 
        /// If TargetAnnotation is not set then switch the view on 3D annotation for which action is specified.
        /// </summary>
        public Pdf3DAnnotation TargetAnnotation
        {
            get
            {
                return pdf3DAnnotation;
            }
            set
            {
                pdf3DAnnotation = value;
                // A null annotation removes /TA, so the action targets its own 3D annotation.
                if (pdf3DAnnotation != null)
                {
                    this.CosAction[PdfNames.TA] = pdf3DAnnotation.OpenBookmark;
                }
                else
                {
                    this.CosAction[PdfNames.TA] = null;
                }
            }
        }
    }
}
