/*
 * Sets up a digits-only variant on the Code 2 of 5 base with a wide-to-narrow ratio of 2 and one
 * guard symbol used for both start and stop. Initialize does not call base.Initialize, so this
 * override sets only the values assigned here.
 */
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    public class PdfMatrix25Barcode : PdfCode25Barcode
    {
        public PdfMatrix25Barcode()
            : base()
        {
        }

        public PdfMatrix25Barcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            // (char)255 is the same character as the 'ÿ' key mapped last. Start and stop therefore
            // both resolve to that entry, and changing one without adding a map entry would leave
            // it unmapped.
            startSymbol = stopSymbol = (char)255;
            allowedSymbols = "0123456789";
            wideToNarrowRatio = 2d;

            barcodeSymbolsMap['0'] = new BarcodeSymbol('0', 0, new byte[] { 1, 1, 2, 2, 1 });
            barcodeSymbolsMap['1'] = new BarcodeSymbol('1', 1, new byte[] { 2, 1, 1, 1, 2 });
            barcodeSymbolsMap['2'] = new BarcodeSymbol('2', 2, new byte[] { 1, 2, 1, 1, 2 });
            barcodeSymbolsMap['3'] = new BarcodeSymbol('3', 3, new byte[] { 2, 2, 1, 1, 1 });
            barcodeSymbolsMap['4'] = new BarcodeSymbol('4', 4, new byte[] { 1, 1, 2, 1, 2 });
            barcodeSymbolsMap['5'] = new BarcodeSymbol('5', 5, new byte[] { 2, 1, 2, 1, 1 });
            barcodeSymbolsMap['6'] = new BarcodeSymbol('6', 6, new byte[] { 1, 2, 2, 1, 1 });
            barcodeSymbolsMap['7'] = new BarcodeSymbol('7', 7, new byte[] { 1, 1, 1, 2, 2 });
            barcodeSymbolsMap['8'] = new BarcodeSymbol('8', 8, new byte[] { 2, 1, 1, 2, 1 });
            barcodeSymbolsMap['9'] = new BarcodeSymbol('9', 9, new byte[] { 1, 2, 1, 2, 1 });
            barcodeSymbolsMap['ÿ'] = new BarcodeSymbol('ÿ', 0, new byte[] { 2, 1, 1, 1, 1 });
        }
    }
}
