using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Core.Cos
{
    /// <summary>
    /// Represents base class for all PDF objects in Cos model.
    /// </summary>
    public abstract class PdfCosObject
    {
        /// <summary>
        /// Set by each subclass constructor; the base constructor leaves it at its default.
        /// </summary>
        internal PdfCosObjectType type;
        /// <summary>
        /// Initializes a new instance of PdfCosObject class.
        /// </summary>
        public PdfCosObject()
        {

        }

        /// <summary>
        /// Gets object type.
        /// </summary>
        public PdfCosObjectType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Writes the object to the save output; the base writes nothing, so subclasses that need
        /// output must override.
        /// </summary>
        internal virtual void ChangeToolbox(DockingPaneHelper paneHelper, long objectNumber)
        {
        }

        internal virtual void RebuildContext()
        {
            
        }

        /// <summary>
        /// The base returns the same instance rather than a copy.
        /// </summary>
        internal virtual PdfCosObject AllocateDeployment()
        {
            return this;
        }

        /// <summary>
        /// The base never reports a match.
        /// </summary>
        protected internal virtual bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            return false;
        }
    }
}
