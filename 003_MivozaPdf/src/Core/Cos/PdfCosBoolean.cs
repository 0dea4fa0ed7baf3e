/*
 * Wraps a single PDF boolean value and provides shared True and False instances, a 'true' or
 * 'false' text form used both by ToString and by serialization, value-based matching and copying.
 */
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Core.Cos
{
    public class PdfCosBoolean : PdfCosObject
    {
        private bool dataAvailable;

        public PdfCosBoolean()
        {
            this.type = PdfCosObjectType.Bool;
        }

        public PdfCosBoolean(bool value)
            : this()
        {
            this.dataAvailable = value;
        }

        /// <summary>
        /// Shared instances created when the type is initialised; the getters below re-create them
        /// only if a field is null.
        /// </summary>
        private static PdfCosBoolean cancelLength = new PdfCosBoolean(true);
        private static PdfCosBoolean activeLock = new PdfCosBoolean(false);

        /// <summary>
        /// The returned object is shared and its Value is settable, so changing it alters every
        /// holder of PdfCosBoolean.True.
        /// </summary>
        public static PdfCosBoolean True
        {
            get
            {
                if (cancelLength == null)
                {
                    cancelLength = new PdfCosBoolean(true);
                }

                return cancelLength;
            }
        }

        public static PdfCosBoolean False
        {
            get
            {
                if (activeLock == null)
                {
                    activeLock = new PdfCosBoolean(false);
                }

                return activeLock;
            }
        }


        public bool Value
        {
            get
            {
                return dataAvailable;
            }
            set
            {
                dataAvailable = value;
            }
        }

        public override string ToString()
        {
            if (dataAvailable)
            {
                return "true";
            }

            return "false";
        }

        internal override void ChangeToolbox(DockingPaneHelper currentUserData, long nameID)
        {
            Mivoza.Pdf.Pcl.ControlSerializer.AddToolbar(currentUserData.InputStream, dataAvailable ? "true" : "false");
        }

        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            PdfCosBoolean a = objectToMatch as PdfCosBoolean;
            if (a == null)
            {
                return false;
            }

            // Matches any PdfCosBoolean with the same value, whether shared or not.
            return a.Value == this.Value;
        }

        internal override PdfCosObject AllocateDeployment()
        {
            // The copy is a new object, never the shared True or False instance.
            return new PdfCosBoolean(this.dataAvailable);
        }
    }
}
