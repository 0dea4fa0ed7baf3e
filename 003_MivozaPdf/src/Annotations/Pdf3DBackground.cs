/*
 * Builds or wraps a 3D background dictionary and converts between its colour array of fractions
 * and a PdfRgbColor with 0-255 channels. The public constructor fills in every entry with
 * defaults, white included. The internal one adopts an existing dictionary unchanged, so its
 * getters may find entries missing.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a 3D background.
    /// </summary>
	public class Pdf3DBackground
    {
        #region Fields

        private PdfCosDictionary nativeDictionary;

        #endregion Fields

        #region Init

        public Pdf3DBackground()
        {
            this.nativeDictionary = new PdfCosDictionaryContainer();
            this.nativeDictionary[PdfNames.Subtype] = PdfNames.SC;
            this.nativeDictionary[PdfNames.Type] = PdfNames._3DBG; 
            this.nativeDictionary[PdfNames.CS] = PdfNames.DeviceRGB;
            this.nativeDictionary[PdfNames.EA] = new PdfCosBoolean(false);
            // White: each channel is 1.0, which the Color getter turns into 255.
            PdfCosArray defaultColor = new PdfCosArray(new double[] { 1.0, 1.0, 1.0 });
            this.nativeDictionary[PdfNames.C] = defaultColor;            
        }

        internal Pdf3DBackground(PdfCosDictionary nativeDictionary)
        {
            this.nativeDictionary = nativeDictionary;
        }

        #endregion Init

        #region Properties

        /// <summary>
        /// Exposes the wrapped dictionary to the rest of the library; assigning it changes what
        /// every property reads and writes.
        /// </summary>
        internal PdfCosDictionary NativeDictionary
        {
            get { return this.nativeDictionary; }
            set { this.nativeDictionary = value; }
        }

        /// <summary>
        /// Gets or sets background color.
        /// </summary>
        public PdfRgbColor Color
        {
            get
            {
                PdfRgbColor color = null;
                PdfCosArray arr = this.nativeDictionary[PdfNames.C] as PdfCosArray;
                // A missing entry, or any array that is not exactly three long, yields null rather
                // than a partial colour.
                if (arr != null && arr.Length == 3)
                {
                    // Rounds to the nearest step: 0.5 gives 127.5 + 0.5 = 128.0, which becomes
                    // 128.
                    byte r = (byte)(arr.GetElementAsNumber(0) * 255 + 0.5);
                    byte g = (byte)(arr.GetElementAsNumber(1) * 255 + 0.5);
                    byte b = (byte)(arr.GetElementAsNumber(2) * 255 + 0.5);
                    color = new PdfRgbColor(r, g, b);
                }

                return color;
            }
            set
            {
                if (value != null)
                {
                    PdfCosArray arr = new PdfCosArray();
                    // Each channel is stored as a fraction, so 128 becomes 0.50196..., which the
                    // getter rounds back to 128.
                    arr.Add(new PdfCosNumber(value.R / 255.0));
                    arr.Add(new PdfCosNumber(value.G / 255.0));
                    arr.Add(new PdfCosNumber(value.B / 255.0));
                    this.nativeDictionary[PdfNames.C] = arr;
                }
                else
                {
                    this.nativeDictionary[PdfNames.C] = null;
                }
            }
        }

        /// <summary>
        /// Controls whether the background is painted beyond the extent of the 3D artwork.
        /// </summary>
        public bool Extend
        {
            // Reads through DisconnectEmulator with the key /EA and false as its second argument,
            // while the setter writes the PdfNames.EA entry.
            get { return this.nativeDictionary.DisconnectEmulator("/EA", false); }
            set
            {
                this.nativeDictionary[PdfNames.EA] = new PdfCosBoolean(value);
            }
        }

        #endregion Properties
    }
}
