/*
 * Converts any text of characters 0 to 127 into the smaller Code 39 character set by replacing
 * each character with one or two Code 39 characters, the scheme known as Code 39 extended or full
 * ASCII. Initialize widens the accepted symbols to the whole 7-bit range and fills a lookup table
 * from each character to its replacement sequence. GetDataToEncode then walks the input through
 * that table and returns the expanded string for the base barcode logic to draw. Initialize must
 * have run before GetDataToEncode, because the table only exists after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Draws and measures bars through the base class; only the symbol set and the text-to-symbol
    /// expansion change here.
    /// </summary>
    public class PdfCode39ExtendedBarcode : PdfCode39Barcode
    {
        /// <summary>
        /// Lookup from each of the 128 characters 0 to 127 to the one or two Code 39 characters
        /// that stand for it; null until Initialize runs.
        /// </summary>
        private Dictionary<Char, Char[]> namesEnabled;
        /// <summary>
        /// Leaves the data unset, so it must be supplied later through the base class.
        /// </summary>
        public PdfCode39ExtendedBarcode()
        {

        }
        /// <summary>
        /// Passes the text straight to the base class, which holds it until encoding.
        /// </summary>
        public PdfCode39ExtendedBarcode(String data)
            : base(data)
        {

        }

        /// <summary>
        /// Builds the accepted symbol set and the expansion table that GetDataToEncode depends on.
        /// </summary>
        protected override void Initialize()
        {
            // Runs first so that the assignments below come after the base setup and take
            // precedence over it.
            base.Initialize();
            // Accepts every code from 0 to 127: control characters 0 to 31, then space through
            // tilde, then 127; characters above 127 are not listed.
            allowedSymbols = "\0\u0001\u0002\u0003\u0004\u0005\u0006\u0007\b\t\n\u000B\f\r\u000E\u000F" +
            "\u0010\u0011\u0012\u0013\u0014\u0015\u0016\u0017\u0018\u0019\u001A\u001B\u001C\u001D\u001E\u001F" +
            " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~\u007F";

            #region mapping
            // Each key gets a fresh array, so a one-character entry has length 1 and a shifted
            // entry has length 2.
            namesEnabled = new Dictionary<Char, Char[]>();
            // Control characters take a shift prefix plus a letter; for example, 1 becomes "$A"
            // and 26 becomes "$Z", while 0 uses "%U".
            namesEnabled[(Char)0] = new Char[] { '%', 'U' };
            namesEnabled[(Char)1] = new Char[] { '$', 'A' };
            namesEnabled[(Char)2] = new Char[] { '$', 'B' };
            namesEnabled[(Char)3] = new Char[] { '$', 'C' };
            namesEnabled[(Char)4] = new Char[] { '$', 'D' };
            namesEnabled[(Char)5] = new Char[] { '$', 'E' };
            namesEnabled[(Char)6] = new Char[] { '$', 'F' };
            namesEnabled[(Char)7] = new Char[] { '$', 'G' };
            namesEnabled[(Char)8] = new Char[] { '$', 'H' };
            namesEnabled[(Char)9] = new Char[] { '$', 'I' };
            namesEnabled[(Char)10] = new Char[] { '$', 'J' };
            namesEnabled[(Char)11] = new Char[] { '$', 'K' };
            namesEnabled[(Char)12] = new Char[] { '$', 'L' };
            namesEnabled[(Char)13] = new Char[] { '$', 'M' };
            namesEnabled[(Char)14] = new Char[] { '$', 'N' };
            namesEnabled[(Char)15] = new Char[] { '$', 'O' };
            namesEnabled[(Char)16] = new Char[] { '$', 'P' };
            namesEnabled[(Char)17] = new Char[] { '$', 'Q' };
            namesEnabled[(Char)18] = new Char[] { '$', 'R' };
            namesEnabled[(Char)19] = new Char[] { '$', 'S' };
            namesEnabled[(Char)20] = new Char[] { '$', 'T' };
            namesEnabled[(Char)21] = new Char[] { '$', 'U' };
            namesEnabled[(Char)22] = new Char[] { '$', 'V' };
            namesEnabled[(Char)23] = new Char[] { '$', 'W' };
            namesEnabled[(Char)24] = new Char[] { '$', 'X' };
            namesEnabled[(Char)25] = new Char[] { '$', 'Y' };
            namesEnabled[(Char)26] = new Char[] { '$', 'Z' };
            namesEnabled[(Char)27] = new Char[] { '%', 'A' };
            namesEnabled[(Char)28] = new Char[] { '%', 'B' };
            namesEnabled[(Char)29] = new Char[] { '%', 'C' };
            namesEnabled[(Char)30] = new Char[] { '%', 'D' };
            namesEnabled[(Char)31] = new Char[] { '%', 'E' };
            // Space is itself a Code 39 character, so it is kept as one character.
            namesEnabled[(Char)32] = new Char[] { ' ' };
            // Punctuation from 33 to 47 uses the "/" prefix; for example, '$' (36) becomes "/D",
            // so a literal dollar sign is not confused with the shift character.
            namesEnabled[(Char)33] = new Char[] { '/', 'A' };
            namesEnabled[(Char)34] = new Char[] { '/', 'B' };
            namesEnabled[(Char)35] = new Char[] { '/', 'C' };
            namesEnabled[(Char)36] = new Char[] { '/', 'D' };
            namesEnabled[(Char)37] = new Char[] { '/', 'E' };
            namesEnabled[(Char)38] = new Char[] { '/', 'F' };
            namesEnabled[(Char)39] = new Char[] { '/', 'G' };
            namesEnabled[(Char)40] = new Char[] { '/', 'H' };
            namesEnabled[(Char)41] = new Char[] { '/', 'I' };
            namesEnabled[(Char)42] = new Char[] { '/', 'J' };
            namesEnabled[(Char)43] = new Char[] { '/', 'K' };
            namesEnabled[(Char)44] = new Char[] { '/', 'L' };
            namesEnabled[(Char)45] = new Char[] { '/', 'M' };
            namesEnabled[(Char)46] = new Char[] { '/', 'N' };
            namesEnabled[(Char)47] = new Char[] { '/', 'O' };
            // Digits are native Code 39 characters and pass through unchanged.
            namesEnabled[(Char)48] = new Char[] { '0' };
            namesEnabled[(Char)49] = new Char[] { '1' };
            namesEnabled[(Char)50] = new Char[] { '2' };
            namesEnabled[(Char)51] = new Char[] { '3' };
            namesEnabled[(Char)52] = new Char[] { '4' };
            namesEnabled[(Char)53] = new Char[] { '5' };
            namesEnabled[(Char)54] = new Char[] { '6' };
            namesEnabled[(Char)55] = new Char[] { '7' };
            namesEnabled[(Char)56] = new Char[] { '8' };
            namesEnabled[(Char)57] = new Char[] { '9' };

            // ':' (58) continues the "/" series as "/Z", and the rest of 59 to 64 uses the "%"
            // prefix, with '@' (64) as "%V".
            namesEnabled[(Char)58] = new Char[] { '/', 'Z' };
            namesEnabled[(Char)59] = new Char[] { '%', 'F' };
            namesEnabled[(Char)60] = new Char[] { '%', 'G' };
            namesEnabled[(Char)61] = new Char[] { '%', 'H' };
            namesEnabled[(Char)62] = new Char[] { '%', 'I' };
            namesEnabled[(Char)63] = new Char[] { '%', 'J' };
            namesEnabled[(Char)64] = new Char[] { '%', 'V' };

            // Uppercase letters are native and map to themselves, so uppercase and digit text
            // keeps its length.
            namesEnabled[(Char)65] = new Char[] { 'A' };
            namesEnabled[(Char)66] = new Char[] { 'B' };
            namesEnabled[(Char)67] = new Char[] { 'C' };
            namesEnabled[(Char)68] = new Char[] { 'D' };
            namesEnabled[(Char)69] = new Char[] { 'E' };
            namesEnabled[(Char)70] = new Char[] { 'F' };
            namesEnabled[(Char)71] = new Char[] { 'G' };
            namesEnabled[(Char)72] = new Char[] { 'H' };
            namesEnabled[(Char)73] = new Char[] { 'I' };
            namesEnabled[(Char)74] = new Char[] { 'J' };
            namesEnabled[(Char)75] = new Char[] { 'K' };
            namesEnabled[(Char)76] = new Char[] { 'L' };
            namesEnabled[(Char)77] = new Char[] { 'M' };
            namesEnabled[(Char)78] = new Char[] { 'N' };
            namesEnabled[(Char)79] = new Char[] { 'O' };
            namesEnabled[(Char)80] = new Char[] { 'P' };
            namesEnabled[(Char)81] = new Char[] { 'Q' };
            namesEnabled[(Char)82] = new Char[] { 'R' };
            namesEnabled[(Char)83] = new Char[] { 'S' };
            namesEnabled[(Char)84] = new Char[] { 'T' };
            namesEnabled[(Char)85] = new Char[] { 'U' };
            namesEnabled[(Char)86] = new Char[] { 'V' };
            namesEnabled[(Char)87] = new Char[] { 'W' };
            namesEnabled[(Char)88] = new Char[] { 'X' };
            namesEnabled[(Char)89] = new Char[] { 'Y' };
            namesEnabled[(Char)90] = new Char[] { 'Z' };

            // '[' through '_' (91 to 95) map to "%K" through "%O", and '`' (96) maps to "%W".
            namesEnabled[(Char)91] = new Char[] { '%', 'K' };
            namesEnabled[(Char)92] = new Char[] { '%', 'L' };
            namesEnabled[(Char)93] = new Char[] { '%', 'M' };
            namesEnabled[(Char)94] = new Char[] { '%', 'N' };
            namesEnabled[(Char)95] = new Char[] { '%', 'O' };
            namesEnabled[(Char)96] = new Char[] { '%', 'W' };

            // Lowercase letters become "+" and the matching uppercase letter; for example, 'a'
            // (97) becomes "+A", which doubles their length.
            namesEnabled[(Char)97] = new Char[] { '+', 'A' };
            namesEnabled[(Char)98] = new Char[] { '+', 'B' };
            namesEnabled[(Char)99] = new Char[] { '+', 'C' };
            namesEnabled[(Char)100] = new Char[] { '+', 'D' };
            namesEnabled[(Char)101] = new Char[] { '+', 'E' };
            namesEnabled[(Char)102] = new Char[] { '+', 'F' };
            namesEnabled[(Char)103] = new Char[] { '+', 'G' };
            namesEnabled[(Char)104] = new Char[] { '+', 'H' };
            namesEnabled[(Char)105] = new Char[] { '+', 'I' };
            namesEnabled[(Char)106] = new Char[] { '+', 'J' };
            namesEnabled[(Char)107] = new Char[] { '+', 'K' };
            namesEnabled[(Char)108] = new Char[] { '+', 'L' };
            namesEnabled[(Char)109] = new Char[] { '+', 'M' };
            namesEnabled[(Char)110] = new Char[] { '+', 'N' };
            namesEnabled[(Char)111] = new Char[] { '+', 'O' };
            namesEnabled[(Char)112] = new Char[] { '+', 'P' };
            namesEnabled[(Char)113] = new Char[] { '+', 'Q' };
            namesEnabled[(Char)114] = new Char[] { '+', 'R' };
            namesEnabled[(Char)115] = new Char[] { '+', 'S' };
            namesEnabled[(Char)116] = new Char[] { '+', 'T' };
            namesEnabled[(Char)117] = new Char[] { '+', 'U' };
            namesEnabled[(Char)118] = new Char[] { '+', 'V' };
            namesEnabled[(Char)119] = new Char[] { '+', 'W' };
            namesEnabled[(Char)120] = new Char[] { '+', 'X' };
            namesEnabled[(Char)121] = new Char[] { '+', 'Y' };
            namesEnabled[(Char)122] = new Char[] { '+', 'Z' };

            // The last five codes, '{' (123) through 127, close the "%" series as "%P" through
            // "%T".
            namesEnabled[(Char)123] = new Char[] { '%', 'P' };
            namesEnabled[(Char)124] = new Char[] { '%', 'Q' };
            namesEnabled[(Char)125] = new Char[] { '%', 'R' };
            namesEnabled[(Char)126] = new Char[] { '%', 'S' };
            namesEnabled[(Char)127] = new Char[] { '%', 'T' };
            #endregion
        }

        /// <summary>
        /// Returns the expanded text whose length lies between the input length and twice it. For
        /// example, "a1" turns into "+A" and "1", giving "+A1". An empty input gives an empty
        /// string.
        /// </summary>
        protected override string GetDataToEncode(string originalData)
        {
            var builder = new StringBuilder();

            for (int i = 0; i < originalData.Length; i++)
            {
                // The dictionary indexer throws KeyNotFoundException for any character outside 0
                // to 127, so such input stops encoding here instead of being skipped.
                var ch = namesEnabled[originalData[i]];
                if (ch != null)
                {
                    // Copies the one or two replacement characters in order, so that a prefix
                    // always comes before its letter.
                    for (int j = 0; j < ch.Length; j++)
                    {
                        builder.Append(ch[j]);
                    }
                }
            }
            // The result contains only characters from the base Code 39 set, ready for the base
            // class to turn into bars.
            return builder.ToString();
        }
    }
}
