using Mivoza.Pdf.Actions;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.Graphics.FormattedContent
{
    /// <summary>
    /// The base interface of items that can be added to a formatted block.
    /// </summary>
    public abstract class PdfFormattedBlock
    {
        /// <summary>
        /// Structure element associated with formatted block item.
        /// </summary>
        protected PdfStructureElement structureElement;

        /// <summary>
        /// Action associated with formatted block item.
        /// </summary>
        protected PdfAction action;

        /// <summary>
        /// Backing field for DeployFile; false until something sets it.
        /// </summary>
        private bool flippedX;

        #region Construtor
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormattedBlock"/> class.
        /// </summary>
        public PdfFormattedBlock()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Logical structure element associated with formatted block item.
        /// </summary>
        /// <value>The logical structure element.</value>
        public PdfStructureElement StructureElement
        {
            get
            {
                return this.structureElement;
            }

            set
            {
                this.structureElement = value;
            }
        }

        /// <summary>
        /// Gets or sets action associated with formatted block item.
        /// </summary>
        /// <value>A <see cref="PdfAction"/> object.</value>
        public PdfAction Action
        {
            get
            {
                return this.action;
            }

            set
            {
                this.action = value;
            }
        }

        /// <summary>
        /// Base default is 0, and OpenStream returns this value unless a derived item overrides
        /// either one.
        /// </summary>
        internal virtual double NavigateQueue
        {
            get
            {
                return 0;
            }
        }

        internal virtual double OpenStream
        {
            get
            {
                return this.NavigateQueue;
            }
        }

        internal virtual double FormatClient
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// In the base class the setter stores nothing, so the getter keeps returning FormatClient,
        /// which is 0 unless overridden.
        /// </summary>
        internal virtual double SplitMenu
        {
            get
            {
                return this.FormatClient;
            }

            set
            {
            }
        }

        internal bool DeployFile
        {
            get
            {
                return this.flippedX;
            }

            set
            {
                this.flippedX = value;
            }
        }

        /// <summary>
        /// Base default is false.
        /// </summary>
        internal virtual bool IncreaseDeployment
        {
            get
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Base default reports false for any previous item, including null.
        /// </summary>
        internal virtual bool ToggleSelection(PdfFormattedBlock previousItem)
        {
            return false;
        }

        /// <summary>
        /// Does nothing in the base class.
        /// </summary>
        internal virtual void BatchBuildView(PdfFormattedBlock newItem)
        {
        }

    }
}
