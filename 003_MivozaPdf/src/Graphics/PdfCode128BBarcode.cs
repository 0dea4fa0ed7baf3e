using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Implements PdfCode128Barcode B
    /// </summary>
    public class PdfCode128BBarcode : PdfCode128Barcode
    {
        /// <summary>
        /// Start symbol used to inform data available
        /// </summary>
        internal const char dataAvailable = (char)244;
        /// <summary>
        /// Start symbol used to inform cancel length
        /// </summary>
        internal const char cancelLength = (char)252;
        /// <summary>
        /// Start symbol used to inform message length
        /// </summary>
        internal const char messageLength = (char)250;

        /// <summary>
        /// Initializes a new instance of the PdfCode128BBarcode class.
        /// </summary>
        public PdfCode128BBarcode()
        {
            // The mixed flag is set after the base constructor has run, so this subset-B-only
            // setting is the one that stays.
            this.isMixedBarcode = false;
        }

        /// <summary>
        /// Initializes a new instance of the PdfCode128BBarcode class.
        /// </summary>
        public PdfCode128BBarcode(string data) : base(data) 
        {
            // Same as the parameterless constructor. The data passed to the base is encoded with
            // subset B alone.
            this.isMixedBarcode = false;
        }

        /// <summary>
        /// Initializes Code128B Barcode.
        /// </summary>
        protected override void Initialize()
        {
            // The base setup runs first so that the entries added below are not cleared or
            // replaced by it.
            base.Initialize();
            // The start symbol is set after base.Initialize so that this subset's value is not
            // overwritten by the base setup.
            this.startSymbol = (char)253;
            // The order of this string is not used for lookup. Every character in it needs a
            // matching parentUri entry, or encoding finds no pattern for it.
            this.allowedSymbols = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~" + (char)127 +
            (char)240 + (char)241 + (char)242 + (char)243 + (char)244;
            // Each six-width pattern alternates bar and space, starting with a bar, and always
            // sums to 11 modules. For example, the space is 2+1+2+2+2+2 = 11. A pattern that
            // breaks this sum shifts every following symbol.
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
            this.parentUri['`'] = new PageList('`', 64, new byte[] { 1, 1, 1, 4, 2, 2 });
            this.parentUri['a'] = new PageList('a', 65, new byte[] { 1, 2, 1, 1, 2, 4 });
            this.parentUri['b'] = new PageList('b', 66, new byte[] { 1, 2, 1, 4, 2, 1 });
            this.parentUri['c'] = new PageList('c', 67, new byte[] { 1, 4, 1, 1, 2, 2 });
            this.parentUri['d'] = new PageList('d', 68, new byte[] { 1, 4, 1, 2, 2, 1 });
            this.parentUri['e'] = new PageList('e', 69, new byte[] { 1, 1, 2, 2, 1, 4 });
            this.parentUri['f'] = new PageList('f', 70, new byte[] { 1, 1, 2, 4, 1, 2 });
            this.parentUri['g'] = new PageList('g', 71, new byte[] { 1, 2, 2, 1, 1, 4 });
            this.parentUri['h'] = new PageList('h', 72, new byte[] { 1, 2, 2, 4, 1, 1 });
            this.parentUri['i'] = new PageList('i', 73, new byte[] { 1, 4, 2, 1, 1, 2 });
            this.parentUri['j'] = new PageList('j', 74, new byte[] { 1, 4, 2, 2, 1, 1 });
            this.parentUri['k'] = new PageList('k', 75, new byte[] { 2, 4, 1, 2, 1, 1 });
            this.parentUri['l'] = new PageList('l', 76, new byte[] { 2, 2, 1, 1, 1, 4 });
            this.parentUri['m'] = new PageList('m', 77, new byte[] { 4, 1, 3, 1, 1, 1 });
            this.parentUri['n'] = new PageList('n', 78, new byte[] { 2, 4, 1, 1, 1, 2 });
            this.parentUri['o'] = new PageList('o', 79, new byte[] { 1, 3, 4, 1, 1, 1 });
            this.parentUri['p'] = new PageList('p', 80, new byte[] { 1, 1, 1, 2, 4, 2 });
            this.parentUri['q'] = new PageList('q', 81, new byte[] { 1, 2, 1, 1, 4, 2 });
            this.parentUri['r'] = new PageList('r', 82, new byte[] { 1, 2, 1, 2, 4, 1 });
            this.parentUri['s'] = new PageList('s', 83, new byte[] { 1, 1, 4, 2, 1, 2 });
            this.parentUri['t'] = new PageList('t', 84, new byte[] { 1, 2, 4, 1, 1, 2 });
            this.parentUri['u'] = new PageList('u', 85, new byte[] { 1, 2, 4, 2, 1, 1 });
            this.parentUri['v'] = new PageList('v', 86, new byte[] { 4, 1, 1, 2, 1, 2 });
            this.parentUri['w'] = new PageList('w', 87, new byte[] { 4, 2, 1, 1, 1, 2 });
            this.parentUri['x'] = new PageList('x', 88, new byte[] { 4, 2, 1, 2, 1, 1 });
            this.parentUri['y'] = new PageList('y', 89, new byte[] { 2, 1, 2, 1, 4, 1 });
            this.parentUri['z'] = new PageList('z', 90, new byte[] { 2, 1, 4, 1, 2, 1 });
            this.parentUri['{'] = new PageList('{', 91, new byte[] { 4, 1, 2, 1, 2, 1 });
            this.parentUri['|'] = new PageList('|', 92, new byte[] { 1, 1, 1, 1, 4, 3 });
            this.parentUri['}'] = new PageList('}', 93, new byte[] { 1, 1, 1, 3, 4, 1 });
            this.parentUri['~'] = new PageList('~', 94, new byte[] { 1, 3, 1, 1, 4, 1 });
            this.parentUri[(char)127] = new PageList((char)127, 95, new byte[] { 1, 1, 4, 1, 1, 3 });
            // Characters 240 to 244 are accepted in input but map to Code 128 function values out
            // of order: 240 to 102, 241 to 97, 242 to 96, 243 to 100 and 244 to 98. Keep each
            // character paired with its value, because the checksum uses the value, not the
            // character.
            this.parentUri[(char)240] = new PageList((char)240, 102, new byte[] { 4, 1, 1, 1, 3, 1 });
            this.parentUri[(char)241] = new PageList((char)241, 97, new byte[] { 4, 1, 1, 1, 1, 3 });
            this.parentUri[(char)242] = new PageList((char)242, 96, new byte[] { 1, 1, 4, 3, 1, 1 });
            this.parentUri[(char)243] = new PageList((char)243, 100, new byte[] { 1, 1, 4, 1, 3, 1 });
            this.parentUri[(char)244] = new PageList((char)244, 98, new byte[] { 4, 1, 1, 3, 1, 1 });
            // Characters 252 and 250 have patterns but are not in allowedSymbols. Text containing
            // them is not accepted through that list, so these entries only serve symbols the
            // encoder inserts itself. The same holds for 253 and 255.
            this.parentUri[(char)252] = new PageList((char)252, 99, new byte[] { 1, 1, 3, 1, 4, 1 });
            this.parentUri[(char)250] = new PageList((char)250, 101, new byte[] { 3, 1, 1, 1, 4, 1 });
            // The start character 253 maps to value 104, the Code 128 start symbol for subset B.
            // It must match startSymbol set above, or the barcode starts with the wrong subset.
            this.parentUri[(char)253] = new PageList((char)253, 104, new byte[] { 2, 1, 1, 2, 1, 4 });
            // The stop entry is the only one with seven widths (2+3+3+1+1+1+2 = 13 modules) and
            // the only one with code value -1. It is never counted in the checksum. Any loop over
            // the patterns must not assume six elements per entry.
            this.parentUri[(char)255] = new PageList((char)255, -1, new byte[] { 2, 3, 3, 1, 1, 1, 2 });
        }

        /// <summary>
        /// Returns data to encode.
        /// </summary>
        /// <param name="originalData">Data to encode.</param>
        /// <returns>Data as string.</returns>
        protected override string GetDataToEncode(string originalData)
        {
            // The text is returned unchanged. Subset B needs no digit pairing or prefixing, so
            // checking against allowedSymbols is the only filter applied.
            return originalData;
        }
    }
}
