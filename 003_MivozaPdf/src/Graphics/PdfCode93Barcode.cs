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

        protected override void Initialize()
        {
            this.startSymbol = '*';
            this.stopSymbol = 'ÿ';
            this.allowedSymbols = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
            this.enableCheckSum = true;
            // Zero gap: each pattern's widths already include its own trailing space, so
            // characters are drawn edge to edge.
            this.intercharacterGapSize = 0d;

            // Each pattern lists six bar and space widths in modules, starting with a bar; the
            // number is the value used in check sums.
            this.parentUri['0'] = new PageList('0', 0, new byte[] { 1, 3, 1, 1, 1, 2 });
            this.parentUri['1'] = new PageList('1', 1, new byte[] { 1, 1, 1, 2, 1, 3 });
            this.parentUri['2'] = new PageList('2', 2, new byte[] { 1, 1, 1, 3, 1, 2 });
            this.parentUri['3'] = new PageList('3', 3, new byte[] { 1, 1, 1, 4, 1, 1 });
            this.parentUri['4'] = new PageList('4', 4, new byte[] { 1, 2, 1, 1, 1, 2 });
            this.parentUri['5'] = new PageList('5', 5, new byte[] { 1, 2, 1, 2, 1, 2 });
            this.parentUri['6'] = new PageList('6', 6, new byte[] { 1, 2, 1, 3, 1, 1 });
            this.parentUri['7'] = new PageList('7', 7, new byte[] { 1, 1, 1, 1, 1, 4 });
            this.parentUri['8'] = new PageList('8', 8, new byte[] { 1, 3, 1, 2, 1, 1 });
            this.parentUri['9'] = new PageList('9', 9, new byte[] { 1, 4, 1, 1, 1, 1 });
            this.parentUri['A'] = new PageList('A', 10, new byte[] { 2, 1, 1, 1, 1, 3 });
            this.parentUri['B'] = new PageList('B', 11, new byte[] { 2, 1, 1, 2, 1, 2 });
            this.parentUri['C'] = new PageList('C', 12, new byte[] { 2, 1, 1, 3, 1, 1 });
            this.parentUri['D'] = new PageList('D', 13, new byte[] { 2, 2, 1, 1, 1, 2 });
            this.parentUri['E'] = new PageList('E', 14, new byte[] { 2, 2, 1, 2, 1, 1 });
            this.parentUri['F'] = new PageList('F', 15, new byte[] { 2, 3, 1, 1, 1, 1 });
            this.parentUri['G'] = new PageList('G', 16, new byte[] { 1, 1, 2, 1, 1, 3 });
            this.parentUri['H'] = new PageList('H', 17, new byte[] { 1, 1, 2, 2, 1, 2 });
            this.parentUri['I'] = new PageList('I', 18, new byte[] { 1, 1, 2, 3, 1, 1 });
            this.parentUri['J'] = new PageList('J', 19, new byte[] { 1, 2, 2, 1, 1, 2 });
            this.parentUri['K'] = new PageList('K', 20, new byte[] { 1, 3, 2, 1, 1, 1 });
            this.parentUri['L'] = new PageList('L', 21, new byte[] { 1, 1, 1, 1, 2, 3 });
            this.parentUri['M'] = new PageList('M', 22, new byte[] { 1, 1, 1, 2, 2, 2 });
            this.parentUri['N'] = new PageList('N', 23, new byte[] { 1, 1, 1, 3, 2, 1 });
            this.parentUri['O'] = new PageList('O', 24, new byte[] { 1, 2, 1, 1, 2, 2 });
            this.parentUri['P'] = new PageList('P', 25, new byte[] { 1, 3, 1, 1, 2, 1 });
            this.parentUri['Q'] = new PageList('Q', 26, new byte[] { 2, 1, 2, 1, 1, 2 });
            this.parentUri['R'] = new PageList('R', 27, new byte[] { 2, 1, 2, 2, 1, 1 });
            this.parentUri['S'] = new PageList('S', 28, new byte[] { 2, 1, 1, 1, 2, 2 });
            this.parentUri['T'] = new PageList('T', 29, new byte[] { 2, 1, 1, 2, 2, 1 });
            this.parentUri['U'] = new PageList('U', 30, new byte[] { 2, 2, 1, 1, 2, 1 });
            this.parentUri['V'] = new PageList('V', 31, new byte[] { 2, 2, 2, 1, 1, 1 });
            this.parentUri['W'] = new PageList('W', 32, new byte[] { 1, 1, 2, 1, 2, 2 });
            this.parentUri['X'] = new PageList('X', 33, new byte[] { 1, 1, 2, 2, 2, 1 });
            this.parentUri['Y'] = new PageList('Y', 34, new byte[] { 1, 2, 2, 1, 2, 1 });
            this.parentUri['Z'] = new PageList('Z', 35, new byte[] { 1, 2, 3, 1, 1, 1 });
            this.parentUri['-'] = new PageList('-', 36, new byte[] { 1, 2, 1, 1, 3, 1 });
            this.parentUri['.'] = new PageList('.', 37, new byte[] { 3, 1, 1, 1, 1, 2 });
            this.parentUri[' '] = new PageList(' ', 38, new byte[] { 3, 1, 1, 2, 1, 1 });
            this.parentUri['$'] = new PageList('$', 39, new byte[] { 3, 2, 1, 1, 1, 1 });
            this.parentUri['/'] = new PageList('/', 40, new byte[] { 1, 1, 2, 1, 3, 1 });
            this.parentUri['+'] = new PageList('+', 41, new byte[] { 1, 1, 3, 1, 2, 1 });
            this.parentUri['%'] = new PageList('%', 42, new byte[] { 2, 1, 1, 1, 3, 1 });
            this.parentUri['*'] = new PageList('*', 0, new byte[] { 1, 1, 1, 1, 4, 1 });
            // The stop pattern carries a seventh width, the closing bar after the start pattern;
            // its value 0 keeps it out of check sums.
            this.parentUri['ÿ'] = new PageList('ÿ', 0, new byte[] { 1, 1, 1, 1, 4, 1, 1 });
            // The four symbols with values 43 to 46 never appear in allowedSymbols, so they enter
            // a barcode only as check characters.
            this.parentUri['û'] = new PageList('û', 43, new byte[] { 1, 2, 1, 2, 2, 0 });
            this.parentUri['ü'] = new PageList('ü', 44, new byte[] { 3, 1, 2, 1, 1, 1 });
            this.parentUri['ý'] = new PageList('ý', 45, new byte[] { 3, 1, 1, 1, 2, 1 });
            this.parentUri['þ'] = new PageList('þ', 46, new byte[] { 1, 2, 2, 2, 1, 1 });
        }

        /// <summary>
        /// Returns the two check characters in order, or null when checksums are disabled.
        /// </summary>
        protected internal override char[] GetCheckSumSymbols()
        {
            if (this.enableCheckSum)
            {
                char[] result = new char[2];
                int values;
                int i;
                char symbol;
                values = 0;

                string modifiedData = GetDataToEncode(this.data);
                for (i = 0; i < modifiedData.Length; i++)
                {
                    // Weights run 1..20 counted from the rightmost character, restarting after 20:
                    // with 25 characters, the first gets 25 % 20 = 5 and the last gets 1.
                    int checkPosition = (modifiedData.Length - i) % 20;
                    if (checkPosition == 0)
                    {
                        // A remainder of 0 means a full cycle, so the weight is 20, never 0.
                        checkPosition = 20;
                    }

                    // A character with no table entry adds nothing to the sum, so unsupported
                    // characters change neither check value.
                    PageList symbolValue = this.parentUri[modifiedData[i]];
                    if (symbolValue != null)
                    {
                        values += symbolValue.GenerateBitmap * checkPosition;
                    }
                }

                // The sum is reduced to 0..46, one of the 47 table values, including the four
                // extra symbols with values 43 to 46.
                values %= 47;

                // A result of '\0' means no symbol matched; the slot stays empty and the second
                // sum runs without the first check character.
                symbol = this.GetSymbolByValue(values);
                if (symbol != '\0')
                {
                    result[0] = symbol;
                    // The second check character covers the data plus the first check character,
                    // so this append must happen before the second loop.
                    modifiedData += symbol;
                }

                values = 0;

                for (i = 0; i < modifiedData.Length; i++)
                {
                    // Same scheme with weights cycling 1..15; the first check character, now last,
                    // gets weight 1.
                    int checkPosition = (modifiedData.Length - i) % 15;
                    if (checkPosition == 0)
                    {
                        checkPosition = 15;
                    }

                    PageList symbolValue = this.parentUri[modifiedData[i]];
                    if (symbolValue != null)
                    {
                        values += symbolValue.GenerateBitmap * checkPosition;
                    }
                }

                values %= 47;

                symbol = this.GetSymbolByValue(values);
                if (symbol != '\0')
                {
                    result[1] = symbol;
                }

                return result;
            }

            return null;
        }
    }
}
