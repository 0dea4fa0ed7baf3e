using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a pdf 3d activation.
    /// </summary>
    public class Pdf3DActivation : Pdf3DEntity
    {
        //============================================================//
        #region Constructors
        //============================================================//

        /// <summary>
        /// Initializes a new instance of the <see cref="Pdf3DActivation"/> class.
        /// </summary>
        public Pdf3DActivation()
        {
            // Every entry is written explicitly, so a new activation dictionary is complete and
            // does not rely on reader defaults.
            this.ActivationMode = Pdf3DActivationMode.ExplicitActivation;
            this.ActivationState = Pdf3DActivationState.Live;
            this.DeactivationMode = Pdf3DDeactivationMode.PageInvisible;
            this.DeactivationState = Pdf3DDeactivationState.Uninstantiated;
            this.ShowToolbar = true;
            this.ShowUserInterface = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Pdf3DActivation"/> class by using the specified dictionary.
        /// </summary>
        /// <param name="activation">
        /// The dictionary representing a pdf 3d entitty.
        /// </param>
        internal Pdf3DActivation(PdfCosDictionary activation)
            : base(activation)
        {
        }

        #endregion

        //============================================================//
        #region Properties
        //============================================================//

        /// <summary>
        /// Gets or sets a pdf 3d activation mode.
        /// </summary>
        public Pdf3DActivationMode ActivationMode
        {
            get
            {
                Pdf3DActivationMode result = Pdf3DActivationMode.ExplicitActivation;
                // A missing or unknown /A value reads as explicit activation.
                string name = this.AddToolbar.EditComponent("/A", "");
                switch (name)
                {
                    case "/PO":
                        result = Pdf3DActivationMode.PageOpen;
                        break;
                    case "/PV":
                        result = Pdf3DActivationMode.PageVisible;
                        break;
                    case "/XA":
                    default:
                        result = Pdf3DActivationMode.ExplicitActivation;
                        break;
                }

                return result;
            }

            set
            {
                string name = "/XA";
                switch (value)
                {
                    case Pdf3DActivationMode.PageOpen:
                        name = "/PO";
                        break;
                    case Pdf3DActivationMode.PageVisible:
                        name = "/PV";
                        break;
                }

                // Explicit activation is written as /XA and not left absent.
                this.AddToolbar[PdfNames.A] = PdfNames.GetMatchingName(name);
            }
        }

        /// <summary>
        /// Gets or sets a pdf 3d activation state.
        /// </summary>
        public Pdf3DActivationState ActivationState
        {
            get
            {
                // A missing /AIS reads as /L, so its default is Live. Any other name reads as
                // Instantiated.
                string name = this.AddToolbar.EditComponent("/AIS", "/L");
                Pdf3DActivationState result = name == "/L" ? Pdf3DActivationState.Live :
                    Pdf3DActivationState.Instantiated;
                return result;
            }

            set
            {
                string name = value == Pdf3DActivationState.Live ? "/L" : "/I";
                this.AddToolbar[PdfNames.AIS] = PdfNames.GetMatchingName(name);
            }
        }

        /// <summary>
        /// Gets or sets a pdf 3d deactivation mode.
        /// </summary>
        public Pdf3DDeactivationMode DeactivationMode
        {
            get
            {
                Pdf3DDeactivationMode result = Pdf3DDeactivationMode.ExplicitDeactivation;
                // A missing /D value reads as PageInvisible. An unknown value reads as
                // ExplicitDeactivation, which the setter writes as /XD.
                string name = this.AddToolbar.EditComponent("/D", "/PI");
                switch (name)
                {
                    case "/PC":
                        result = Pdf3DDeactivationMode.PageClose;
                        break;
                    case "/PI":
                        result = Pdf3DDeactivationMode.PageInvisible;
                        break;
                }

                return result;
            }

            set
            {
                string name = "/XD";
                switch (value)
                {
                    case Pdf3DDeactivationMode.PageClose:
                        name = "/PC";
                        break;
                    case Pdf3DDeactivationMode.PageInvisible:
                        name = "/PI";
                        break;
                }

                this.AddToolbar[PdfNames.D] = PdfNames.GetMatchingName(name);
            }
        }

        /// <summary>
        /// Gets or sets a pdf 3d deactivation state.
        /// </summary>
        public Pdf3DDeactivationState DeactivationState
        {
            get
            {
                Pdf3DDeactivationState result = Pdf3DDeactivationState.Uninstantiated;
                // A missing or unknown /DIS value reads as Uninstantiated, which the setter writes
                // as /U.
                string name = this.AddToolbar.EditComponent("/DIS", "");
                switch (name)
                {
                    case "/L":
                        result = Pdf3DDeactivationState.Live;
                        break;
                    case "/I":
                        result = Pdf3DDeactivationState.Instantiated;
                        break;
                }

                return result;
            }

            set
            {
                string name = "/U";
                switch (value)
                {
                    case Pdf3DDeactivationState.Live:
                        name = "/L";
                        break;
                    case Pdf3DDeactivationState.Instantiated:
                        name = "/I";
                        break;
                }

                this.AddToolbar[PdfNames.DIS] = PdfNames.GetMatchingName(name);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show toolbar.
        /// </summary>
        public bool ShowToolbar
        {
            get
            {
                // A missing /TB reads as true.
                return this.AddToolbar.DisconnectEmulator("/TB", true);
            }

            set
            {
                this.AddToolbar[PdfNames.TB] = new PdfCosBoolean(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show user intreface.
        /// </summary>
        public bool ShowUserInterface
        {
            get
            {
                // A missing /NP reads as false, as the public constructor writes.
                return this.AddToolbar.DisconnectEmulator("/NP", false);
            }

            set
            {
                this.AddToolbar[PdfNames.NP] = new PdfCosBoolean(value);
            }
        }

        #endregion
    }
}
