/*
 * Builds an interleaved 2 of 5 barcode for 13 digits with a shown check digit. The check digit is
 * weighted alternately by 4 and 9, as in the sibling Identcode class, and GetBarcodeText regroups
 * the base text with dots and spaces.
 */
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Graphics
{
    public class PdfLeitcodeBarcode : PdfCode25InterleavedBarcode
    {
        public PdfLeitcodeBarcode()
            : base()
        {
        }

        public PdfLeitcodeBarcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            requiredLength = new int[] { 13 };
            showCheckSum = true;
        }

        protected internal override char[] GetCheckSumSymbols()
        {
            var symbols = new char[1] { '\0' };

            var checkSum = 0;
            var factors = new int[2] { 4, 9 };
            for (var i = 0; i < data.Length; i++)
                checkSum += (data[i] - '0') * factors[i % 2];

            checkSum %= 10;
            // Mapping the remainder through (10 - r) % 10 gives 0 when r is 0, so the result
            // always stays a single digit.
            checkSum = (10 - checkSum) % 10;

            symbols[0] = (char)('0' + checkSum);
            return symbols;
        }

        protected override string GetBarcodeText()
        {
            var barcodeText = base.GetBarcodeText();
            // The base text needs at least 14 characters or Substring throws; "12345678901234"
            // becomes "12345.678 901.23 4".
            barcodeText = barcodeText.Substring(0, 5) + "." + barcodeText.Substring(5, 3) + " " + barcodeText.Substring(8, 3) + "." + barcodeText.Substring(11, 2) + " " + barcodeText.Substring(13, 1);

            return barcodeText;
        }
    }
}
