/*
 * Carries an arbitrary object in AllocateServer while always presenting itself as PDF null:
 * UpdateCondition and ChangeToolbox both produce 'null' whatever the held object is.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.DigitalSignatures;

namespace Mivoza.Pdf.Pcl
{
    internal class FormDesigner : PdfCosObject
    {
        private object messageLength;

        internal FormDesigner()
        {
        }

        internal FormDesigner(object currentUserData)
        {
            this.messageLength = currentUserData;
        }

        internal object AllocateServer
        {
            get
            {
                return messageLength;
            }
            set
            {
                messageLength = value;
            }
        }

        public virtual string UpdateCondition()
        {
            return "null";
        }

        internal override void ChangeToolbox(DockingPaneHelper currentUserData, long nameID)
        {
            Mivoza.Pdf.Pcl.ControlSerializer.AddToolbar(currentUserData.InputStream, "null");
        }
    }
}
