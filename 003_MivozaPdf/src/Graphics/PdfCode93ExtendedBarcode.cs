/*
 * Lets the Code 93 barcode carry any character with code 0 to 127 by rewriting each one into one
 * or two characters before the base class encodes them. Initialize runs the base setup, widens
 * allowedSymbols to all 128 codes and builds the extendedSymbols table. GetDataToEncode then walks
 * the input and appends each character's table entry. The table is the only state the two methods
 * share, so Initialize must have run before GetDataToEncode is called, or the lookup meets a null
 * field.
 */
using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents Code 93 Extended barcode.
	/// </summary>
	public class PdfCode93ExtendedBarcode : PdfCode93Barcode
	{
		/// <summary>
		/// Maps each character code 0 to 127 to the sequence written in its place. An entry holds
		/// one character when the input passes through as is, and two when a prefix character plus
		/// a letter stand for it.
		/// </summary>
		Dictionary<char, char[]> extendedSymbols;
		
		/// <summary>
		/// Initializes new instance of <see cref="Mivoza.Pdf.Graphics.PdfCode93ExtendedBarcode"/> class.
		/// </summary>
		public PdfCode93ExtendedBarcode()
		{
			
		}

		/// <summary>
		/// Initializes new instance of <see cref="Mivoza.Pdf.Graphics.PdfCode93ExtendedBarcode"/> class with specified data.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfCode93ExtendedBarcode(string data) : base(data)
		{
			
		}

		/// <summary>
		/// Creates a new dictionary on every call, so calling it again replaces the table rather
		/// than merging into it.
		/// </summary>
		protected override void Initialize()
		{
			// Runs before the assignment below so that whatever allowedSymbols value the base
			// setup leaves is replaced by the full 128-character list.
			base.Initialize();
			// Lists every code from 0 through 127 in order, including control characters and
			// lowercase letters.
			this.allowedSymbols = "\0\x1\x2\x3\x4\x5\x6\a\b\t\n\v\f\r\xe\xf\x10\x11\x12\x13\x14\x15\x16\x17\x18\x19\x1a\x1b\x1c\x1d\x1e\x1f !\"#$%&\'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~\x7f";
			extendedSymbols = new Dictionary<char, char[]>();
			
			// Code 0 uses the 'ü' prefix with 'U', not the 'û' prefix that codes 1 to 26 share.
			extendedSymbols[(char)0] = new char[] { 'ü', 'U' };
			// Codes 1 to 26 pair 'û' with the letter at the same position, so code 1 becomes "ûA"
			// and code 26 becomes "ûZ".
			extendedSymbols[(char)1] = new char[] { 'û', 'A' };
			extendedSymbols[(char)2] = new char[] { 'û', 'B' };
			extendedSymbols[(char)3] = new char[] { 'û', 'C' };
			extendedSymbols[(char)4] = new char[] { 'û', 'D' };
			extendedSymbols[(char)5] = new char[] { 'û', 'E' };
			extendedSymbols[(char)6] = new char[] { 'û', 'F' };
			extendedSymbols[(char)7] = new char[] { 'û', 'G' };
			extendedSymbols[(char)8] = new char[] { 'û', 'H' };
			extendedSymbols[(char)9] = new char[] { 'û', 'I' };
			extendedSymbols[(char)10] = new char[] { 'û', 'J' };
			extendedSymbols[(char)11] = new char[] { 'û', 'K' };
			extendedSymbols[(char)12] = new char[] { 'û', 'L' };
			extendedSymbols[(char)13] = new char[] { 'û', 'M' };
			extendedSymbols[(char)14] = new char[] { 'û', 'N' };
			extendedSymbols[(char)15] = new char[] { 'û', 'O' };
			extendedSymbols[(char)16] = new char[] { 'û', 'P' };
			extendedSymbols[(char)17] = new char[] { 'û', 'Q' };
			extendedSymbols[(char)18] = new char[] { 'û', 'R' };
			extendedSymbols[(char)19] = new char[] { 'û', 'S' };
			extendedSymbols[(char)20] = new char[] { 'û', 'T' };
			extendedSymbols[(char)21] = new char[] { 'û', 'U' };
			extendedSymbols[(char)22] = new char[] { 'û', 'V' };
			extendedSymbols[(char)23] = new char[] { 'û', 'W' };
			extendedSymbols[(char)24] = new char[] { 'û', 'X' };
			extendedSymbols[(char)25] = new char[] { 'û', 'Y' };
			extendedSymbols[(char)26] = new char[] { 'û', 'Z' };
			// Codes 27 to 31 switch to 'ü' with the letters 'A' to 'E'.
			extendedSymbols[(char)27] = new char[] { 'ü', 'A' };
			extendedSymbols[(char)28] = new char[] { 'ü', 'B' };
			extendedSymbols[(char)29] = new char[] { 'ü', 'C' };
			extendedSymbols[(char)30] = new char[] { 'ü', 'D' };
			extendedSymbols[(char)31] = new char[] { 'ü', 'E' };
			// Space is written as itself with no prefix.
			extendedSymbols[(char)32] = new char[] { ' ' };
			// Codes 33 to 47 pair 'ý' with 'A' to 'O' in order, so '!' (33) becomes "ýA" and '/'
			// (47) becomes "ýO".
			extendedSymbols[(char)33] = new char[] { 'ý', 'A' };
			extendedSymbols[(char)34] = new char[] { 'ý', 'B' };
			extendedSymbols[(char)35] = new char[] { 'ý', 'C' };
			extendedSymbols[(char)36] = new char[] { 'ý', 'D' };
			extendedSymbols[(char)37] = new char[] { 'ý', 'E' };
			extendedSymbols[(char)38] = new char[] { 'ý', 'F' };
			extendedSymbols[(char)39] = new char[] { 'ý', 'G' };
			extendedSymbols[(char)40] = new char[] { 'ý', 'H' };
			extendedSymbols[(char)41] = new char[] { 'ý', 'I' };
			extendedSymbols[(char)42] = new char[] { 'ý', 'J' };
			extendedSymbols[(char)43] = new char[] { 'ý', 'K' };
			extendedSymbols[(char)44] = new char[] { 'ý', 'L' };
			extendedSymbols[(char)45] = new char[] { 'ý', 'M' };
			extendedSymbols[(char)46] = new char[] { 'ý', 'N' };
			extendedSymbols[(char)47] = new char[] { 'ý', 'O' };
			// Digits pass through unchanged.
			extendedSymbols[(char)48] = new char[] { '0' };
			extendedSymbols[(char)49] = new char[] { '1' };
			extendedSymbols[(char)50] = new char[] { '2' };
			extendedSymbols[(char)51] = new char[] { '3' };
			extendedSymbols[(char)52] = new char[] { '4' };
			extendedSymbols[(char)53] = new char[] { '5' };
			extendedSymbols[(char)54] = new char[] { '6' };
			extendedSymbols[(char)55] = new char[] { '7' };
			extendedSymbols[(char)56] = new char[] { '8' };
			extendedSymbols[(char)57] = new char[] { '9' };
			// ':' (58) uses 'ý' with 'Z' rather than continuing the letter run of codes 33 to 47.
			extendedSymbols[(char)58] = new char[] { 'ý', 'Z' };
			// Codes 59 to 63 use 'ü' with 'F' to 'J', and '@' (64) uses 'ü' with 'V'.
			extendedSymbols[(char)59] = new char[] { 'ü', 'F' };
			extendedSymbols[(char)60] = new char[] { 'ü', 'G' };
			extendedSymbols[(char)61] = new char[] { 'ü', 'H' };
			extendedSymbols[(char)62] = new char[] { 'ü', 'I' };
			extendedSymbols[(char)63] = new char[] { 'ü', 'J' };
			extendedSymbols[(char)64] = new char[] { 'ü', 'V' };
			// Uppercase letters pass through unchanged.
			extendedSymbols[(char)65] = new char[] { 'A' };
			extendedSymbols[(char)66] = new char[] { 'B' };
			extendedSymbols[(char)67] = new char[] { 'C' };
			extendedSymbols[(char)68] = new char[] { 'D' };
			extendedSymbols[(char)69] = new char[] { 'E' };
			extendedSymbols[(char)70] = new char[] { 'F' };
			extendedSymbols[(char)71] = new char[] { 'G' };
			extendedSymbols[(char)72] = new char[] { 'H' };
			extendedSymbols[(char)73] = new char[] { 'I' };
			extendedSymbols[(char)74] = new char[] { 'J' };
			extendedSymbols[(char)75] = new char[] { 'K' };
			extendedSymbols[(char)76] = new char[] { 'L' };
			extendedSymbols[(char)77] = new char[] { 'M' };
			extendedSymbols[(char)78] = new char[] { 'N' };
			extendedSymbols[(char)79] = new char[] { 'O' };
			extendedSymbols[(char)80] = new char[] { 'P' };
			extendedSymbols[(char)81] = new char[] { 'Q' };
			extendedSymbols[(char)82] = new char[] { 'R' };
			extendedSymbols[(char)83] = new char[] { 'S' };
			extendedSymbols[(char)84] = new char[] { 'T' };
			extendedSymbols[(char)85] = new char[] { 'U' };
			extendedSymbols[(char)86] = new char[] { 'V' };
			extendedSymbols[(char)87] = new char[] { 'W' };
			extendedSymbols[(char)88] = new char[] { 'X' };
			extendedSymbols[(char)89] = new char[] { 'Y' };
			extendedSymbols[(char)90] = new char[] { 'Z' };
			// Codes 91 to 95 use 'ü' with 'K' to 'O', and code 96 uses 'ü' with 'W'.
			extendedSymbols[(char)91] = new char[] { 'ü', 'K' };
			extendedSymbols[(char)92] = new char[] { 'ü', 'L' };
			extendedSymbols[(char)93] = new char[] { 'ü', 'M' };
			extendedSymbols[(char)94] = new char[] { 'ü', 'N' };
			extendedSymbols[(char)95] = new char[] { 'ü', 'O' };
			extendedSymbols[(char)96] = new char[] { 'ü', 'W' };
			// Lowercase letters become 'þ' plus the matching uppercase letter, so 'a' (97) becomes
			// "þA" and 'z' (122) becomes "þZ".
			extendedSymbols[(char)97] = new char[] { 'þ', 'A' };
			extendedSymbols[(char)98] = new char[] { 'þ', 'B' };
			extendedSymbols[(char)99] = new char[] { 'þ', 'C' };
			extendedSymbols[(char)100] = new char[] { 'þ', 'D' };
			extendedSymbols[(char)101] = new char[] { 'þ', 'E' };
			extendedSymbols[(char)102] = new char[] { 'þ', 'F' };
			extendedSymbols[(char)103] = new char[] { 'þ', 'G' };
			extendedSymbols[(char)104] = new char[] { 'þ', 'H' };
			extendedSymbols[(char)105] = new char[] { 'þ', 'I' };
			extendedSymbols[(char)106] = new char[] { 'þ', 'J' };
			extendedSymbols[(char)107] = new char[] { 'þ', 'K' };
			extendedSymbols[(char)108] = new char[] { 'þ', 'L' };
			extendedSymbols[(char)109] = new char[] { 'þ', 'M' };
			extendedSymbols[(char)110] = new char[] { 'þ', 'N' };
			extendedSymbols[(char)111] = new char[] { 'þ', 'O' };
			extendedSymbols[(char)112] = new char[] { 'þ', 'P' };
			extendedSymbols[(char)113] = new char[] { 'þ', 'Q' };
			extendedSymbols[(char)114] = new char[] { 'þ', 'R' };
			extendedSymbols[(char)115] = new char[] { 'þ', 'S' };
			extendedSymbols[(char)116] = new char[] { 'þ', 'T' };
			extendedSymbols[(char)117] = new char[] { 'þ', 'U' };
			extendedSymbols[(char)118] = new char[] { 'þ', 'V' };
			extendedSymbols[(char)119] = new char[] { 'þ', 'W' };
			extendedSymbols[(char)120] = new char[] { 'þ', 'X' };
			extendedSymbols[(char)121] = new char[] { 'þ', 'Y' };
			extendedSymbols[(char)122] = new char[] { 'þ', 'Z' };
			// Codes 123 to 127 close the table with 'ü' plus 'P' to 'T'.
			extendedSymbols[(char)123] = new char[] { 'ü', 'P' };
			extendedSymbols[(char)124] = new char[] { 'ü', 'Q' };
			extendedSymbols[(char)125] = new char[] { 'ü', 'R' };
			extendedSymbols[(char)126] = new char[] { 'ü', 'S' };
			extendedSymbols[(char)127] = new char[] { 'ü', 'T' };
		}

		/// <summary>
		/// Builds the string the base class encodes by expanding each input character through
		/// extendedSymbols, keeping input order. For example, "a1 " yields 'þ', 'A', '1', ' ',
		/// giving "þA1 ": four characters from three. An empty input gives an empty string.
		/// </summary>
		protected override string GetDataToEncode(string originalData)
		{
			StringBuilder encodedText = new StringBuilder();

			// A null originalData throws NullReferenceException here.
			for (int i = 0; i < originalData.Length; i++)
			{
				// The Dictionary indexer throws KeyNotFoundException for any character above 127,
				// since only codes 0 to 127 are keys.
				char[] encoded = extendedSymbols[originalData[i]];

				if (encoded != null)
				{
					// Appends the entry's one or two characters in order, prefix first.
					for (int j = 0; j < encoded.Length; j++)
					{
						encodedText.Append(encoded[j]);
					}
				}
			}

			return encodedText.ToString();
		}
	}
}
