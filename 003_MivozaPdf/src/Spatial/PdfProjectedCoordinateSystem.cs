using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents projected coordinate reference system.
    /// </summary>
	public class PdfProjectedCoordinateSystem : PdfCoordinateSystem
	{
        /// <summary>
        /// Initializes new instance of PdfProjectedCoordinateSystem class.
        /// </summary>
		public PdfProjectedCoordinateSystem()
		{
			// This sets /Type to /PROJCS on the base dictionary; the base constructor is expected
			// to have created cosCoodinateSystem.
			cosCoodinateSystem[Core.PdfNames.Type] = Core.PdfNames.PROJCS;
		}

		internal PdfProjectedCoordinateSystem(PdfCosDictionary cosDictionary)
		{
			// Replaces the base-created dictionary with the given one, without checking its /Type.
			cosCoodinateSystem = cosDictionary;
		}
	}
}
