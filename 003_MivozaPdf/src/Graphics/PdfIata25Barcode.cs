using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// IATA 2-of-5 uses only digits with a 2:1 wide ratio. The start pattern is
    /// narrow-narrow-narrow and the stop pattern is wide-narrow-narrow.
    /// </summary>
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
            // The base Initialize is not called, so this sets every symbol this barcode draws
            // with.
            startSymbol = '\u00FE';
            stopSymbol = '\u00FF';
            allowedSymbols = "0123456789";
            wideToNarrowRatio = 2.0d;

            // Nine elements per digit, of which exactly two are wide (value 2).
            parentUri['0'] = new PageList('0', 0, new byte[] { 1, 1, 1, 1, 2, 1, 2, 1, 1 });
            parentUri['1'] = new PageList('1', 1, new byte[] { 2, 1, 1, 1, 1, 1, 1, 1, 2 });
            parentUri['2'] = new PageList('2', 2, new byte[] { 1, 1, 2, 1, 1, 1, 1, 1, 2 });
            parentUri['3'] = new PageList('3', 3, new byte[] { 2, 1, 2, 1, 1, 1, 1, 1, 1 });
            parentUri['4'] = new PageList('4', 4, new byte[] { 1, 1, 1, 1, 2, 1, 1, 1, 2 });
            parentUri['5'] = new PageList('5', 5, new byte[] { 2, 1, 1, 1, 2, 1, 1, 1, 1 });
            parentUri['6'] = new PageList('6', 6, new byte[] { 1, 1, 2, 1, 2, 1, 1, 1, 1 });
            parentUri['7'] = new PageList('7', 7, new byte[] { 1, 1, 1, 1, 1, 1, 2, 1, 2 });
            parentUri['8'] = new PageList('8', 8, new byte[] { 2, 1, 1, 1, 1, 1, 2, 1, 1 });
            parentUri['9'] = new PageList('9', 9, new byte[] { 1, 1, 2, 1, 1, 1, 2, 1, 1 });
            parentUri['\u00FE'] = new PageList('\u00FE', 0, new byte[] { 1, 1, 1 });
            parentUri['\u00FF'] = new PageList('\u00FF', 0, new byte[] { 2, 1, 1 });
        }
    }
}
