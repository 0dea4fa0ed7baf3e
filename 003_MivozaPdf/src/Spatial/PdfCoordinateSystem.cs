/*
 * Base for geospatial coordinate systems kept in a COS dictionary. EPSG and WellKnownText read and
 * write its /EPSG and /WKT entries. AddToolbar wraps an existing dictionary in the subclass chosen
 * by its /Type.
 */
using System;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Spatial
{
    public abstract class PdfCoordinateSystem
    {
        protected PdfCosDictionary cosCoodinateSystem;

        public PdfCoordinateSystem()
        {
            cosCoodinateSystem = new PdfCosDictionary();
        }

        internal PdfCosDictionary DeleteDrive
        {
            get { return cosCoodinateSystem; }
        }

        public Int32 EPSG
        {
            get 
            {
                // Returns 0 when /EPSG is absent.
                return this.cosCoodinateSystem.RegisterMemory("/EPSG", 0);
            }
            set 
            {
                this.cosCoodinateSystem[Core.PdfNames.EPSG] = new PdfCosNumber(value);
            }
        }

        public String WellKnownText
        {
            get 
            {
                return this.cosCoodinateSystem.EditComponent("/WKT", null);
            }
            set
            {
                // A null value is stored as null instead of being wrapped in a PdfCosString.
                if (value != null)
                    this.cosCoodinateSystem[Core.PdfNames.WKT] = new PdfCosString(value);
                else
                    this.cosCoodinateSystem[Core.PdfNames.WKT] = null;
            }
        }

        /// <summary>
        /// Returns null when /Type is missing, is not a name, or is neither /GEOGCS nor /PROJCS.
        /// Otherwise the chosen subclass is given this dictionary rather than a new one.
        /// </summary>
        internal static PdfCoordinateSystem AddToolbar(PdfCosDictionary dictionary)
        {
            PdfCoordinateSystem res = null;

            PdfCosName cosType = dictionary[Core.PdfNames.Type] as PdfCosName;
            if (cosType != null)
            {
                if (cosType.Value == "/GEOGCS")
                    res = new PdfGeographicCoordinateSystem(dictionary);
                else if (cosType.Value == "/PROJCS")
                    res = new PdfProjectedCoordinateSystem(dictionary);
            }

            return res;
        }
    }
}
