/*
 * Draws a Code 32 barcode by reusing the Code 39 machinery of the base class with its own symbol
 * table. The eight input digits get a check digit from GetCheckSumSymbols, and the resulting
 * nine-digit number is rewritten in base 32 by GetDataToEncode. GetBarcodeSymbols joins the
 * optional start and stop characters around those six base-32 symbols. Initialize fills the shared
 * symbol map so that each letter's value matches its position in dataCount, which is what lets the
 * base-32 output be looked up and drawn.
 */
using System.Text;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents barcode of type Code 32 (Italian pharmacode).
    /// </summary>
    public class PdfCode32Barcode : PdfCode39Barcode
    {
        /// <summary>
        /// Base-32 alphabet: the character at index i stands for digit value i, so 20 maps to 'N'
        /// and 31 to 'Z'.
        /// </summary>
        private string dataCount = "0123456789BCDFGHJKLMNPQRSTUVWXYZ";
        /// <summary>
        /// Constructs instance of the PdfCode32Barcode class.
        /// </summary>
        public PdfCode32Barcode()
            : base()
        {
        }
        /// <summary>
        /// Constructs instance of the PdfCode32Barcode class with the specified data.
        /// </summary>
        public PdfCode32Barcode(string data)
            : base()
        {
            this.Data = data;
        }

        /// <summary>
        /// Initializes the barcode symbols and their patterns.
        /// </summary>
        protected override void Initialize()
        {
            // Input is restricted to decimal digits, yet the map below also holds letters, because
            // the encoded output uses base-32 symbols.
            startSymbol = '*';
            stopSymbol = '*';
            wideToNarrowRatio = 3.0;
            allowedSymbols = "0123456789";
            this.requiredLength = new int[]{8};
            showCheckSum = true;
            barcodeSymbolsMap['0'] = new BarcodeSymbol('0', 0, new byte[] { 1, 1, 1, 3, 3, 1, 3, 1, 1 });
            barcodeSymbolsMap['1'] = new BarcodeSymbol('1', 1, new byte[] { 3, 1, 1, 3, 1, 1, 1, 1, 3 });
            barcodeSymbolsMap['2'] = new BarcodeSymbol('2', 2, new byte[] { 1, 1, 3, 3, 1, 1, 1, 1, 3 });
            barcodeSymbolsMap['3'] = new BarcodeSymbol('3', 3, new byte[] { 3, 1, 3, 3, 1, 1, 1, 1, 1 });
            barcodeSymbolsMap['4'] = new BarcodeSymbol('4', 4, new byte[] { 1, 1, 1, 3, 3, 1, 1, 1, 3 });
            barcodeSymbolsMap['5'] = new BarcodeSymbol('5', 5, new byte[] { 3, 1, 1, 3, 3, 1, 1, 1, 1 });
            barcodeSymbolsMap['6'] = new BarcodeSymbol('6', 6, new byte[] { 1, 1, 3, 3, 3, 1, 1, 1, 1 });
            barcodeSymbolsMap['7'] = new BarcodeSymbol('7', 7, new byte[] { 1, 1, 1, 3, 1, 1, 3, 1, 3 });
            barcodeSymbolsMap['8'] = new BarcodeSymbol('8', 8, new byte[] { 3, 1, 1, 3, 1, 1, 3, 1, 1 });
            barcodeSymbolsMap['9'] = new BarcodeSymbol('9', 9, new byte[] { 1, 1, 3, 3, 1, 1, 3, 1, 1 });
            // Each letter's numeric value equals its index in dataCount, keeping the map and the
            // base-32 conversion in step.
            barcodeSymbolsMap['B'] = new BarcodeSymbol('B', 10, new byte[] { 1, 1, 3, 1, 1, 3, 1, 1, 3 });
            barcodeSymbolsMap['C'] = new BarcodeSymbol('C', 11, new byte[] { 3, 1, 3, 1, 1, 3, 1, 1, 1 });
            barcodeSymbolsMap['D'] = new BarcodeSymbol('D', 12, new byte[] { 1, 1, 1, 1, 3, 3, 1, 1, 3 });
            barcodeSymbolsMap['F'] = new BarcodeSymbol('F', 13, new byte[] { 1, 1, 3, 1, 3, 3, 1, 1, 1 });
            barcodeSymbolsMap['G'] = new BarcodeSymbol('G', 14, new byte[] { 1, 1, 1, 1, 1, 3, 3, 1, 3 });
            barcodeSymbolsMap['H'] = new BarcodeSymbol('H', 15, new byte[] { 3, 1, 1, 1, 1, 3, 3, 1, 1 });
            barcodeSymbolsMap['J'] = new BarcodeSymbol('J', 16, new byte[] { 1, 1, 1, 1, 3, 3, 3, 1, 1 });
            barcodeSymbolsMap['K'] = new BarcodeSymbol('K', 17, new byte[] { 3, 1, 1, 1, 1, 1, 1, 3, 3 });
            barcodeSymbolsMap['L'] = new BarcodeSymbol('L', 18, new byte[] { 1, 1, 3, 1, 1, 1, 1, 3, 3 });
            barcodeSymbolsMap['M'] = new BarcodeSymbol('M', 19, new byte[] { 3, 1, 3, 1, 1, 1, 1, 3, 1 });
            barcodeSymbolsMap['N'] = new BarcodeSymbol('N', 20, new byte[] { 1, 1, 1, 1, 3, 1, 1, 3, 3 });
            barcodeSymbolsMap['P'] = new BarcodeSymbol('P', 21, new byte[] { 1, 1, 3, 1, 3, 1, 1, 3, 1 });
            barcodeSymbolsMap['Q'] = new BarcodeSymbol('Q', 22, new byte[] { 1, 1, 1, 1, 1, 1, 3, 3, 3 });
            barcodeSymbolsMap['R'] = new BarcodeSymbol('R', 23, new byte[] { 3, 1, 1, 1, 1, 1, 3, 3, 1 });
            barcodeSymbolsMap['S'] = new BarcodeSymbol('S', 24, new byte[] { 1, 1, 3, 1, 1, 1, 3, 3, 1 });
            barcodeSymbolsMap['T'] = new BarcodeSymbol('T', 25, new byte[] { 1, 1, 1, 1, 3, 1, 3, 3, 1 });
            barcodeSymbolsMap['U'] = new BarcodeSymbol('U', 26, new byte[] { 3, 3, 1, 1, 1, 1, 1, 1, 3 });
            barcodeSymbolsMap['V'] = new BarcodeSymbol('V', 27, new byte[] { 1, 3, 3, 1, 1, 1, 1, 1, 3 });
            barcodeSymbolsMap['W'] = new BarcodeSymbol('W', 28, new byte[] { 3, 3, 3, 1, 1, 1, 1, 1, 1 });
            barcodeSymbolsMap['X'] = new BarcodeSymbol('X', 29, new byte[] { 1, 3, 1, 1, 3, 1, 1, 1, 3 });
            barcodeSymbolsMap['Y'] = new BarcodeSymbol('Y', 30, new byte[] { 3, 3, 1, 1, 3, 1, 1, 1, 1 });
            barcodeSymbolsMap['Z'] = new BarcodeSymbol('Z', 31, new byte[] { 1, 3, 3, 1, 3, 1, 1, 1, 1 });
            barcodeSymbolsMap['*'] = new BarcodeSymbol('*', 0, new byte[] { 1, 3, 1, 1, 3, 1, 3, 1, 1 });
        }
        /// <summary>
        /// Computes the check digit of the data.
        /// </summary>
        /// <returns>The check digit symbol.</returns>
        protected internal override char[] GetCheckSumSymbols()
        {
            // Subtracting 48 turns an ASCII digit into its value. Indexing data[0] to data[7]
            // requires at least eight characters, or the string indexer throws.
            int a = data[0] - 48;
            int b = 2 * (data[1] - 48);
            int c = data[2] - 48;
            int d = 2 * (data[3] - 48);
            int e = data[4] - 48;
            int f = 2 * (data[5] - 48);
            int g = data[6] - 48;
            int h = 2 * (data[7] - 48);

            // Digits at odd positions are doubled and the digits of each product summed. For
            // "12345678", b, d, f and h are 4, 8, 12 and 16, which gives B = 22, T = 16 and R = 38
            // % 10 = 8, so the check digit is '8'.
            int B = b / 10 + d / 10 + f / 10 + h / 10 + b % 10 + d % 10 + f % 10 + h % 10;
            int T = a + c + e + g;
            int R = (B + T) % 10;
            return new char[]{(char)(R + 48)};
        }

        /// <summary>
        /// Gets symbols to draw.
        /// </summary>
        /// <returns>Symbols to draw.</returns>
        protected override string GetBarcodeSymbols()
        {
            // A start or stop character is emitted only when one is set and
            // showStartStopCharacters is on.
            string startSymbolAsString = startSymbol != 0 && showStartStopCharacters ? new string(startSymbol, 1) : "";
            string stopSymbolAsString = stopSymbol != 0 && showStartStopCharacters ? new string(stopSymbol, 1) : "";
            char[] chrCheckSumList = null;
            string strCheckSum = "";

            // The check digit is computed and appended here on every call, whatever showCheckSum
            // holds.
            chrCheckSumList = GetCheckSumSymbols();
            if (chrCheckSumList != null)
            {
                for (int iCounter = 0; iCounter < chrCheckSumList.Length; iCounter++)
                    strCheckSum += chrCheckSumList[iCounter];
            }

            // Data and check digit are converted as one nine-digit number, for example
            // "123456788".
            string result = startSymbolAsString + GetDataToEncode(data + strCheckSum) + stopSymbolAsString;
            return result;
        }

        /// <summary>
        /// Get symbols that encode data in barcode
        /// </summary>
        /// <param name="originalData">The decimal digits to convert to base 32 symbols.</param>
        /// <returns>The base 32 symbols.</returns>
        protected override string GetDataToEncode(string originalData)
        {
            StringBuilder sb = new StringBuilder();
            // Nine decimal digits fit in an int, and their largest value is below 32^6, so at most
            // six symbols result. Non-digit input makes int.Parse throw.
            int number = int.Parse(originalData);
            while (number != 0)
            {
                // Each remainder is the next base-32 digit, inserted at the front. For 123456788
                // the remainders are 20, 8, 19, 23, 21 and 3, giving "3PRM8N".
                int index = number % 32;
                number /= 32;
                sb.Insert(0, this.dataCount[index].ToString());
            }
            // The symbols are padded on the left with "0" to exactly six. A value of zero yields
            // "000000", because the loop never runs.
            return sb.ToString().PadLeft(6, '0');
        }

        /// <summary>
        /// The human-readable text is the base class text with "A" placed in front of it.
        /// </summary>
        protected override string GetBarcodeText()
        {
            return "A" + base.GetBarcodeText();
        }
    }
}
