/*
 * Code 93 barcode configuration on top of Pdf1DBarcode. Initialize fills the symbol map with a
 * check value and a width pattern for every accepted character, plus the start and stop characters
 * and four extra characters. GetCheckSumSymbols computes the two check characters from the string
 * returned by GetDataToEncode. The first check character is appended to that string before the
 * second sum is taken, so the second character also covers the first.
 */
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the Code93 1DBarcode.
    /// </summary>
    public class PdfCode93Barcode : Pdf1DBarcode
    {
        /// <summary>
        /// Initializes new instance of the <see cref="PdfCode93Barcode"/> class.
        /// </summary>
        public PdfCode93Barcode()
        {
        }

        /// <summary>
        /// Initializes new instance of the <see cref="PdfCode93Barcode"/> class.
        /// </summary>
        /// <param name="data">Data to encode.</param>
        public PdfCode93Barcode(string data)
            : this()
        {
            this.Data = data;
        }

        /// <summary>
        /// Sets the start and stop characters, the accepted data characters, checksum use and a
        /// zero intercharacter gap, then registers one BarcodeSymbol per character.
        /// </summary>
        protected override void Initialize()
        {
            this.startSymbol = '*';
            // The stop character has its own map entry, whose width pattern has seven entries
            // instead of six.
            this.stopSymbol = 'ÿ';
            // The 43 characters are listed in the same order as their check values 0 to 42 in the
            // map below.
            this.allowedSymbols = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
            // Checksums are on by default; with this flag false, GetCheckSumSymbols returns null.
            this.enableCheckSum = true;
            this.intercharacterGapSize = 0d;

            // The width entries of every six-entry pattern here add up to 9; the seven-entry stop
            // pattern adds up to 10.
            this.barcodeSymbolsMap['0'] = new BarcodeSymbol('0', 0, new byte[] { 1, 3, 1, 1, 1, 2 });
            this.barcodeSymbolsMap['1'] = new BarcodeSymbol('1', 1, new byte[] { 1, 1, 1, 2, 1, 3 });
            this.barcodeSymbolsMap['2'] = new BarcodeSymbol('2', 2, new byte[] { 1, 1, 1, 3, 1, 2 });
            this.barcodeSymbolsMap['3'] = new BarcodeSymbol('3', 3, new byte[] { 1, 1, 1, 4, 1, 1 });
            this.barcodeSymbolsMap['4'] = new BarcodeSymbol('4', 4, new byte[] { 1, 2, 1, 1, 1, 3 });
            this.barcodeSymbolsMap['5'] = new BarcodeSymbol('5', 5, new byte[] { 1, 2, 1, 2, 1, 2 });
            this.barcodeSymbolsMap['6'] = new BarcodeSymbol('6', 6, new byte[] { 1, 2, 1, 3, 1, 1 });
            this.barcodeSymbolsMap['7'] = new BarcodeSymbol('7', 7, new byte[] { 1, 1, 1, 1, 1, 4 });
            this.barcodeSymbolsMap['8'] = new BarcodeSymbol('8', 8, new byte[] { 1, 3, 1, 2, 1, 1 });
            this.barcodeSymbolsMap['9'] = new BarcodeSymbol('9', 9, new byte[] { 1, 4, 1, 1, 1, 1 });
            this.barcodeSymbolsMap['A'] = new BarcodeSymbol('A', 10, new byte[] { 2, 1, 1, 1, 1, 3 });
            this.barcodeSymbolsMap['B'] = new BarcodeSymbol('B', 11, new byte[] { 2, 1, 1, 2, 1, 2 });
            this.barcodeSymbolsMap['C'] = new BarcodeSymbol('C', 12, new byte[] { 2, 1, 1, 3, 1, 1 });
            this.barcodeSymbolsMap['D'] = new BarcodeSymbol('D', 13, new byte[] { 2, 2, 1, 1, 1, 2 });
            this.barcodeSymbolsMap['E'] = new BarcodeSymbol('E', 14, new byte[] { 2, 2, 1, 2, 1, 1 });
            this.barcodeSymbolsMap['F'] = new BarcodeSymbol('F', 15, new byte[] { 2, 3, 1, 1, 1, 1 });
            this.barcodeSymbolsMap['G'] = new BarcodeSymbol('G', 16, new byte[] { 1, 1, 2, 1, 1, 3 });
            this.barcodeSymbolsMap['H'] = new BarcodeSymbol('H', 17, new byte[] { 1, 1, 2, 2, 1, 2 });
            this.barcodeSymbolsMap['I'] = new BarcodeSymbol('I', 18, new byte[] { 1, 1, 2, 3, 1, 1 });
            this.barcodeSymbolsMap['J'] = new BarcodeSymbol('J', 19, new byte[] { 1, 2, 2, 1, 1, 2 });
            this.barcodeSymbolsMap['K'] = new BarcodeSymbol('K', 20, new byte[] { 1, 3, 2, 1, 1, 1 });
            this.barcodeSymbolsMap['L'] = new BarcodeSymbol('L', 21, new byte[] { 1, 1, 1, 1, 2, 3 });
            this.barcodeSymbolsMap['M'] = new BarcodeSymbol('M', 22, new byte[] { 1, 1, 1, 2, 2, 2 });
            this.barcodeSymbolsMap['N'] = new BarcodeSymbol('N', 23, new byte[] { 1, 1, 1, 3, 2, 1 });
            this.barcodeSymbolsMap['O'] = new BarcodeSymbol('O', 24, new byte[] { 1, 2, 1, 1, 2, 2 });
            this.barcodeSymbolsMap['P'] = new BarcodeSymbol('P', 25, new byte[] { 1, 3, 1, 1, 2, 1 });
            this.barcodeSymbolsMap['Q'] = new BarcodeSymbol('Q', 26, new byte[] { 2, 1, 2, 1, 1, 2 });
            this.barcodeSymbolsMap['R'] = new BarcodeSymbol('R', 27, new byte[] { 2, 1, 2, 2, 1, 1 });
            this.barcodeSymbolsMap['S'] = new BarcodeSymbol('S', 28, new byte[] { 2, 1, 1, 1, 2, 2 });
            this.barcodeSymbolsMap['T'] = new BarcodeSymbol('T', 29, new byte[] { 2, 1, 1, 2, 2, 1 });
            this.barcodeSymbolsMap['U'] = new BarcodeSymbol('U', 30, new byte[] { 2, 2, 1, 1, 2, 1 });
            this.barcodeSymbolsMap['V'] = new BarcodeSymbol('V', 31, new byte[] { 2, 2, 2, 1, 1, 1 });
            this.barcodeSymbolsMap['W'] = new BarcodeSymbol('W', 32, new byte[] { 1, 1, 2, 1, 2, 2 });
            this.barcodeSymbolsMap['X'] = new BarcodeSymbol('X', 33, new byte[] { 1, 1, 2, 2, 2, 1 });
            this.barcodeSymbolsMap['Y'] = new BarcodeSymbol('Y', 34, new byte[] { 1, 2, 2, 1, 2, 1 });
            this.barcodeSymbolsMap['Z'] = new BarcodeSymbol('Z', 35, new byte[] { 1, 2, 3, 1, 1, 1 });
            this.barcodeSymbolsMap['-'] = new BarcodeSymbol('-', 36, new byte[] { 1, 2, 1, 1, 3, 1 });
            this.barcodeSymbolsMap['.'] = new BarcodeSymbol('.', 37, new byte[] { 3, 1, 1, 1, 1, 2 });
            this.barcodeSymbolsMap[' '] = new BarcodeSymbol(' ', 38, new byte[] { 3, 1, 1, 2, 1, 1 });
            this.barcodeSymbolsMap['$'] = new BarcodeSymbol('$', 39, new byte[] { 3, 2, 1, 1, 1, 1 });
            this.barcodeSymbolsMap['/'] = new BarcodeSymbol('/', 40, new byte[] { 1, 1, 2, 1, 3, 1 });
            this.barcodeSymbolsMap['+'] = new BarcodeSymbol('+', 41, new byte[] { 1, 1, 3, 1, 2, 1 });
            this.barcodeSymbolsMap['%'] = new BarcodeSymbol('%', 42, new byte[] { 2, 1, 1, 1, 3, 1 });
            // The start and stop entries both carry check value 0, the same value as '0', and are
            // not in allowedSymbols.
            this.barcodeSymbolsMap['*'] = new BarcodeSymbol('*', 0, new byte[] { 1, 1, 1, 1, 4, 1 });
            this.barcodeSymbolsMap['ÿ'] = new BarcodeSymbol('ÿ', 0, new byte[] { 1, 1, 1, 1, 4, 1, 1 });
            // Check values 43 to 46 complete the range 0 to 46 that a modulo-47 sum can produce,
            // so every checksum result has a symbol.
            this.barcodeSymbolsMap['û'] = new BarcodeSymbol('û', 43, new byte[] { 1, 2, 1, 2, 2, 1 });
            this.barcodeSymbolsMap['ü'] = new BarcodeSymbol('ü', 44, new byte[] { 3, 1, 2, 1, 1, 1 });
            this.barcodeSymbolsMap['ý'] = new BarcodeSymbol('ý', 45, new byte[] { 3, 1, 1, 1, 2, 1 });
            this.barcodeSymbolsMap['þ'] = new BarcodeSymbol('þ', 46, new byte[] { 1, 2, 2, 2, 1, 1 });
        }

        protected internal override char[] GetCheckSumSymbols()
        {
            // When checksums are disabled, control skips to the null return.
            if (this.enableCheckSum)
            {
                char[] result = new char[2];
                int values;
                int i;
                char symbol;
                values = 0;

                // The weighting runs over the string returned by GetDataToEncode, not the raw data
                // field.
                string modifiedData = GetDataToEncode(this.data);
                for (i = 0; i < modifiedData.Length; i++)
                {
                    // The weight is 1 for the rightmost character and rises leftward, cycling back
                    // after 20. With length 3, i=0 gets weight 3; with length 21, i=0 gets 21 % 20
                    // = 0, which becomes 20 below.
                    int checkPosition = (modifiedData.Length - i) % 20;
                    if (checkPosition == 0)
                    {
                        checkPosition = 20;
                    }

                    // A character contributes to the sum only when the map returns a symbol for
                    // it.
                    BarcodeSymbol symbolValue = this.barcodeSymbolsMap[modifiedData[i]];
                    if (symbolValue != null)
                    {
                        values += symbolValue.CheckValue * checkPosition;
                    }
                }

                // Example: for "AB", A=10*2 plus B=11*1 gives 31, and 31 % 47 = 31, which selects
                // 'V'.
                values %= 47;

                symbol = this.GetSymbolByValue(values);
                // If no symbol matches, this slot keeps the default '\0' and the string is not
                // extended.
                if (symbol != '\0')
                {
                    result[0] = symbol;
                    // Appending the first check character means the second sum weights it as the
                    // new rightmost character.
                    modifiedData += symbol;
                }

                // The sum is reset so the second pass starts from zero instead of adding to the
                // first result.
                values = 0;

                for (i = 0; i < modifiedData.Length; i++)
                {
                    // Same weighting as the first pass, but cycling every 15 positions. Continuing
                    // the example, "ABV" gives 10*3 + 11*2 + 31*1 = 83, and 83 % 47 = 36, which
                    // selects '-'.
                    int checkPosition = (modifiedData.Length - i) % 15;
                    if (checkPosition == 0)
                    {
                        checkPosition = 15;
                    }

                    BarcodeSymbol symbolValue = this.barcodeSymbolsMap[modifiedData[i]];
                    if (symbolValue != null)
                    {
                        values += symbolValue.CheckValue * checkPosition;
                    }
                }

                values %= 47;

                symbol = this.GetSymbolByValue(values);
                if (symbol != '\0')
                {
                    result[1] = symbol;
                }

                // The array holds the first check character, then the second.
                return result;
            }

            return null;
        }
    }
}
