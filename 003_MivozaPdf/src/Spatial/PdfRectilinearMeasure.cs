using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using System;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents measure dictionary for rectilinear measurement.
    /// </summary>
    public class PdfRectilinearMeasure : PdfMeasure
    {
        /// <summary>
        /// Each collection is cached here and its COS form written to the dictionary by the setter,
        /// so getters return only what was set on this instance.
        /// </summary>
        private PdfNumberFormatCollection x;
        private PdfNumberFormatCollection y;
        private PdfNumberFormatCollection distance;
        private PdfNumberFormatCollection area;
        private PdfNumberFormatCollection angle;
        private PdfNumberFormatCollection slope;

        /// <summary>
        /// Creates instance of PDF rectilinear measure dictionary.
        /// </summary>
        public PdfRectilinearMeasure()
        {
          // The subtype marks this measure dictionary as rectilinear; the base class is assumed to
          // have created cosMeasure before this runs.
          cosMeasure[PdfNames.Subtype] = PdfNames.RL;
        }

        /// <summary>
        /// Wraps an existing dictionary without copying, so later property sets edit that same
        /// dictionary.
        /// </summary>
        internal PdfRectilinearMeasure(PdfCosDictionary measureDictionary)
        {
          cosMeasure = measureDictionary;
        }

        /// <summary>
        /// Gets or sets scale ratio.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="value" /> is null.</exception>
        public String ScaleRatio
        {
            // Returns null when the scale ratio entry is absent.
            get { return cosMeasure.GetKeyValueAsString(PdfNames.R, null); }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ScaleRatio");
                }

                cosMeasure[PdfNames.R] = new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets X-axis measurement - horizontal unit.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="value" /> is null.</exception>
        public PdfNumberFormatCollection X
        {
            get { return x; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("X");
                }

                x = value;

                // The collection's COS form is stored directly, so later changes to the collection
                // show in the dictionary.
                cosMeasure[PdfNames.X] = x.CosArray;
            }
        }

        /// <summary>
        /// Gets or sets Y-axis measurement - vertical unit.
        /// </summary>
        public PdfNumberFormatCollection Y
        {
            get { return y; }
            set
            {
                y = value;

                // Unlike X, Y accepts null and then removes the Y entry from the dictionary.
                if (y != null)
                {
                    cosMeasure[PdfNames.Y] = y.CosArray;
                }
                else
                {
                    cosMeasure[PdfNames.Y] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets distance measurement in any direction - diagonal unit.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="value" /> is null.</exception>
        public PdfNumberFormatCollection Distance
        {
            get { return distance; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Distance");
                }

                distance = value;

                // Stored under the D key; a null value is rejected before any state changes.
                cosMeasure[PdfNames.D] = distance.CosArray;
            }
        }

        /// <summary>
        /// Gets or sets area measurement.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="value" /> is null.</exception>
        public PdfNumberFormatCollection Area
        {
            get { return area; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Area");
                }

                area = value;

                cosMeasure[PdfNames.A] = area.CosArray;
            }
        }

        /// <summary>
        /// Gets or sets angle measurement.
        /// </summary>
        public PdfNumberFormatCollection Angle
        {
            get { return angle; }
            set
            {
                angle = value;

                // A null angle clears the T entry instead of throwing.
                if (angle != null)
                {
                    cosMeasure[PdfNames.T] = angle.CosArray;
                }
                else
                {
                    cosMeasure[PdfNames.T] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets slope measurement.
        /// </summary>
        public PdfNumberFormatCollection Slope
        {
            get { return slope; }
            set
            {
                slope = value;

                // A null slope clears the S entry instead of throwing.
                if (slope != null)
                {
                    cosMeasure[PdfNames.S] = slope.CosArray;
                }
                else
                {
                    cosMeasure[PdfNames.S] = null;
                }
            }
        }

        /// <summary>
        /// Gets measurement origin.
        /// Measurement’s origin in default user space units origin. If Origin is not null, measurement coordinates are translated relative to the origin he origin point is subtracted from the natural x and y coordinates before performing measurement calculations.
        /// </summary>
        public PdfPoint Origin
        {
            get
            {
                PdfPoint point = null;

                PdfCosArray o = cosMeasure[PdfNames.O] as PdfCosArray;
                if (o != null)
                {
                    double[] n = o.LoadConfig();
                    // Any origin array that does not have exactly two numbers is treated as absent
                    // and yields null.
                    if (n.Length == 2)
                    {
                        point = new PdfPoint(n[0], n[1]);
                    }
                }

                return point;
            }
        }

        /// <summary>
        /// Gets or sets characters per inch value. If not set 0 is used.
        /// </summary>
        public double CXY
        {
            // Falls back to 0 when the CXY entry is missing.
            get { return cosMeasure.GetKeyValueAsNumber(PdfNames.CXY, 0); }
            set { cosMeasure[PdfNames.CXY] = new PdfCosNumber(value); }
        }
    }
}
