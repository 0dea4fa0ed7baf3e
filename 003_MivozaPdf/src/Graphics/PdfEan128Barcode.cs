/*
 * Builds an EAN128 barcode on top of PdfCode128Barcode by overriding its setup and string-building
 * hooks. Initialize sets the start symbol and the allowed characters, and fills a map that gives
 * each character a numeric value and a bar pattern. GetDataToEncode puts 'ð' and the application
 * identifier ahead of the data. GetBarcodeSymbols wraps that result with the start symbol, the
 * first checksum character and the stop symbol. GetBarcodeText builds the printed line with the
 * identifier in parentheses. The identifier field is read afresh in each of these methods, so a
 * change to ApplicationIdentifier shows up in the next string they build.
 */
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents EAN128 barcode.
	/// </summary>
	public class PdfEan128Barcode : PdfCode128Barcode
	{
		/// <summary>
		/// Set only through ApplicationIdentifier and never checked. It is placed right after 'ð'
		/// in the encoded string and inside parentheses in the printed text.
		/// </summary>
		private string applicationIdentifier;

		/// <summary>
		/// Initializes a new instance of PdfEan128Barcode class.
		/// </summary>
		public PdfEan128Barcode()
		{
			// Both constructors set isMixedBarcode to false, so an instance made either way starts
			// with the same setting.
			this.isMixedBarcode = false;
		}

		/// <summary>
		/// Initializes a new instance of PdfEan128Barcode class with specified data.
		/// </summary>
		/// <param name="data"></param>
		public PdfEan128Barcode(string data) : base(data)
		{
			// Passes the data to the base constructor. The identifier stays null until
			// ApplicationIdentifier is set; a null identifier encodes as nothing and prints as
			// empty parentheses "()".
			this.isMixedBarcode = false;
		}

		/// <summary>
		/// Gets or sets the application identifier.
		/// </summary>
		public string ApplicationIdentifier
		{
			get
			{
				return this.applicationIdentifier;
			}

			set
			{
				// No check is made on the value. Any characters given here go straight into the
				// encoded string, so characters without a barcodeSymbolsMap entry are not caught
				// at this point.
				this.applicationIdentifier = value;
			}
		}

		/// <summary>
		/// Initializes this instance of PdfEan128Barcode class.
		/// </summary>
		protected override void Initialize()
		{
			// Runs the base setup first, so the start symbol, the allowed characters and the map
			// entries written below are the ones left in place for their keys.
			base.Initialize();

			// The start symbol must have its own entry in barcodeSymbolsMap, which is 'ý' with
			// value 104 further down. Changing one without the other leaves the start character
			// without a pattern.
			this.startSymbol = 'ý';

			// (char)127 is added through new string because the character is awkward to write
			// inside the literal. Any character placed here also needs an entry in
			// barcodeSymbolsMap.
			this.allowedSymbols = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~" + new string((char)127, 1) + "ðñòóô";

			// Values run from 0 for ' ' up to 95 for (char)127, one step per character code, so
			// each value is the code minus 32. For 'A', code 65 gives 33, matching its entry
			// below. Every entry in this run pairs its value with a six-element byte array.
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
			// (char)127 needs the cast here, just as it needs new string in allowedSymbols. Its
			// value 95 closes the run of consecutive values that started at 0 for ' '.
			this.barcodeSymbolsMap[(char)127] = new BarcodeSymbol((char)127, 95, new byte[] { 1, 1, 4, 1, 1, 3 });

			// The characters after (char)127 take values 96 to 102, not in character order. 'ð'
			// gets 102, and GetDataToEncode depends on that entry for its prefix; 'ñ' gets 97 and
			// 'ò' gets 96.
			this.barcodeSymbolsMap['ð'] = new BarcodeSymbol('ð', 102, new byte[] { 4, 1, 1, 1, 3, 1 });
			this.barcodeSymbolsMap['ñ'] = new BarcodeSymbol('ñ', 97, new byte[] { 4, 1, 1, 1, 1, 3 });
			this.barcodeSymbolsMap['ò'] = new BarcodeSymbol('ò', 96, new byte[] { 1, 1, 4, 3, 1, 1 });
			this.barcodeSymbolsMap['ó'] = new BarcodeSymbol('ó', 100, new byte[] { 1, 1, 4, 1, 3, 1 });
			this.barcodeSymbolsMap['ô'] = new BarcodeSymbol('ô', 98, new byte[] { 4, 1, 1, 3, 1, 1 });
			this.barcodeSymbolsMap['õ'] = new BarcodeSymbol('õ', 99, new byte[] { 1, 1, 3, 1, 4, 1 });
			this.barcodeSymbolsMap['ö'] = new BarcodeSymbol('ö', 101, new byte[] { 3, 1, 1, 1, 4, 1 });

			// Entry for the start symbol set in startSymbol above. Its value 104 is higher than
			// every value given to the data characters in this table.
			this.barcodeSymbolsMap['ý'] = new BarcodeSymbol('ý', 104, new byte[] { 2, 1, 1, 2, 1, 4 });
			// 'ÿ' is the only entry with value -1 and the only one with a seven-element byte array
			// instead of six.
			this.barcodeSymbolsMap['ÿ'] = new BarcodeSymbol('ÿ', -1, new byte[] { 2, 3, 3, 1, 1, 1, 2 });
		}

		/// <summary>
		/// Return starting symbol and bar code value.
		/// </summary>
		/// <param name="originalData"></param>
		/// <returns></returns>
		protected override string GetDataToEncode(string originalData)
		{
			// 'ð' always comes before the identifier and the data. It is registered with value 102
			// in Initialize, so it must stay in both allowedSymbols and barcodeSymbolsMap. A null
			// identifier concatenates as an empty string, giving "ð" followed by the data alone.
			return "ð" + this.applicationIdentifier + originalData;
		}

		/// <summary>
		/// Returns barcode text representation.
		/// </summary>
		/// <returns></returns>
		protected override string GetBarcodeText()
		{
			// Stays empty unless showCheckSum is set and the checksum lookup returns a non-null
			// result.
			string checkSumSymbol = "";

			if (this.showCheckSum)
			{
				var symbols = this.GetCheckSumSymbols();

				if (symbols != null)
				{
					// Only the first character of the checksum result is printed.
					checkSumSymbol = new string(symbols[0], 1);
				}
			}

			// With identifier "01", data "123" and checksum character 'X', this yields "(01)123X".
			// The 'ð' prefix from GetDataToEncode never appears in the printed text, and the
			// parentheses are written even when the identifier is null.
			return "(" + this.applicationIdentifier + ")" + this.data + checkSumSymbol;
		}

		/// <summary>
		/// Returns text to encode.
		/// </summary>
		/// <returns></returns>
		protected override string GetBarcodeSymbols()
		{
			// The start and stop symbols are included only when showStartStopCharacters is set and
			// the symbol is not (char)0. Otherwise each becomes an empty string and drops out of
			// the result.
			string encodedText = (this.startSymbol != (char)0 && this.showStartStopCharacters) ? new string(this.startSymbol, 1) : "";
			string stopSymbolText = (this.stopSymbol != (char)0 && this.showStartStopCharacters) ? new string(this.stopSymbol, 1) : "";

			// The checksum is fetched here regardless of showCheckSum, so the encoded symbols
			// carry it even when GetBarcodeText leaves it out of the printed line.
			var symbols = this.GetCheckSumSymbols();
			// As in GetBarcodeText, only the first character of the checksum result is used.
			string checkSumSymbol = new string(symbols[0], 1);

			// The checksum is appended to the data before GetDataToEncode adds its prefix, giving
			// the order start, 'ð', identifier, data, checksum, stop. With start 'ý', identifier
			// "01", data "123", checksum c and stop s, the result is "ýð01123cs".
			string text = encodedText + this.GetDataToEncode(this.data + checkSumSymbol) + stopSymbolText;

			return text;
		}
	}
}
