using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the USPS FIM barcode symbology.
    /// </summary>
    public class PdfUspsFimBarcode : Pdf1DBarcode
    {
        /// <summary>
        /// Represents the USPS FIM barcode symbology.
        /// </summary>
        public PdfUspsFimBarcode()
        {
        }

        /// <summary>
        /// Represents the USPS FIM barcode symbology.
        /// </summary>
        /// <param name="data">Data.</param>
        public PdfUspsFimBarcode(string data) : base(data)
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            startSymbol = '\0';
            stopSymbol = '\0';
            enableCheckSum = false;
            showCheckSum = false;
            // One letter from A to D selects one fixed pattern; no check digit and no text are
            // drawn.
            allowedSymbols = "ABCD";
            intercharacterGapSize = 0;
            requiredLength = new int[1] { 1 };
            barcodeTextPosition = PdfBarcodeTextPosition.None;

            // The bar widths in each array make up that letter's complete pattern, since no start
            // or stop is added.
            barcodeSymbolsMap['A'] = new Mivoza.Pdf.Pcl.BarcodeSymbol('A', 0, new byte[] { 1, 1, 1, 5, 1, 5, 1, 1, 1 });
            barcodeSymbolsMap['B'] = new Mivoza.Pdf.Pcl.BarcodeSymbol('B', 1, new byte[] { 1, 3, 1, 1, 1, 3, 1, 1, 1, 3, 1 });
            barcodeSymbolsMap['C'] = new Mivoza.Pdf.Pcl.BarcodeSymbol('C', 2, new byte[] { 1, 1, 1, 3, 1, 3, 1, 3, 1, 1, 1 });
            barcodeSymbolsMap['D'] = new Mivoza.Pdf.Pcl.BarcodeSymbol('D', 3, new byte[] { 1, 1, 1, 1, 1, 3, 1, 3, 1, 1, 1, 1, 1 });
        }
    }
}
