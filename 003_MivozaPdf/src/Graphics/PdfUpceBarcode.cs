/*
 * Builds UPC-E symbols from seven digits whose first digit is 0 or 1. The digits are expanded to
 * an eleven-digit UPC-A form only to get the check digit. That digit is appended to the shown text
 * and, together with the first digit, picks one of twenty rows of parityPatterns.
 * GetBarcodeSymbols passes the last six digits to GetDataToEncode, which adds that row's entries
 * to the digit values. The first digit and the check digit therefore get no characters of their
 * own. parityPatterns exists only once Initialize has run.
 */
using Mivoza.Pdf.Core.Cos;
using System.Text;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the Universal Product Code (UPC-E) barcode symbology.
    /// </summary>
    public class PdfUpceBarcode : PdfEanBarcode
    {
        /// <summary>
        /// Twenty rows of six offsets: rows 0 to 9 serve a first digit of '0', rows 10 to 19 a
        /// first digit of '1', and within each half the check digit picks the row.
        /// </summary>
        private byte[][] parityPatterns;

        /// <summary>
        /// Represents the Universal Product Code (UPC-E) barcode symbology.
        /// </summary>
        public PdfUpceBarcode()
        {
        }

        /// <summary>
        /// Represents the Universal Product Code (UPC-E) barcode symbology.
        /// </summary>
        /// <param name="data">Data.</param>
        public PdfUpceBarcode(string data) : base(data)
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            separateCheckDigit = true;
            splitData = false;
            requiredLength = new int[1] { 7 };

            parityPatterns = new byte[20][];
            parityPatterns[0] = new byte[] { 16, 16, 16, 0, 0, 0 };
            parityPatterns[1] = new byte[] { 16, 16, 0, 16, 0, 0 };
            parityPatterns[2] = new byte[] { 16, 16, 0, 0, 16, 0 };
            parityPatterns[3] = new byte[] { 16, 16, 0, 0, 0, 16 };
            parityPatterns[4] = new byte[] { 16, 0, 16, 16, 0, 0 };
            parityPatterns[5] = new byte[] { 16, 0, 0, 16, 16, 0 };
            parityPatterns[6] = new byte[] { 16, 0, 0, 0, 16, 16 };
            parityPatterns[7] = new byte[] { 16, 0, 16, 0, 16, 0 };
            parityPatterns[8] = new byte[] { 16, 0, 16, 0, 0, 16 };
            parityPatterns[9] = new byte[] { 16, 0, 0, 16, 0, 16 };
            parityPatterns[10] = new byte[] { 0, 0, 0, 16, 16, 16 };
            parityPatterns[11] = new byte[] { 0, 0, 16, 0, 16, 16 };
            parityPatterns[12] = new byte[] { 0, 0, 16, 16, 0, 16 };
            parityPatterns[13] = new byte[] { 0, 0, 16, 16, 16, 0 };
            parityPatterns[14] = new byte[] { 0, 16, 0, 0, 16, 16 };
            parityPatterns[15] = new byte[] { 0, 16, 16, 0, 0, 16 };
            parityPatterns[16] = new byte[] { 0, 16, 16, 16, 0, 0 };
            parityPatterns[17] = new byte[] { 0, 16, 0, 16, 0, 16 };
            parityPatterns[18] = new byte[] { 0, 16, 0, 16, 16, 0 };
            parityPatterns[19] = new byte[] { 0, 16, 16, 0, 16, 0 };
            // Set after base.Initialize, so this entry replaces any the base placed under the same
            // key.
            barcodeSymbolsMap['\u00FF'] = new Mivoza.Pdf.Pcl.BarcodeSymbol('\u00FF', 0, new byte[] { 0, 1, 1, 1, 1, 1, 1 });
        }

        /// <summary>
        /// Gets the barcode text.
        /// </summary>
        /// <returns></returns>
        protected override string GetBarcodeText()
        {
            // Example: data "0123455" expands to "01234500005"; the check digit computed from that
            // is appended to the seven original digits, giving eight characters of text.
            string upcaData = ExpandToUpca(data);
            char[] checkSumSymbol = GetCheckSumSymbols(upcaData);
            string checkSum = new string(checkSumSymbol);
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
            // The leading digit is dropped here; GetDataToEncode reads it from data itself to
            // choose the parity row.
            string newCharSets = startSym + GetDataToEncode(data.Substring(1)) + stopSym;
            return newCharSets;
        }

        /// <summary>
        /// Get data to be encoded by barcode encoder.
        /// </summary>
        /// <param name="originalData">Original data.</param>
        /// <returns></returns>
        protected override string GetDataToEncode(string originalData)
        {
            StringBuilder returnData = new StringBuilder();

            string upcaData = ExpandToUpca(data);
            char[] checkSumSymbol = GetCheckSumSymbols(upcaData);
            // Turns the digit character into its value, so '7' gives 7; when data[0] is '1' the
            // index becomes 17.
            int parityIndex = checkSumSymbol[0] - 48;
            parityIndex = (data[0] == '0') ? parityIndex : parityIndex + 10;
            byte[] bytes = parityPatterns[parityIndex];

            // Each character needs a row entry at the same position, so originalData may hold at
            // most six characters; '3' with an offset of 16 gives the character with code 19.
            for (int i = 0; i < originalData.Length; i++)
            {
                int charValue = originalData[i] - 48;
                returnData.Append((char)(charValue + bytes[i]));
            }

            return returnData.ToString();
        }

        /// <summary>
        /// The last digit, upceData[6], chooses how the middle digits are spread around inserted
        /// zeros; "0123450" gives "01200000345". A character outside '0' to '9' at index 6 leaves
        /// expanded empty, and only the first digit is returned.
        /// </summary>
        private string ExpandToUpca(string upceData)
        {
            string expanded = "";
            if (upceData[6] == '0' || upceData[6] == '1' || upceData[6] == '2')
            {
                expanded = upceData.Substring(1, 2) + upceData.Substring(6, 1) + "0000" + upceData.Substring(3, 3);
            }
            if (upceData[6] == '3')
            {
                expanded = upceData.Substring(1, 3) + "00000" + upceData.Substring(4, 2);
            }
            if (upceData[6] == '4')
            {
                expanded = upceData.Substring(1, 4) + "00000" + upceData.Substring(5, 1);
            }
            if (upceData[6] == '5' || upceData[6] == '6' || upceData[6] == '7' || upceData[6] == '8' || upceData[6] == '9')
            {
                expanded = upceData.Substring(1, 5) + "0000" + upceData.Substring(6, 1);
            }
            return upceData.Substring(0, 1) + expanded;
        }

        /// <summary>
        /// Validates the data
        /// </summary>
        /// <param name="rawData">Raw (unprocessed data).</param>
        /// <returns><c>True</c> if data are valid otherwise <c>False</c>.</returns>
        protected internal override bool ValidateData(string rawData)
        {
            bool result = base.ValidateData(rawData);

            // Evaluated only after the base check passes, so rawData[0] is read only for data the
            // base accepted; only '0' and '1' have parity rows.
            if (result && rawData[0] != '0' && rawData[0] != '1')
                result = false;

            return result;
        }
    }
}
