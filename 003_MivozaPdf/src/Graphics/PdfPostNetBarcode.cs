/*
 * Sets up a postal barcode of five, nine or eleven digits with a '*' bar at each end and a mod-10
 * check digit. Initialize runs the postal base setup and then replaces its symbols, lengths and
 * check flag. GetCheckSumSymbols uses the same digit-sum rule as the Planet class but a different
 * pattern table, and returns null when enableCheckSum is false.
 */
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    public class PdfPostNetBarcode : PdfPostalBarcode
    {
        public PdfPostNetBarcode()
            : base()
        {
        }

        public PdfPostNetBarcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            startSymbol = stopSymbol = '*';
            enableCheckSum = true;
            allowedSymbols = "0123456789";
            // GetCheckSumSymbols supplies one more digit beyond these lengths.
            requiredLength = new int[] { 5, 9, 11 };

            barcodeSymbolsMap['0'] = new UniformBarcodeSymbol('0', 0, new byte[] { 2, 2, 1, 1, 1 });
            barcodeSymbolsMap['1'] = new UniformBarcodeSymbol('1', 1, new byte[] { 1, 1, 1, 2, 2 });
            barcodeSymbolsMap['2'] = new UniformBarcodeSymbol('2', 2, new byte[] { 1, 1, 2, 1, 2 });
            barcodeSymbolsMap['3'] = new UniformBarcodeSymbol('3', 3, new byte[] { 1, 1, 2, 2, 1 });
            barcodeSymbolsMap['4'] = new UniformBarcodeSymbol('4', 4, new byte[] { 1, 2, 1, 1, 2 });
            barcodeSymbolsMap['5'] = new UniformBarcodeSymbol('5', 5, new byte[] { 1, 2, 1, 2, 1 });
            barcodeSymbolsMap['6'] = new UniformBarcodeSymbol('6', 6, new byte[] { 1, 2, 2, 1, 1 });
            barcodeSymbolsMap['7'] = new UniformBarcodeSymbol('7', 7, new byte[] { 2, 1, 1, 1, 2 });
            barcodeSymbolsMap['8'] = new UniformBarcodeSymbol('8', 8, new byte[] { 2, 1, 1, 2, 1 });
            barcodeSymbolsMap['9'] = new UniformBarcodeSymbol('9', 9, new byte[] { 2, 1, 2, 1, 1 });
            barcodeSymbolsMap['*'] = new UniformBarcodeSymbol('*', 0, new byte[] { 2 });
        }

        protected internal override char[] GetCheckSumSymbols()
        {
            if (enableCheckSum)
            {
                var symbols = new char[1] { '\0' };

                var checkSum = 0;
                var i = data.Length - 1;
                for (; i >= 0; i--)
                {
                    var digit = data[i] - '0';
                    checkSum += digit;
                }

                // Example: "12345" sums to 15, and 15 % 10 is 5, so the check is '5'. "00000" sums
                // to 0 and takes the first branch, giving '0' rather than ':'.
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
