using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the one dimensonal barcode with CODE128 barcode sybolology - A.
    /// </summary>
    public class PdfCode128ABarcode : PdfCode128Barcode
    {
        /// <summary>
        /// Function characters shared with the mixed encoder: shift to the other set for one
        /// symbol, switch to set C, and switch to set B.
        /// </summary>
        internal const char shiftSymbol = 'ô';
        internal const char codeCSymbol = 'ü';
        internal const char codeBSymbol = 'û';

        /// <summary>
        /// Initializes instance of the PdfCode128ABarcode class.
        /// </summary>
        public PdfCode128ABarcode()
        {
            // This subtype encodes each character directly in set A, so the check symbol is found
            // by value and not through a registry offset.
            this.isMixedBarcode = false;
        }

        /// <summary>
        /// Initializes instance of the PdfCode128ABarcode class.
        /// </summary>
        /// <param name="data">Data to encode.</param>
        public PdfCode128ABarcode(string data) : base(data)
        {
            this.isMixedBarcode = false;
        }

        /// <summary>
        /// Initialize different barcode properties.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // Start symbol for set A. Its value 103 is where the checksum sum begins.
            this.startSymbol = 'ù';
            // Set A covers control characters, digits, punctuation and uppercase letters.
            // Lowercase letters are not allowed.
            this.allowedSymbols = "\0\u0001\u0002\u0003\u0004\u0005\u0006\u0007\u0008\t\n\u000B\u000C\r\u000E\u000F\u0010\u0011\u0012\u0013\u0014\u0015\u0016\u0017\u0018\u0019\u001A\u001B\u001C\u001D\u001E\u001F !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_ðñòóô";
            // Each entry holds the character, its symbol value for the checksum, and the bar/space
            // widths of its pattern. Control characters take values 64–95, after the printable
            // range.
            this.parentUri['\0'] = new PageList('\0', 64, new byte[] { 1, 1, 1, 4, 2, 2 });
            this.parentUri['\x1'] = new PageList('\x1', 65, new byte[] { 1, 2, 1, 1, 2, 4 });
            this.parentUri['\x2'] = new PageList('\x2', 66, new byte[] { 1, 2, 1, 4, 2, 1 });
            this.parentUri['\x3'] = new PageList('\x3', 67, new byte[] { 1, 4, 1, 1, 2, 2 });
            this.parentUri['\x4'] = new PageList('\x4', 68, new byte[] { 1, 4, 1, 2, 2, 1 });
            this.parentUri['\x5'] = new PageList('\x5', 69, new byte[] { 1, 1, 2, 2, 1, 4 });
            this.parentUri['\x6'] = new PageList('\x6', 70, new byte[] { 1, 1, 2, 4, 1, 2 });
            this.parentUri['\a'] = new PageList('\a', 71, new byte[] { 1, 2, 2, 1, 1, 4 });
            this.parentUri['\b'] = new PageList('\b', 72, new byte[] { 1, 2, 2, 4, 1, 1 });
            this.parentUri['\t'] = new PageList('\t', 73, new byte[] { 1, 4, 2, 1, 1, 2 });
            this.parentUri['\n'] = new PageList('\n', 74, new byte[] { 1, 4, 2, 2, 1, 1 });
            this.parentUri['\v'] = new PageList('\v', 75, new byte[] { 2, 4, 1, 2, 1, 1 });
            this.parentUri['\f'] = new PageList('\f', 76, new byte[] { 2, 2, 1, 1, 1, 4 });
            this.parentUri['\r'] = new PageList('\r', 77, new byte[] { 4, 1, 3, 1, 1, 1 });
            this.parentUri['\xE'] = new PageList('\xE', 78, new byte[] { 2, 4, 1, 1, 1, 2 });
            this.parentUri['\xF'] = new PageList('\xF', 79, new byte[] { 1, 3, 4, 1, 1, 1 });
            this.parentUri['\x10'] = new PageList('\x10', 80, new byte[] { 1, 1, 1, 2, 4, 2 });
            this.parentUri['\x11'] = new PageList('\x11', 81, new byte[] { 1, 2, 1, 1, 4, 2 });
            this.parentUri['\x12'] = new PageList('\x12', 82, new byte[] { 1, 2, 1, 2, 4, 1 });
            this.parentUri['\x13'] = new PageList('\x13', 83, new byte[] { 1, 1, 4, 2, 1, 2 });
            this.parentUri['\x14'] = new PageList('\x14', 84, new byte[] { 1, 2, 4, 1, 1, 2 });
            this.parentUri['\x15'] = new PageList('\x15', 85, new byte[] { 1, 2, 4, 2, 1, 1 });
            this.parentUri['\x16'] = new PageList('\x16', 86, new byte[] { 4, 1, 1, 2, 1, 2 });
            this.parentUri['\x17'] = new PageList('\x17', 87, new byte[] { 4, 2, 1, 1, 1, 2 });
            this.parentUri['\x18'] = new PageList('\x18', 88, new byte[] { 4, 2, 1, 2, 1, 1 });
            this.parentUri['\x19'] = new PageList('\x19', 89, new byte[] { 2, 1, 2, 1, 4, 1 });
            this.parentUri['\x1A'] = new PageList('\x1A', 90, new byte[] { 2, 1, 4, 1, 2, 1 });
            this.parentUri['\x1B'] = new PageList('\x1B', 91, new byte[] { 4, 1, 2, 1, 2, 1 });
            this.parentUri['\x1C'] = new PageList('\x1C', 92, new byte[] { 1, 1, 1, 1, 4, 3 });
            this.parentUri['\x1D'] = new PageList('\x1D', 93, new byte[] { 1, 1, 1, 3, 4, 1 });
            this.parentUri['\x1E'] = new PageList('\x1E', 94, new byte[] { 1, 3, 1, 1, 4, 1 });
            this.parentUri['\x1F'] = new PageList('\x1F', 95, new byte[] { 1, 1, 4, 1, 1, 3 });
            // Printable characters start at value 0 with the space. Values must stay unique,
            // because lookups by value depend on them.
            this.parentUri[' '] = new PageList(' ', 0, new byte[] { 2, 1, 2, 2, 2, 2 });
            this.parentUri['!'] = new PageList('!', 1, new byte[] { 2, 2, 2, 1, 2, 2 });
            this.parentUri['"'] = new PageList('"', 2, new byte[] { 2, 2, 2, 2, 2, 1 });
            this.parentUri['#'] = new PageList('#', 3, new byte[] { 1, 2, 1, 2, 2, 3 });
            this.parentUri['$'] = new PageList('$', 4, new byte[] { 1, 2, 1, 3, 2, 2 });
            this.parentUri['%'] = new PageList('%', 5, new byte[] { 1, 3, 1, 2, 2, 2 });
            this.parentUri['&'] = new PageList('&', 6, new byte[] { 1, 2, 2, 2, 1, 3 });
            this.parentUri['\''] = new PageList('\'', 7, new byte[] { 1, 2, 2, 3, 1, 2 });
            this.parentUri['('] = new PageList('(', 8, new byte[] { 1, 3, 2, 2, 1, 2 });
            this.parentUri[')'] = new PageList(')', 9, new byte[] { 2, 2, 1, 2, 1, 3 });
            this.parentUri['*'] = new PageList('*', 10, new byte[] { 2, 2, 1, 3, 1, 2 });
            this.parentUri['+'] = new PageList('+', 11, new byte[] { 2, 3, 1, 2, 1, 2 });
            this.parentUri[','] = new PageList(',', 12, new byte[] { 1, 1, 2, 2, 3, 2 });
            this.parentUri['-'] = new PageList('-', 13, new byte[] { 1, 2, 2, 1, 3, 2 });
            this.parentUri['.'] = new PageList('.', 14, new byte[] { 1, 2, 2, 2, 3, 1 });
            this.parentUri['/'] = new PageList('/', 15, new byte[] { 1, 1, 3, 2, 2, 2 });
            this.parentUri['0'] = new PageList('0', 16, new byte[] { 1, 2, 3, 1, 2, 2 });
            this.parentUri['1'] = new PageList('1', 17, new byte[] { 1, 2, 3, 2, 2, 1 });
            this.parentUri['2'] = new PageList('2', 18, new byte[] { 2, 2, 3, 2, 1, 1 });
            this.parentUri['3'] = new PageList('3', 19, new byte[] { 2, 2, 1, 1, 3, 2 });
            this.parentUri['4'] = new PageList('4', 20, new byte[] { 2, 2, 1, 2, 3, 1 });
            this.parentUri['5'] = new PageList('5', 21, new byte[] { 2, 1, 3, 2, 1, 2 });
            this.parentUri['6'] = new PageList('6', 22, new byte[] { 2, 2, 3, 1, 1, 2 });
            this.parentUri['7'] = new PageList('7', 23, new byte[] { 3, 1, 2, 1, 3, 1 });
            this.parentUri['8'] = new PageList('8', 24, new byte[] { 3, 1, 1, 2, 2, 2 });
            this.parentUri['9'] = new PageList('9', 25, new byte[] { 3, 2, 1, 1, 2, 2 });
            this.parentUri[':'] = new PageList(':', 26, new byte[] { 3, 2, 1, 2, 2, 1 });
            this.parentUri[';'] = new PageList(';', 27, new byte[] { 3, 1, 2, 2, 1, 2 });
            this.parentUri['<'] = new PageList('<', 28, new byte[] { 3, 2, 2, 1, 1, 2 });
            this.parentUri['='] = new PageList('=', 29, new byte[] { 3, 2, 2, 2, 1, 1 });
            this.parentUri['>'] = new PageList('>', 30, new byte[] { 2, 1, 2, 1, 2, 3 });
            this.parentUri['?'] = new PageList('?', 31, new byte[] { 2, 1, 2, 3, 2, 1 });
            this.parentUri['@'] = new PageList('@', 32, new byte[] { 2, 3, 2, 1, 2, 1 });
            this.parentUri['A'] = new PageList('A', 33, new byte[] { 1, 1, 1, 3, 2, 3 });
            this.parentUri['B'] = new PageList('B', 34, new byte[] { 1, 3, 1, 1, 2, 3 });
            this.parentUri['C'] = new PageList('C', 35, new byte[] { 1, 3, 1, 3, 2, 1 });
            this.parentUri['D'] = new PageList('D', 36, new byte[] { 1, 1, 2, 3, 1, 3 });
            this.parentUri['E'] = new PageList('E', 37, new byte[] { 1, 3, 2, 1, 1, 3 });
            this.parentUri['F'] = new PageList('F', 38, new byte[] { 1, 3, 2, 3, 1, 1 });
            this.parentUri['G'] = new PageList('G', 39, new byte[] { 2, 1, 1, 3, 1, 3 });
            this.parentUri['H'] = new PageList('H', 40, new byte[] { 2, 3, 1, 1, 1, 3 });
            this.parentUri['I'] = new PageList('I', 41, new byte[] { 2, 3, 1, 3, 1, 1 });
            this.parentUri['J'] = new PageList('J', 42, new byte[] { 1, 1, 2, 1, 3, 3 });
            this.parentUri['K'] = new PageList('K', 43, new byte[] { 1, 1, 2, 3, 3, 1 });
            this.parentUri['L'] = new PageList('L', 44, new byte[] { 1, 3, 2, 1, 3, 1 });
            this.parentUri['M'] = new PageList('M', 45, new byte[] { 1, 1, 3, 1, 2, 3 });
            this.parentUri['N'] = new PageList('N', 46, new byte[] { 1, 1, 3, 3, 2, 1 });
            this.parentUri['O'] = new PageList('O', 47, new byte[] { 1, 3, 3, 1, 2, 1 });
            this.parentUri['P'] = new PageList('P', 48, new byte[] { 3, 1, 3, 1, 2, 1 });
            this.parentUri['Q'] = new PageList('Q', 49, new byte[] { 2, 1, 1, 3, 3, 1 });
            this.parentUri['R'] = new PageList('R', 50, new byte[] { 2, 3, 1, 1, 3, 1 });
            this.parentUri['S'] = new PageList('S', 51, new byte[] { 2, 1, 3, 1, 1, 3 });
            this.parentUri['T'] = new PageList('T', 52, new byte[] { 2, 1, 3, 3, 1, 1 });
            this.parentUri['U'] = new PageList('U', 53, new byte[] { 2, 1, 3, 1, 3, 1 });
            this.parentUri['V'] = new PageList('V', 54, new byte[] { 3, 1, 1, 1, 2, 3 });
            this.parentUri['W'] = new PageList('W', 55, new byte[] { 3, 1, 1, 3, 2, 1 });
            this.parentUri['X'] = new PageList('X', 56, new byte[] { 3, 3, 1, 1, 2, 1 });
            this.parentUri['Y'] = new PageList('Y', 57, new byte[] { 3, 1, 2, 1, 1, 3 });
            this.parentUri['Z'] = new PageList('Z', 58, new byte[] { 3, 1, 2, 3, 1, 1 });
            this.parentUri['['] = new PageList('[', 59, new byte[] { 3, 3, 2, 1, 1, 1 });
            this.parentUri['\\'] = new PageList('\\', 60, new byte[] { 3, 1, 4, 1, 1, 1 });
            this.parentUri[']'] = new PageList(']', 61, new byte[] { 2, 2, 1, 4, 1, 1 });
            this.parentUri['^'] = new PageList('^', 62, new byte[] { 4, 3, 1, 1, 1, 1 });
            this.parentUri['_'] = new PageList('_', 63, new byte[] { 1, 1, 1, 2, 2, 4 });
            // Function and set-change symbols take values 96–103. The checksum uses these values,
            // so they must not be renumbered.
            this.parentUri['ð'] = new PageList('ð', 102, new byte[] { 4, 1, 1, 1, 3, 1 });
            this.parentUri['ñ'] = new PageList('ñ', 97, new byte[] { 4, 1, 1, 1, 1, 3 });
            this.parentUri['ò'] = new PageList('ò', 96, new byte[] { 1, 1, 4, 3, 1, 1 });
            this.parentUri['ó'] = new PageList('ó', 101, new byte[] { 3, 1, 1, 1, 4, 1 });
            this.parentUri['ô'] = new PageList((char)0xf4, 98, new byte[] { 4, 1, 1, 3, 1, 1 });
            this.parentUri['ü'] = new PageList((char)0xfc, 99, new byte[] { 1, 1, 3, 1, 4, 1 });
            this.parentUri['û'] = new PageList((char)0xfb, 100, new byte[] { 1, 1, 4, 1, 3, 1 });
            this.parentUri['ù'] = new PageList((char)0xf9, 103, new byte[] { 2, 1, 1, 4, 1, 2 });
            // The stop pattern has seven elements, not six, and value -1 keeps it out of value
            // lookups.
            this.parentUri['ÿ'] = new PageList((char)0xff, -1, new byte[] { 2, 3, 3, 1, 1, 1, 2 });
        }

        /// <summary>
        /// Gets the data to encode.
        /// </summary>
        /// <param name="originalData">Original data to encode.</param>
        /// <returns>Returns the data to encode.</returns>
        protected override string GetDataToEncode(string originalData)
        {
            // Set A needs no set selection, so the data is used as given. The mixed encoder relies
            // on this subtype only for its tables.
            return originalData;
        }
    }
}
