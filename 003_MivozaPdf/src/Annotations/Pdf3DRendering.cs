/*
 * Wraps a 3D render-mode PDF dictionary and exposes its subtype, auxiliary color, face color,
 * opacity and crease value as typed properties. Every getter reads the dictionary and every setter
 * writes it at once, so the wrapper holds no state of its own. Colors are stored as four-element
 * arrays of DeviceRGB followed by three components from 0 to 1, and are turned back into bytes
 * when read. Pdf3DView.RenderMode puts this object's dictionary into the view's RM entry, so later
 * changes made here show up in that view.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Rendering dictionary.
    /// </summary>
    public class Pdf3DRendering
    {
        /// <summary>
        /// The one store for every property; it is either built by the public constructor or
        /// adopted from a loaded document.
        /// </summary>
        private PdfCosDictionary cosDictionary;

        /// <summary>
        /// Creates new instance of rendering dictionary.
        /// </summary>
        public Pdf3DRendering()
        {
            // A new render mode starts as Solid with opacity 0.5 and crease value 45, the same
            // numbers the Opacity and CreaseValue getters pass as their second arguments.
            cosDictionary = new PdfCosDictionaryContainer();
            cosDictionary[PdfNames.Type] = PdfNames._3DRenderMode;
            cosDictionary[PdfNames.Subtype] = PdfNames.GetMatchingName("/" + Pdf3DRenderingMode.Solid);
            cosDictionary[PdfNames.O] = new PdfCosNumber(0.5);
            cosDictionary[PdfNames.CV] = new PdfCosNumber(45);
        }

        /// <summary>
        /// Adopts an existing dictionary as it is, without adding defaults; Pdf3DView uses this
        /// when it loads its RM entry.
        /// </summary>
        internal Pdf3DRendering(PdfCosDictionary cosDictionary)
        {
            this.cosDictionary = cosDictionary;
        }

        /// <summary>
        /// Hands out the wrapped dictionary itself, so whoever stores it shares it with this
        /// object.
        /// </summary>
        internal PdfCosDictionary AddToolbar
        {
            get { return cosDictionary; }
            set { cosDictionary = value; }
        }

        /// <summary>
        /// Gets or sets auxiliary RGB color used to render items like constraints and cross sections.
        /// </summary>
        public PdfRgbColor AuxiliaryColor
        {
            get
            {
                PdfRgbColor result = null;
                // Any AC entry that is not an array of exactly four elements makes the getter
                // return null.
                PdfCosArray cosAuxiliaryColor = cosDictionary[PdfNames.AC] as PdfCosArray;
                if (cosAuxiliaryColor != null && cosAuxiliaryColor.Length == 4)
                {
                    // Element 0 holds the color space name, so the components start at index 1;
                    // adding 0.5 before the cast rounds, for example 128/255 ≈ 0.50196 gives
                    // 0.50196 × 255 + 0.5 = 128.5, which becomes 128.
                    byte r = (byte)(cosAuxiliaryColor.GetElementAsNumber(1) * 255 + 0.5);
                    byte g = (byte)(cosAuxiliaryColor.GetElementAsNumber(2) * 255 + 0.5);
                    byte b = (byte)(cosAuxiliaryColor.GetElementAsNumber(3) * 255 + 0.5);
                    result = new PdfRgbColor(r, g, b);
                }
                return result;
            }
            set
            {
                if (value != null)
                {
                    // Writes the layout the getter expects, e.g. R = 255 is stored as 1.0 and G =
                    // 51 as 0.2.
                    PdfCosArray cosAuxiliaryColor = new PdfCosArray();
                    cosAuxiliaryColor.Add(PdfNames.DeviceRGB);
                    cosAuxiliaryColor.Add(new PdfCosNumber((double)value.R / 255));
                    cosAuxiliaryColor.Add(new PdfCosNumber((double)value.G / 255));
                    cosAuxiliaryColor.Add(new PdfCosNumber((double)value.B / 255));
                    cosDictionary[PdfNames.AC] = cosAuxiliaryColor;
                }
                else
                {
                    // Once AC is cleared, the getter finds no four-element array and returns null.
                    cosDictionary[PdfNames.AC] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets default (uniform) RGB face color used if vertices do not contain color information.
        /// </summary>
        public PdfRgbColor FaceColor
        {
            get
            {
                PdfRgbColor result = null;
                // Uses the same four-element layout and rules as AuxiliaryColor, but under the FC
                // key.
                PdfCosArray cosFaceColor = cosDictionary[PdfNames.FC] as PdfCosArray;
                if (cosFaceColor != null && cosFaceColor.Length == 4)
                {
                    // Skips the color space name at index 0 and rounds each component to the
                    // nearest byte.
                    byte r = (byte)(cosFaceColor.GetElementAsNumber(1) * 255 + 0.5);
                    byte g = (byte)(cosFaceColor.GetElementAsNumber(2) * 255 + 0.5);
                    byte b = (byte)(cosFaceColor.GetElementAsNumber(3) * 255 + 0.5);
                    result = new PdfRgbColor(r, g, b);
                }
                return result;
            }
            set
            {
                if (value != null)
                {
                    // A new array is built on each assignment, so a stored color is never changed
                    // in place.
                    PdfCosArray cosFaceColor = new PdfCosArray();
                    cosFaceColor.Add(PdfNames.DeviceRGB);
                    cosFaceColor.Add(new PdfCosNumber((double)value.R / 255));
                    cosFaceColor.Add(new PdfCosNumber((double)value.G / 255));
                    cosFaceColor.Add(new PdfCosNumber((double)value.B / 255));
                    cosDictionary[PdfNames.FC] = cosFaceColor;
                }
                else
                {
                    // Once FC is cleared, the getter returns null.
                    cosDictionary[PdfNames.FC] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the rendering mode with which the renderer will start when first instantiated as well as when the views and the rendering mode are reset.
        /// </summary>
        public Pdf3DRenderingMode Mode
        {
            get
            {
                Pdf3DRenderingMode result = Pdf3DRenderingMode.Solid;
                // Reads Subtype as a string with its leading slash, passing "/Solid" as the second
                // argument.
                string cosRenderingMode = cosDictionary.EditComponent("/Subtype", "/" + Pdf3DRenderingMode.Solid);
                // Each branch compares against "/" plus the enum member's name, e.g. "/Wireframe"
                // gives Wireframe; a string matching no member, such as "/Foo", falls through and
                // leaves Solid.
                if (cosRenderingMode == "/" + Pdf3DRenderingMode.Solid)
                {
                    result = Pdf3DRenderingMode.Solid;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.SolidWireframe)
                {
                    result = Pdf3DRenderingMode.SolidWireframe;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.Transparent)
                {
                    result = Pdf3DRenderingMode.Transparent;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.TransparentWireframe)
                {
                    result = Pdf3DRenderingMode.TransparentWireframe;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.BoundingBox)
                {
                    result = Pdf3DRenderingMode.BoundingBox;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.TransparentBoundingBox)
                {
                    result = Pdf3DRenderingMode.TransparentBoundingBox;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.TransparentBoundingBoxOutline)
                {
                    result = Pdf3DRenderingMode.TransparentBoundingBoxOutline;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.Wireframe)
                {
                    result = Pdf3DRenderingMode.Wireframe;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.ShadedWireframe)
                {
                    result = Pdf3DRenderingMode.ShadedWireframe;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.HiddenWireframe)
                {
                    result = Pdf3DRenderingMode.HiddenWireframe;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.Vertices)
                {
                    result = Pdf3DRenderingMode.Vertices;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.ShadedVertices)
                {
                    result = Pdf3DRenderingMode.ShadedVertices;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.Illustration)
                {
                    result = Pdf3DRenderingMode.Illustration;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.SolidOutline)
                {
                    result = Pdf3DRenderingMode.SolidOutline;
                }
                else if (cosRenderingMode == "/" + Pdf3DRenderingMode.ShadedIllustration)
                {
                    result = Pdf3DRenderingMode.ShadedIllustration;
                }

                return result;
            }
            set
            {
                // Builds the name the same way the getter compares, e.g. Transparent becomes
                // "/Transparent", so a value that is written reads back as the same mode.
                cosDictionary[PdfNames.Subtype] = PdfNames.GetMatchingName("/" + value);
            }
        }

        /// <summary>
        /// Gets or sets opacity value (0, completely transparent, to 1, opaque).
        /// </summary>
        public double Opacity
        {
            // Reads O as a double, passing 0.5 as the second argument.
            get { return cosDictionary.GenerateMemory("/O", 0.5); }
            set
            {
                // Values are clamped rather than rejected: -0.2 is stored as 0 and 1.7 as 1.
                if (value < 0)
                {
                    value = 0;
                }
                if (value > 1)
                {
                    value = 1;
                }
                cosDictionary[PdfNames.O] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets crease angle in degrees (0 to 360) at which the renderer considers the edge as a true crease and draws it.
        /// </summary>
        public double CreaseValue
        {
            // Reads CV as a double, passing 45.0 as the second argument.
            get { return cosDictionary.GenerateMemory("/CV", 45.0); }
            set
            {
                // Values are clamped to the range 0 to 360, e.g. 400 is stored as 360 and -10 as
                // 0.
                if (value < 0)
                {
                    value = 0;
                }
                if (value > 360)
                {
                    value = 360;
                }
                cosDictionary[PdfNames.CV] = new PdfCosNumber(value);
            }
        }
    }
}
