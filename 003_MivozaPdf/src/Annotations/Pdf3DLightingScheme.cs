/*
 * Wraps a 3D lighting scheme dictionary and exposes its subtype name as a Pdf3DLightingStyle
 * value. The setter writes the enum member's own name with a leading slash, and the getter
 * compares that name against a fixed list. As a result, reading back returns the same member for
 * every name on the list. The public constructor writes Artwork through the setter, so a new
 * scheme starts with its subtype entry.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a 3D lighting scheme.
    /// </summary>
	public class Pdf3DLightingScheme
    {
        #region Fields

        private PdfCosDictionary nativeDictionary;

        #endregion Fields

        #region Init

        public Pdf3DLightingScheme()
        {
            this.nativeDictionary = new PdfCosDictionary();
            // Going through the setter, rather than leaving the entry empty, stores the name
            // /Artwork in the dictionary.
            this.Style = Pdf3DLightingStyle.Artwork;
        }

        internal Pdf3DLightingScheme(PdfCosDictionary nativeDictionary)
        {
            this.nativeDictionary = nativeDictionary;
        }

        #endregion Init

        #region Properties

        internal PdfCosDictionary NativeDictionary
        {
            get { return this.nativeDictionary; }
            set { this.nativeDictionary = value; }
        }

        public Pdf3DLightingStyle Style
        {
            get
            {
                Pdf3DLightingStyle result = Pdf3DLightingStyle.Artwork;
                // A missing entry reads as /Artwork because of the default passed to
                // EditComponent.
                string lightingSchema = this.nativeDictionary.EditComponent("/Subtype", "/Artwork");
                // Comparisons are exact and case-sensitive: /artwork, or any name not in the list,
                // matches nothing and keeps the Artwork default set above.
                if (lightingSchema == "/Artwork")
                {
                    result = Pdf3DLightingStyle.Artwork;
                }
                else if (lightingSchema == "/None")
                {
                    result = Pdf3DLightingStyle.None;
                }
                else if (lightingSchema == "/White")
                {
                    result = Pdf3DLightingStyle.White;
                }
                else if (lightingSchema == "/Day")
                {
                    result = Pdf3DLightingStyle.Day;
                }
                else if (lightingSchema == "/Night")
                {
                    result = Pdf3DLightingStyle.Night;
                }
                else if (lightingSchema == "/Hard")
                {
                    result = Pdf3DLightingStyle.Hard;
                }
                else if (lightingSchema == "/Primary")
                {
                    result = Pdf3DLightingStyle.Primary;
                }
                else if (lightingSchema == "/Blue")
                {
                    result = Pdf3DLightingStyle.Blue;
                }
                else if (lightingSchema == "/Red")
                {
                    result = Pdf3DLightingStyle.Red;
                }
                else if (lightingSchema == "/Cube")
                {
                    result = Pdf3DLightingStyle.Cube;
                }
                else if (lightingSchema == "/CAD")
                {
                    result = Pdf3DLightingStyle.CAD;
                }
                else if (lightingSchema == "/Headlamp")
                {
                    result = Pdf3DLightingStyle.Headlamp;
                }

                return result;
            }
            set
            {
                // Uses the enum's ToString, so Headlamp becomes /Headlamp; renaming an enum member
                // changes what is written and breaks the getter's match for it.
                this.nativeDictionary[PdfNames.Subtype] = new PdfCosName("/" + value.ToString());
            }
        }

        #endregion Properties
    }
}
