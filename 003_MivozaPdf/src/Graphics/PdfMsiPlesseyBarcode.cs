/*
 * Defines a digit barcode directly on the 1D base, with ten eight-element digit patterns, a
 * two-element start 'þ', a three-element stop 'ÿ' and no gap between characters.
 * GetCheckSumSymbols computes a modulo-11 check that adds one or two characters, and returns null
 * when enableCheckSum is cleared.
 */
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    public class PdfMsiPlesseyBarcode : Pdf1DBarcode
    {
        public PdfMsiPlesseyBarcode()
            : base()
        {
        }

        public PdfMsiPlesseyBarcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            startSymbol = '\xfe';
            stopSymbol = '\xff';
            enableCheckSum = true;
            allowedSymbols = "0123456789";
            // A gap of 0 places each character's pattern directly after the previous one.
            intercharacterGapSize = 0d;

            barcodeSymbolsMap['0'] = new BarcodeSymbol('0', 0, new byte[] { 1, 2, 1, 2, 1, 2, 1, 2 });
            barcodeSymbolsMap['1'] = new BarcodeSymbol('1', 1, new byte[] { 1, 2, 1, 2, 1, 2, 2, 1 });
            barcodeSymbolsMap['2'] = new BarcodeSymbol('2', 2, new byte[] { 1, 2, 1, 2, 2, 1, 1, 2 });
            barcodeSymbolsMap['3'] = new BarcodeSymbol('3', 3, new byte[] { 1, 2, 1, 2, 2, 1, 2, 1 });
            barcodeSymbolsMap['4'] = new BarcodeSymbol('4', 4, new byte[] { 1, 2, 2, 1, 1, 2, 1, 2 });
            barcodeSymbolsMap['5'] = new BarcodeSymbol('5', 5, new byte[] { 1, 2, 2, 1, 1, 2, 2, 1 });
            barcodeSymbolsMap['6'] = new BarcodeSymbol('6', 6, new byte[] { 1, 2, 2, 1, 2, 1, 1, 2 });
            barcodeSymbolsMap['7'] = new BarcodeSymbol('7', 7, new byte[] { 1, 2, 2, 1, 2, 1, 2, 1 });
            barcodeSymbolsMap['8'] = new BarcodeSymbol('8', 8, new byte[] { 2, 1, 1, 2, 1, 2, 1, 2 });
            barcodeSymbolsMap['9'] = new BarcodeSymbol('9', 9, new byte[] { 2, 1, 1, 2, 1, 2, 2, 1 });
            barcodeSymbolsMap['þ'] = new BarcodeSymbol('þ', 0, new byte[] { 2, 1 });
            barcodeSymbolsMap['ÿ'] = new BarcodeSymbol('ÿ', 0, new byte[] { 1, 2, 1 });
        }

        protected internal override char[] GetCheckSumSymbols()
        {
            if (enableCheckSum)
            {
                var symbols = new char[1] { '\0' };

                var checkSum = 0;
                var i = data.Length - 1;
                // Weights run 2, 3, ..., 7 from the rightmost digit and then wrap back to 2. For
                // "1234" the sum is 4*2 + 3*3 + 2*4 + 1*5 = 30.
                for (var p = 2; i >= 0; i--)
                {
                    var digit = data[i] - '0';
                    checkSum += digit * p;
                    p++;
                    if (p > 7)
                        p = 2;
                }

                // Here 30 % 11 is 8, so the last branch gives '3'. A remainder of 1 would need 10,
                // so the two characters "10" are returned instead of one.
                if (checkSum % 11 == 0)
                    symbols[0] = '0';
                else if (checkSum % 11 == 1)
                    symbols = new char[] { '1', '0' };
                else
                    symbols[0] = (char)('0' + (11 - (checkSum % 11)));

                return symbols;
            }

            return null;
        }
    }
}
