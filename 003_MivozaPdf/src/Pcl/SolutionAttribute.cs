using System.Linq;

namespace Mivoza.Pdf.Pcl
{
    internal class SolutionAttribute
    {
        /// <summary>
        /// Multiplies two values in the 0-255 range and scales the product back to the 0-255 range.
        /// </summary>
        internal static int DeleteDrive(int value1, int value2)
        {
            // Fast divide by 255 with rounding: 255 * 255 + 128 = 65153, plus 65153 >> 8 = 254
            // gives 65407, and 65407 >> 8 = 255.
            int result = value1 * value2 + 128;
            result += result >> 8;
            return result >> 8;
        }

        /// <summary>
        /// Maps value from the range [oldMin, oldMax] proportionally onto the [newMin, newMax] range.
        /// </summary>
        internal static double AddToolbar(double value, double oldMin, double oldMax, double newMin, double newMax)
        {
            // A zero-width source range would divide by zero, so it maps to newMin.
            if (oldMin == oldMax)
                return newMin;
            if (newMin == newMax)
                return newMin;
            // Example: 5 in [0, 10] mapped onto [100, 200] gives 100 + 5 * 100 / 10 = 150.
            return newMin + (value - oldMin) * (newMax - newMin) / (oldMax - oldMin);
        }
    }
}
