/*
 * Wraps a point-data dictionary typed PtData with subtype Cloud. Its Names entry is exposed as an
 * array of point-type values and its XPTS entry as an array of number rows. Each property reads
 * its entry, or rebuilds it in full, on every access, so nothing is cached between calls.
 */
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents point data ExData object.
    /// </summary>
    public class PdfPointData
    {
        private PdfCosDictionary cosPointData;

        /// <summary>
        /// Initializes new instance of PdfPointData class.
        /// </summary>
        public PdfPointData()
        {
            // A new object gets Type and Subtype set. The internal constructor adopts a loaded
            // dictionary without writing either entry.
            cosPointData = new PdfCosDictionaryContainer();
            cosPointData[Core.PdfNames.Type] = Core.PdfNames.PtData;
            cosPointData[Core.PdfNames.Subtype] = Core.PdfNames.Cloud;
        }

        internal PdfPointData(PdfCosDictionary cosDictionary)
        {
            cosPointData = cosDictionary;
        }

        internal PdfCosDictionary CosDictionary
        {
            get
            {
                return cosPointData;
            }
        }

        /// <summary>
        /// Gets or sets array of 3D point types.
        /// </summary>
        public PdfPointDataType[] PointTypes
        {
            get
            {
                PdfPointDataType[] types = null;
                PdfCosArray typesArray = cosPointData[Core.PdfNames.Names] as PdfCosArray;

                if (typesArray != null)
                {
                    // The result has one slot per Names element. A name other than LAT, LON or ALT
                    // leaves its slot at the enum's default value instead of being skipped, so
                    // positions match the stored array.
                    types = new PdfPointDataType[typesArray.Length];

                    for (int i = 0; i < types.Length; i++)
                    {
                        string typeName = typesArray.GetElementAsString(i);
                        switch (typeName)
                        {
                            case "/LAT":
                                types[i] = PdfPointDataType.Latitude;
                                break;
                            case "/LON":
                                types[i] = PdfPointDataType.Longitude;
                                break;
                            case "/ALT":
                                types[i] = PdfPointDataType.Altitude;
                                break;
                        }
                    }
                }

                return types;
            }
            set
            {
                // A null array throws, so this setter cannot clear Names.
                if (value == null)
                {
                    throw new System.ArgumentNullException("PointTypes");
                }

                // A fresh array replaces Names on each set. Values outside the three handled cases
                // are skipped, so the stored array can be shorter than the input.
                PdfCosArray typesArray = new PdfCosArray();
                for (int i = 0; i < value.Length; i++)
                {
                    switch (value[i])
                    {
                        case PdfPointDataType.Latitude:
                            typesArray.Add(Core.PdfNames.LAT);
                            break;
                        case PdfPointDataType.Longitude:
                            typesArray.Add(Core.PdfNames.LON);
                            break;
                        case PdfPointDataType.Altitude:
                            typesArray.Add(Core.PdfNames.ALT);
                            break;
                    }
                }

                cosPointData[Core.PdfNames.Names] = typesArray;
            }
        }

        /// <summary>
        /// Gets or sets array of double arrays containing 3D points.
        /// </summary>
        public double[][] ExtendedPoints
        {
            get
            {
                double[][] points = null;
                PdfCosArray extendedPointsArray = cosPointData[Core.PdfNames.XPTS] as PdfCosArray;

                if (extendedPointsArray != null)
                {
                    // One slot per XPTS element. An element that is not an array stays null, so
                    // positions match the stored array.
                    points = new double[extendedPointsArray.Length][];
                    for (int i = 0; i < extendedPointsArray.Length; i++)
                    {
                        PdfCosArray point = extendedPointsArray[i] as PdfCosArray;
                        if (point != null)
                        {
                            points[i] = point.LoadConfig();
                        }
                    }
                }

                return points;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("ExtendedPoints");
                }

                // The new array is put into the dictionary before it is filled, and it replaces
                // any previous XPTS entry.
                PdfCosArray extendedPointsArray = new PdfCosArray();
                cosPointData[Core.PdfNames.XPTS] = extendedPointsArray;

                for (int i = 0; i < value.Length; i++)
                {
                    double[] points = value[i];
                    // Null rows are dropped, so later rows move up. Input of three rows with the
                    // middle one null stores two rows, and reading back gives two.
                    if (points != null)
                    {
                        extendedPointsArray.Add(new PdfCosArray(points));
                    }
                }
            }
        }
    }
}
