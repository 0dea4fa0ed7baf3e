using System;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Implements Code 2 of 5 Interleaved barcode symbology.
    /// </summary>
    public class PdfCode25InterleavedBarcode : PdfCode25Barcode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCode25InterleavedBarcode"/> class.
        /// </summary>
        public PdfCode25InterleavedBarcode() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCode25InterleavedBarcode"/> class
        /// with specified data that will be encoded in barcode and displayed below barcode.
        /// </summary>
        /// <param name="data">The data that will be encoded in barcode and displayed below barcode.</param>
        public PdfCode25InterleavedBarcode(string data) : base(data) { }

        /// <summary>
        /// Initializes internal data related to Code 2 of 5 Interleaved barcode symbology.
        /// </summary>
        protected override void Initialize()
        {
            // The start and stop symbols are chars outside '\x0000' to '\x0063', so they never
            // collide with a key produced by pairing two digits. They must match the keys of the
            // last two table entries below.
            startSymbol = 'þ';
            stopSymbol = 'ÿ';
            allowedSymbols = "0123456789";
            // No extra space is added between encoded symbols. In this table, each entry already
            // stands for a full pair of digits.
            intercharacterGapSize = 0;
            wideToNarrowRatio = 3.0;

            // Entries '\x0000' through '\x0063' form one lookup keyed by the numeric value of a
            // digit pair, 0 to 99. GetDataToEncode produces exactly these keys by casting the
            // parsed pair to char. The second argument repeats that value, and every pattern holds
            // ten entries. Adding, removing or rekeying an entry breaks the lookup for that pair.
            parentUri['\x0000'] = new PageList(
                '\x0000', 0,
                new byte[] { 1, 1, 1, 1, 2, 2, 2, 2, 1, 1 });

            parentUri['\x0001'] = new PageList(
                '\x0001', 1,
                new byte[] { 1, 2, 1, 1, 2, 1, 2, 1, 1, 2 });

            parentUri['\x0002'] = new PageList(
                '\x0002', 2,
                new byte[] { 1, 1, 1, 2, 2, 1, 2, 1, 1, 2 });

            parentUri['\x0003'] = new PageList(
                '\x0003', 3,
                new byte[] { 1, 2, 1, 2, 2, 1, 2, 1, 1, 1 });

            parentUri['\x0004'] = new PageList(
                '\x0004', 4,
                new byte[] { 1, 1, 1, 1, 2, 2, 2, 1, 1, 2 });

            parentUri['\x0005'] = new PageList(
                '\x0005', 5,
                new byte[] { 1, 2, 1, 1, 2, 2, 2, 1, 1, 1 });

            parentUri['\x0006'] = new PageList(
                '\x0006', 6,
                new byte[] { 1, 1, 1, 2, 2, 2, 2, 1, 1, 1 });

            parentUri['\x0007'] = new PageList(
                '\x0007', 7,
                new byte[] { 1, 1, 1, 1, 2, 1, 2, 2, 1, 2 });

            parentUri['\x0008'] = new PageList(
                '\x0008', 8,
                new byte[] { 1, 2, 1, 1, 2, 1, 2, 2, 1, 1 });

            parentUri['\x0009'] = new PageList(
                '\x0009', 9,
                new byte[] { 1, 1, 1, 2, 2, 1, 2, 2, 1, 1 });

            parentUri['\x000a'] = new PageList(
                '\x000a', 10,
                new byte[] { 2, 1, 1, 1, 1, 2, 1, 2, 2, 1 });

            parentUri['\x000b'] = new PageList(
                '\x000b', 11,
                new byte[] { 2, 2, 1, 1, 1, 1, 1, 1, 2, 2 });

            parentUri['\x000c'] = new PageList(
                '\x000c', 12,
                new byte[] { 2, 1, 1, 2, 1, 1, 1, 1, 2, 2 });

            parentUri['\x000d'] = new PageList(
                '\x000d', 13,
                new byte[] { 2, 2, 1, 2, 1, 1, 1, 1, 2, 1 });

            parentUri['\x000e'] = new PageList(
                '\x000e', 14,
                new byte[] { 2, 1, 1, 1, 1, 2, 1, 1, 2, 2 });

            parentUri['\x000f'] = new PageList(
                '\x000f', 15,
                new byte[] { 2, 2, 1, 1, 1, 2, 1, 1, 2, 1 });

            parentUri['\x0010'] = new PageList(
                '\x0010', 16,
                new byte[] { 2, 1, 1, 2, 1, 2, 1, 1, 2, 1 });

            parentUri['\x0011'] = new PageList(
                '\x0011', 17,
                new byte[] { 2, 1, 1, 1, 1, 1, 1, 2, 2, 2 });

            parentUri['\x0012'] = new PageList(
                '\x0012', 18,
                new byte[] { 2, 2, 1, 1, 1, 1, 1, 2, 2, 1 });

            parentUri['\x0013'] = new PageList(
                '\x0013', 19,
                new byte[] { 2, 1, 1, 2, 1, 1, 1, 2, 2, 1 });

            parentUri['\x0014'] = new PageList(
                '\x0014', 20,
                new byte[] { 1, 1, 2, 1, 1, 2, 1, 2, 2, 1 });

            parentUri['\x0015'] = new PageList(
                '\x0015', 21,
                new byte[] { 1, 2, 2, 1, 1, 1, 1, 1, 2, 2 });

            parentUri['\x0016'] = new PageList(
                '\x0016', 22,
                new byte[] { 1, 1, 2, 2, 1, 1, 1, 1, 2, 2 });

            parentUri['\x0017'] = new PageList(
                '\x0017', 23,
                new byte[] { 1, 2, 2, 2, 1, 1, 1, 1, 2, 1 });

            parentUri['\x0018'] = new PageList(
                '\x0018', 24,
                new byte[] { 1, 1, 2, 1, 1, 2, 1, 1, 2, 2 });

            parentUri['\x0019'] = new PageList(
                '\x0019', 25,
                new byte[] { 1, 2, 2, 1, 1, 2, 1, 1, 2, 1 });

            parentUri['\x001a'] = new PageList(
                '\x001a', 26,
                new byte[] { 1, 1, 2, 2, 1, 2, 1, 1, 2, 1 });

            parentUri['\x001b'] = new PageList(
                '\x001b', 27,
                new byte[] { 1, 1, 2, 1, 1, 1, 1, 2, 2, 2 });

            parentUri['\x001c'] = new PageList(
                '\x001c', 28,
                new byte[] { 1, 2, 2, 1, 1, 1, 1, 2, 2, 1 });

            parentUri['\x001d'] = new PageList(
                '\x001d', 29,
                new byte[] { 1, 1, 2, 2, 1, 1, 1, 2, 2, 1 });

            parentUri['\x001e'] = new PageList(
                '\x001e', 30,
                new byte[] { 2, 1, 2, 1, 1, 2, 1, 2, 1, 1 });

            parentUri['\x001f'] = new PageList(
                '\x001f', 31,
                new byte[] { 2, 2, 2, 1, 1, 1, 1, 1, 1, 2 });

            parentUri['\x0020'] = new PageList(
                '\x0020', 32,
                new byte[] { 2, 1, 2, 2, 1, 1, 1, 1, 1, 2 });

            parentUri['\x0021'] = new PageList(
                '\x0021', 33,
                new byte[] { 2, 2, 2, 2, 1, 1, 1, 1, 1, 1 });

            parentUri['\x0022'] = new PageList(
                '\x0022', 34,
                new byte[] { 2, 1, 2, 1, 1, 2, 1, 1, 1, 2 });

            parentUri['\x0023'] = new PageList(
                '\x0023', 35,
                new byte[] { 2, 2, 2, 1, 1, 2, 1, 1, 1, 1 });

            parentUri['\x0024'] = new PageList(
                '\x0024', 36,
                new byte[] { 2, 1, 2, 2, 1, 2, 1, 1, 1, 1 });

            parentUri['\x0025'] = new PageList(
                '\x0025', 37,
                new byte[] { 2, 1, 2, 1, 1, 1, 1, 2, 1, 2 });

            parentUri['\x0026'] = new PageList(
                '\x0026', 38,
                new byte[] { 2, 2, 2, 1, 1, 1, 1, 2, 1, 1 });

            parentUri['\x0027'] = new PageList(
                '\x0027', 39,
                new byte[] { 2, 1, 2, 2, 1, 1, 1, 2, 1, 1 });

            parentUri['\x0028'] = new PageList(
                '\x0028', 40,
                new byte[] { 1, 1, 1, 1, 2, 2, 1, 2, 2, 1 });

            parentUri['\x0029'] = new PageList(
                '\x0029', 41,
                new byte[] { 1, 2, 1, 1, 2, 1, 1, 1, 2, 2 });

            parentUri['\x002a'] = new PageList(
                '\x002a', 42,
                new byte[] { 1, 1, 1, 2, 2, 1, 1, 1, 2, 2 });

            parentUri['\x002b'] = new PageList(
                '\x002b', 43,
                new byte[] { 1, 2, 1, 2, 2, 1, 1, 1, 2, 1 });

            parentUri['\x002c'] = new PageList(
                '\x002c', 44,
                new byte[] { 1, 1, 1, 1, 2, 2, 1, 1, 2, 2 });

            parentUri['\x002d'] = new PageList(
                '\x002d', 45,
                new byte[] { 1, 2, 1, 1, 2, 2, 1, 1, 2, 1 });

            parentUri['\x002e'] = new PageList(
                '\x002e', 46,
                new byte[] { 1, 1, 1, 2, 2, 2, 1, 1, 2, 1 });

            parentUri['\x002f'] = new PageList(
                '\x002f', 47,
                new byte[] { 1, 1, 1, 1, 2, 1, 1, 2, 2, 2 });

            parentUri['\x0030'] = new PageList(
                '\x0030', 48,
                new byte[] { 1, 2, 1, 1, 2, 1, 1, 2, 2, 1 });

            parentUri['\x0031'] = new PageList(
                '\x0031', 49,
                new byte[] { 1, 1, 1, 2, 2, 1, 1, 2, 2, 1 });

            parentUri['\x0032'] = new PageList(
                '\x0032', 50,
                new byte[] { 2, 1, 1, 1, 2, 2, 1, 2, 1, 1 });

            parentUri['\x0033'] = new PageList(
                '\x0033', 51,
                new byte[] { 2, 2, 1, 1, 2, 1, 1, 1, 1, 2 });

            parentUri['\x0034'] = new PageList(
                '\x0034', 52,
                new byte[] { 2, 1, 1, 2, 2, 1, 1, 1, 1, 2 });

            parentUri['\x0035'] = new PageList(
                '\x0035', 53,
                new byte[] { 2, 2, 1, 2, 2, 1, 1, 1, 1, 1 });

            parentUri['\x0036'] = new PageList(
                '\x0036', 54,
                new byte[] { 2, 1, 1, 1, 2, 2, 1, 1, 1, 2 });

            parentUri['\x0037'] = new PageList(
                '\x0037', 55,
                new byte[] { 2, 2, 1, 1, 2, 2, 1, 1, 1, 1 });

            parentUri['\x0038'] = new PageList(
                '\x0038', 56,
                new byte[] { 2, 1, 1, 2, 2, 2, 1, 1, 1, 1 });

            parentUri['\x0039'] = new PageList(
                '\x0039', 57,
                new byte[] { 2, 1, 1, 1, 2, 1, 1, 2, 1, 2 });

            parentUri['\x003a'] = new PageList(
                '\x003a', 58,
                new byte[] { 2, 2, 1, 1, 2, 1, 1, 2, 1, 1 });

            parentUri['\x003b'] = new PageList(
                '\x003b', 59,
                new byte[] { 2, 1, 1, 2, 2, 1, 1, 2, 1, 1 });

            parentUri['\x003c'] = new PageList(
                '\x003c', 60,
                new byte[] { 1, 1, 2, 1, 2, 2, 1, 2, 1, 1 });

            parentUri['\x003d'] = new PageList(
                '\x003d', 61,
                new byte[] { 1, 2, 2, 1, 2, 1, 1, 1, 1, 2 });

            parentUri['\x003e'] = new PageList(
                '\x003e', 62,
                new byte[] { 1, 1, 2, 2, 2, 1, 1, 1, 1, 2 });

            parentUri['\x003f'] = new PageList(
                '\x003f', 63,
                new byte[] { 1, 2, 2, 2, 2, 1, 1, 1, 1, 1 });

            parentUri['\x0040'] = new PageList(
                '\x0040', 64,
                new byte[] { 1, 1, 2, 1, 2, 2, 1, 1, 1, 2 });

            parentUri['\x0041'] = new PageList(
                '\x0041', 65,
                new byte[] { 1, 2, 2, 1, 2, 2, 1, 1, 1, 1 });

            parentUri['\x0042'] = new PageList(
                '\x0042', 66,
                new byte[] { 1, 1, 2, 2, 2, 2, 1, 1, 1, 1 });

            parentUri['\x0043'] = new PageList(
                '\x0043', 67,
                new byte[] { 1, 1, 2, 1, 2, 1, 1, 2, 1, 2 });

            parentUri['\x0044'] = new PageList(
                '\x0044', 68,
                new byte[] { 1, 2, 2, 1, 2, 1, 1, 2, 1, 1 });

            parentUri['\x0045'] = new PageList(
                '\x0045', 69,
                new byte[] { 1, 1, 2, 2, 2, 1, 1, 2, 1, 1 });

            parentUri['\x0046'] = new PageList(
                '\x0046', 70,
                new byte[] { 1, 1, 1, 1, 1, 2, 2, 2, 2, 1 });

            parentUri['\x0047'] = new PageList(
                '\x0047', 71,
                new byte[] { 1, 2, 1, 1, 1, 1, 2, 1, 2, 2 });

            parentUri['\x0048'] = new PageList(
                '\x0048', 72,
                new byte[] { 1, 1, 1, 2, 1, 1, 2, 1, 2, 2 });

            parentUri['\x0049'] = new PageList(
                '\x0049', 73,
                new byte[] { 1, 2, 1, 2, 1, 1, 2, 1, 2, 1 });

            parentUri['\x004a'] = new PageList(
                '\x004a', 74,
                new byte[] { 1, 1, 1, 1, 1, 2, 2, 1, 2, 2 });

            parentUri['\x004b'] = new PageList(
                '\x004b', 75,
                new byte[] { 1, 2, 1, 1, 1, 2, 2, 1, 2, 1 });

            parentUri['\x004c'] = new PageList(
                '\x004c', 76,
                new byte[] { 1, 1, 1, 2, 1, 2, 2, 1, 2, 1 });

            parentUri['\x004d'] = new PageList(
                '\x004d', 77,
                new byte[] { 1, 1, 1, 1, 1, 1, 2, 2, 2, 2 });

            parentUri['\x004e'] = new PageList(
                '\x004e', 78,
                new byte[] { 1, 2, 1, 1, 1, 1, 2, 2, 2, 1 });

            parentUri['\x004f'] = new PageList(
                '\x004f', 79,
                new byte[] { 1, 1, 1, 2, 1, 1, 2, 2, 2, 1 });

            parentUri['\x0050'] = new PageList(
                '\x0050', 80,
                new byte[] { 2, 1, 1, 1, 1, 2, 2, 2, 1, 1 });

            parentUri['\x0051'] = new PageList(
                '\x0051', 81,
                new byte[] { 2, 2, 1, 1, 1, 1, 2, 1, 1, 2 });

            parentUri['\x0052'] = new PageList(
                '\x0052', 82,
                new byte[] { 2, 1, 1, 2, 1, 1, 2, 1, 1, 2 });

            parentUri['\x0053'] = new PageList(
                '\x0053', 83,
                new byte[] { 2, 2, 1, 2, 1, 1, 2, 1, 1, 1 });

            parentUri['\x0054'] = new PageList(
                '\x0054', 84,
                new byte[] { 2, 1, 1, 1, 1, 2, 2, 1, 1, 2 });

            parentUri['\x0055'] = new PageList(
                '\x0055', 85,
                new byte[] { 2, 2, 1, 1, 1, 2, 2, 1, 1, 1 });

            parentUri['\x0056'] = new PageList(
                '\x0056', 86,
                new byte[] { 2, 1, 1, 2, 1, 2, 2, 1, 1, 1 });

            parentUri['\x0057'] = new PageList(
                '\x0057', 87,
                new byte[] { 2, 1, 1, 1, 1, 1, 2, 2, 1, 2 });

            parentUri['\x0058'] = new PageList(
                '\x0058', 88,
                new byte[] { 2, 2, 1, 1, 1, 1, 2, 2, 1, 1 });

            parentUri['\x0059'] = new PageList(
                '\x0059', 89,
                new byte[] { 2, 1, 1, 2, 1, 1, 2, 2, 1, 1 });

            parentUri['\x005a'] = new PageList(
                '\x005a', 90,
                new byte[] { 1, 1, 2, 1, 1, 2, 2, 2, 1, 1 });

            parentUri['\x005b'] = new PageList(
                '\x005b', 91,
                new byte[] { 1, 2, 2, 1, 1, 1, 2, 1, 1, 2 });

            parentUri['\x005c'] = new PageList(
                '\x005c', 92,
                new byte[] { 1, 1, 2, 2, 1, 1, 2, 1, 1, 2 });

            parentUri['\x005d'] = new PageList(
                '\x005d', 93,
                new byte[] { 1, 2, 2, 2, 1, 1, 2, 1, 1, 1 });

            parentUri['\x005e'] = new PageList(
                '\x005e', 94,
                new byte[] { 1, 1, 2, 1, 1, 2, 2, 1, 1, 2 });

            parentUri['\x005f'] = new PageList(
                '\x005f', 95,
                new byte[] { 1, 2, 2, 1, 1, 2, 2, 1, 1, 1 });

            parentUri['\x0060'] = new PageList(
                '\x0060', 96,
                new byte[] { 1, 1, 2, 2, 1, 2, 2, 1, 1, 1 });

            parentUri['\x0061'] = new PageList(
                '\x0061', 97,
                new byte[] { 1, 1, 2, 1, 1, 1, 2, 2, 1, 2 });

            parentUri['\x0062'] = new PageList(
                '\x0062', 98,
                new byte[] { 1, 2, 2, 1, 1, 1, 2, 2, 1, 1 });

            parentUri['\x0063'] = new PageList(
                '\x0063', 99,
                new byte[] { 1, 1, 2, 2, 1, 1, 2, 2, 1, 1 });

            // This start entry has four pattern entries rather than ten and a value of 0. Its key
            // 'þ' must stay equal to startSymbol, or the start symbol added in GetBarcodeSymbols
            // will not be found.
            parentUri['þ'] = new PageList(
                'þ', 0,
                new byte[] { 1, 1, 1, 1 });

            // This stop entry has three pattern entries and a value of 0. Its key 'ÿ' must stay
            // equal to stopSymbol for the same reason.
            parentUri['ÿ'] = new PageList(
                'ÿ', 0,
                new byte[] { 2, 1, 1 });
        }

        /// <summary>
        /// Gets barcode symbols.
        /// </summary>
        /// <returns>String that represents barcode symbols.</returns>
        protected override string GetBarcodeSymbols()
        {
            // The start symbol is emitted only when it is set, meaning not '\0', and
            // showStartStopCharacters is true. Otherwise it contributes an empty string. The stop
            // symbol below follows the same rule.
            string startSymbolString = (startSymbol == '\0' || !showStartStopCharacters ? String.Empty : new string(startSymbol, 1));
            string stopSymbolString = (stopSymbol == '\0' || !showStartStopCharacters ? String.Empty : new string(stopSymbol, 1));

            char[] checkSumSymbols = null;

            string checkSumSymbolsString = String.Empty;

            // A null result means no checksum, which leaves checkSumSymbolsString empty. An empty
            // array has the same effect.
            checkSumSymbols = GetCheckSumSymbols();
            if (checkSumSymbols != null)
            {
                for (int i = 0; i < checkSumSymbols.Length; i++)
                {
                    checkSumSymbolsString += checkSumSymbols[i];
                }
            }

            // The checksum digits are appended to the data before pairing. The odd-length padding
            // in GetDataToEncode therefore counts them. For example, the data "12" plus checksum
            // "3" becomes "123", which is then padded to "0123". Padding first and appending
            // afterwards would give a different pairing. Start and stop are added outside
            // GetDataToEncode because they are not digit pairs and must not be parsed.
            string textPlusChecksum = startSymbolString + GetDataToEncode(data + checkSumSymbolsString) + stopSymbolString;

            return textPlusChecksum;
        }

        /// <summary>
        /// Gets the data to encode in barcode from original data that must be displayed as text under barcode.
        /// </summary>
        /// <param name="originalData">Original data that must be displayed as text under barcode.</param>
        /// <returns>Returns the data that must be encoded in barcode.</returns>
        protected override string GetDataToEncode(string originalData)
        {
            System.Text.StringBuilder encoddedDataBuilder = new System.Text.StringBuilder();

            string modifiedData = originalData;

            // Pairing needs an even number of digits. An empty string has length 0, so the loop
            // never runs and an empty string is returned. A null argument fails here on Length.
            if (modifiedData.Length % 2 == 1)
            {
                // The zero is prepended, not appended, so the numeric value is kept. For example,
                // "123" becomes "0123" and encodes as the pairs 01 and 23, not 12 and 30.
                modifiedData = "0" + modifiedData;
            }

            // After the padding above, the length is even, so Substring(i, 2) always has two
            // characters available.
            for (int i = 0; i < modifiedData.Length; i += 2)
            {
                string twoDigits = modifiedData.Substring(i, 2);
                // The pair's value, 0 to 99, becomes the char used as a key into the table built
                // in Initialize. For example, "07" yields '\x0007' and "99" yields '\x0063'.
                // int.Parse throws a FormatException if the pair is not numeric. A leading sign or
                // space is also accepted by int.Parse, which can produce a value outside 0 to 99
                // that has no table entry.
                char character = (char)int.Parse(twoDigits);
                encoddedDataBuilder.Append(character);
            }

            // The result holds one char per digit pair, so it is half the length of the padded
            // input. For example, "0123" gives two chars, '\x0001' and '\x0017'.
            return encoddedDataBuilder.ToString();
        }
    }
}
