using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mivoza.Pdf.Example;
using Mivoza.Pdf.Graphics;
using Xunit;

namespace Mivoza.Pdf.Tests.Content
{
    /// <summary>
    /// The GS1 and shipping barcodes built on Code 128 C, read back from their drawn bars.
    /// </summary>
    public class Gs1BarcodeTests
    {
        [Fact]
        public void ShippingBarcodes_DrawStartFnc1DigitPairsAndACheckCountingFnc1()
        {
            string list = Path.GetTempFileName();
            File.WriteAllLines(list, new[] { "FedExGround96 961234567890123456789", "UspsPic 912345678901234567890", "Scc14 1234567890123", "Sscc18 12345678901234567" });
            string content = ContentJobTests.Content(ContentJobTests.Save(ContentJobs.Barcodes(list)));

            // Code 128 patterns (modules of bar, space, bar...) to symbol values; the stop is -1.
            Dictionary<string, int> values = new PdfCode128CBarcode().BarcodeSymbolsMap.Values.ToDictionary(s => string.Join(",", s.Bars), s => s.CheckValue);
            string[] read = Regex.Matches(content, @"0 0 0 sc\n(\S+) (\S+) m\n(\S+) \S+ l").GroupBy(m => m.Groups[2].Value).Select(barcode =>
            {
                double[][] bars = barcode.Select(m => new[] { double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) }).ToArray();
                double[] widths = bars.SelectMany((b, i) => i == 0 ? new[] { b[1] - b[0] } : new[] { b[0] - bars[i - 1][1], b[1] - b[0] }).ToArray();
                int[] modules = widths.Select(w => (int)Math.Round(w / widths.Min())).ToArray();
                // Six elements a symbol, seven for the stop.
                int count = (modules.Length - 1) / 6;
                int[] symbols = Enumerable.Range(0, count).Select(i => values[string.Join(",", modules.Skip(6 * i).Take(i == count - 1 ? 7 : 6))]).ToArray();

                Assert.Equal(new[] { 105, 102 }, symbols.Take(2));
                Assert.Equal((105 + Enumerable.Range(1, count - 3).Sum(i => i * symbols[i])) % 103, symbols[count - 2]);
                return string.Concat(symbols.Skip(2).Take(count - 4).Select(v => v.ToString("00")));
            }).ToArray();

            Assert.Equal(new[] { "9612345678901234567893", "9123456789012345678903", "0112345678901231", "00123456789012345675" }, read);
        }
    }
}
