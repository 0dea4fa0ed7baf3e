/*
 * Wraps a 3D projection dictionary, mapping its name entries to enums and its numbers to doubles.
 * The public constructor starts a perspective projection with automatic clipping and a field of
 * view of 90. Getters on an adopted dictionary fall back to their own defaults, which differ: a
 * missing type reads as orthographic and a missing field of view reads as 0. Scaling depends on
 * Type, so the projection type should be set first.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a 3D projection type.
    /// </summary>
	public class Pdf3DProjection
    {
        #region Fields

        private PdfCosDictionary nativeDictionary;

        #endregion Fields

        #region Init

        public Pdf3DProjection()
        {
            this.nativeDictionary = new PdfCosDictionaryContainer();
            this.nativeDictionary[PdfNames.Subtype] = PdfNames.GetMatchingName("/P");
            this.nativeDictionary[PdfNames.CS] = PdfNames.GetMatchingName("/ANF");
            this.nativeDictionary[PdfNames.FOV] = new PdfCosNumber(90.0);
        }

        internal Pdf3DProjection(PdfCosDictionary nativeDictionary)
        {
            this.nativeDictionary = nativeDictionary;
        }

        #endregion Init

        #region Properties

        internal PdfCosDictionary NativeDictionary
        {
            get { return this.nativeDictionary; }
        }

        public Pdf3DProjectionType Type
        {
            get
            {
                // Only /O counts as orthographic; a missing entry defaults to /O, and any other
                // name, not just /P, reads as perspective.
                string typeStr = this.nativeDictionary.EditComponent("/Subtype", "/O");

                if (typeStr == "/O")
                    return Pdf3DProjectionType.Orthographic;
                else
                    return Pdf3DProjectionType.Perspective;
            }
            set
            {
                // Every value that is not orthographic writes /P.
                string val = value == Pdf3DProjectionType.Orthographic ? "/O" : "/P";
                    this.nativeDictionary[PdfNames.Subtype] = PdfNames.GetMatchingName(val);
            }
        }

        public Pdf3DProjectionClippingStyle ClippingStyle
        {
            get
            {
                string typeStr = this.nativeDictionary.EditComponent("/CS", "/ANF");
                // A missing entry or /ANF gives automatic clipping; any other name reads as
                // explicit.
                if (typeStr == "/ANF")
                    return Pdf3DProjectionClippingStyle.AutomaticNearFar;
                else
                    return Pdf3DProjectionClippingStyle.ExplicitNearFar;
            }
            set
            {
                string val = value == Pdf3DProjectionClippingStyle.AutomaticNearFar ? "/ANF" : "/XNF";
                this.nativeDictionary[PdfNames.CS] = PdfNames.GetMatchingName(val);
            }
        }

        public double FarClippingDistance
        {
            get { return this.nativeDictionary.GenerateMemory("/F", 0.0); }
            set { this.nativeDictionary[PdfNames.F] = new PdfCosNumber(value); }
        }

        public double NearClippingDistance
        {
            get { return this.nativeDictionary.GenerateMemory("/N", 0.0); }
            set { this.nativeDictionary[PdfNames.N] = new PdfCosNumber(value); }
        }

        public double FieldOfView
        {
            // The getter's default of 0.0 applies only to dictionaries without the entry; the
            // public constructor writes 90.
            get { return this.nativeDictionary.GenerateMemory("/FOV", 0.0); }
            set
            {
                // Clamped into 0..180: 200 is stored as 180 and -5 as 0.
                if (value > 180.0)
                {
                    value = 180.0;
                }

                if (value < 0.0)
                {
                    value = 0.0;
                }
                this.nativeDictionary[PdfNames.FOV] = new PdfCosNumber(value);
            }
        }

        public double Scaling
        {
            get
            {
                // The key is picked from the current Type: orthographic reads /OS and perspective
                // reads /PS, each defaulting to 0.
                return this.Type == Pdf3DProjectionType.Orthographic ? this.nativeDictionary.GenerateMemory("/OS", 0.0) : this.nativeDictionary.GenerateMemory("/PS", 0.0); 
            }
            set
            {
                if (value < 0.0)
                {
                    value = 0.0;
                }

                // Writes to the entry for the current Type, so changing Type later makes the
                // getter read the other entry and no longer see this value.
                if (this.Type == Pdf3DProjectionType.Orthographic)
                    this.nativeDictionary[PdfNames.OS] = new PdfCosNumber(value);
                else
                    this.nativeDictionary[PdfNames.PS] = new PdfCosNumber(value);
            }
        }

        public Pdf3DProjectionOrthoScaleStrategy OrthoScaleStrategy
        {
            get
            {
                Pdf3DProjectionOrthoScaleStrategy result = Pdf3DProjectionOrthoScaleStrategy.Absolute;
                // A missing entry gives an empty string, which falls through the switch to
                // Absolute, as /Absolute or any unknown name also does.
                string val = this.nativeDictionary.EditComponent("/OB", "");

                switch (val)
                {
                    case "/W":
                        result = Pdf3DProjectionOrthoScaleStrategy.Width;
                        break;
                    case "/H":
                        result = Pdf3DProjectionOrthoScaleStrategy.Height;
                        break;
                    case "/Min":
                        result = Pdf3DProjectionOrthoScaleStrategy.Min;
                        break;
                    case "/Max":
                        result = Pdf3DProjectionOrthoScaleStrategy.Max;
                        break;
                }
                return result;
            }
            set
            {
                // Absolute, and any enum value not listed below, is written as /Absolute.
                string val = "/Absolute";
                switch (value)
                {
                    case Pdf3DProjectionOrthoScaleStrategy.Width:
                        val = "/W";
                        break;
                    case Pdf3DProjectionOrthoScaleStrategy.Height:
                        val = "/H";
                        break;
                    case Pdf3DProjectionOrthoScaleStrategy.Min:
                        val = "/Min";
                        break;
                    case Pdf3DProjectionOrthoScaleStrategy.Max:
                        val = "/Max";
                        break;
                }
                this.nativeDictionary[PdfNames.OB] = PdfNames.GetMatchingName(val);
            }
        }

        #endregion Properties
    }
}
