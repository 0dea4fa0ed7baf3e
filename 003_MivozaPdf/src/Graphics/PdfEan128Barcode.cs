using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents EAN128 barcode.
	/// </summary>
	public class PdfEan128Barcode : PdfCode128Barcode
	{
		/// <summary>
		/// This value is placed both in the encoded symbols and in the caption. It is read at
		/// encoding time, so setting it after construction still takes effect.
		/// </summary>
		private string applicationIdentifier;

		/// <summary>
		/// Initializes a new instance of PdfEan128Barcode class.
		/// </summary>
		public PdfEan128Barcode()
		{
			// This type is always encoded as a single, unmixed barcode. The same setting is
			// applied in both constructors.
			this.isMixedBarcode = false;
		}

		/// <summary>
		/// Initializes a new instance of PdfEan128Barcode class with specified data.
		/// </summary>
		/// <param name="data"></param>
		public PdfEan128Barcode(string data) : base(data)
		{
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
				this.applicationIdentifier = value;
			}
		}

		/// <summary>
		/// Initializes this instance of PdfEan128Barcode class.
		/// </summary>
		protected override void Initialize()
		{
			// The base tables are built first so that the assignments below replace or add entries
			// by key rather than being overwritten afterwards.
			base.Initialize();

			// The start symbol must have its own entry in encodingCollection, which is 'ý' with
			// value 104 further down. Changing one without the other leaves the start character
			// without a pattern.
			this.startSymbol = 'ý';

			// (char)127 is added through new string because the character is awkward to write
			// inside the literal. Any character placed here also needs an entry in
			// encodingCollection.
			this.allowedSymbols = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~" + new string((char)127, 1) + "ðñòóô";

			this.encodingCollection[' '] = new PageList(' ', 0, new byte[] { 2, 1, 2, 2, 2, 2 });
			this.encodingCollection['!'] = new PageList('!', 1, new byte[] { 2, 2, 2, 1, 2, 2 });
			this.encodingCollection['"'] = new PageList('"', 2, new byte[] { 2, 2, 2, 2, 2, 1 });
			this.encodingCollection['#'] = new PageList('#', 3, new byte[] { 1, 2, 1, 2, 2, 3 });
			this.encodingCollection['$'] = new PageList('$', 4, new byte[] { 1, 2, 1, 3, 2, 2 });
			this.encodingCollection['%'] = new PageList('%', 5, new byte[] { 1, 3, 1, 2, 2, 2 });
			this.encodingCollection['&'] = new PageList('&', 6, new byte[] { 1, 2, 2, 2, 1, 3 });
			this.encodingCollection['\''] = new PageList('\'', 7, new byte[] { 1, 2, 2, 3, 1, 2 });
			this.encodingCollection['('] = new PageList('(', 8, new byte[] { 1, 3, 2, 2, 1, 2 });
			this.encodingCollection[')'] = new PageList(')', 9, new byte[] { 2, 2, 1, 2, 1, 3 });
			this.encodingCollection['*'] = new PageList('*', 10, new byte[] { 2, 2, 1, 3, 1, 2 });
			this.encodingCollection['+'] = new PageList('+', 11, new byte[] { 2, 3, 1, 2, 1, 2 });
			this.encodingCollection[','] = new PageList(',', 12, new byte[] { 1, 1, 2, 2, 3, 2 });
			this.encodingCollection['-'] = new PageList('-', 13, new byte[] { 1, 2, 2, 1, 3, 2 });
			this.encodingCollection['.'] = new PageList('.', 14, new byte[] { 1, 2, 2, 2, 3, 1 });
			this.encodingCollection['/'] = new PageList('/', 15, new byte[] { 1, 1, 3, 2, 2, 2 });
			this.encodingCollection['0'] = new PageList('0', 16, new byte[] { 1, 2, 3, 1, 2, 2 });
			this.encodingCollection['1'] = new PageList('1', 17, new byte[] { 1, 2, 3, 2, 2, 1 });
			this.encodingCollection['2'] = new PageList('2', 18, new byte[] { 2, 2, 3, 2, 1, 1 });
			this.encodingCollection['3'] = new PageList('3', 19, new byte[] { 2, 2, 1, 1, 3, 2 });
			this.encodingCollection['4'] = new PageList('4', 20, new byte[] { 2, 2, 1, 2, 3, 1 });
			this.encodingCollection['5'] = new PageList('5', 21, new byte[] { 2, 1, 3, 2, 1, 2 });
			this.encodingCollection['6'] = new PageList('6', 22, new byte[] { 2, 2, 3, 1, 1, 2 });
			this.encodingCollection['7'] = new PageList('7', 23, new byte[] { 3, 1, 2, 1, 3, 1 });
			this.encodingCollection['8'] = new PageList('8', 24, new byte[] { 3, 1, 1, 2, 2, 2 });
			this.encodingCollection['9'] = new PageList('9', 25, new byte[] { 3, 2, 1, 1, 2, 2 });
			this.encodingCollection[':'] = new PageList(':', 26, new byte[] { 3, 2, 1, 2, 2, 1 });
			this.encodingCollection[';'] = new PageList(';', 27, new byte[] { 3, 1, 2, 2, 1, 2 });
			this.encodingCollection['<'] = new PageList('<', 28, new byte[] { 3, 2, 2, 1, 1, 2 });
			this.encodingCollection['='] = new PageList('=', 29, new byte[] { 3, 2, 2, 2, 1, 1 });
			this.encodingCollection['>'] = new PageList('>', 30, new byte[] { 2, 1, 2, 1, 2, 3 });
			this.encodingCollection['?'] = new PageList('?', 31, new byte[] { 2, 1, 2, 3, 2, 1 });
			this.encodingCollection['@'] = new PageList('@', 32, new byte[] { 2, 3, 2, 1, 2, 1 });
			this.encodingCollection['A'] = new PageList('A', 33, new byte[] { 1, 1, 1, 3, 2, 3 });
			this.encodingCollection['B'] = new PageList('B', 34, new byte[] { 1, 3, 1, 1, 2, 3 });
			this.encodingCollection['C'] = new PageList('C', 35, new byte[] { 1, 3, 1, 3, 2, 1 });
			this.encodingCollection['D'] = new PageList('D', 36, new byte[] { 1, 1, 2, 3, 1, 3 });
			this.encodingCollection['E'] = new PageList('E', 37, new byte[] { 1, 3, 2, 1, 1, 3 });
			this.encodingCollection['F'] = new PageList('F', 38, new byte[] { 1, 3, 2, 3, 1, 1 });
			this.encodingCollection['G'] = new PageList('G', 39, new byte[] { 2, 1, 1, 3, 1, 3 });
			this.encodingCollection['H'] = new PageList('H', 40, new byte[] { 2, 3, 1, 1, 1, 3 });
			this.encodingCollection['I'] = new PageList('I', 41, new byte[] { 2, 3, 1, 3, 1, 1 });
			this.encodingCollection['J'] = new PageList('J', 42, new byte[] { 1, 1, 2, 1, 3, 3 });
			this.encodingCollection['K'] = new PageList('K', 43, new byte[] { 1, 1, 2, 3, 3, 1 });
			this.encodingCollection['L'] = new PageList('L', 44, new byte[] { 1, 3, 2, 1, 3, 1 });
			this.encodingCollection['M'] = new PageList('M', 45, new byte[] { 1, 1, 3, 1, 2, 3 });
			this.encodingCollection['N'] = new PageList('N', 46, new byte[] { 1, 1, 3, 3, 2, 1 });
			this.encodingCollection['O'] = new PageList('O', 47, new byte[] { 1, 3, 3, 1, 2, 1 });
			this.encodingCollection['P'] = new PageList('P', 48, new byte[] { 3, 1, 3, 1, 2, 1 });
			this.encodingCollection['Q'] = new PageList('Q', 49, new byte[] { 2, 1, 1, 3, 3, 1 });
			this.encodingCollection['R'] = new PageList('R', 50, new byte[] { 2, 3, 1, 1, 3, 1 });
			this.encodingCollection['S'] = new PageList('S', 51, new byte[] { 2, 1, 3, 1, 1, 3 });
			this.encodingCollection['T'] = new PageList('T', 52, new byte[] { 2, 1, 3, 3, 1, 1 });
			this.encodingCollection['U'] = new PageList('U', 53, new byte[] { 2, 1, 3, 1, 3, 1 });
			this.encodingCollection['V'] = new PageList('V', 54, new byte[] { 3, 1, 1, 1, 2, 3 });
			this.encodingCollection['W'] = new PageList('W', 55, new byte[] { 3, 1, 1, 3, 2, 1 });
			this.encodingCollection['X'] = new PageList('X', 56, new byte[] { 3, 3, 1, 1, 2, 1 });
			this.encodingCollection['Y'] = new PageList('Y', 57, new byte[] { 3, 1, 2, 1, 1, 3 });
			this.encodingCollection['Z'] = new PageList('Z', 58, new byte[] { 3, 1, 2, 3, 1, 1 });
			this.encodingCollection['['] = new PageList('[', 59, new byte[] { 3, 3, 2, 1, 1, 1 });
			this.encodingCollection['\\'] = new PageList('\\', 60, new byte[] { 3, 1, 4, 1, 1, 1 });
			this.encodingCollection[']'] = new PageList(']', 61, new byte[] { 2, 2, 1, 4, 1, 1 });
			this.encodingCollection['^'] = new PageList('^', 62, new byte[] { 4, 3, 1, 1, 1, 1 });
			this.encodingCollection['_'] = new PageList('_', 63, new byte[] { 1, 1, 1, 2, 2, 4 });
			this.encodingCollection['`'] = new PageList('`', 64, new byte[] { 1, 1, 1, 4, 2, 2 });
			this.encodingCollection['a'] = new PageList('a', 65, new byte[] { 1, 2, 1, 1, 2, 4 });
			this.encodingCollection['b'] = new PageList('b', 66, new byte[] { 1, 2, 1, 4, 2, 1 });
			this.encodingCollection['c'] = new PageList('c', 67, new byte[] { 1, 4, 1, 1, 2, 2 });
			this.encodingCollection['d'] = new PageList('d', 68, new byte[] { 1, 4, 1, 2, 2, 1 });
			this.encodingCollection['e'] = new PageList('e', 69, new byte[] { 1, 1, 2, 2, 1, 4 });
			this.encodingCollection['f'] = new PageList('f', 70, new byte[] { 1, 1, 2, 4, 1, 2 });
			this.encodingCollection['g'] = new PageList('g', 71, new byte[] { 1, 2, 2, 1, 1, 4 });
			this.encodingCollection['h'] = new PageList('h', 72, new byte[] { 1, 2, 2, 4, 1, 1 });
			this.encodingCollection['i'] = new PageList('i', 73, new byte[] { 1, 4, 2, 1, 1, 2 });
			this.encodingCollection['j'] = new PageList('j', 74, new byte[] { 1, 4, 2, 2, 1, 1 });
			this.encodingCollection['k'] = new PageList('k', 75, new byte[] { 2, 4, 1, 2, 1, 1 });
			this.encodingCollection['l'] = new PageList('l', 76, new byte[] { 2, 2, 1, 1, 1, 4 });
			this.encodingCollection['m'] = new PageList('m', 77, new byte[] { 4, 1, 3, 1, 1, 1 });
			this.encodingCollection['n'] = new PageList('n', 78, new byte[] { 2, 4, 1, 1, 1, 2 });
			this.encodingCollection['o'] = new PageList('o', 79, new byte[] { 1, 3, 4, 1, 1, 1 });
			this.encodingCollection['p'] = new PageList('p', 80, new byte[] { 1, 1, 1, 2, 4, 2 });
			this.encodingCollection['q'] = new PageList('q', 81, new byte[] { 1, 2, 1, 1, 4, 2 });
			this.encodingCollection['r'] = new PageList('r', 82, new byte[] { 1, 2, 1, 2, 4, 1 });
			this.encodingCollection['s'] = new PageList('s', 83, new byte[] { 1, 1, 4, 2, 1, 2 });
			this.encodingCollection['t'] = new PageList('t', 84, new byte[] { 1, 2, 4, 1, 1, 2 });
			this.encodingCollection['u'] = new PageList('u', 85, new byte[] { 1, 2, 4, 2, 1, 1 });
			this.encodingCollection['v'] = new PageList('v', 86, new byte[] { 4, 1, 1, 2, 1, 2 });
			this.encodingCollection['w'] = new PageList('w', 87, new byte[] { 4, 2, 1, 1, 1, 2 });
			this.encodingCollection['x'] = new PageList('x', 88, new byte[] { 4, 2, 1, 2, 1, 1 });
			this.encodingCollection['y'] = new PageList('y', 89, new byte[] { 2, 1, 2, 1, 4, 1 });
			this.encodingCollection['z'] = new PageList('z', 90, new byte[] { 2, 1, 4, 1, 2, 1 });
			this.encodingCollection['{'] = new PageList('{', 91, new byte[] { 4, 1, 2, 1, 2, 1 });
			this.encodingCollection['|'] = new PageList('|', 92, new byte[] { 1, 1, 1, 1, 4, 3 });
			this.encodingCollection['}'] = new PageList('}', 93, new byte[] { 1, 1, 1, 3, 4, 1 });
			this.encodingCollection['~'] = new PageList('~', 94, new byte[] { 1, 3, 1, 1, 4, 1 });
			this.encodingCollection[(char)127] = new PageList((char)127, 95, new byte[] { 1, 1, 4, 1, 1, 3 });

			// These values are given explicitly and do not follow the character order: 'ð' is 102,
			// 'ñ' is 97, 'ò' is 96, and so on. Reordering the lines is harmless, but the value
			// passed with each character must stay with that character.
			this.encodingCollection['ð'] = new PageList('ð', 102, new byte[] { 4, 1, 1, 1, 3, 1 });
			this.encodingCollection['ñ'] = new PageList('ñ', 97, new byte[] { 4, 1, 1, 1, 1, 3 });
			this.encodingCollection['ò'] = new PageList('ò', 96, new byte[] { 1, 1, 4, 3, 1, 1 });
			this.encodingCollection['ó'] = new PageList('ó', 100, new byte[] { 1, 1, 4, 1, 3, 1 });
			this.encodingCollection['ô'] = new PageList('ô', 98, new byte[] { 4, 1, 1, 3, 1, 1 });
			// 'õ' and 'ö' have entries here but are not listed in allowedSymbols.
			this.encodingCollection['õ'] = new PageList('õ', 99, new byte[] { 1, 1, 3, 1, 4, 1 });
			this.encodingCollection['ö'] = new PageList('ö', 101, new byte[] { 3, 1, 1, 1, 4, 1 });

			this.encodingCollection['ý'] = new PageList('ý', 104, new byte[] { 2, 1, 1, 2, 1, 4 });
			this.encodingCollection['ÿ'] = new PageList('ÿ', -1, new byte[] { 2, 3, 3, 1, 1, 1, 2 });
		}

		/// <summary>
		/// Return starting symbol and bar code value.
		/// </summary>
		/// <param name="originalData"></param>
		/// <returns></returns>
		protected override string GetDataToEncode(string originalData)
		{
			// 'ð' always comes before the identifier and the data. It is registered with value 102
			// in Initialize, so it must stay in both allowedSymbols and encodingCollection. A null
			// identifier concatenates as an empty string, giving "ð" followed by the data alone.
			return "ð" + this.applicationIdentifier + originalData;
		}

		/// <summary>
		/// Returns barcode text representation.
		/// </summary>
		/// <returns></returns>
		protected override string GetBarcodeText()
		{
			string checkSumSymbol = "";

			// The check symbol appears in the caption only when showCheckSum is set and
			// GetCheckSumSymbols returns a non-null result. Otherwise the caption ends with the
			// data.
			if (this.showCheckSum)
			{
				var symbols = this.GetCheckSumSymbols();

				if (symbols != null)
				{
					checkSumSymbol = new string(symbols[0], 1);
				}
			}

			// The caption shows the identifier in parentheses but never the 'ð' prefix or the
			// start and stop symbols. With a null identifier the caption begins with "()".
			return "(" + this.applicationIdentifier + ")" + this.data + checkSumSymbol;
		}

		/// <summary>
		/// Returns text to encode.
		/// </summary>
		/// <returns></returns>
		protected override string GetBarcodeSymbols()
		{
			// The start symbol is left out when startSymbol is zero or showStartStopCharacters is
			// false. The stop symbol on the next line follows the same rule.
			string encodedText = (this.startSymbol != (char)0 && this.showStartStopCharacters) ? new string(this.startSymbol, 1) : "";
			string stopSymbolText = (this.stopSymbol != (char)0 && this.showStartStopCharacters) ? new string(this.stopSymbol, 1) : "";

			var symbols = this.GetCheckSumSymbols();
			// Only the first returned check symbol is used, matching the single character shown in
			// the caption.
			string checkSumSymbol = new string(symbols[0], 1);

			// The check symbol is appended to the data before GetDataToEncode runs, so the final
			// order is start symbol, 'ð', application identifier, data, check symbol, stop symbol.
			// Moving the check symbol outside this call would put it ahead of the 'ð' prefix and
			// the identifier.
			string text = encodedText + this.GetDataToEncode(this.data + checkSumSymbol) + stopSymbolText;

			return text;
		}
	}
}
