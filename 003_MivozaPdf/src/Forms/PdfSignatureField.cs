/*
 * Represents a signature form field whose dictionary doubles as its widget annotation, holding the
 * digital signature under /V and an optional lock action under /Lock. The public constructor
 * writes a new merged field and widget dictionary. The internal constructor wraps a parsed
 * dictionary and rebuilds the signature and lock objects from it. Changing the signature rewrites
 * /V and regenerates the first widget's appearance, while changing the lock action only rewrites
 * /Lock.
 */
using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.DigitalSignatures;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Class that represents signature field.
    /// </summary>
    public class PdfSignatureField : PdfField
    {
        #region Fields

        /// <summary>
        /// Cached wrappers, kept in step with the /V and /Lock entries by the property setters.
        /// </summary>
        private PdfDigitalSignature _signature;
        private PdfSignatureLockFieldAction _lockAction;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates new instance of PdfSignatureField object.
        /// </summary>
        /// <param name="name">Field full name.</param>
        public PdfSignatureField(string name) : base(name)
        {
            ConnectRegistry(name);

            Type = PdfFieldType.Signature;
            
            // Field entries (type Sig, and the name as /T) and widget entries (annotation type, a
            // 1 by 1 rectangle, the Print flag) share one dictionary.
            ToggleSelection[PdfNames.FT] = PdfNames.Sig;
            ToggleSelection[PdfNames.T] = new PdfCosString(name);
            
            ToggleSelection[PdfNames.Type] = PdfNames.Annot;
            ToggleSelection[PdfNames.Subtype] = PdfNames.Widget;
            
            ToggleSelection[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
            ToggleSelection[PdfNames.F] = new PdfCosNumber((double)PdfAnnotationFlags.Print);


            // Border style /S with value /S, which PDF reads as solid, and width 1.
            PdfCosDictionary bs = new PdfCosDictionary();
            bs[PdfNames.S] = PdfNames.S;
            bs[PdfNames.W] = new PdfCosNumber(1);
            
            ToggleSelection[PdfNames.BS] = bs;

            BatchBuildView = Pcl.FunctionDictionary.AllocateDrive(ToggleSelection);

            CleanEditor();
        }



        internal PdfSignatureField(string name, PdfCosDictionary elementDictionary, bool hasParent)
            : base(name)
        {
            Type = PdfFieldType.Signature;

            
            ToggleSelection = elementDictionary;
            // A /Lock or /V entry that is missing or is not a dictionary leaves the matching
            // wrapper null.
            PdfCosDictionary lockDictionary = ToggleSelection[PdfNames.Lock] as PdfCosDictionary;
            if (lockDictionary != null)
            {
                _lockAction = new PdfSignatureLockFieldAction(lockDictionary);
            }


            // BatchBuildView is only built here when the field has a parent.
            if (hasParent)
            {
                BatchBuildView = Pcl.FunctionDictionary.AllocateDrive(ToggleSelection);
            }

            PdfCosDictionary signatureDictionary = ToggleSelection[PdfNames.V] as PdfCosDictionary;

            if (signatureDictionary != null)
            {
                _signature = new PdfDigitalSignature(signatureDictionary);
            }

            CleanEditor();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets digital signature object.
        /// </summary>
        public PdfDigitalSignature Signature
        {
            get
            {
                return _signature;
            }
            set
            {
                _signature = value;

                // Null removes /V; otherwise the signature's DeployGroup dictionary is stored
                // there.
                if (_signature == null)
                {
                    ToggleSelection[PdfNames.V] = null;
                }
                else
                {
                    ToggleSelection[PdfNames.V] = _signature.DeployGroup;
                }

                CreateAppearance();
            }
        }

        /// <summary>
        /// Gets or sets lock field action object.
        /// </summary>
        public PdfSignatureLockFieldAction LockFieldAction
        {
            get
            {
                return _lockAction;
            }
            // Only /Lock changes here; unlike Signature, this setter does not regenerate the
            // appearance.
            set
            {
                _lockAction = value;

                if (_lockAction == null)
                {
                    ToggleSelection[PdfNames.Lock] = null;
                }
                else
                {
                    ToggleSelection[PdfNames.Lock] = _lockAction.AddToolbar;
                }
            }
        }
        #endregion

        #region Internal Methods

        protected internal override void CreateAppearance()
        {
            // Only the first widget is updated, and it is expected to be a PdfSignatureWidget.
            // With no signature its normal appearance is cleared; otherwise the widget lays out
            // the signature text itself.
            PdfSignatureWidget signatureWidget = Widgets[0] as PdfSignatureWidget;

            if (_signature == null)
            {
                signatureWidget.NormalAppearance = null;

                return;
            }

            signatureWidget.NavigateOptions();
        }

        #endregion
    }
}
