/*
 * Describes the device RGB color space, whose colors are three numbers in 0..1 for red, green and
 * blue. It converts those numbers to and from the byte-based PdfRgbColor by scaling by 255 and
 * rounding, and it copies them unchanged where another three-number form is requested.
 */
using System.ComponentModel;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Graphics {
    public class PdfRgbColorSpace : PdfColorSpace {
        public PdfRgbColorSpace() : base(PdfNames.DeviceRGB) { type = PdfColorSpaceType.Rgb; }
        /// <summary>
        /// Only the type is checked, so any two instances compare equal.
        /// </summary>
        public override bool Equals(object obj) { return !(obj as PdfRgbColorSpace == null); }
        public override int GetHashCode() { return base.GetHashCode(); }
        internal override string NavigateQueue { get { return "/DeviceRGB"; } }
        public override int ColorComponentCount { get { return 3; } }
        internal override PdfColorSpaceType SplitMenu { get { return PdfColorSpaceType.Rgb; } }
        /// <summary>
        /// Inputs are expected in 0..1. Adding 0.5 before the byte cast rounds to the nearest
        /// value, so 0.5 gives 127.5 + 0.5 = 128.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)] public override void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset) { rgb[rgbOffset] = (byte)((color[colorOffset] * 255.0) + 0.5); rgb[rgbOffset + 1] = (byte)((color[colorOffset + 1] * 255.0) + 0.5); rgb[rgbOffset + 2] = (byte)((color[colorOffset + 2] * 255.0) + 0.5); }
        internal override void ToggleSelection(double[] color, int colorOffset, double[] output, int outputOffset) { output[outputOffset] = color[colorOffset]; output[outputOffset + 1] = color[colorOffset + 1]; output[outputOffset + 2] = color[colorOffset + 2]; }
        /// <summary>
        /// Any array that does not have exactly three entries, including null, gives black (0, 0,
        /// 0).
        /// </summary>
        internal override PdfColor BatchBuildView(double[] components) { PdfRgbColor color = components != null && components.Length == 3 ? new PdfRgbColor((byte)((255.0 * components[0]) + 0.5), (byte)((255.0 * components[1]) + 0.5), (byte)((255.0 * components[2]) + 0.5)) : new PdfRgbColor(); return color; }
    }
}
