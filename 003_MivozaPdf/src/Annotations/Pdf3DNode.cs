/*
 * Wraps a 3D node dictionary and exposes its name, opacity, visibility and twelve-number matrix.
 * Setters validate or clamp before writing: the name must be non-empty, opacity is held to 0..1
 * and the matrix must have exactly twelve values. Setting the matrix to null clears its entry. The
 * internal constructor adopts an existing dictionary without change.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    public class Pdf3DNode
    {
        #region Fields

        private PdfCosDictionary nativeDictionary;

        #endregion Fields

        #region Init

        public Pdf3DNode()
        {
            this.nativeDictionary = new PdfCosDictionaryContainer();
            // The setter clamps 100.0 to 1.0, so a new node stores 1.0, the same value the getter
            // returns when the entry is absent.
            this.Opacity = 100.0;
        }

        internal Pdf3DNode(PdfCosDictionary nativeDictionary)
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
        /// Gets or sets node name.
        /// </summary>
        public string Name
        {
            get { return this.nativeDictionary.EditComponent("/N", null); }
            set
            {
                // Empty strings are rejected as well, raising ArgumentNullException, and the old
                // name stays.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("Name", "Name cannot be null or empty.");
                }
                this.nativeDictionary[PdfNames.N] = new PdfCosString(value);
            }
        }

        public double Opacity
        {
            get { return this.nativeDictionary.GenerateMemory("/O", 1.0); }
            set
            {
                if (value < 0.0)
                {
                    value = 0.0;
                }

                if (value > 1.0)
                {
                    value = 1.0;
                }
                this.nativeDictionary[PdfNames.O] = new PdfCosNumber(value);
            }
        }

        public bool Visible
        {
            get { return this.nativeDictionary.DisconnectEmulator("/V", true); }
            set { this.nativeDictionary[PdfNames.V] = new PdfCosBoolean(value); }
        }

        public double[] Matrix
        {
            get
            {
                double[] result = null;
                // A missing entry or a non-array gives null; an existing array is converted by
                // LoadConfig whatever its length.
                PdfCosArray cosObj = this.nativeDictionary[PdfNames.M] as PdfCosArray;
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
                    // The length is checked before writing, so an eleven-value array throws and
                    // leaves the old matrix in place.
                    if (value.Length != 12)
                    {
                        throw new ArgumentOutOfRangeException("Matrix", "Matrix array must have 12 elements.");
                    }

                    PdfCosArray cosObj = new PdfCosArray(value);
                    this.nativeDictionary[PdfNames.M] = cosObj;

                }
                else
                {
                    this.nativeDictionary[PdfNames.M] = null;
                }
            }
        }

        #endregion Properties
    }
}
