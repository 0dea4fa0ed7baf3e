using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// The activation dictionary of rich media settings: when the rich media is started (/Condition
    /// /XA explicitly, /PO when the page opens, /PV when the page becomes visible).
    /// </summary>
    public class PdfRichMediaActivation
    {
        private PdfCosDictionary cosDictionary;

        /// <summary>
        /// Initializes a new activation, started explicitly by the user.
        /// </summary>
        public PdfRichMediaActivation()
        {
            cosDictionary = new PdfCosDictionary();
            cosDictionary["/Type"] = new PdfCosName("/RichMediaActivation");
            ActivationCondition = PdfRichMediaActivationCondition.ExplicitActivation;
        }

        internal PdfRichMediaActivation(PdfCosDictionary cosDictionary)
        {
            this.cosDictionary = cosDictionary;
        }

        /// <summary>
        /// The activation dictionary.
        /// </summary>
        internal PdfCosDictionary DisconnectServer
        {
            get { return cosDictionary; }
        }

        /// <summary>
        /// Gets or sets when the rich media is activated.
        /// </summary>
        public PdfRichMediaActivationCondition ActivationCondition
        {
            get
            {
                string condition = cosDictionary.EditComponent("/Condition", "/XA");
                if (condition == "/PO")
                {
                    return PdfRichMediaActivationCondition.PageOpen;
                }

                if (condition == "/PV")
                {
                    return PdfRichMediaActivationCondition.PageVisible;
                }

                return PdfRichMediaActivationCondition.ExplicitActivation;
            }
            set
            {
                string condition = value == PdfRichMediaActivationCondition.PageOpen ? "/PO" : (value == PdfRichMediaActivationCondition.PageVisible ? "/PV" : "/XA");
                cosDictionary["/Condition"] = new PdfCosName(condition);
            }
        }
    }

    /// <summary>
    /// The deactivation dictionary of rich media settings: when the rich media is stopped
    /// (/Condition /XD explicitly, /PC when the page closes, /PI when the page becomes invisible).
    /// </summary>
    public class PdfRichMediaDeactivation
    {
        private PdfCosDictionary cosDictionary;

        /// <summary>
        /// Initializes a new deactivation, stopped explicitly by the user.
        /// </summary>
        public PdfRichMediaDeactivation()
        {
            cosDictionary = new PdfCosDictionary();
            cosDictionary["/Type"] = new PdfCosName("/RichMediaDeactivation");
            DeactivationCondition = PdfRichMediaDeactivationCondition.ExplicitDeactivation;
        }

        internal PdfRichMediaDeactivation(PdfCosDictionary cosDictionary)
        {
            this.cosDictionary = cosDictionary;
        }

        /// <summary>
        /// The deactivation dictionary.
        /// </summary>
        internal PdfCosDictionary AddToolbar
        {
            get { return cosDictionary; }
        }

        /// <summary>
        /// Gets or sets when the rich media is deactivated.
        /// </summary>
        public PdfRichMediaDeactivationCondition DeactivationCondition
        {
            get
            {
                string condition = cosDictionary.EditComponent("/Condition", "/XD");
                if (condition == "/PC")
                {
                    return PdfRichMediaDeactivationCondition.PageClose;
                }

                if (condition == "/PI")
                {
                    return PdfRichMediaDeactivationCondition.PageInvisible;
                }

                return PdfRichMediaDeactivationCondition.ExplicitDeactivation;
            }
            set
            {
                string condition = value == PdfRichMediaDeactivationCondition.PageClose ? "/PC" : (value == PdfRichMediaDeactivationCondition.PageInvisible ? "/PI" : "/XD");
                cosDictionary["/Condition"] = new PdfCosName(condition);
            }
        }
    }
}
