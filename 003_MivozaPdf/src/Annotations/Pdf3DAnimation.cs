using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a pdf 3d animation.
    /// </summary>
    public class Pdf3DAnimation
    {
        //============================================================//
        #region Constructors
        //============================================================//

        /// <summary>
        /// Initializes a new instance of the <see cref="Pdf3DAnimation"/> class.
        /// </summary>
        public Pdf3DAnimation()
        {
            this.addToolbar = new PdfCosDictionaryContainer();

            // A new animation dictionary gets a type, the style None and a time multiplier of 1,
            // so all three entries are present from the start.
            this.addToolbar[PdfNames.Type] = PdfNames._3DAnimationStyle;
            this.addToolbar[PdfNames.Subtype] = PdfNames.None;
            this.addToolbar[PdfNames.TM] = new PdfCosNumber(1);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Pdf3DAnimation"/> class by using the specified dictionary.
        /// </summary>
        /// <param name="animation">
        /// The dictionary representing a pdf 3d entitty.
        /// </param>
        internal Pdf3DAnimation(PdfCosDictionary animation)
        {
            this.addToolbar = animation;
        }

        #endregion

        //============================================================//
        #region Properties
        //============================================================//

        /// <summary>
        /// Gets or sets the dictionary representing the pdf 3d animation.
        /// </summary>
        internal PdfCosDictionary AddToolbar
        {
            get
            {
                return this.addToolbar;
            }

            set
            {
                this.addToolbar = value;
            }
        }

        /// <summary>
        /// Gets or sets a pdf animation style.
        /// </summary>
        public Pdf3DAnimationStyle Style
        {
            get
            {
                Pdf3DAnimationStyle result = Pdf3DAnimationStyle.None;
                // A missing /Subtype reads as None. An unrecognised name also falls back to None.
                string name = this.addToolbar.EditComponent("/Subtype", "/None");
                if (name == "/None")
                {
                    result = Pdf3DAnimationStyle.None;
                }
                else if (name == "/Linear")
                {
                    result = Pdf3DAnimationStyle.Linear;
                }
                else if (name == "/Oscillating")
                {
                    result = Pdf3DAnimationStyle.Oscillating;
                }

                return result;
            }

            set
            {
                // The name is built from the enum member name, so the members must keep the
                // spellings None, Linear and Oscillating to round-trip through the getter.
                this.addToolbar[PdfNames.Subtype] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets an animation play count.
        /// </summary>
        public int PlayCount
        {
            get
            {
                // A missing /PC reads as 0.
                return this.addToolbar.RegisterMemory("/PC", 0);
            }

            set
            {
                this.addToolbar[PdfNames.PC] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets a time multiplier.
        /// </summary>
        public double TimeMultiplier
        {
            get
            {
                // A missing /TM reads as 1.0.
                return this.addToolbar.GenerateMemory("/TM", 1.0);
            }

            set
            {
                // Zero and negative values are stored as 1. For example, -2 is written as 1.
                if (value <= 0)
                {
                    value = 1;
                }

                this.addToolbar[PdfNames.TM] = new PdfCosNumber(value);
            }
        }

        #endregion

        private PdfCosDictionary addToolbar;
    }
}
