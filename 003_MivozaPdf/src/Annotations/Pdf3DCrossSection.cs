/*
 * Wraps a 3D cross-section dictionary and converts its arrays into doubles, nullable orientation
 * values and PdfRgbColor values. Setters check array lengths and clamp opacity before writing;
 * setting an array property to null stores null in its entry. Both colour properties use one
 * layout, a colour-space name followed by three fractions, which differs from the plain
 * three-number background colour. The public constructor sets only opacity and intersection
 * visibility, so the other getters return null until those entries are set.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a 3D cross section
    /// </summary>
	public class Pdf3DCrossSection
    {
        #region Fields

        private PdfCosDictionary nativeDictionary;

        #endregion Fields

        #region Init

        public Pdf3DCrossSection()
        {
            this.nativeDictionary = new PdfCosDictionaryContainer();
            // Matches the default that the Opacity getter passes to GenerateMemory, so a fresh
            // section reads 0.5 either way.
            this.nativeDictionary[PdfNames.PO] = new PdfCosNumber(0.5);
            this.nativeDictionary[PdfNames.IV] = new PdfCosBoolean(false);
        }

        internal Pdf3DCrossSection(PdfCosDictionary nativeDictionary)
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

        /// <summary>
        /// Gets or sets cross section center of rotation, expressed as an array of three numbers [Cx Cy Cz] specifying a position in the 3D target coordinate system.
        /// </summary>
        public double[] CenterOfRotation
        {
            get
            {
                // Stays null when the entry is missing or is not an array; an array of any length
                // is passed to LoadConfig without a length check.
                double[] result = null;
                PdfCosArray cosObj = this.nativeDictionary[PdfNames.C] as PdfCosArray;
                if (cosObj != null)
                {
                    result = cosObj.LoadConfig();
                }

                return result;
            }
            set
            {
                if (value != null)
                {
                    // Only exactly three values are accepted; a two-element array throws before
                    // the dictionary is touched, so the old entry stays.
                    if (value.Length != 3)
                    {
                        throw new ArgumentOutOfRangeException("Center", "Center array must have 3 elements.");
                    }

                    PdfCosArray cosObj = new PdfCosArray(value);
                    this.nativeDictionary[PdfNames.C] = cosObj;

                }
                else
                {
                    this.nativeDictionary[PdfNames.C] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets cross section orientation, expressed as an array of three values, any of which may be null.
        /// </summary>
        public object[] Orientation
        {
            get
            {
                object[] result = null;
                PdfCosArray cosObj = this.nativeDictionary[PdfNames.O] as PdfCosArray;
                if (cosObj != null)
                {
                    // Positions holding a PDF null become C# null and every other element is read
                    // as a number, so the result has the array's own length, which the getter does
                    // not check.
                    result = new object[cosObj.Length];
                    for (int i = 0; i < result.Length; i++)
                    {
                        PdfCosNull nullObj = cosObj[i] as PdfCosNull;
                        if (nullObj != null)
                        {
                            result[i] = null;
                        }
                        else
                        {
                            result[i] = cosObj.GetElementAsNumber(i);
                        }
                    }
                }

                return result;
            }
            set
            {
                if (value != null)
                {
                    if (value.Length != 3)
                    {
                        throw new ArgumentOutOfRangeException("Orientation", "Orientation array must have 3 elements.");
                    }

                    PdfCosArray cosObj = new PdfCosArray();
                    for (int i = 0; i < value.Length; i++)
                    {
                        // Each non-null element is unboxed with a cast to double, so it must be a
                        // boxed double; a boxed int such as 1 throws InvalidCastException.
                        if (value[i] == null)
                        {
                            cosObj.Add(new PdfCosNull());
                        }
                        else
                        {
                            cosObj.Add(new PdfCosNumber((double)value[i]));
                        }
                    }
                    // The entry is replaced only after all three elements have converted, so a
                    // failed cast leaves the previous orientation in place.
                    this.nativeDictionary[PdfNames.O] = cosObj;

                }
                else
                {
                    this.nativeDictionary[PdfNames.O] = null;
                }
            }
        }

        /// <summary>
        /// The opacity of the cross-section object, with minimum of 0 (transparent) and a maximum of 1 (opaque) (Default: 0.5)
        /// </summary>
        public double Opacity
        {
            get { return this.nativeDictionary.GenerateMemory("/PO", 0.5); }
            set
            {
                // Out-of-range values are clamped, not rejected: 1.7 is stored as 1.0 and -0.2 as
                // 0.0.
                if (value < 0.0)
                {
                    value = 0.0;
                }
                if (value > 1.0)
                {
                    value = 1.0;
                }

                this.nativeDictionary[PdfNames.PO] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// The color of the cross-section object
        /// </summary>
        public PdfRgbColor Color
        {
            get
            {
                PdfRgbColor color = null;
                PdfCosArray arr = this.nativeDictionary[PdfNames.PC] as PdfCosArray;
                // The array must hold exactly four items, the name at index 0 and red, green and
                // blue at indexes 1 to 3; any other length yields null.
                if (arr != null && arr.Length == 4)
                {
                    // Inverse of the setter's division: 0.25 becomes 63.75 + 0.5 = 64.25, which is
                    // truncated to 64.
                    byte r = (byte)(arr.GetElementAsNumber(1) * 255 + 0.5);
                    byte g = (byte)(arr.GetElementAsNumber(2) * 255 + 0.5);
                    byte b = (byte)(arr.GetElementAsNumber(3) * 255 + 0.5);
                    color = new PdfRgbColor(r, g, b);
                }

                return color;
            }
            set
            {
                if (value != null)
                {
                    PdfCosArray arr = new PdfCosArray();
                    // The colour-space name goes first so that the channels land at indexes 1 to
                    // 3, where the getter reads them.
                    arr.Add(new PdfCosName("/DeviceRGB"));
                    arr.Add(new PdfCosNumber(value.R / 255.0));
                    arr.Add(new PdfCosNumber(value.G / 255.0));
                    arr.Add(new PdfCosNumber(value.B / 255.0));
                    this.nativeDictionary[PdfNames.PC] = arr;
                }
                else
                {
                    this.nativeDictionary[PdfNames.PC] = null;
                }
            }
        }

        /// <summary>
        /// Controls whether the cross-section object is visible (where it intersects the 3D artwork).
        /// </summary>
        public bool VisibleIntersection
        {
            // Reads through DisconnectEmulator with /IV and false; the constructor also writes
            // false, so a new section reports not visible.
            get { return this.nativeDictionary.DisconnectEmulator("/IV", false); }
            set { this.nativeDictionary[PdfNames.IV] = new PdfCosBoolean(value); } 
        }

        /// <summary>
        /// The color of the cross-section object where it intersects the 3D artwork.
        /// </summary>
        public PdfRgbColor IntersectionColor
        {
            get
            {
                PdfRgbColor color = null;
                PdfCosArray arr = this.nativeDictionary[PdfNames.IC] as PdfCosArray;
                // Uses the same four-item layout as Color, with the channels at indexes 1 to 3.
                if (arr != null && arr.Length == 4)
                {
                    byte r = (byte)(arr.GetElementAsNumber(1) * 255 + 0.5);
                    byte g = (byte)(arr.GetElementAsNumber(2) * 255 + 0.5);
                    byte b = (byte)(arr.GetElementAsNumber(3) * 255 + 0.5);
                    color = new PdfRgbColor(r, g, b);
                }

                return color;
            }
            set
            {
                if (value != null)
                {
                    PdfCosArray arr = new PdfCosArray();
                    arr.Add(new PdfCosName("/DeviceRGB"));
                    arr.Add(new PdfCosNumber(value.R / 255.0));
                    arr.Add(new PdfCosNumber(value.G / 255.0));
                    arr.Add(new PdfCosNumber(value.B / 255.0));
                    this.nativeDictionary[PdfNames.IC] = arr;
                }
                else
                {
                    this.nativeDictionary[PdfNames.IC] = null;
                }
            }
        }

        #endregion Properties
    }
}
