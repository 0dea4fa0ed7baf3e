/*
 * Defines the Code 128 set A symbology as a subclass of the mixed encoder. Its Initialize layers
 * set A's start symbol, a narrower list of allowed characters and a full character-to-pattern
 * table over the settings made by PdfCode128Barcode.Initialize. Each table entry pairs a key
 * character with the check value used in the modulo-103 checksum and an array of widths. Unlike
 * its base, it encodes the data exactly as given and clears isMixedBarcode, so GetCheckSumSymbols
 * picks the check symbol from this table by value. The mixed encoder in PdfCode128Barcode also
 * creates throwaway instances of this class and copies patterns out of their tables.
 */
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the one dimensonal barcode with CODE128 barcode sybolology - A.
    /// </summary>
    public class PdfCode128ABarcode : PdfCode128Barcode
    {
        /// <summary>
        /// These three keys are the same literals the mixed encoder in PdfCode128Barcode appends:
        /// 'ô' comes before a single character taken from the other set, 'ü' switches the rest of a
        /// digit run to set C, and 'û' switches to set B. Initialize registers them with check
        /// values 98, 99 and 100.
        /// </summary>
        internal const char shiftSymbol = 'ô';
        internal const char codeCSymbol = 'ü';
        internal const char codeBSymbol = 'û';

        /// <summary>
        /// Initializes instance of the PdfCode128ABarcode class.
        /// </summary>
        public PdfCode128ABarcode()
        {
            // The base constructor runs first and sets the flag to true. Clearing it here makes
            // GetCheckSumSymbols look the check symbol up by value in this table instead of adding
            // windowSet, which only the mixed encoder fills in.
            this.isMixedBarcode = false;
        }

        /// <summary>
        /// Initializes instance of the PdfCode128ABarcode class.
        /// </summary>
        /// <param name="data">Data to encode.</param>
        public PdfCode128ABarcode(string data) : base(data)
        {
            // This is needed again because base(data) chains to the parameterless base
            // constructor, which sets the flag to true before Data is assigned; this body runs
            // after both.
            this.isMixedBarcode = false;
        }

        /// <summary>
        /// Initialize different barcode properties.
        /// </summary>
        protected override void Initialize()
        {
            // The base call must stay first. It writes stopSymbol, the gap size, the checksum
            // flags and a wider allowedSymbols, so calling it later would put that wider list back
            // over the one assigned below.
            base.Initialize();
            // 'ù' is registered below with check value 103, so a set A checksum starts from 103
            // before any data is added.
            this.startSymbol = 'ù';
            // Set A accepts the control characters 0 to 31, space through '_', and five extended
            // characters. The range from '`' to DEL, which the base list includes, is left out, so
            // lowercase letters cannot be encoded in this set.
            this.allowedSymbols = "\0\u0001\u0002\u0003\u0004\u0005\u0006\u0007\u0008\t\n\u000B\u000C\r\u000E\u000F\u0010\u0011\u0012\u0013\u0014\u0015\u0016\u0017\u0018\u0019\u001A\u001B\u001C\u001D\u001E\u001F !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_ðñòóô";
            // Each entry is built as key, check value and width array. The control characters take
            // check values 64 to 95 in code order, so '\0' is 64 and '\x1F' is 95.
            this.barcodeSymbolsMap['\0'] = new BarcodeSymbol('\0', 64, new byte[] { 1, 1, 1, 4, 2, 2 });
            this.barcodeSymbolsMap['\x1'] = new BarcodeSymbol('\x1', 65, new byte[] { 1, 2, 1, 1, 2, 4 });
            this.barcodeSymbolsMap['\x2'] = new BarcodeSymbol('\x2', 66, new byte[] { 1, 2, 1, 4, 2, 1 });
            this.barcodeSymbolsMap['\x3'] = new BarcodeSymbol('\x3', 67, new byte[] { 1, 4, 1, 1, 2, 2 });
            this.barcodeSymbolsMap['\x4'] = new BarcodeSymbol('\x4', 68, new byte[] { 1, 4, 1, 2, 2, 1 });
            this.barcodeSymbolsMap['\x5'] = new BarcodeSymbol('\x5', 69, new byte[] { 1, 1, 2, 2, 1, 4 });
            this.barcodeSymbolsMap['\x6'] = new BarcodeSymbol('\x6', 70, new byte[] { 1, 1, 2, 4, 1, 2 });
            this.barcodeSymbolsMap['\a'] = new BarcodeSymbol('\a', 71, new byte[] { 1, 2, 2, 1, 1, 4 });
            this.barcodeSymbolsMap['\b'] = new BarcodeSymbol('\b', 72, new byte[] { 1, 2, 2, 4, 1, 1 });
            this.barcodeSymbolsMap['\t'] = new BarcodeSymbol('\t', 73, new byte[] { 1, 4, 2, 1, 1, 2 });
            this.barcodeSymbolsMap['\n'] = new BarcodeSymbol('\n', 74, new byte[] { 1, 4, 2, 2, 1, 1 });
            this.barcodeSymbolsMap['\v'] = new BarcodeSymbol('\v', 75, new byte[] { 2, 4, 1, 2, 1, 1 });
            this.barcodeSymbolsMap['\f'] = new BarcodeSymbol('\f', 76, new byte[] { 2, 2, 1, 1, 1, 4 });
            this.barcodeSymbolsMap['\r'] = new BarcodeSymbol('\r', 77, new byte[] { 4, 1, 3, 1, 1, 1 });
            this.barcodeSymbolsMap['\xE'] = new BarcodeSymbol('\xE', 78, new byte[] { 2, 4, 1, 1, 1, 2 });
            this.barcodeSymbolsMap['\xF'] = new BarcodeSymbol('\xF', 79, new byte[] { 1, 3, 4, 1, 1, 1 });
            this.barcodeSymbolsMap['\x10'] = new BarcodeSymbol('\x10', 80, new byte[] { 1, 1, 1, 2, 4, 2 });
            this.barcodeSymbolsMap['\x11'] = new BarcodeSymbol('\x11', 81, new byte[] { 1, 2, 1, 1, 4, 2 });
            this.barcodeSymbolsMap['\x12'] = new BarcodeSymbol('\x12', 82, new byte[] { 1, 2, 1, 2, 4, 1 });
            this.barcodeSymbolsMap['\x13'] = new BarcodeSymbol('\x13', 83, new byte[] { 1, 1, 4, 2, 1, 2 });
            this.barcodeSymbolsMap['\x14'] = new BarcodeSymbol('\x14', 84, new byte[] { 1, 2, 4, 1, 1, 2 });
            this.barcodeSymbolsMap['\x15'] = new BarcodeSymbol('\x15', 85, new byte[] { 1, 2, 4, 2, 1, 1 });
            this.barcodeSymbolsMap['\x16'] = new BarcodeSymbol('\x16', 86, new byte[] { 4, 1, 1, 2, 1, 2 });
            this.barcodeSymbolsMap['\x17'] = new BarcodeSymbol('\x17', 87, new byte[] { 4, 2, 1, 1, 1, 2 });
            this.barcodeSymbolsMap['\x18'] = new BarcodeSymbol('\x18', 88, new byte[] { 4, 2, 1, 2, 1, 1 });
            this.barcodeSymbolsMap['\x19'] = new BarcodeSymbol('\x19', 89, new byte[] { 2, 1, 2, 1, 4, 1 });
            this.barcodeSymbolsMap['\x1A'] = new BarcodeSymbol('\x1A', 90, new byte[] { 2, 1, 4, 1, 2, 1 });
            this.barcodeSymbolsMap['\x1B'] = new BarcodeSymbol('\x1B', 91, new byte[] { 4, 1, 2, 1, 2, 1 });
            this.barcodeSymbolsMap['\x1C'] = new BarcodeSymbol('\x1C', 92, new byte[] { 1, 1, 1, 1, 4, 3 });
            this.barcodeSymbolsMap['\x1D'] = new BarcodeSymbol('\x1D', 93, new byte[] { 1, 1, 1, 3, 4, 1 });
            this.barcodeSymbolsMap['\x1E'] = new BarcodeSymbol('\x1E', 94, new byte[] { 1, 3, 1, 1, 4, 1 });
            this.barcodeSymbolsMap['\x1F'] = new BarcodeSymbol('\x1F', 95, new byte[] { 1, 1, 4, 1, 1, 3 });
            // Printable characters take check values 0 to 63 starting at space, so a character's
            // value is its code minus 32. For example, 'A' is 65 - 32 = 33, '0' is 48 - 32 = 16
            // and '_' is 95 - 32 = 63.
            this.barcodeSymbolsMap[' '] = new BarcodeSymbol(' ', 0, new byte[] { 2, 1, 2, 2, 2, 2 });
            this.barcodeSymbolsMap['!'] = new BarcodeSymbol('!', 1, new byte[] { 2, 2, 2, 1, 2, 2 });
            this.barcodeSymbolsMap['"'] = new BarcodeSymbol('"', 2, new byte[] { 2, 2, 2, 2, 2, 1 });
            this.barcodeSymbolsMap['#'] = new BarcodeSymbol('#', 3, new byte[] { 1, 2, 1, 2, 2, 3 });
            this.barcodeSymbolsMap['$'] = new BarcodeSymbol('$', 4, new byte[] { 1, 2, 1, 3, 2, 2 });
            this.barcodeSymbolsMap['%'] = new BarcodeSymbol('%', 5, new byte[] { 1, 3, 1, 2, 2, 2 });
            this.barcodeSymbolsMap['&'] = new BarcodeSymbol('&', 6, new byte[] { 1, 2, 2, 2, 1, 3 });
            this.barcodeSymbolsMap['\''] = new BarcodeSymbol('\'', 7, new byte[] { 1, 2, 2, 3, 1, 2 });
            this.barcodeSymbolsMap['('] = new BarcodeSymbol('(', 8, new byte[] { 1, 3, 2, 2, 1, 2 });
            this.barcodeSymbolsMap[')'] = new BarcodeSymbol(')', 9, new byte[] { 2, 2, 1, 2, 1, 3 });
            this.barcodeSymbolsMap['*'] = new BarcodeSymbol('*', 10, new byte[] { 2, 2, 1, 3, 1, 2 });
            this.barcodeSymbolsMap['+'] = new BarcodeSymbol('+', 11, new byte[] { 2, 3, 1, 2, 1, 2 });
            this.barcodeSymbolsMap[','] = new BarcodeSymbol(',', 12, new byte[] { 1, 1, 2, 2, 3, 2 });
            this.barcodeSymbolsMap['-'] = new BarcodeSymbol('-', 13, new byte[] { 1, 2, 2, 1, 3, 2 });
            this.barcodeSymbolsMap['.'] = new BarcodeSymbol('.', 14, new byte[] { 1, 2, 2, 2, 3, 1 });
            this.barcodeSymbolsMap['/'] = new BarcodeSymbol('/', 15, new byte[] { 1, 1, 3, 2, 2, 2 });
            this.barcodeSymbolsMap['0'] = new BarcodeSymbol('0', 16, new byte[] { 1, 2, 3, 1, 2, 2 });
            this.barcodeSymbolsMap['1'] = new BarcodeSymbol('1', 17, new byte[] { 1, 2, 3, 2, 2, 1 });
            this.barcodeSymbolsMap['2'] = new BarcodeSymbol('2', 18, new byte[] { 2, 2, 3, 2, 1, 1 });
            this.barcodeSymbolsMap['3'] = new BarcodeSymbol('3', 19, new byte[] { 2, 2, 1, 1, 3, 2 });
            this.barcodeSymbolsMap['4'] = new BarcodeSymbol('4', 20, new byte[] { 2, 2, 1, 2, 3, 1 });
            this.barcodeSymbolsMap['5'] = new BarcodeSymbol('5', 21, new byte[] { 2, 1, 3, 2, 1, 2 });
            this.barcodeSymbolsMap['6'] = new BarcodeSymbol('6', 22, new byte[] { 2, 2, 3, 1, 1, 2 });
            this.barcodeSymbolsMap['7'] = new BarcodeSymbol('7', 23, new byte[] { 3, 1, 2, 1, 3, 1 });
            this.barcodeSymbolsMap['8'] = new BarcodeSymbol('8', 24, new byte[] { 3, 1, 1, 2, 2, 2 });
            this.barcodeSymbolsMap['9'] = new BarcodeSymbol('9', 25, new byte[] { 3, 2, 1, 1, 2, 2 });
            this.barcodeSymbolsMap[':'] = new BarcodeSymbol(':', 26, new byte[] { 3, 2, 1, 2, 2, 1 });
            this.barcodeSymbolsMap[';'] = new BarcodeSymbol(';', 27, new byte[] { 3, 1, 2, 2, 1, 2 });
            this.barcodeSymbolsMap['<'] = new BarcodeSymbol('<', 28, new byte[] { 3, 2, 2, 1, 1, 2 });
            this.barcodeSymbolsMap['='] = new BarcodeSymbol('=', 29, new byte[] { 3, 2, 2, 2, 1, 1 });
            this.barcodeSymbolsMap['>'] = new BarcodeSymbol('>', 30, new byte[] { 2, 1, 2, 1, 2, 3 });
            this.barcodeSymbolsMap['?'] = new BarcodeSymbol('?', 31, new byte[] { 2, 1, 2, 3, 2, 1 });
            this.barcodeSymbolsMap['@'] = new BarcodeSymbol('@', 32, new byte[] { 2, 3, 2, 1, 2, 1 });
            this.barcodeSymbolsMap['A'] = new BarcodeSymbol('A', 33, new byte[] { 1, 1, 1, 3, 2, 3 });
            this.barcodeSymbolsMap['B'] = new BarcodeSymbol('B', 34, new byte[] { 1, 3, 1, 1, 2, 3 });
            this.barcodeSymbolsMap['C'] = new BarcodeSymbol('C', 35, new byte[] { 1, 3, 1, 3, 2, 1 });
            this.barcodeSymbolsMap['D'] = new BarcodeSymbol('D', 36, new byte[] { 1, 1, 2, 3, 1, 3 });
            this.barcodeSymbolsMap['E'] = new BarcodeSymbol('E', 37, new byte[] { 1, 3, 2, 1, 1, 3 });
            this.barcodeSymbolsMap['F'] = new BarcodeSymbol('F', 38, new byte[] { 1, 3, 2, 3, 1, 1 });
            this.barcodeSymbolsMap['G'] = new BarcodeSymbol('G', 39, new byte[] { 2, 1, 1, 3, 1, 3 });
            this.barcodeSymbolsMap['H'] = new BarcodeSymbol('H', 40, new byte[] { 2, 3, 1, 1, 1, 3 });
            this.barcodeSymbolsMap['I'] = new BarcodeSymbol('I', 41, new byte[] { 2, 3, 1, 3, 1, 1 });
            this.barcodeSymbolsMap['J'] = new BarcodeSymbol('J', 42, new byte[] { 1, 1, 2, 1, 3, 3 });
            this.barcodeSymbolsMap['K'] = new BarcodeSymbol('K', 43, new byte[] { 1, 1, 2, 3, 3, 1 });
            this.barcodeSymbolsMap['L'] = new BarcodeSymbol('L', 44, new byte[] { 1, 3, 2, 1, 3, 1 });
            this.barcodeSymbolsMap['M'] = new BarcodeSymbol('M', 45, new byte[] { 1, 1, 3, 1, 2, 3 });
            this.barcodeSymbolsMap['N'] = new BarcodeSymbol('N', 46, new byte[] { 1, 1, 3, 3, 2, 1 });
            this.barcodeSymbolsMap['O'] = new BarcodeSymbol('O', 47, new byte[] { 1, 3, 3, 1, 2, 1 });
            this.barcodeSymbolsMap['P'] = new BarcodeSymbol('P', 48, new byte[] { 3, 1, 3, 1, 2, 1 });
            this.barcodeSymbolsMap['Q'] = new BarcodeSymbol('Q', 49, new byte[] { 2, 1, 1, 3, 3, 1 });
            this.barcodeSymbolsMap['R'] = new BarcodeSymbol('R', 50, new byte[] { 2, 3, 1, 1, 3, 1 });
            this.barcodeSymbolsMap['S'] = new BarcodeSymbol('S', 51, new byte[] { 2, 1, 3, 1, 1, 3 });
            this.barcodeSymbolsMap['T'] = new BarcodeSymbol('T', 52, new byte[] { 2, 1, 3, 3, 1, 1 });
            this.barcodeSymbolsMap['U'] = new BarcodeSymbol('U', 53, new byte[] { 2, 1, 3, 1, 3, 1 });
            this.barcodeSymbolsMap['V'] = new BarcodeSymbol('V', 54, new byte[] { 3, 1, 1, 1, 2, 3 });
            this.barcodeSymbolsMap['W'] = new BarcodeSymbol('W', 55, new byte[] { 3, 1, 1, 3, 2, 1 });
            this.barcodeSymbolsMap['X'] = new BarcodeSymbol('X', 56, new byte[] { 3, 3, 1, 1, 2, 1 });
            this.barcodeSymbolsMap['Y'] = new BarcodeSymbol('Y', 57, new byte[] { 3, 1, 2, 1, 1, 3 });
            this.barcodeSymbolsMap['Z'] = new BarcodeSymbol('Z', 58, new byte[] { 3, 1, 2, 3, 1, 1 });
            this.barcodeSymbolsMap['['] = new BarcodeSymbol('[', 59, new byte[] { 3, 3, 2, 1, 1, 1 });
            this.barcodeSymbolsMap['\\'] = new BarcodeSymbol('\\', 60, new byte[] { 3, 1, 4, 1, 1, 1 });
            this.barcodeSymbolsMap[']'] = new BarcodeSymbol(']', 61, new byte[] { 2, 2, 1, 4, 1, 1 });
            this.barcodeSymbolsMap['^'] = new BarcodeSymbol('^', 62, new byte[] { 4, 3, 1, 1, 1, 1 });
            this.barcodeSymbolsMap['_'] = new BarcodeSymbol('_', 63, new byte[] { 1, 1, 1, 2, 2, 4 });
            // The four extended characters ð, ñ, ò and ó are in allowedSymbols, so they may appear
            // in the data. Together with the entries below they use each value from 96 to 102
            // once, so every remainder from 0 to 102 belongs to exactly one entry in this table.
            this.barcodeSymbolsMap['ð'] = new BarcodeSymbol('ð', 102, new byte[] { 4, 1, 1, 1, 3, 1 });
            this.barcodeSymbolsMap['ñ'] = new BarcodeSymbol('ñ', 97, new byte[] { 4, 1, 1, 1, 1, 3 });
            this.barcodeSymbolsMap['ò'] = new BarcodeSymbol('ò', 96, new byte[] { 1, 1, 4, 3, 1, 1 });
            this.barcodeSymbolsMap['ó'] = new BarcodeSymbol('ó', 101, new byte[] { 3, 1, 1, 1, 4, 1 });
            // 'ô', 'ü' and 'û' take 98, 99 and 100. Only 'ô' is in allowedSymbols; 'ü' and 'û' are
            // here so the mixed encoder can copy their patterns when it inserts a set change.
            this.barcodeSymbolsMap['ô'] = new BarcodeSymbol((char)0xf4, 98, new byte[] { 4, 1, 1, 3, 1, 1 });
            this.barcodeSymbolsMap['ü'] = new BarcodeSymbol((char)0xfc, 99, new byte[] { 1, 1, 3, 1, 4, 1 });
            this.barcodeSymbolsMap['û'] = new BarcodeSymbol((char)0xfb, 100, new byte[] { 1, 1, 4, 1, 3, 1 });
            // This entry is keyed by the same 'ù' that Initialize stores in startSymbol, so the
            // start lookup in GetCheckSumSymbols finds it.
            this.barcodeSymbolsMap['ù'] = new BarcodeSymbol((char)0xf9, 103, new byte[] { 2, 1, 1, 4, 1, 2 });
            // The stop entry has seven widths instead of six. Its check value -1 is never a
            // remainder of the modulo-103 step, so no checksum resolves to it. Its key matches the
            // stopSymbol set by the base Initialize.
            this.barcodeSymbolsMap['ÿ'] = new BarcodeSymbol((char)0xff, -1, new byte[] { 2, 3, 3, 1, 1, 1, 2 });
        }

        /// <summary>
        /// Gets the data to encode.
        /// </summary>
        /// <param name="originalData">Original data to encode.</param>
        /// <returns>Returns the data to encode.</returns>
        protected override string GetDataToEncode(string originalData)
        {
            // Set A needs no re-coding, so GetCheckSumSymbols sums the raw characters keyed by
            // themselves. For "AB" the sum is 103 + 33 × 1 + 34 × 2 = 204, and 204 mod 103 = 101,
            // so the check symbol is the entry valued 101, which is 'ó'.
            return originalData;
        }
    }
}
