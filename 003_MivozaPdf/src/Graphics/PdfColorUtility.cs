/*
 * Converts colours between CMYK and RGB with all values in 0..1. ConvertCmykToRgb interpolates
 * multilinearly over the corners of the CMYK unit hypercube: each term weights one corner colour
 * by the product of each component or its complement, and accumulates red, green and blue.
 * ConvertRgbToCmyk is a closed-form inverse that takes black from the largest RGB component.
 */
using System;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Provides color conversion helpers.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public class PdfColorUtility
    {
        public PdfColorUtility()
        {
        }

        /// <summary>
        /// Converts CMYK color to RGB color.
        /// </summary>
        /// <param name="cmyk">CMYK color.</param>
        /// <param name="cmykOffset">CMYK color offset.</param>
        /// <param name="r">Red color component (is set to the value in 0..1 range).</param>
        /// <param name="g">Green color component (is set to the value in 0..1 range).</param>
        /// <param name="b">Blue color component (is set to the value in 0..1 range).</param>
        public static void ConvertCmykToRgb(double[] cmyk, int cmykOffset, ref double r, ref double g, ref double b)
        {
            // These are complements, so c is the weight toward zero cyan; a component value
            // weights the full-ink side.
            double c = 1 - cmyk[cmykOffset];
            double m = 1 - cmyk[cmykOffset + 1];
            double y = 1 - cmyk[cmykOffset + 2];
            double k = 1 - cmyk[cmykOffset + 3];
            double x;
            // Corner with no ink contributes white. For CMYK all 0 this weight is 1, so r, g and b
            // all come out 1.
            x = c * m * y * k;
            r = g = b = x;
            // Corner with black only; for CMYK 0,0,0,1 this is the sole nonzero term, giving r
            // 0.1373, g 0.1216 and b 0.1255. Corners whose colour has a zero channel skip that
            // channel, and the all-ink corner adds nothing, so it maps to 0,0,0.
            x = c * m * y * cmyk[cmykOffset + 3];
            r += 0.1373 * x;
            g += 0.1216 * x;
            b += 0.1255 * x;

            x = c * m * cmyk[cmykOffset + 2] * k;
            r += x;
            g += 0.949 * x;

            x = c * m * cmyk[cmykOffset + 2] * cmyk[cmykOffset + 3];
            r += 0.1098 * x;
            g += 0.102 * x;

            x = c * cmyk[cmykOffset + 1] * y * k;
            r += 0.9255 * x;
            b += 0.549 * x;

            x = c * cmyk[cmykOffset + 1] * y * cmyk[cmykOffset + 3];
            r += 0.1412 * x;

            x = c * cmyk[cmykOffset + 1] * cmyk[cmykOffset + 2] * k;
            r += 0.9294 * x;
            g += 0.1098 * x;
            b += 0.1412 * x;

            x = c * cmyk[cmykOffset + 1] * cmyk[cmykOffset + 2] * cmyk[cmykOffset + 3];
            r += 0.1333 * x;

            // From here on the weights use full cyan, covering the eight corners where cyan is
            // present.
            x = cmyk[cmykOffset] * m * y * k;
            g += 0.6784 * x;
            b += 0.9373 * x;

            x = cmyk[cmykOffset] * m * y * cmyk[cmykOffset + 3];
            g += 0.0588 * x;
            b += 0.1412 * x;

            x = cmyk[cmykOffset] * m * cmyk[cmykOffset + 2] * k;
            g += 0.651 * x;
            b += 0.3137 * x;

            x = cmyk[cmykOffset] * m * cmyk[cmykOffset + 2] * cmyk[cmykOffset + 3];
            g += 0.0745 * x;

            x = cmyk[cmykOffset] * cmyk[cmykOffset + 1] * y * k;
            r += 0.1804 * x;
            g += 0.1922 * x;
            b += 0.5725 * x;

            x = cmyk[cmykOffset] * cmyk[cmykOffset + 1] * y * cmyk[cmykOffset + 3];
            b += 0.0078 * x;

            x = cmyk[cmykOffset] * cmyk[cmykOffset + 1] * cmyk[cmykOffset + 2] * k;
            r += 0.2118 * x;
            g += 0.2119 * x;
            b += 0.2235 * x;
        }

        /// <summary>
        /// Inputs are expected in 0..1; outputs follow from k equal to 1 minus the largest
        /// component.
        /// </summary>
        internal static void ConvertRgbToCmyk(double r, double g, double b, out double c, out double m, out double y, out double k)
        {
            // Pure black is handled separately because k would be 1 and the divisions by 1 - k
            // below would divide by zero.
            if (r == 0 && g == 0 && b == 0)
            {
                c = m = y = 0;
                k = 1;
            }
            else
            {
                // Example: r 1, g 0.5, b 0 gives k 0, c 0, m 0.5 and y 1.
                k = 1d - Math.Max(r, Math.Max(g, b));
                c = (1d - r - k) / (1d - k);
                m = (1d - g - k) / (1d - k);
                y = (1d - b - k) / (1d - k);
            }
        }
    }
}
