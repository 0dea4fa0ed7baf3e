/*
 * Sets up a Code 128 barcode limited to one character table. Initialize fills allowedSymbols with
 * the characters it accepts, fills barcodeSymbolsMap with a numeric value and a bar-and-space
 * width pattern for each key character, and sets the start symbol. The constructors only mark the
 * instance as not mixed. GetDataToEncode passes the caller's text on unchanged. These fields are
 * inherited and nothing here reads them back, so the base encoder uses them. The internal
 * constants dataAvailable, cancelLength and messageLength are keys in the same map.
 */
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
            // A constructor body runs after the base constructor, so whatever the base sets
            // isMixedBarcode to, a new instance of this class ends with it false.
            this.isMixedBarcode = false;
        }

        /// <summary>
        /// Initializes a new instance of the PdfCode128BBarcode class.
        /// </summary>
        public PdfCode128BBarcode(string data) : base(data) 
        {
            // The data goes to the base constructor, which finishes before this body runs.
            // isMixedBarcode therefore becomes false only after that constructor has returned, the
            // same as in the parameterless constructor.
            this.isMixedBarcode = false;
        }

        /// <summary>
        /// Initializes Code128B Barcode.
        /// </summary>
        protected override void Initialize()
        {
            // Base initialization runs before any assignment below. The start symbol and
            // allowedSymbols set here therefore replace whatever the base put in those fields.
            base.Initialize();
            // Key 253 is the start symbol, and its map entry further down carries value 104. It is
            // not part of allowedSymbols, unlike the keys 240 to 244.
            this.startSymbol = (char)253;
            // The order of this string is not used for lookup. Every character in it needs a
            // matching barcodeSymbolsMap entry, or encoding finds no pattern for it.
            this.allowedSymbols = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~" + (char)127 +
            (char)240 + (char)241 + (char)242 + (char)243 + (char)244;
            // The printable characters run in character order, and each value is the character
            // code minus 32. Space (32) gets 0, 'A' (65) gets 65 - 32 = 33, and '~' (126) gets 94.
            // Every six-width pattern in this table adds up to 11, for example 2+1+2+2+2+2 for
            // space and 1+2+1+2+2+3 for '#'. Keep both rules when editing a row.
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
            this.barcodeSymbolsMap['`'] = new BarcodeSymbol('`', 64, new byte[] { 1, 1, 1, 4, 2, 2 });
            this.barcodeSymbolsMap['a'] = new BarcodeSymbol('a', 65, new byte[] { 1, 2, 1, 1, 2, 4 });
            this.barcodeSymbolsMap['b'] = new BarcodeSymbol('b', 66, new byte[] { 1, 2, 1, 4, 2, 1 });
            this.barcodeSymbolsMap['c'] = new BarcodeSymbol('c', 67, new byte[] { 1, 4, 1, 1, 2, 2 });
            this.barcodeSymbolsMap['d'] = new BarcodeSymbol('d', 68, new byte[] { 1, 4, 1, 2, 2, 1 });
            this.barcodeSymbolsMap['e'] = new BarcodeSymbol('e', 69, new byte[] { 1, 1, 2, 2, 1, 4 });
            this.barcodeSymbolsMap['f'] = new BarcodeSymbol('f', 70, new byte[] { 1, 1, 2, 4, 1, 2 });
            this.barcodeSymbolsMap['g'] = new BarcodeSymbol('g', 71, new byte[] { 1, 2, 2, 1, 1, 4 });
            this.barcodeSymbolsMap['h'] = new BarcodeSymbol('h', 72, new byte[] { 1, 2, 2, 4, 1, 1 });
            this.barcodeSymbolsMap['i'] = new BarcodeSymbol('i', 73, new byte[] { 1, 4, 2, 1, 1, 2 });
            this.barcodeSymbolsMap['j'] = new BarcodeSymbol('j', 74, new byte[] { 1, 4, 2, 2, 1, 1 });
            this.barcodeSymbolsMap['k'] = new BarcodeSymbol('k', 75, new byte[] { 2, 4, 1, 2, 1, 1 });
            this.barcodeSymbolsMap['l'] = new BarcodeSymbol('l', 76, new byte[] { 2, 2, 1, 1, 1, 4 });
            this.barcodeSymbolsMap['m'] = new BarcodeSymbol('m', 77, new byte[] { 4, 1, 3, 1, 1, 1 });
            this.barcodeSymbolsMap['n'] = new BarcodeSymbol('n', 78, new byte[] { 2, 4, 1, 1, 1, 2 });
            this.barcodeSymbolsMap['o'] = new BarcodeSymbol('o', 79, new byte[] { 1, 3, 4, 1, 1, 1 });
            this.barcodeSymbolsMap['p'] = new BarcodeSymbol('p', 80, new byte[] { 1, 1, 1, 2, 4, 2 });
            this.barcodeSymbolsMap['q'] = new BarcodeSymbol('q', 81, new byte[] { 1, 2, 1, 1, 4, 2 });
            this.barcodeSymbolsMap['r'] = new BarcodeSymbol('r', 82, new byte[] { 1, 2, 1, 2, 4, 1 });
            this.barcodeSymbolsMap['s'] = new BarcodeSymbol('s', 83, new byte[] { 1, 1, 4, 2, 1, 2 });
            this.barcodeSymbolsMap['t'] = new BarcodeSymbol('t', 84, new byte[] { 1, 2, 4, 1, 1, 2 });
            this.barcodeSymbolsMap['u'] = new BarcodeSymbol('u', 85, new byte[] { 1, 2, 4, 2, 1, 1 });
            this.barcodeSymbolsMap['v'] = new BarcodeSymbol('v', 86, new byte[] { 4, 1, 1, 2, 1, 2 });
            this.barcodeSymbolsMap['w'] = new BarcodeSymbol('w', 87, new byte[] { 4, 2, 1, 1, 1, 2 });
            this.barcodeSymbolsMap['x'] = new BarcodeSymbol('x', 88, new byte[] { 4, 2, 1, 2, 1, 1 });
            this.barcodeSymbolsMap['y'] = new BarcodeSymbol('y', 89, new byte[] { 2, 1, 2, 1, 4, 1 });
            this.barcodeSymbolsMap['z'] = new BarcodeSymbol('z', 90, new byte[] { 2, 1, 4, 1, 2, 1 });
            this.barcodeSymbolsMap['{'] = new BarcodeSymbol('{', 91, new byte[] { 4, 1, 2, 1, 2, 1 });
            this.barcodeSymbolsMap['|'] = new BarcodeSymbol('|', 92, new byte[] { 1, 1, 1, 1, 4, 3 });
            this.barcodeSymbolsMap['}'] = new BarcodeSymbol('}', 93, new byte[] { 1, 1, 1, 3, 4, 1 });
            this.barcodeSymbolsMap['~'] = new BarcodeSymbol('~', 94, new byte[] { 1, 3, 1, 1, 4, 1 });
            // DEL (127) continues the sequence with 127 - 32 = 95. This is the last value that
            // follows from the character code.
            this.barcodeSymbolsMap[(char)127] = new BarcodeSymbol((char)127, 95, new byte[] { 1, 1, 4, 1, 1, 3 });
            // From here on, keys are not tied to their values. The keys 240, 241, 242, 243 and 244
            // map to 102, 97, 96, 100 and 98 in that order. No value can be derived from its key,
            // so each row must be kept exactly as written.
            this.barcodeSymbolsMap[(char)240] = new BarcodeSymbol((char)240, 102, new byte[] { 4, 1, 1, 1, 3, 1 });
            this.barcodeSymbolsMap[(char)241] = new BarcodeSymbol((char)241, 97, new byte[] { 4, 1, 1, 1, 1, 3 });
            this.barcodeSymbolsMap[(char)242] = new BarcodeSymbol((char)242, 96, new byte[] { 1, 1, 4, 3, 1, 1 });
            this.barcodeSymbolsMap[(char)243] = new BarcodeSymbol((char)243, 100, new byte[] { 1, 1, 4, 1, 3, 1 });
            // Key 244 is the dataAvailable constant with value 98. It is the only one of the three
            // internal constants that also appears in allowedSymbols.
            this.barcodeSymbolsMap[(char)244] = new BarcodeSymbol((char)244, 98, new byte[] { 4, 1, 1, 3, 1, 1 });
            // Keys 252 and 250 are the cancelLength and messageLength constants, with values 99
            // and 101. Neither is listed in allowedSymbols, so their entries exist in the map
            // only.
            this.barcodeSymbolsMap[(char)252] = new BarcodeSymbol((char)252, 99, new byte[] { 1, 1, 3, 1, 4, 1 });
            this.barcodeSymbolsMap[(char)250] = new BarcodeSymbol((char)250, 101, new byte[] { 3, 1, 1, 1, 4, 1 });
            // This is the map entry for the start symbol chosen above: key 253, value 104, with a
            // six-width pattern 2+1+1+2+1+4 = 11 like the rest.
            this.barcodeSymbolsMap[(char)253] = new BarcodeSymbol((char)253, 104, new byte[] { 2, 1, 1, 2, 1, 4 });
            // Key 255 differs from every other entry. Its value is -1, and its pattern has seven
            // widths summing to 13 (2+3+3+1+1+1+2) instead of six summing to 11. It is neither in
            // allowedSymbols nor the start symbol.
            this.barcodeSymbolsMap[(char)255] = new BarcodeSymbol((char)255, -1, new byte[] { 2, 3, 3, 1, 1, 1, 2 });
        }

        /// <summary>
        /// Returns data to encode.
        /// </summary>
        /// <param name="originalData">Data to encode.</param>
        /// <returns>Data as string.</returns>
        protected override string GetDataToEncode(string originalData)
        {
            // No translation or filtering happens here, and the text reaches the base encoder
            // exactly as given. Characters such as 240 to 244 must already be in the caller's
            // string, and anything outside allowedSymbols is not removed or replaced at this step.
            // A null or empty input comes back unchanged.
            return originalData;
        }
    }
}
