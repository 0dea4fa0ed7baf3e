/*
 * Encodes digit strings as Code 128C. Initialize fills barcodeSymbolsMap so that each pair value
 * 0–99 is keyed by the character with that code, and it adds FNC1 ('ð'), the start symbol 'þ'
 * (value 105) and the other special entries. GetDataToEncode and GetCheckSumSymbols pad every
 * odd-length digit run with a leading zero through the same regular expression, so both split the
 * text into the same pairs. GetDataToEncode turns each pair into its key character.
 * GetCheckSumSymbols weights each value by its position and reduces the sum modulo 103. The
 * drawsFnc1 flag changes only the checksum, which then counts an FNC1 right after the start
 * symbol.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a Code 128C barcode.
    /// </summary>
    public class PdfCode128CBarcode : PdfCode128Barcode
    {
        /// <summary>
        /// Contains the symbol with value 101.
        /// </summary>
        internal const char messageLength = 'ú';

        /// <summary>
        /// Contains the symbol with value 100.
        /// </summary>
        internal const char activeLock = 'û';

        /// <summary>
        /// Indicates whether FNC1 ('ð', value 102) is drawn right after the start symbol.
        /// </summary>
        protected bool drawsFnc1;

        /// <summary>
        /// Matches the start of each run of digits of odd length, where the leading zero goes.
        /// </summary>
        private const string OddDigitRunStart = "(?<![0-9])(?=[0-9](?:[0-9]{2})*(?![0-9]))";

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCode128CBarcode"/> class.
        /// </summary>
        public PdfCode128CBarcode()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCode128CBarcode"/> class.
        /// </summary>
        /// <param name="data"></param>
        public PdfCode128CBarcode(String data)
            :
            base(data)
        {
        }

        /// <summary>
        /// Initializes Code 128C barcode.
        /// </summary>
        protected override void Initialize()
        {
            // Runs first, so the assignments below replace whatever the base set for the start
            // symbol and the allowed characters, and any map entry it stored under the same key.
            base.Initialize();

            // 'þ' is keyed below with check value 105, which GetCheckSumSymbols takes as the first
            // term of its sum.
            startSymbol = 'þ';
            // Both the encoder and the checksum handle only these characters. Any other character
            // ends up in a two-character Substring passed to int.Parse, which throws.
            allowedSymbols = "0123456789ð";

            // Entries for values 0–99 are keyed by the character whose code equals the value ('0'
            // has code 48 and value 48). GetDataToEncode can therefore cast a pair's number
            // straight to its key, so pair "48" becomes '0'.
            barcodeSymbolsMap['\x0000'] = new BarcodeSymbol('\x0000', 0, new Byte[] { 2, 1, 2, 2, 2, 2 });
            barcodeSymbolsMap['\x0001'] = new BarcodeSymbol('\x0001', 1, new Byte[] { 2, 2, 2, 1, 2, 2 });
            barcodeSymbolsMap['\x0002'] = new BarcodeSymbol('\x0002', 2, new Byte[] { 2, 2, 2, 2, 2, 1 });
            barcodeSymbolsMap['\x0003'] = new BarcodeSymbol('\x0003', 3, new Byte[] { 1, 2, 1, 2, 2, 3 });
            barcodeSymbolsMap['\x0004'] = new BarcodeSymbol('\x0004', 4, new Byte[] { 1, 2, 1, 3, 2, 2 });
            barcodeSymbolsMap['\x0005'] = new BarcodeSymbol('\x0005', 5, new Byte[] { 1, 3, 1, 2, 2, 2 });
            barcodeSymbolsMap['\x0006'] = new BarcodeSymbol('\x0006', 6, new Byte[] { 1, 2, 2, 2, 1, 3 });
            barcodeSymbolsMap['\x0007'] = new BarcodeSymbol('\x0007', 7, new Byte[] { 1, 2, 2, 3, 1, 2 });
            barcodeSymbolsMap['\x0008'] = new BarcodeSymbol('\x0008', 8, new Byte[] { 1, 3, 2, 2, 1, 2 });
            barcodeSymbolsMap['\x0009'] = new BarcodeSymbol('\x0009', 9, new Byte[] { 2, 2, 1, 2, 1, 3 });
            barcodeSymbolsMap['\x000A'] = new BarcodeSymbol('\x000A', 10, new Byte[] { 2, 2, 1, 3, 1, 2 });
            barcodeSymbolsMap['\x000B'] = new BarcodeSymbol('\x000B', 11, new Byte[] { 2, 3, 1, 2, 1, 2 });
            barcodeSymbolsMap['\x000C'] = new BarcodeSymbol('\x000C', 12, new Byte[] { 1, 1, 2, 2, 3, 2 });
            barcodeSymbolsMap['\x000D'] = new BarcodeSymbol('\x000D', 13, new Byte[] { 1, 2, 2, 1, 3, 2 });
            barcodeSymbolsMap['\x000E'] = new BarcodeSymbol('\x000E', 14, new Byte[] { 1, 2, 2, 2, 3, 1 });
            barcodeSymbolsMap['\x000F'] = new BarcodeSymbol('\x000F', 15, new Byte[] { 1, 1, 3, 2, 2, 2 });
            barcodeSymbolsMap['\x0010'] = new BarcodeSymbol('\x0010', 16, new Byte[] { 1, 2, 3, 1, 2, 2 });
            barcodeSymbolsMap['\x0011'] = new BarcodeSymbol('\x0011', 17, new Byte[] { 1, 2, 3, 2, 2, 1 });
            barcodeSymbolsMap['\x0012'] = new BarcodeSymbol('\x0012', 18, new Byte[] { 2, 2, 3, 2, 1, 1 });
            barcodeSymbolsMap['\x0013'] = new BarcodeSymbol('\x0013', 19, new Byte[] { 2, 2, 1, 1, 3, 2 });
            barcodeSymbolsMap['\x0014'] = new BarcodeSymbol('\x0014', 20, new Byte[] { 2, 2, 1, 2, 3, 1 });
            barcodeSymbolsMap['\x0015'] = new BarcodeSymbol('\x0015', 21, new Byte[] { 2, 1, 3, 2, 1, 2 });
            barcodeSymbolsMap['\x0016'] = new BarcodeSymbol('\x0016', 22, new Byte[] { 2, 2, 3, 1, 1, 2 });
            barcodeSymbolsMap['\x0017'] = new BarcodeSymbol('\x0017', 23, new Byte[] { 3, 1, 2, 1, 3, 1 });
            barcodeSymbolsMap['\x0018'] = new BarcodeSymbol('\x0018', 24, new Byte[] { 3, 1, 1, 2, 2, 2 });
            barcodeSymbolsMap['\x0019'] = new BarcodeSymbol('\x0019', 25, new Byte[] { 3, 2, 1, 1, 2, 2 });
            barcodeSymbolsMap['\x001A'] = new BarcodeSymbol('\x001A', 26, new Byte[] { 3, 2, 1, 2, 2, 1 });
            barcodeSymbolsMap['\x001B'] = new BarcodeSymbol('\x001B', 27, new Byte[] { 3, 1, 2, 2, 1, 2 });
            barcodeSymbolsMap['\x001C'] = new BarcodeSymbol('\x001C', 28, new Byte[] { 3, 2, 2, 1, 1, 2 });
            barcodeSymbolsMap['\x001D'] = new BarcodeSymbol('\x001D', 29, new Byte[] { 3, 2, 2, 2, 1, 1 });
            barcodeSymbolsMap['\x001E'] = new BarcodeSymbol('\x001E', 30, new Byte[] { 2, 1, 2, 1, 2, 3 });
            barcodeSymbolsMap['\x001F'] = new BarcodeSymbol('\x001F', 31, new Byte[] { 2, 1, 2, 3, 2, 1 });
            barcodeSymbolsMap[' '] = new BarcodeSymbol(' ', 32, new Byte[] { 2, 3, 2, 1, 2, 1 });
            barcodeSymbolsMap['!'] = new BarcodeSymbol('!', 33, new Byte[] { 1, 1, 1, 3, 2, 3 });
            barcodeSymbolsMap['\"'] = new BarcodeSymbol('\"', 34, new Byte[] { 1, 3, 1, 1, 2, 3 });
            barcodeSymbolsMap['#'] = new BarcodeSymbol('#', 35, new Byte[] { 1, 3, 1, 3, 2, 1 });
            barcodeSymbolsMap['$'] = new BarcodeSymbol('$', 36, new Byte[] { 1, 1, 2, 3, 1, 3 });
            barcodeSymbolsMap['%'] = new BarcodeSymbol('%', 37, new Byte[] { 1, 3, 2, 1, 1, 3 });
            barcodeSymbolsMap['&'] = new BarcodeSymbol('&', 38, new Byte[] { 1, 3, 2, 3, 1, 1 });
            barcodeSymbolsMap['\''] = new BarcodeSymbol('\'', 39, new Byte[] { 2, 1, 1, 3, 1, 3 });
            barcodeSymbolsMap['('] = new BarcodeSymbol('(', 40, new Byte[] { 2, 3, 1, 1, 1, 3 });
            barcodeSymbolsMap[')'] = new BarcodeSymbol(')', 41, new Byte[] { 2, 3, 1, 3, 1, 1 });
            barcodeSymbolsMap['*'] = new BarcodeSymbol('*', 42, new Byte[] { 1, 1, 2, 1, 3, 3 });
            barcodeSymbolsMap['+'] = new BarcodeSymbol('+', 43, new Byte[] { 1, 1, 2, 3, 3, 1 });
            barcodeSymbolsMap[','] = new BarcodeSymbol(',', 44, new Byte[] { 1, 3, 2, 1, 3, 1 });
            barcodeSymbolsMap['-'] = new BarcodeSymbol('-', 45, new Byte[] { 1, 1, 3, 1, 2, 3 });
            barcodeSymbolsMap['.'] = new BarcodeSymbol('.', 46, new Byte[] { 1, 1, 3, 3, 2, 1 });
            barcodeSymbolsMap['/'] = new BarcodeSymbol('/', 47, new Byte[] { 1, 3, 3, 1, 2, 1 });
            barcodeSymbolsMap['0'] = new BarcodeSymbol('0', 48, new Byte[] { 3, 1, 3, 1, 2, 1 });
            barcodeSymbolsMap['1'] = new BarcodeSymbol('1', 49, new Byte[] { 2, 1, 1, 3, 3, 1 });
            barcodeSymbolsMap['2'] = new BarcodeSymbol('2', 50, new Byte[] { 2, 3, 1, 1, 3, 1 });
            barcodeSymbolsMap['3'] = new BarcodeSymbol('3', 51, new Byte[] { 2, 1, 3, 1, 1, 3 });
            barcodeSymbolsMap['4'] = new BarcodeSymbol('4', 52, new Byte[] { 2, 1, 3, 3, 1, 1 });
            barcodeSymbolsMap['5'] = new BarcodeSymbol('5', 53, new Byte[] { 2, 1, 3, 1, 3, 1 });
            barcodeSymbolsMap['6'] = new BarcodeSymbol('6', 54, new Byte[] { 3, 1, 1, 1, 2, 3 });
            barcodeSymbolsMap['7'] = new BarcodeSymbol('7', 55, new Byte[] { 3, 1, 1, 3, 2, 1 });
            barcodeSymbolsMap['8'] = new BarcodeSymbol('8', 56, new Byte[] { 3, 3, 1, 1, 2, 1 });
            barcodeSymbolsMap['9'] = new BarcodeSymbol('9', 57, new Byte[] { 3, 1, 2, 1, 1, 3 });
            barcodeSymbolsMap[':'] = new BarcodeSymbol(':', 58, new Byte[] { 3, 1, 2, 3, 1, 1 });
            barcodeSymbolsMap[';'] = new BarcodeSymbol(';', 59, new Byte[] { 3, 3, 2, 1, 1, 1 });
            barcodeSymbolsMap['<'] = new BarcodeSymbol('<', 60, new Byte[] { 3, 1, 4, 1, 1, 1 });
            barcodeSymbolsMap['='] = new BarcodeSymbol('=', 61, new Byte[] { 2, 2, 1, 4, 1, 1 });
            barcodeSymbolsMap['>'] = new BarcodeSymbol('>', 62, new Byte[] { 4, 3, 1, 1, 1, 1 });
            barcodeSymbolsMap['?'] = new BarcodeSymbol('?', 63, new Byte[] { 1, 1, 1, 2, 2, 4 });
            barcodeSymbolsMap['@'] = new BarcodeSymbol('@', 64, new Byte[] { 1, 1, 1, 4, 2, 2 });
            barcodeSymbolsMap['A'] = new BarcodeSymbol('A', 65, new Byte[] { 1, 2, 1, 1, 2, 4 });
            barcodeSymbolsMap['B'] = new BarcodeSymbol('B', 66, new Byte[] { 1, 2, 1, 4, 2, 1 });
            barcodeSymbolsMap['C'] = new BarcodeSymbol('C', 67, new Byte[] { 1, 4, 1, 1, 2, 2 });
            barcodeSymbolsMap['D'] = new BarcodeSymbol('D', 68, new Byte[] { 1, 4, 1, 2, 2, 1 });
            barcodeSymbolsMap['E'] = new BarcodeSymbol('E', 69, new Byte[] { 1, 1, 2, 2, 1, 4 });
            barcodeSymbolsMap['F'] = new BarcodeSymbol('F', 70, new Byte[] { 1, 1, 2, 4, 1, 2 });
            barcodeSymbolsMap['G'] = new BarcodeSymbol('G', 71, new Byte[] { 1, 2, 2, 1, 1, 4 });
            barcodeSymbolsMap['H'] = new BarcodeSymbol('H', 72, new Byte[] { 1, 2, 2, 4, 1, 1 });
            barcodeSymbolsMap['I'] = new BarcodeSymbol('I', 73, new Byte[] { 1, 4, 2, 1, 1, 2 });
            barcodeSymbolsMap['J'] = new BarcodeSymbol('J', 74, new Byte[] { 1, 4, 2, 2, 1, 1 });
            barcodeSymbolsMap['K'] = new BarcodeSymbol('K', 75, new Byte[] { 2, 4, 1, 2, 1, 1 });
            barcodeSymbolsMap['L'] = new BarcodeSymbol('L', 76, new Byte[] { 2, 2, 1, 1, 1, 4 });
            barcodeSymbolsMap['M'] = new BarcodeSymbol('M', 77, new Byte[] { 4, 1, 3, 1, 1, 1 });
            barcodeSymbolsMap['N'] = new BarcodeSymbol('N', 78, new Byte[] { 2, 4, 1, 1, 1, 2 });
            barcodeSymbolsMap['O'] = new BarcodeSymbol('O', 79, new Byte[] { 1, 3, 4, 1, 1, 1 });
            barcodeSymbolsMap['P'] = new BarcodeSymbol('P', 80, new Byte[] { 1, 1, 1, 2, 4, 2 });
            barcodeSymbolsMap['Q'] = new BarcodeSymbol('Q', 81, new Byte[] { 1, 2, 1, 1, 4, 2 });
            barcodeSymbolsMap['R'] = new BarcodeSymbol('R', 82, new Byte[] { 1, 2, 1, 2, 4, 1 });
            barcodeSymbolsMap['S'] = new BarcodeSymbol('S', 83, new Byte[] { 1, 1, 4, 2, 1, 2 });
            barcodeSymbolsMap['T'] = new BarcodeSymbol('T', 84, new Byte[] { 1, 2, 4, 1, 1, 2 });
            barcodeSymbolsMap['U'] = new BarcodeSymbol('U', 85, new Byte[] { 1, 2, 4, 2, 1, 1 });
            barcodeSymbolsMap['V'] = new BarcodeSymbol('V', 86, new Byte[] { 4, 1, 1, 2, 1, 2 });
            barcodeSymbolsMap['W'] = new BarcodeSymbol('W', 87, new Byte[] { 4, 2, 1, 1, 1, 2 });
            barcodeSymbolsMap['X'] = new BarcodeSymbol('X', 88, new Byte[] { 4, 2, 1, 2, 1, 1 });
            barcodeSymbolsMap['Y'] = new BarcodeSymbol('Y', 89, new Byte[] { 2, 1, 2, 1, 4, 1 });
            barcodeSymbolsMap['Z'] = new BarcodeSymbol('Z', 90, new Byte[] { 2, 1, 4, 1, 2, 1 });
            barcodeSymbolsMap['['] = new BarcodeSymbol('[', 91, new Byte[] { 4, 1, 2, 1, 2, 1 });
            barcodeSymbolsMap['\\'] = new BarcodeSymbol('\\', 92, new Byte[] { 1, 1, 1, 1, 4, 3 });
            barcodeSymbolsMap[']'] = new BarcodeSymbol(']', 93, new Byte[] { 1, 1, 1, 3, 4, 1 });
            barcodeSymbolsMap['^'] = new BarcodeSymbol('^', 94, new Byte[] { 1, 3, 1, 1, 4, 1 });
            barcodeSymbolsMap['_'] = new BarcodeSymbol('_', 95, new Byte[] { 1, 1, 4, 1, 1, 3 });
            barcodeSymbolsMap['`'] = new BarcodeSymbol('`', 96, new Byte[] { 1, 1, 4, 3, 1, 1 });
            barcodeSymbolsMap['a'] = new BarcodeSymbol('a', 97, new Byte[] { 4, 1, 1, 1, 1, 3 });
            barcodeSymbolsMap['b'] = new BarcodeSymbol('b', 98, new Byte[] { 4, 1, 1, 3, 1, 1 });
            barcodeSymbolsMap['c'] = new BarcodeSymbol('c', 99, new Byte[] { 1, 1, 3, 1, 4, 1 });

            // FNC1 and the entries with values 100, 101 and 105 use keys above code 99, so they
            // never clash with a character built from a digit pair.
            barcodeSymbolsMap['ð'] = new BarcodeSymbol('ð', 102, new Byte[] { 4, 1, 1, 1, 3, 1 });
            barcodeSymbolsMap[messageLength] = new BarcodeSymbol(messageLength, 101, new Byte[] { 3, 1, 1, 1, 4, 1 });
            barcodeSymbolsMap[activeLock] = new BarcodeSymbol(activeLock, 100, new Byte[] { 1, 1, 4, 1, 3, 1 });

            barcodeSymbolsMap['þ'] = new BarcodeSymbol('þ', 105, new Byte[] { 2, 1, 1, 2, 3, 2 });
            // 'ÿ' is the only entry with seven elements and a negative check value.
            barcodeSymbolsMap['ÿ'] = new BarcodeSymbol('ÿ', -1, new Byte[] { 2, 3, 3, 1, 1, 1, 2 });
        }

        /// <summary>
        /// Generates checksum.
        /// </summary>
        protected internal override char[] GetCheckSumSymbols()
        {
            // With checksums off the method returns null, not an empty array.
            if (enableCheckSum)
            {
                // The start symbol's value enters the sum with weight 1. For 'þ' that value is
                // 105.
                BarcodeSymbol symbol = barcodeSymbolsMap[startSymbol];

                int bitmap = symbol.CheckValue;
                // A drawn FNC1 counts at place 1 and moves every pair one place on.
                if (drawsFnc1)
                {
                    // With FNC1 drawn, the sum already holds 105 + 102 = 207 before any data is
                    // counted.
                    bitmap += barcodeSymbolsMap['ð'].CheckValue;
                }
                // An odd run of digits gets a leading zero so the pairing lines up with
                // GetDataToEncode, which pads the same way; for "123" both work on "01" and "23".
                String strForChecksum = Regex.Replace(GetDataForChecksum(), OddDigitRunStart, "0");
                // place is the weight of the next data symbol: 1 normally, or 2 when a drawn FNC1
                // has taken weight 1.
                int place = drawsFnc1 ? 2 : 1;

                // i moves two characters per pair, while place grows by one per symbol, whether
                // that symbol is a pair or an FNC1.
                for (int i = 0; i < strForChecksum.Length; i += 2, place++)
                {
                    // FNC1 ('ð') in the data is one symbol of its own, so the next pair starts
                    // right after it.
                    if (strForChecksum[i] == 'ð')
                    {
                        bitmap += barcodeSymbolsMap['ð'].CheckValue * place;
                        // i-- cancels half of the loop's i += 2, so the scan moves on by one
                        // character while place still grows by one. For "ð12" without drawsFnc1
                        // the sum is 105 + 102*1 + 12*2 = 231, and 231 % 103 = 25.
                        i--;
                        continue;
                    }

                    // Padding keeps every digit run even, so a pair never straddles an FNC1 or
                    // runs past the end of the text.
                    String number = strForChecksum.Substring(i, 2);
                    int asciiCode = int.Parse(number);
                    // (char)asciiCode is the map key whose check value equals the number, so the
                    // CheckValue read here is the pair's own number.
                    symbol = barcodeSymbolsMap[(char)asciiCode];

                    if (symbol != null)
                    {
                        // The weight is the pair's 1-based position after start (FNC1 included),
                        // and the start symbol's value counts with weight 1. For data "1234" with
                        // start value 105: 105 + 12*1 + 34*2 = 185.
                        bitmap += symbol.CheckValue * place;
                    }
                }

                // 0x67 is 103, so the result lies in 0–102. The existing example gives 185 % 103 =
                // 82. Empty data leaves only the start term: 105 % 103 = 2, or 207 % 103 = 1 with
                // drawsFnc1.
                bitmap = bitmap % 0x67;
                // The remainder is handed to GetSymbolByValue, and its result is returned as the
                // single check character.
                char checkSymbol = GetSymbolByValue(bitmap);

                char[] checkSymbols = new char[1];
                checkSymbols[0] = checkSymbol;

                return checkSymbols;
            }

            return null;
        }

        /// <summary>
        /// Gets data for checksum.
        /// </summary>
        /// <returns>The data.</returns>
        protected internal virtual String GetDataForChecksum()
        {
            // Returns the raw, unpadded data, because GetCheckSumSymbols pads it itself. An
            // override should return text of digits and 'ð' in the same form.
            return data;
        }

        /// <summary>
        /// Gets prepaired data.
        /// </summary>
        /// <param name="originalData">The prepaired data.</param>
        /// <returns></returns>
        protected override String GetDataToEncode(String originalData)
        {
            StringBuilder result = new StringBuilder();
            // The pattern matches the empty position before each odd-length digit run: no digit
            // before it, then an odd count of digits up to a non-digit or the end. Replace inserts
            // one "0" there, so "123ð45" becomes "0123ð45", and the even run "45" is left as it
            // is.
            String str = Regex.Replace(originalData, OddDigitRunStart, "0");

            // Each step consumes one pair, so "0123" yields two characters, with codes 1 and 23.
            for (int i = 0; i < str.Length; i += 2)
            {
                // FNC1 ('ð') stays one symbol, value 102, between the runs of digit pairs.
                if (str[i] == 'ð')
                {
                    // The post-decrement appends the 'ð' at i and then lowers i. With the loop's
                    // += 2, the next pair then starts at the character right after it.
                    result.Append(str[i--]);
                    continue;
                }

                String number = str.Substring(i, 2);
                int asciiCode = int.Parse(number);
                // The number becomes the map key with that value: 23 becomes the character with
                // code 23. An empty input yields an empty string.
                result.Append((char) asciiCode);
            }

            return result.ToString();
        }
    }
}
