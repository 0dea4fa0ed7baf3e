/*
 * Specializes the Code 39 base for six digits with a modulo-11 check character. A '-' is inserted
 * into the symbol string, and "PZN-" is printed before the digits. The check is computed from the
 * Code 39 CheckValue of each encoded character.
 */
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Graphics
{
    public class PdfPznBarcode : PdfCode39Barcode
    {
        public PdfPznBarcode()
            : base()
        {
        }

        public PdfPznBarcode(string data)
            : base()
        {
            // The data is assigned through the Data property instead of the base's data
            // constructor.
            Data = data;
        }

        protected override void Initialize()
        {
            base.Initialize();
            allowedSymbols = "0123456789";
            requiredLength = new int[] { 6 };
            showCheckSum = true;
        }

        protected internal override char[] GetCheckSumSymbols()
        {
            var checkSum = 0;
            // Weights start at 2 and rise by one per encoded character, so six characters are
            // weighted 2 through 7.
            var factor = 2;
            var encodedData = GetDataToEncode(data);
            for (var i = 0; i < encodedData.Length; i++)
            {
                var symbol = barcodeSymbolsMap[encodedData[i]];
                checkSum += symbol.CheckValue * factor;
                factor++;
            }

            checkSum %= 11;

            // A remainder of 10 has no single check symbol, so null is returned. Null is also
            // returned when GetSymbolByValue yields '\0'.
            if (checkSum != 10)
            {
                var checkSymbol = GetSymbolByValue(checkSum);
                if (checkSymbol != '\0')
                    return new char[] { checkSymbol };
            }

            return null;
        }

        protected override string GetBarcodeSymbols()
        {
            var barcodeSymbols = base.GetBarcodeSymbols();
            // Index 1 puts the hyphen right after the first character of the base symbol string.
            barcodeSymbols = barcodeSymbols.Insert(1, "-");

            return barcodeSymbols;
        }

        protected override string GetBarcodeText()
        {
            var checkSymbol = '\0';

            if (showCheckSum)
            {
                var symbols = GetCheckSumSymbols();
                if (symbols != null)
                    checkSymbol = symbols[0];
            }

            // The text is built here rather than taken from the base, and the check character is
            // computed again through GetCheckSumSymbols.
            var barcodeText = "PZN-" + data;
            if (checkSymbol != '\0')
                barcodeText += checkSymbol;

            return barcodeText;
        }
    }
}
