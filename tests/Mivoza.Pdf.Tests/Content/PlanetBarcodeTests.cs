using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mivoza.Pdf.Example;
using Xunit;

namespace Mivoza.Pdf.Tests.Content
{
    public class PlanetBarcodeTests
    {
        [Fact]
        public void Planet_OfElevenDigits_ReadsAsThemAndItsCheckDigit()
        {
            string list = Path.GetTempFileName();
            File.WriteAllLines(list, new[] { "Planet 12345678901" });

            string content = ContentJobTests.Content(ContentJobTests.Save(ContentJobs.Barcodes(list)));

            // Heights of the filled rectangles: the background, the frame bar, five bars a digit.
            double[] heights = Regex.Matches(content, @"\S+ (\S+) m\n\S+ \S+ l\n\S+ (\S+) l")
                .Select(m => double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) - double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
            // A Planet digit has two half bars, weighted 7 4 2 1 0 (7 + 4 is 0).
            int[] weights = { 7, 4, 2, 1, 0 };
            string digits = string.Concat(Enumerable.Range(0, 12).Select(d => Enumerable.Range(0, 5).Where(b => heights[2 + 5 * d + b] < heights[1]).Sum(b => weights[b]) % 11));
            Assert.Equal("123456789014", digits);
            Assert.Equal(heights[1], heights[62]);
        }
    }
}
