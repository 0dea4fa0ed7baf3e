using System;
using System.Linq;
using System.Text;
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
            // The base initialization runs first so the assignments below replace its start
            // symbol, allowed symbols and table entries.
            base.Initialize();

            startSymbol = 'þ';
            // Only digits and 'ð' pass as input; 'ð' maps to value 102 in the table below.
            allowedSymbols = "0123456789ð";

            // Each table entry is keyed by the character whose code equals the symbol value, so a
            // digit pair such as "42" becomes (char)42 and looks up value 42 here.
            parentUri['\x0000'] = new PageList('\x0000', 0, new Byte[] { 2, 1, 2, 2, 2, 2 });
            parentUri['\x0001'] = new PageList('\x0001', 1, new Byte[] { 2, 2, 2, 1, 2, 2 });
            parentUri['\x0002'] = new PageList('\x0002', 2, new Byte[] { 2, 2, 2, 2, 2, 1 });
            parentUri['\x0003'] = new PageList('\x0003', 3, new Byte[] { 1, 2, 1, 2, 2, 3 });
            parentUri['\x0004'] = new PageList('\x0004', 4, new Byte[] { 1, 2, 1, 3, 2, 2 });
            parentUri['\x0005'] = new PageList('\x0005', 5, new Byte[] { 1, 3, 1, 2, 2, 2 });
            parentUri['\x0006'] = new PageList('\x0006', 6, new Byte[] { 1, 2, 2, 2, 1, 3 });
            parentUri['\x0007'] = new PageList('\x0007', 7, new Byte[] { 1, 2, 2, 3, 1, 2 });
            parentUri['\x0008'] = new PageList('\x0008', 8, new Byte[] { 1, 3, 2, 2, 1, 2 });
            parentUri['\x0009'] = new PageList('\x0009', 9, new Byte[] { 2, 2, 1, 2, 1, 3 });
            parentUri['\x000A'] = new PageList('\x000A', 10, new Byte[] { 2, 2, 1, 3, 1, 2 });
            parentUri['\x000B'] = new PageList('\x000B', 11, new Byte[] { 2, 3, 1, 2, 1, 2 });
            parentUri['\x000C'] = new PageList('\x000C', 12, new Byte[] { 1, 1, 2, 2, 3, 2 });
            parentUri['\x000D'] = new PageList('\x000D', 13, new Byte[] { 1, 2, 2, 1, 3, 2 });
            parentUri['\x000E'] = new PageList('\x000E', 14, new Byte[] { 1, 2, 2, 2, 3, 1 });
            parentUri['\x000F'] = new PageList('\x000F', 15, new Byte[] { 1, 1, 3, 2, 2, 2 });
            parentUri['\x0010'] = new PageList('\x0010', 16, new Byte[] { 1, 2, 3, 1, 2, 2 });
            parentUri['\x0011'] = new PageList('\x0011', 17, new Byte[] { 1, 2, 3, 2, 2, 1 });
            parentUri['\x0012'] = new PageList('\x0012', 18, new Byte[] { 2, 2, 3, 2, 1, 1 });
            parentUri['\x0013'] = new PageList('\x0013', 19, new Byte[] { 2, 2, 1, 1, 3, 2 });
            parentUri['\x0014'] = new PageList('\x0014', 20, new Byte[] { 2, 2, 1, 2, 3, 1 });
            parentUri['\x0015'] = new PageList('\x0015', 21, new Byte[] { 2, 1, 3, 2, 1, 2 });
            parentUri['\x0016'] = new PageList('\x0016', 22, new Byte[] { 2, 2, 3, 1, 1, 2 });
            parentUri['\x0017'] = new PageList('\x0017', 23, new Byte[] { 3, 1, 2, 1, 3, 1 });
            parentUri['\x0018'] = new PageList('\x0018', 24, new Byte[] { 3, 1, 1, 2, 2, 2 });
            parentUri['\x0019'] = new PageList('\x0019', 25, new Byte[] { 3, 2, 1, 1, 2, 2 });
            parentUri['\x001A'] = new PageList('\x001A', 26, new Byte[] { 3, 2, 1, 2, 2, 1 });
            parentUri['\x001B'] = new PageList('\x001B', 27, new Byte[] { 3, 1, 2, 2, 1, 2 });
            parentUri['\x001C'] = new PageList('\x001C', 28, new Byte[] { 3, 2, 2, 1, 1, 2 });
            parentUri['\x001D'] = new PageList('\x001D', 29, new Byte[] { 3, 2, 2, 2, 1, 1 });
            parentUri['\x001E'] = new PageList('\x001E', 30, new Byte[] { 2, 1, 2, 1, 2, 3 });
            parentUri['\x001F'] = new PageList('\x001F', 31, new Byte[] { 2, 1, 2, 3, 2, 1 });
            parentUri[' '] = new PageList(' ', 32, new Byte[] { 2, 3, 2, 1, 2, 1 });
            parentUri['!'] = new PageList('!', 33, new Byte[] { 1, 1, 1, 3, 2, 3 });
            parentUri['\"'] = new PageList('\"', 34, new Byte[] { 1, 3, 1, 1, 2, 3 });
            parentUri['#'] = new PageList('#', 35, new Byte[] { 1, 3, 1, 3, 2, 1 });
            parentUri['$'] = new PageList('$', 36, new Byte[] { 1, 1, 2, 3, 1, 3 });
            parentUri['%'] = new PageList('%', 37, new Byte[] { 1, 3, 2, 1, 1, 3 });
            parentUri['&'] = new PageList('&', 38, new Byte[] { 1, 3, 2, 3, 1, 1 });
            parentUri['\''] = new PageList('\'', 39, new Byte[] { 2, 1, 1, 3, 1, 3 });
            parentUri['('] = new PageList('(', 40, new Byte[] { 2, 3, 1, 1, 1, 3 });
            parentUri[')'] = new PageList(')', 41, new Byte[] { 2, 3, 1, 3, 1, 1 });
            parentUri['*'] = new PageList('*', 42, new Byte[] { 1, 1, 2, 1, 3, 3 });
            parentUri['+'] = new PageList('+', 43, new Byte[] { 1, 1, 2, 3, 3, 1 });
            parentUri[','] = new PageList(',', 44, new Byte[] { 1, 3, 2, 1, 3, 1 });
            parentUri['-'] = new PageList('-', 45, new Byte[] { 1, 1, 3, 1, 2, 3 });
            parentUri['.'] = new PageList('.', 46, new Byte[] { 1, 1, 3, 3, 2, 1 });
            parentUri['/'] = new PageList('/', 47, new Byte[] { 1, 3, 3, 1, 2, 1 });
            parentUri['0'] = new PageList('0', 48, new Byte[] { 3, 1, 3, 1, 2, 1 });
            parentUri['1'] = new PageList('1', 49, new Byte[] { 2, 1, 1, 3, 3, 1 });
            parentUri['2'] = new PageList('2', 50, new Byte[] { 2, 3, 1, 1, 3, 1 });
            parentUri['3'] = new PageList('3', 51, new Byte[] { 2, 1, 3, 1, 1, 3 });
            parentUri['4'] = new PageList('4', 52, new Byte[] { 2, 1, 3, 3, 1, 1 });
            parentUri['5'] = new PageList('5', 53, new Byte[] { 2, 1, 3, 1, 3, 1 });
            parentUri['6'] = new PageList('6', 54, new Byte[] { 3, 1, 1, 1, 2, 3 });
            parentUri['7'] = new PageList('7', 55, new Byte[] { 3, 1, 1, 3, 2, 1 });
            parentUri['8'] = new PageList('8', 56, new Byte[] { 3, 3, 1, 1, 2, 1 });
            parentUri['9'] = new PageList('9', 57, new Byte[] { 3, 1, 2, 1, 1, 3 });
            parentUri[':'] = new PageList(':', 58, new Byte[] { 3, 1, 2, 3, 1, 1 });
            parentUri[';'] = new PageList(';', 59, new Byte[] { 3, 3, 2, 1, 1, 1 });
            parentUri['<'] = new PageList('<', 60, new Byte[] { 3, 1, 4, 1, 1, 1 });
            parentUri['='] = new PageList('=', 61, new Byte[] { 2, 2, 1, 4, 1, 1 });
            parentUri['>'] = new PageList('>', 62, new Byte[] { 4, 3, 1, 1, 1, 1 });
            parentUri['?'] = new PageList('?', 63, new Byte[] { 1, 1, 1, 2, 2, 4 });
            parentUri['@'] = new PageList('@', 64, new Byte[] { 1, 1, 1, 4, 2, 2 });
            parentUri['A'] = new PageList('A', 65, new Byte[] { 1, 2, 1, 1, 2, 4 });
            parentUri['B'] = new PageList('B', 66, new Byte[] { 1, 2, 1, 4, 2, 1 });
            parentUri['C'] = new PageList('C', 67, new Byte[] { 1, 4, 1, 1, 2, 2 });
            parentUri['D'] = new PageList('D', 68, new Byte[] { 1, 4, 1, 2, 2, 1 });
            parentUri['E'] = new PageList('E', 69, new Byte[] { 1, 1, 2, 2, 1, 4 });
            parentUri['F'] = new PageList('F', 70, new Byte[] { 1, 1, 2, 4, 1, 2 });
            parentUri['G'] = new PageList('G', 71, new Byte[] { 1, 2, 2, 1, 1, 4 });
            parentUri['H'] = new PageList('H', 72, new Byte[] { 1, 2, 2, 4, 1, 1 });
            parentUri['I'] = new PageList('I', 73, new Byte[] { 1, 4, 2, 1, 1, 2 });
            parentUri['J'] = new PageList('J', 74, new Byte[] { 1, 4, 2, 2, 1, 1 });
            parentUri['K'] = new PageList('K', 75, new Byte[] { 2, 4, 1, 2, 1, 1 });
            parentUri['L'] = new PageList('L', 76, new Byte[] { 2, 2, 1, 1, 1, 4 });
            parentUri['M'] = new PageList('M', 77, new Byte[] { 4, 1, 3, 1, 1, 1 });
            parentUri['N'] = new PageList('N', 78, new Byte[] { 2, 4, 1, 1, 1, 2 });
            parentUri['O'] = new PageList('O', 79, new Byte[] { 1, 3, 4, 1, 1, 1 });
            parentUri['P'] = new PageList('P', 80, new Byte[] { 1, 1, 1, 2, 4, 2 });
            parentUri['Q'] = new PageList('Q', 81, new Byte[] { 1, 2, 1, 1, 4, 2 });
            parentUri['R'] = new PageList('R', 82, new Byte[] { 1, 2, 1, 2, 4, 1 });
            parentUri['S'] = new PageList('S', 83, new Byte[] { 1, 1, 4, 2, 1, 2 });
            parentUri['T'] = new PageList('T', 84, new Byte[] { 1, 2, 4, 1, 1, 2 });
            parentUri['U'] = new PageList('U', 85, new Byte[] { 1, 2, 4, 2, 1, 1 });
            parentUri['V'] = new PageList('V', 86, new Byte[] { 4, 1, 1, 2, 1, 2 });
            parentUri['W'] = new PageList('W', 87, new Byte[] { 4, 2, 1, 1, 1, 2 });
            parentUri['X'] = new PageList('X', 88, new Byte[] { 4, 2, 1, 2, 1, 1 });
            parentUri['Y'] = new PageList('Y', 89, new Byte[] { 2, 1, 2, 1, 4, 1 });
            parentUri['Z'] = new PageList('Z', 90, new Byte[] { 2, 1, 4, 1, 2, 1 });
            parentUri['['] = new PageList('[', 91, new Byte[] { 4, 1, 2, 1, 2, 1 });
            parentUri['\\'] = new PageList('\\', 92, new Byte[] { 1, 1, 1, 1, 4, 3 });
            parentUri[']'] = new PageList(']', 93, new Byte[] { 1, 1, 1, 3, 4, 1 });
            parentUri['^'] = new PageList('^', 94, new Byte[] { 1, 3, 1, 1, 4, 1 });
            parentUri['_'] = new PageList('_', 95, new Byte[] { 1, 1, 4, 1, 1, 3 });
            parentUri['`'] = new PageList('`', 96, new Byte[] { 1, 1, 4, 3, 1, 1 });
            parentUri['a'] = new PageList('a', 97, new Byte[] { 4, 1, 1, 1, 1, 3 });
            parentUri['b'] = new PageList('b', 98, new Byte[] { 4, 1, 1, 3, 1, 1 });
            parentUri['c'] = new PageList('c', 99, new Byte[] { 1, 1, 3, 1, 4, 1 });

            // Values 100, 101 and 102 are keyed by 'û', 'ú' and 'ð', and the start symbol 'þ' maps
            // to 105.
            parentUri['ð'] = new PageList('ð', 102, new Byte[] { 4, 1, 1, 1, 3, 1 });
            parentUri[messageLength] = new PageList(messageLength, 101, new Byte[] { 3, 1, 1, 1, 4, 1 });
            parentUri[activeLock] = new PageList(activeLock, 100, new Byte[] { 1, 1, 4, 1, 3, 1 });

            parentUri['þ'] = new PageList('þ', 105, new Byte[] { 2, 1, 1, 2, 3, 2 });
            // 'ÿ' carries seven elements instead of six and value -1, so it never matches a
            // checksum result from GetSymbolByValue.
            parentUri['ÿ'] = new PageList('ÿ', -1, new Byte[] { 2, 3, 3, 1, 1, 1, 2 });
        }

        /// <summary>
        /// Generates checksum.
        /// </summary>
        protected internal override char[] GetCheckSumSymbols()
        {
            if (enableCheckSum)
            {
                PageList symbol = parentUri[startSymbol];

                int bitmap = symbol.GenerateBitmap;
                String strForChecksum = GetDataForChecksum();
                // An odd digit count gets a leading zero so the pairing lines up with
                // GetDataToEncode, which pads the same way; for "123" both work on "01" and "23".
                if (strForChecksum.Length % 2 == 1)
                {
                    strForChecksum = "0" + strForChecksum;
                }

                for (int i = 0; i < strForChecksum.Length; i += 2)
                {
                    // Substring and int.Parse throw on non-digit input, so the data is expected to
                    // be digits only by this point.
                    String number = strForChecksum.Substring(i, 2);
                    int asciiCode = int.Parse(number);
                    // Each pair 00 to 99 is used as a character key, which is why the table is
                    // keyed by control characters and punctuation rather than by printable digits.
                    symbol = parentUri[(char)asciiCode];

                    // A pair with no table entry adds nothing to the sum rather than failing.
                    if (symbol != null)
                    {
                        // The weight is the pair's 1-based position, and the start symbol's value
                        // counts with weight 1. For data "1234" with start value 105: 105 + 12*1 +
                        // 34*2 = 185.
                        bitmap += symbol.GenerateBitmap * (i / 2 + 1);
                    }
                }

                // 0x67 is 103, so the result is 0 to 102; in the example 185 % 103 = 82.
                bitmap = bitmap % 0x67;
                char checkSymbol = GetSymbolByValue(bitmap);

                char[] checkSymbols = new char[1];
                checkSymbols[0] = checkSymbol;

                return checkSymbols;
            }

            // With the checksum disabled no check symbol is returned at all, not an empty array.
            return null;
        }

        /// <summary>
        /// Gets data for checksum.
        /// </summary>
        /// <returns>The data.</returns>
        protected internal virtual String GetDataForChecksum()
        {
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
            String str = originalData;

            // The same leading-zero rule as the checksum; "5" encodes as the single pair "05",
            // that is (char)5.
            if (originalData.Length % 2 == 1)
            {
                str = "0" + str;
            }

            for (int i = 0; i < str.Length; i += 2)
            {
                String number = str.Substring(i, 2);
                int asciiCode = int.Parse(number);
                // Each two-digit pair becomes one character whose code is the pair's value,
                // halving the symbol count; "1234" becomes the characters 12 and 34.
                result.Append((char) asciiCode);
            }

            return result.ToString();
        }
    }
}
