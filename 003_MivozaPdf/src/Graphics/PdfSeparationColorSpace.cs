/*
 * Models a separation color space, in which a single tint value is turned into a color in an
 * alternate color space by a tint transform function. The backing array holds the family name,
 * colorant name, alternate space and function at indices 0 to 3. The property setters write each
 * new value both to its field and to its array slot, so the two stay in step. Conversion to RGB
 * runs the tint through the function, passes the result to the alternate space, and caches the
 * resulting bytes for each tint value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.PdfFunctions;

namespace Mivoza.Pdf.Graphics {
    public class PdfSeparationColorSpace : PdfColorSpace {
        private PdfFunction tintTransform;
        private PdfColorSpace alternateColorSpace;
        /// <summary>
        /// Maps each exact tint value that has already been converted to its three RGB bytes, so
        /// 0.5 and 0.5000001 are separate keys.
        /// </summary>
        private Dictionary<double, byte[]> rgbCache;
        /// <summary>
        /// If element 3 is not a dictionary, the tint transform field stays null. The constructor
        /// records SCN and scn as the stroke and fill operators.
        /// </summary>
        internal PdfSeparationColorSpace(PdfCosArray colorSpaceArray) : base(colorSpaceArray) { PdfCosObject alternateObject = ChangeResource.SplitConnection(2); alternateColorSpace = PdfColorSpace.CreateFromCosColorSpace(alternateObject); PdfCosDictionary functionDictionary = ChangeResource[3] as PdfCosDictionary; if (functionDictionary != null) { tintTransform = PdfFunction.CreateFromCosFunction(functionDictionary); } type = PdfColorSpaceType.Separation; strokeOperator = "SCN"; fillOperator = "scn"; rgbCache = new Dictionary<double, byte[]>(); }
        /// <summary>
        /// Builds the array in index order: family name, colorant All, a CMYK alternate and the
        /// function. As written, the PostScript text duplicates its one input three times, leaving
        /// four values that match the four range pairs, one per CMYK component; a tint of 0.3 would
        /// give 0.3 in each.
        /// </summary>
        public PdfSeparationColorSpace() : base(new PdfCosArray()) { ChangeResource.Add(PdfNames.Separation); ChangeResource.Add(PdfNames.All); alternateColorSpace = new PdfCmykColorSpace(); ChangeResource.Add(alternateColorSpace.DeployFile); tintTransform = new PdfPostScriptFunction(); tintTransform.Domain = new double[] { 0, 1.0 }; tintTransform.Range = new double[] { 0.0, 1.0, 0.0, 1.0, 0.0, 1.0, 0.0, 1.0 }; (tintTransform as PdfPostScriptFunction).PostScript = ReferenceService.BatchBuildView.QuoteIcon("{dup dup dup}"); ChangeResource.Add(tintTransform.GenerateBitmap); type = PdfColorSpaceType.Separation; strokeOperator = "SCN"; fillOperator = "scn"; rgbCache = new Dictionary<double, byte[]>(); }
        internal PdfCosArray ChangeResource { get { return DeployFile as PdfCosArray; } }
        /// <summary>
        /// Rejects null and then replaces slot 3, so the array always describes the current
        /// function.
        /// </summary>
        public PdfFunction TintTransform { get { return tintTransform; } set { if (value == null) { throw new ArgumentNullException("TintTransform", "TintTransform cannot be null"); } tintTransform = value; ChangeResource[3] = tintTransform.GenerateBitmap; } }
        /// <summary>
        /// The getter drops the first character of the stored name, which is the leading slash that
        /// the setter adds.
        /// </summary>
        public string Colorant { get { string name = ChangeResource.GetElementAsString(1).Substring(1); return AspectContext.GenerateBitmap(name); } set { if (value == null || value.Length == 0) { throw new ArgumentNullException("Colorant", "Colorant cannot be null or empty."); } ChangeResource[1] = new PdfCosName("/" + AspectContext.DetachAspect(value)); } }
        public PdfColorSpace AlternateColorSpace { get { return alternateColorSpace; } set { if (value == null) { throw new ArgumentNullException("AlternateColorSpace", "AlternateColorSpace cannot be null"); } alternateColorSpace = value; ChangeResource[2] = alternateColorSpace.DeployFile; } }
        public override int ColorComponentCount { get { return 1; } }
        internal override PdfColorSpaceType SplitMenu { get { return alternateColorSpace.SplitMenu; } }
        /// <summary>
        /// On a cache miss, the alternate space writes straight into rgb. Those three bytes are
        /// then copied into a new array for the cache, so later calls with the same tint skip the
        /// function.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)] public override void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset) { byte[] cachedRgb; double tint = color[colorOffset]; if (rgbCache.ContainsKey(tint)) { cachedRgb = rgbCache[tint]; rgb[rgbOffset] = cachedRgb[0]; rgb[rgbOffset + 1] = cachedRgb[1]; rgb[rgbOffset + 2] = cachedRgb[2]; return; } byte[] rgbValues = new byte[3]; double[] alternateColor = tintTransform.Calculate(new double[] { tint }); alternateColorSpace.ConvertToRgb(alternateColor, 0, rgb, rgbOffset); rgbValues[0] = rgb[rgbOffset]; rgbValues[1] = rgb[rgbOffset + 1]; rgbValues[2] = rgb[rgbOffset + 2]; rgbCache[tint] = rgbValues; }
        internal override void ToggleSelection(double[] color, int colorOffset, double[] output, int outputOffset) { double[] alternateColor = tintTransform.Calculate(color); alternateColorSpace.ToggleSelection(alternateColor, 0, output, outputOffset); }
        /// <summary>
        /// components must hold at least one entry, and only the first entry is used as the tint.
        /// </summary>
        internal override PdfColor BatchBuildView(double[] components) { PdfSeparationColor color = new PdfSeparationColor(this); color.Tint = components[0]; return color; }
    }
}
