/*
 * Sets up a 2-of-5 variant on the Code25 base: digits only, start and stop keys above '9', a 2.0
 * wide-to-narrow ratio and one nine-entry pattern per digit. Initialize does not call
 * base.Initialize, so these are the only settings it makes.
 */
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    public class PdfIata25Barcode : PdfCode25Barcode
    {
        //constructors

        public PdfIata25Barcode()
        {
        }

        public PdfIata25Barcode(string data)
            : base(data)
        {
        }


        protected override void Initialize()
        {
            startSymbol = '\u00FE';
            stopSymbol = '\u00FF';
            allowedSymbols = "0123456789";
            wideToNarrowRatio = 2.0d;

            // Each pattern alternates bar and space; every space is 1 and exactly two of the five
            // bars are 2, e.g. '0' widens its third and fourth bars and '1' its first and fifth.
            barcodeSymbolsMap['0'] = new BarcodeSymbol('0', 0, new byte[] { 1, 1, 1, 1, 2, 1, 2, 1, 1 });
            barcodeSymbolsMap['1'] = new BarcodeSymbol('1', 1, new byte[] { 2, 1, 1, 1, 1, 1, 1, 1, 2 });
            barcodeSymbolsMap['2'] = new BarcodeSymbol('2', 2, new byte[] { 1, 1, 2, 1, 1, 1, 1, 1, 2 });
            barcodeSymbolsMap['3'] = new BarcodeSymbol('3', 3, new byte[] { 2, 1, 2, 1, 1, 1, 1, 1, 1 });
            barcodeSymbolsMap['4'] = new BarcodeSymbol('4', 4, new byte[] { 1, 1, 1, 1, 2, 1, 1, 1, 2 });
            barcodeSymbolsMap['5'] = new BarcodeSymbol('5', 5, new byte[] { 2, 1, 1, 1, 2, 1, 1, 1, 1 });
            barcodeSymbolsMap['6'] = new BarcodeSymbol('6', 6, new byte[] { 1, 1, 2, 1, 2, 1, 1, 1, 1 });
            barcodeSymbolsMap['7'] = new BarcodeSymbol('7', 7, new byte[] { 1, 1, 1, 1, 1, 1, 2, 1, 2 });
            barcodeSymbolsMap['8'] = new BarcodeSymbol('8', 8, new byte[] { 2, 1, 1, 1, 1, 1, 2, 1, 1 });
            barcodeSymbolsMap['9'] = new BarcodeSymbol('9', 9, new byte[] { 1, 1, 2, 1, 1, 1, 2, 1, 1 });
            barcodeSymbolsMap['\u00FE'] = new BarcodeSymbol('\u00FE', 0, new byte[] { 1, 1, 1 });
            barcodeSymbolsMap['\u00FF'] = new BarcodeSymbol('\u00FF', 0, new byte[] { 2, 1, 1 });
        }
    }
}
