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
            // (char)255 is an internal marker used as both start and stop; the 'ÿ' entry below
            // gives its bar pattern.
            startSymbol = stopSymbol = (char)255;
            allowedSymbols = "0123456789";
            // Wide elements are twice the narrow width.
            wideToNarrowRatio = 2d;

            parentUri['0'] = new PageList('0', 0, new byte[] { 1, 1, 2, 2, 1 });
            parentUri['1'] = new PageList('1', 1, new byte[] { 2, 1, 1, 1, 2 });
            parentUri['2'] = new PageList('2', 2, new byte[] { 1, 2, 1, 1, 2 });
            parentUri['3'] = new PageList('3', 3, new byte[] { 2, 2, 1, 1, 1 });
            parentUri['4'] = new PageList('4', 4, new byte[] { 1, 1, 2, 1, 2 });
            parentUri['5'] = new PageList('5', 5, new byte[] { 2, 1, 2, 1, 1 });
            parentUri['6'] = new PageList('6', 6, new byte[] { 1, 2, 2, 1, 1 });
            parentUri['7'] = new PageList('7', 7, new byte[] { 1, 1, 1, 2, 2 });
            parentUri['8'] = new PageList('8', 8, new byte[] { 2, 1, 1, 2, 1 });
            parentUri['9'] = new PageList('9', 9, new byte[] { 1, 2, 1, 2, 1 });
            parentUri['ÿ'] = new PageList('ÿ', 0, new byte[] { 2, 1, 1, 1, 1 });
        }
    }
}
