/*
 * Wraps a measure dictionary whose Subtype is GEO and exposes its entries as typed properties.
 * Most properties read and write the cosMeasure dictionary inherited from PdfMeasure on every
 * access instead of caching values. Bounds, GeographicPoints and LocalPoints are stored as flat
 * number arrays of pairs and rebuilt into PdfPoint arrays on each get. The three preferred-unit
 * properties share one PDU array: slot 0 holds distance, slot 1 area and slot 2 angle, and each
 * setter creates or pads that array before writing its own slot. The two coordinate systems are
 * kept in fields, filled when loading and mirrored into the GCS and DCS entries by their setters.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents geospatial measure.
    /// </summary>
	public class PdfGeospatialMeasure : PdfMeasure
	{
		/// <summary>
		/// Filled from the GCS entry by the loading constructor and replaced by the
		/// CoordinateSystem setter; stays null if the dictionary had no GCS dictionary.
		/// </summary>
		private PdfCoordinateSystem pdfCoordinateSystem;
		/// <summary>
		/// Filled from the DCS entry by the loading constructor; the DisplayCoordinateSystem setter
		/// keeps it and the DCS entry in step.
		/// </summary>
		private PdfCoordinateSystem pdfDisplayCoordinateSystem;

		/// <summary>
		/// Initializes new instance of the PdfGeospatialMeasure class.
		/// </summary>
		public PdfGeospatialMeasure()
			: base()
		{
			// PdfMeasure.CreateMeasureObject checks for Subtype /GEO, so a measure built here is
			// read back as a PdfGeospatialMeasure by that factory.
			cosMeasure[Core.PdfNames.Subtype] = Core.PdfNames.GEO;
		}

		internal PdfGeospatialMeasure(PdfCosDictionary cosDictionary)
		{
			// The implicit base() call has already built a new dictionary with Type set. This
			// assignment replaces that dictionary, so the loaded dictionary is used as it is and
			// nothing is written into it here.
			cosMeasure = cosDictionary;

            // An absent GCS entry, or one that is not a dictionary, leaves pdfCoordinateSystem
            // null, and CoordinateSystem then returns null.
            PdfCosDictionary geographicCoordinateSystem = cosDictionary[Core.PdfNames.GCS] as PdfCosDictionary;
            if (geographicCoordinateSystem != null)
            {
                this.pdfCoordinateSystem = PdfCoordinateSystem.AddToolbar(geographicCoordinateSystem);
            }

            PdfCosDictionary displayCoordinateSystem = cosDictionary[Core.PdfNames.DCS] as PdfCosDictionary;
            if (displayCoordinateSystem != null)
            {
                this.pdfDisplayCoordinateSystem = PdfCoordinateSystem.AddToolbar(displayCoordinateSystem);
            }
        }

		/// <summary>
		/// Gets or sets the geographic bounds for the measurement area.
		/// </summary>
		public PdfPoint[] Bounds
		{
			get
			{
				PdfPoint[] points = null;
				// Returns null when Bounds is absent or not an array. The flat numbers are read as
				// x,y pairs, and integer division drops an odd trailing value: 5 numbers give 2
				// points, and the fifth is ignored.
				PdfCosArray boundsArray = cosMeasure[Core.PdfNames.Bounds] as PdfCosArray;
				if (boundsArray != null)
				{
					double[] bounds = boundsArray.LoadConfig();

					points = new PdfPoint[bounds.Length / 2];

					for (int i = 0; i < points.Length; i++)
					{
						points[i] = new PdfPoint(bounds[2 * i], bounds[2 * i + 1]);
					}
				}

				return points;
			}
			set
			{
				if (value != null)
				{
					// Each point takes two slots, X then Y. A null point leaves its pair at 0, 0
					// instead of shortening the array, so positions stay aligned with the input.
					double[] bounds = new double[2 * value.Length];

					for (int i = 0; i < value.Length; i++)
					{
						if (value[i] != null)
						{
							bounds[2 * i] = value[i].X;
							bounds[2 * i + 1] = value[i].Y;
						}
					}

					cosMeasure[Core.PdfNames.Bounds] = new PdfCosArray(bounds);

				}
				else
				{
					// A null value sets the Bounds entry to null instead of throwing, unlike
					// CoordinateSystem and GeographicPoints.
					cosMeasure[Core.PdfNames.Bounds] = null;
				}
			}
		}

        /// <summary>
        /// Gets or sets PdfCoordinateSystem.
        /// </summary>
        public PdfCoordinateSystem CoordinateSystem
		{
			get
			{
				return pdfCoordinateSystem;
			}

			set
			{
				// Null is rejected here, while DisplayCoordinateSystem accepts it. The field and
				// the GCS entry are updated together, so the getter and the dictionary agree.
				if (value == null)
				{
					throw new System.ArgumentNullException("CoordinateSystem");
				}

				pdfCoordinateSystem = value;
				this.cosMeasure[Core.PdfNames.GCS] = pdfCoordinateSystem.DeleteDrive;
			}
		}

        /// <summary>
        /// Gets or sets geographic coordinate system used to associate geographic coordinates to projected coordinates.
        /// </summary>
        public PdfCoordinateSystem DisplayCoordinateSystem
		{
			get
			{
				return pdfDisplayCoordinateSystem;
			}

			set
			{
                this.pdfDisplayCoordinateSystem = value;
                // Null sets the DCS entry to null, so the dictionary no longer refers to the
                // previous display system.
                if (this.pdfDisplayCoordinateSystem != null)
                {
                    this.cosMeasure[Core.PdfNames.DCS] = this.pdfDisplayCoordinateSystem.DeleteDrive;
                }
                else
                {
                    this.cosMeasure[Core.PdfNames.DCS] = null;
                }
			}
		}

		/// <summary>
		/// Gets or sets preferred units for portraying distance. Returns PreferredDisplayUnit.Metre by default.
		/// </summary>
		public PdfPreferredDisplayUnit PreferredDistanceDisplayUnit
		{
			get
			{
				// Metre is returned when PDU is missing or empty, or when slot 0 holds a name not
				// listed below.
				PdfPreferredDisplayUnit unit = PdfPreferredDisplayUnit.Metre;
				PdfCosArray pduArray = cosMeasure[Core.PdfNames.PDU] as PdfCosArray;
				if (pduArray != null && pduArray.Length > 0)
				{
					string unitName = pduArray.GetElementAsString(0);

					if (unitName == "/M")
					{
						unit = PdfPreferredDisplayUnit.Metre;
					}
					else if (unitName == "/KM")
					{
						unit = PdfPreferredDisplayUnit.Kilometre;
					}
					else if (unitName == "/FT")
					{
						unit = PdfPreferredDisplayUnit.Foot;
					}
					else if (unitName == "/USFT")
					{
						unit = PdfPreferredDisplayUnit.USFoot;
					}
					else if (unitName == "/MI")
					{
						unit = PdfPreferredDisplayUnit.Mile;
					}
					else if (unitName == "/NM")
					{
						unit = PdfPreferredDisplayUnit.NauticalMile;
					}
				}

				return unit;
			}
			set
			{
				// Only underlying values 1 through 6 pass. Area units use 101 to 106 and angular
				// units use 201 to 202, so passing an area or angle unit here throws.
				if ((int)value < 1 || (int)value > 6)
				{
					throw new System.ArgumentOutOfRangeException("PreferredDistanceDisplayUnit");
				}

				PdfCosArray pduArray = cosMeasure[Core.PdfNames.PDU] as PdfCosArray;
				if (pduArray == null)
				{
					// A new PDU array is seeded with default names for all three slots, so writing
					// one slot still leaves names in the other two.
					pduArray = new PdfCosArray();
					pduArray.Add(Core.PdfNames.M);
					pduArray.Add(Core.PdfNames.SQM);
					pduArray.Add(Core.PdfNames.DEG);
					cosMeasure[Core.PdfNames.PDU] = pduArray;
				}

				// An existing shorter array is padded with null entries up to three elements, so
				// indexing slot 0, 1 or 2 below stays in range.
				while (pduArray.Length < 3)
				{
					pduArray.Add(PdfCosNull.EnableComponent);
				}

				PdfCosObject cosUnit = PdfCosNull.EnableComponent;

				if (value == PdfPreferredDisplayUnit.Metre)
				{
					cosUnit = Core.PdfNames.M;
				}
				else if (value == PdfPreferredDisplayUnit.Kilometre)
				{
					cosUnit = Core.PdfNames.KM;
				}
				else if (value == PdfPreferredDisplayUnit.Foot)
				{
					cosUnit = Core.PdfNames.FT;
				}
				else if (value == PdfPreferredDisplayUnit.USFoot)
				{
					cosUnit = Core.PdfNames.USFT;
				}
				else if (value == PdfPreferredDisplayUnit.Mile)
				{
					cosUnit = Core.PdfNames.MI;
				}
				else if (value == PdfPreferredDisplayUnit.NauticalMile)
				{
					cosUnit = Core.PdfNames.NM;
				}

				// Only slot 0 is replaced; the area and angle slots keep whatever they held.
				pduArray[0] = cosUnit;
			}
		}

		/// <summary>
		/// Gets or sets preferred units for portraying area measurement. Returns PreferredDisplayUnit.SquareMetre by default.
		/// </summary>
		public PdfPreferredDisplayUnit PreferredAreaDisplayUnit
		{
			get
			{
				// SquareMetre is the fallback when PDU is missing or empty, or when slot 1 holds
				// an unlisted name.
				PdfPreferredDisplayUnit unit = PdfPreferredDisplayUnit.SquareMetre;
				PdfCosArray pduArray = cosMeasure[Core.PdfNames.PDU] as PdfCosArray;
				if (pduArray != null && pduArray.Length > 0)
				{
					string unitName = pduArray.GetElementAsString(1);
					if (unitName == "/SQM")
					{
						unit = PdfPreferredDisplayUnit.SquareMetre;
					}
					else if (unitName == "/HA")
					{
						unit = PdfPreferredDisplayUnit.Hectare;
					}
					else if (unitName == "/SQKM")
					{
						unit = PdfPreferredDisplayUnit.SquareKilometre;
					}
					else if (unitName == "/SQFT")
					{
						unit = PdfPreferredDisplayUnit.SquareUSFoot;
					}
					else if (unitName == "/A")
					{
						unit = PdfPreferredDisplayUnit.Acre;
					}
					else if (unitName == "/SQMI")
					{
						unit = PdfPreferredDisplayUnit.SquareMile;
					}
				}

				return unit;
			}
			set
			{
				// The 101 to 106 range separates area units from the distance and angle values of
				// the same enum.
				if ((int)value < 101 || (int)value > 106)
				{
					throw new System.ArgumentOutOfRangeException("PreferredAreaDisplayUnit");
				}

				PdfCosArray pduArray = cosMeasure[Core.PdfNames.PDU] as PdfCosArray;
				if (pduArray == null)
				{
					pduArray = new PdfCosArray();
					pduArray.Add(Core.PdfNames.M);
					pduArray.Add(Core.PdfNames.SQM);
					pduArray.Add(Core.PdfNames.DEG);
					cosMeasure[Core.PdfNames.PDU] = pduArray;
				}

				while (pduArray.Length < 3)
				{
					pduArray.Add(PdfCosNull.EnableComponent);
				}

				PdfCosObject areaUnit = PdfCosNull.EnableComponent;

				if (value == PdfPreferredDisplayUnit.SquareMetre)
				{
					areaUnit = Core.PdfNames.SQM;
				}
				else if (value == PdfPreferredDisplayUnit.Hectare)
				{
					areaUnit = Core.PdfNames.HA;
				}
				else if (value == PdfPreferredDisplayUnit.SquareKilometre)
				{
					areaUnit = Core.PdfNames.SQKM;
				}
				else if (value == PdfPreferredDisplayUnit.SquareUSFoot)
				{
					areaUnit = Core.PdfNames.SQFT;
				}
				else if (value == PdfPreferredDisplayUnit.Acre)
				{
					areaUnit = Core.PdfNames.A;
				}
				else if (value == PdfPreferredDisplayUnit.SquareMile)
				{
					areaUnit = Core.PdfNames.SQMI;
				}

				// Writes only slot 1, leaving the distance and angle choices untouched.
				pduArray[1] = areaUnit;
			}
		}

		/// <summary>
		/// Gets or sets preferred units for portraying angular measurement. Returns PreferredDisplayUnit.Degree by default.
		/// </summary>
		public PdfPreferredDisplayUnit PreferredAngularDisplayUnit
		{
			get
			{
				// Degree is the fallback; only DEG and GRD are recognized in slot 2.
				PdfPreferredDisplayUnit unit = PdfPreferredDisplayUnit.Degree;
				PdfCosArray pduArray = cosMeasure[Core.PdfNames.PDU] as PdfCosArray;
				if (pduArray != null && pduArray.Length > 0)
				{
					string unitName = pduArray.GetElementAsString(2);
					if (unitName == "/DEG")
					{
						unit = PdfPreferredDisplayUnit.Degree;
					}
					else if (unitName == "/GRD")
					{
						unit = PdfPreferredDisplayUnit.Grad;
					}
				}

				return unit;
			}
			set
			{
				if ((int)value < 201 || (int)value > 202)
				{
					throw new System.ArgumentOutOfRangeException("PreferredAngularDisplayUnit");
				}

				PdfCosArray pduArray = cosMeasure[Core.PdfNames.PDU] as PdfCosArray;
				if (pduArray == null)
				{
					pduArray = new PdfCosArray();
					pduArray.Add(Core.PdfNames.M);
					pduArray.Add(Core.PdfNames.SQM);
					pduArray.Add(Core.PdfNames.DEG);
					cosMeasure[Core.PdfNames.PDU] = pduArray;
				}

				while (pduArray.Length < 3)
				{
					pduArray.Add(PdfCosNull.EnableComponent);
				}

				PdfCosObject angleUnit = PdfCosNull.EnableComponent;

				if (value == PdfPreferredDisplayUnit.Degree)
				{
					angleUnit = Core.PdfNames.DEG;
				}
				else if (value == PdfPreferredDisplayUnit.Grad)
				{
					angleUnit = Core.PdfNames.GRD;
				}

				// Writes only slot 2, leaving the distance and area slots as they were.
				pduArray[2] = angleUnit;
			}
		}

		/// <summary>
		/// Gets or sets array of geographic coordinates.
		/// </summary>
		public PdfPoint[] GeographicPoints
		{
			get
			{
				PdfPoint[] points = null;

				// GPTS pairs are stored in the opposite order to PdfPoint: the first number of
				// each pair becomes Y and the second becomes X. For a stored pair 40, -75, the
				// point is X = -75, Y = 40.
				PdfCosArray geographicPointArray = cosMeasure[Core.PdfNames.GPTS] as PdfCosArray;
				if (geographicPointArray != null)
				{
					double[] geographicPoints = geographicPointArray.LoadConfig();

					points = new PdfPoint[geographicPoints.Length / 2];

					for (int i = 0; i < points.Length; i++)
					{
						points[i] = new PdfPoint(geographicPoints[(2 * i) + 1], geographicPoints[(2 * i)]);
					}
				}

				return points;
			}
			set
			{
				if (value == null)
				{
					// Unlike Bounds and LocalPoints, a null array throws here instead of clearing
					// the entry.
					throw new System.ArgumentNullException("GeographicPoints");
				}

				double[] geographicPointArray = new double[2 * value.Length];

				for (int i = 0; i < value.Length; i++)
				{
					if (value[i] != null)
					{
						// Y is written first and X second, mirroring the getter, so reading after
						// a set returns the same points. A null point stores 0, 0.
						geographicPointArray[2 * i] = value[i].Y;
						geographicPointArray[2 * i + 1] = value[i].X;
					}
				}

				cosMeasure[Core.PdfNames.GPTS] = new PdfCosArray(geographicPointArray);
			}
		}

		/// <summary>
		/// Gets or sets PdfPoint array. This points are linearly mapped to the geodetic coordinate array.
		/// </summary>
		public PdfPoint[] LocalPoints
		{
			get
			{
				PdfPoint[] points = null;

				// Read in the same x,y order as Bounds, without the swap that GeographicPoints
				// applies. The getter returns null when LPTS is absent or not an array.
				PdfCosArray localArray = cosMeasure[Core.PdfNames.LPTS] as PdfCosArray;
				if (localArray != null)
				{
					double[] array = localArray.LoadConfig();

					points = new PdfPoint[array.Length / 2];

					for (int i = 0; i < points.Length; i++)
					{
						points[i] = new PdfPoint(array[2 * i], array[2 * i + 1]);
					}
				}

				return points;
			}
			set
			{
				if (value != null)
				{
					double[] lpts = new double[2 * value.Length];

					for (int i = 0; i < value.Length; i++)
					{
						if (value[i] != null)
						{
							lpts[2 * i] = value[i].X;
							lpts[2 * i + 1] = value[i].Y;
						}
					}

					// Each set replaces the whole LPTS entry with a new array; a null value sets
					// the entry to null instead.
					cosMeasure[Core.PdfNames.LPTS] = new PdfCosArray(lpts);

				}
				else
				{
					cosMeasure[Core.PdfNames.LPTS] = null;
				}
			}
        }
    }
}
