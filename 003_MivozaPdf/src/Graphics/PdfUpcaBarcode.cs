using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the Universal Product Code (UPC-A) barcode symbology.
    /// </summary>
    public class PdfUpcaBarcode : PdfEanBarcode
    {
        /// <summary>
        /// Represents the Universal Product Code (UPC-A) barcode symbology.
        /// </summary>
        public PdfUpcaBarcode()
        {
        }

        /// <summary>
        /// Represents the Universal Product Code (UPC-A) barcode symbology.
        /// </summary>
        /// <param name="data">Data.</param>
        public PdfUpcaBarcode(string data) : base(data)
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // Eleven digits are entered; with the check digit there are 12, split into two halves
            // of six bars, with five digits shown per group.
            separateCheckDigit = true;
            splitData = true;
            requiredLength = new int[1] { 11 };
            groupEncodeCount = 6;
            groupDisplayCount = 5;
        }

        /// <summary>
        /// Gets the barcode text.
        /// </summary>
        /// <returns></returns>
        protected override string GetBarcodeText()
        {
            char[] checkSumSymbol = null;
            string checkSum = "";
            if (enableCheckSum)
            {
                // Indexing [0] assumes the call returns a value, which holds only while
                // enableCheckSum is set.
                checkSumSymbol = GetCheckSumSymbols();
                checkSum = checkSum + checkSumSymbol[0];
            }
            return data + checkSum;
        }

        /// <summary>
        /// Gets the barcode symbols.
        /// </summary>
        /// <returns></returns>
        protected override string GetBarcodeSymbols()
        {
            string startSym = (startSymbol == 0 || !showStartStopCharacters ? "" : new string(startSymbol, 1));
            string stopSym = (stopSymbol == 0 || !showStartStopCharacters ? "" : new string(stopSymbol, 1));
            string upcData = GetBarcodeText();
            // A leading zero makes the 12 UPC-A digits into the 13-digit EAN form that
            // GetDataToEncode expects.
            string newCharSets = startSym + GetDataToEncode("0" + upcData) + stopSym;

            return newCharSets;
        }
    }
}
