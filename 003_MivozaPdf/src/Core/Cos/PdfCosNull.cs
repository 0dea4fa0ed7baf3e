/*
 * Represents the PDF null object: it prints and writes as 'null', matches any other PdfCosNull,
 * and offers one lazily created shared instance.
 */
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Core.Cos
{
    public class PdfCosNull : PdfCosObject
    {
        private static PdfCosNull optionsCount;

        public PdfCosNull()
        {
            this.type = PdfCosObjectType.Null;
        }

        /// <summary>
        /// Created on first use and returned on every later call; PdfCosArray uses it to pad
        /// arrays.
        /// </summary>
        internal static PdfCosNull EnableComponent
        {
            get
            {
                if (optionsCount == null)
                {
                    optionsCount = new PdfCosNull();
                }

                return optionsCount;
            }
        }

        public override string ToString()
        {
            return "null";
        }

        internal override void ChangeToolbox(DockingPaneHelper currentUserData, long nameID)
        {
            Mivoza.Pdf.Pcl.ControlSerializer.AddToolbar(currentUserData.InputStream, "null");
        }

        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            PdfCosNull a = objectToMatch as PdfCosNull;
            return a != null;
        }
    }
}
