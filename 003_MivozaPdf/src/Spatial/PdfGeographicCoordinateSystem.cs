/*
 * Geographic coordinate system: new instances set /Type to /GEOGCS, while the internal constructor
 * swaps in an existing dictionary unchanged.
 */
using System;

namespace Mivoza.Pdf.Spatial
{
    public class PdfGeographicCoordinateSystem : PdfCoordinateSystem
    {
        public PdfGeographicCoordinateSystem()
        {
            this.cosCoodinateSystem[Core.PdfNames.Type] = Core.PdfNames.GEOGCS;       
        }

        internal PdfGeographicCoordinateSystem(Core.Cos.PdfCosDictionary dictionary)
        {
            this.cosCoodinateSystem = dictionary;
        }
    }
}
