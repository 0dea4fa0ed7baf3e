/*
 * Sets up a postal barcode of eleven or thirteen digits with a '*' bar at start and stop and a
 * mod-10 check digit. Initialize runs the postal base setup first and then replaces its symbols,
 * lengths and check flag. GetCheckSumSymbols returns the one digit that brings the digit sum to a
 * multiple of 10, or null when enableCheckSum is false.
 */
namespace Mivoza.Pdf.Graphics
{
    public class PdfPlanetBarcode : PdfPostalBarcode
    {
        public PdfPlanetBarcode()
            : base()
        {
        }

        public PdfPlanetBarcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Start and stop share the single-element '*' entry mapped last below.
            startSymbol = stopSymbol = '*';
            enableCheckSum = true;
            allowedSymbols = "0123456789";
            // 11 or 13 digits are accepted; the check digit makes them 12 or 14.
            requiredLength = new int[] { 11, 13 };

            barcodeSymbolsMap['0'] = new Pcl.UniformBarcodeSymbol('0', 0, new byte[5] { 1, 1, 2, 2, 2 });
            barcodeSymbolsMap['1'] = new Pcl.UniformBarcodeSymbol('1', 1, new byte[5] { 2, 2, 2, 1, 1 });
            barcodeSymbolsMap['2'] = new Pcl.UniformBarcodeSymbol('2', 2, new byte[5] { 2, 2, 1, 2, 1 });
            barcodeSymbolsMap['3'] = new Pcl.UniformBarcodeSymbol('3', 3, new byte[5] { 2, 2, 1, 1, 2 });
            barcodeSymbolsMap['4'] = new Pcl.UniformBarcodeSymbol('4', 4, new byte[5] { 2, 1, 2, 2, 1 });
            barcodeSymbolsMap['5'] = new Pcl.UniformBarcodeSymbol('5', 5, new byte[5] { 2, 1, 2, 1, 2 });
            barcodeSymbolsMap['6'] = new Pcl.UniformBarcodeSymbol('6', 6, new byte[5] { 2, 1, 1, 2, 2 });
            barcodeSymbolsMap['7'] = new Pcl.UniformBarcodeSymbol('7', 7, new byte[5] { 1, 2, 2, 2, 1 });
            barcodeSymbolsMap['8'] = new Pcl.UniformBarcodeSymbol('8', 8, new byte[5] { 1, 2, 2, 1, 2 });
            barcodeSymbolsMap['9'] = new Pcl.UniformBarcodeSymbol('9', 9, new byte[5] { 1, 2, 1, 2, 2 });
            barcodeSymbolsMap['*'] = new Pcl.UniformBarcodeSymbol('*', 0, new byte[1] { 2 });
        }

        protected internal override char[] GetCheckSumSymbols()
        {
            if (enableCheckSum)
            {
                var symbols = new char[1] { '\0' };

                var checkSum = 0;
                var i = data.Length - 1;
                // Only the sum matters here, so the right-to-left order has no effect on the
                // result.
                for (; i >= 0; i--)
                {
                    var digit = data[i] - '0';
                    checkSum += digit;
                }

                // Example: "12345678901" sums to 46, and 46 % 10 is 6, so the check digit is '4'.
                // A sum already divisible by 10 takes the first branch and gives '0', which avoids
                // '0' + 10, the character ':'.
                if (checkSum % 10 == 0)
                    symbols[0] = '0';
                else
                    symbols[0] = (char)('0' + (10 - (checkSum % 10)));

                return symbols;
            }

            return null;
        }
    }
}
