/*
 * Builds an interleaved 2 of 5 barcode with a check digit and prints its text in dotted groups.
 * The data is set to 11 digits with the check shown. GetCheckSumSymbols weights the digits
 * alternately by 4 and 9, and GetBarcodeText regroups the base text.
 */
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Graphics
{
    public class PdfIdentcodeBarcode : PdfCode25InterleavedBarcode
    {
        public PdfIdentcodeBarcode()
            : base()
        {
        }

        public PdfIdentcodeBarcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            requiredLength = new int[] { 11 };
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
            // Example: "12345678901" sums to 284, and 284 % 10 = 4, so the check is (10 - 4) % 10
            // = 6. The outer % 10 turns a remainder of 0 into digit 0 instead of 10.
            checkSum = (10 - checkSum) % 10;

            symbols[0] = (char)('0' + checkSum);
            return symbols;
        }

        protected override string GetBarcodeText()
        {
            var barcodeText = base.GetBarcodeText();
            // The base text needs at least 12 characters or Substring throws; "123456789016"
            // becomes "12.345 678.901 6".
            barcodeText = barcodeText.Substring(0, 2) + "." + barcodeText.Substring(2, 3) + " " + barcodeText.Substring(5, 3) + "." + barcodeText.Substring(8, 3) + " " + barcodeText.Substring(11, 1);

            return barcodeText;
        }
    }
}
