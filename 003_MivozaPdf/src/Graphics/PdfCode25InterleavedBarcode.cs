/*
 * Encodes a string of decimal digits as Code 2 of 5 Interleaved barcode symbols, where each pair
 * of digits becomes one symbol character. Initialize fills the shared barcodeSymbolsMap with a
 * pattern for every character code from 0 to 99, plus one start and one stop entry, and sets the
 * symbology fields inherited from the base class. GetBarcodeSymbols builds the full symbol string:
 * it appends any checksum digits to data, lets GetDataToEncode pad the digits to an even count and
 * fold each pair into one character, then wraps the result in the start and stop characters when
 * they are shown. The characters GetDataToEncode produces are exactly the keys that Initialize
 * stores in the map.
 */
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
            // The start and stop characters have code points 254 and 255, which lie outside the
            // range 0 to 99 used for digit pairs, so their map entries cannot collide with any
            // pair key.
            startSymbol = 'þ';
            stopSymbol = 'ÿ';
            // Only digits are allowed because GetDataToEncode turns every two characters into a
            // number with int.Parse; a non-digit in the data or in the checksum would throw a
            // FormatException there instead of producing a symbol.
            allowedSymbols = "0123456789";
            intercharacterGapSize = 0;
            wideToNarrowRatio = 3.0;

            // Each key is the character whose code equals a two-digit value, and the second
            // constructor argument repeats that value. For example, the pair "07" becomes '\x0007'
            // and is found at the entry whose value is 7. There are 100 such entries, for 00
            // through 99, and each has a pattern of ten entries.
            barcodeSymbolsMap['\x0000'] = new BarcodeSymbol(
                '\x0000', 0,
                new byte[] { 1, 1, 1, 1, 2, 2, 2, 2, 1, 1 });

            barcodeSymbolsMap['\x0001'] = new BarcodeSymbol(
                '\x0001', 1,
                new byte[] { 1, 2, 1, 1, 2, 1, 2, 1, 1, 2 });

            barcodeSymbolsMap['\x0002'] = new BarcodeSymbol(
                '\x0002', 2,
                new byte[] { 1, 1, 1, 2, 2, 1, 2, 1, 1, 2 });

            barcodeSymbolsMap['\x0003'] = new BarcodeSymbol(
                '\x0003', 3,
                new byte[] { 1, 2, 1, 2, 2, 1, 2, 1, 1, 1 });

            barcodeSymbolsMap['\x0004'] = new BarcodeSymbol(
                '\x0004', 4,
                new byte[] { 1, 1, 1, 1, 2, 2, 2, 1, 1, 2 });

            barcodeSymbolsMap['\x0005'] = new BarcodeSymbol(
                '\x0005', 5,
                new byte[] { 1, 2, 1, 1, 2, 2, 2, 1, 1, 1 });

            barcodeSymbolsMap['\x0006'] = new BarcodeSymbol(
                '\x0006', 6,
                new byte[] { 1, 1, 1, 2, 2, 2, 2, 1, 1, 1 });

            barcodeSymbolsMap['\x0007'] = new BarcodeSymbol(
                '\x0007', 7,
                new byte[] { 1, 1, 1, 1, 2, 1, 2, 2, 1, 2 });

            barcodeSymbolsMap['\x0008'] = new BarcodeSymbol(
                '\x0008', 8,
                new byte[] { 1, 2, 1, 1, 2, 1, 2, 2, 1, 1 });

            barcodeSymbolsMap['\x0009'] = new BarcodeSymbol(
                '\x0009', 9,
                new byte[] { 1, 1, 1, 2, 2, 1, 2, 2, 1, 1 });

            // From here on the key escapes are hexadecimal, so '\x000a' is value 10 and '\x0063'
            // is value 99. The decimal second argument lets each key be checked against its escape
            // while reading the table.
            barcodeSymbolsMap['\x000a'] = new BarcodeSymbol(
                '\x000a', 10,
                new byte[] { 2, 1, 1, 1, 1, 2, 1, 2, 2, 1 });

            barcodeSymbolsMap['\x000b'] = new BarcodeSymbol(
                '\x000b', 11,
                new byte[] { 2, 2, 1, 1, 1, 1, 1, 1, 2, 2 });

            barcodeSymbolsMap['\x000c'] = new BarcodeSymbol(
                '\x000c', 12,
                new byte[] { 2, 1, 1, 2, 1, 1, 1, 1, 2, 2 });

            barcodeSymbolsMap['\x000d'] = new BarcodeSymbol(
                '\x000d', 13,
                new byte[] { 2, 2, 1, 2, 1, 1, 1, 1, 2, 1 });

            barcodeSymbolsMap['\x000e'] = new BarcodeSymbol(
                '\x000e', 14,
                new byte[] { 2, 1, 1, 1, 1, 2, 1, 1, 2, 2 });

            barcodeSymbolsMap['\x000f'] = new BarcodeSymbol(
                '\x000f', 15,
                new byte[] { 2, 2, 1, 1, 1, 2, 1, 1, 2, 1 });

            barcodeSymbolsMap['\x0010'] = new BarcodeSymbol(
                '\x0010', 16,
                new byte[] { 2, 1, 1, 2, 1, 2, 1, 1, 2, 1 });

            barcodeSymbolsMap['\x0011'] = new BarcodeSymbol(
                '\x0011', 17,
                new byte[] { 2, 1, 1, 1, 1, 1, 1, 2, 2, 2 });

            barcodeSymbolsMap['\x0012'] = new BarcodeSymbol(
                '\x0012', 18,
                new byte[] { 2, 2, 1, 1, 1, 1, 1, 2, 2, 1 });

            barcodeSymbolsMap['\x0013'] = new BarcodeSymbol(
                '\x0013', 19,
                new byte[] { 2, 1, 1, 2, 1, 1, 1, 2, 2, 1 });

            barcodeSymbolsMap['\x0014'] = new BarcodeSymbol(
                '\x0014', 20,
                new byte[] { 1, 1, 2, 1, 1, 2, 1, 2, 2, 1 });

            barcodeSymbolsMap['\x0015'] = new BarcodeSymbol(
                '\x0015', 21,
                new byte[] { 1, 2, 2, 1, 1, 1, 1, 1, 2, 2 });

            barcodeSymbolsMap['\x0016'] = new BarcodeSymbol(
                '\x0016', 22,
                new byte[] { 1, 1, 2, 2, 1, 1, 1, 1, 2, 2 });

            barcodeSymbolsMap['\x0017'] = new BarcodeSymbol(
                '\x0017', 23,
                new byte[] { 1, 2, 2, 2, 1, 1, 1, 1, 2, 1 });

            barcodeSymbolsMap['\x0018'] = new BarcodeSymbol(
                '\x0018', 24,
                new byte[] { 1, 1, 2, 1, 1, 2, 1, 1, 2, 2 });

            barcodeSymbolsMap['\x0019'] = new BarcodeSymbol(
                '\x0019', 25,
                new byte[] { 1, 2, 2, 1, 1, 2, 1, 1, 2, 1 });

            barcodeSymbolsMap['\x001a'] = new BarcodeSymbol(
                '\x001a', 26,
                new byte[] { 1, 1, 2, 2, 1, 2, 1, 1, 2, 1 });

            barcodeSymbolsMap['\x001b'] = new BarcodeSymbol(
                '\x001b', 27,
                new byte[] { 1, 1, 2, 1, 1, 1, 1, 2, 2, 2 });

            barcodeSymbolsMap['\x001c'] = new BarcodeSymbol(
                '\x001c', 28,
                new byte[] { 1, 2, 2, 1, 1, 1, 1, 2, 2, 1 });

            barcodeSymbolsMap['\x001d'] = new BarcodeSymbol(
                '\x001d', 29,
                new byte[] { 1, 1, 2, 2, 1, 1, 1, 2, 2, 1 });

            barcodeSymbolsMap['\x001e'] = new BarcodeSymbol(
                '\x001e', 30,
                new byte[] { 2, 1, 2, 1, 1, 2, 1, 2, 1, 1 });

            barcodeSymbolsMap['\x001f'] = new BarcodeSymbol(
                '\x001f', 31,
                new byte[] { 2, 2, 2, 1, 1, 1, 1, 1, 1, 2 });

            barcodeSymbolsMap['\x0020'] = new BarcodeSymbol(
                '\x0020', 32,
                new byte[] { 2, 1, 2, 2, 1, 1, 1, 1, 1, 2 });

            barcodeSymbolsMap['\x0021'] = new BarcodeSymbol(
                '\x0021', 33,
                new byte[] { 2, 2, 2, 2, 1, 1, 1, 1, 1, 1 });

            barcodeSymbolsMap['\x0022'] = new BarcodeSymbol(
                '\x0022', 34,
                new byte[] { 2, 1, 2, 1, 1, 2, 1, 1, 1, 2 });

            barcodeSymbolsMap['\x0023'] = new BarcodeSymbol(
                '\x0023', 35,
                new byte[] { 2, 2, 2, 1, 1, 2, 1, 1, 1, 1 });

            barcodeSymbolsMap['\x0024'] = new BarcodeSymbol(
                '\x0024', 36,
                new byte[] { 2, 1, 2, 2, 1, 2, 1, 1, 1, 1 });

            barcodeSymbolsMap['\x0025'] = new BarcodeSymbol(
                '\x0025', 37,
                new byte[] { 2, 1, 2, 1, 1, 1, 1, 2, 1, 2 });

            barcodeSymbolsMap['\x0026'] = new BarcodeSymbol(
                '\x0026', 38,
                new byte[] { 2, 2, 2, 1, 1, 1, 1, 2, 1, 1 });

            barcodeSymbolsMap['\x0027'] = new BarcodeSymbol(
                '\x0027', 39,
                new byte[] { 2, 1, 2, 2, 1, 1, 1, 2, 1, 1 });

            barcodeSymbolsMap['\x0028'] = new BarcodeSymbol(
                '\x0028', 40,
                new byte[] { 1, 1, 1, 1, 2, 2, 1, 2, 2, 1 });

            barcodeSymbolsMap['\x0029'] = new BarcodeSymbol(
                '\x0029', 41,
                new byte[] { 1, 2, 1, 1, 2, 1, 1, 1, 2, 2 });

            barcodeSymbolsMap['\x002a'] = new BarcodeSymbol(
                '\x002a', 42,
                new byte[] { 1, 1, 1, 2, 2, 1, 1, 1, 2, 2 });

            barcodeSymbolsMap['\x002b'] = new BarcodeSymbol(
                '\x002b', 43,
                new byte[] { 1, 2, 1, 2, 2, 1, 1, 1, 2, 1 });

            barcodeSymbolsMap['\x002c'] = new BarcodeSymbol(
                '\x002c', 44,
                new byte[] { 1, 1, 1, 1, 2, 2, 1, 1, 2, 2 });

            barcodeSymbolsMap['\x002d'] = new BarcodeSymbol(
                '\x002d', 45,
                new byte[] { 1, 2, 1, 1, 2, 2, 1, 1, 2, 1 });

            barcodeSymbolsMap['\x002e'] = new BarcodeSymbol(
                '\x002e', 46,
                new byte[] { 1, 1, 1, 2, 2, 2, 1, 1, 2, 1 });

            barcodeSymbolsMap['\x002f'] = new BarcodeSymbol(
                '\x002f', 47,
                new byte[] { 1, 1, 1, 1, 2, 1, 1, 2, 2, 2 });

            barcodeSymbolsMap['\x0030'] = new BarcodeSymbol(
                '\x0030', 48,
                new byte[] { 1, 2, 1, 1, 2, 1, 1, 2, 2, 1 });

            barcodeSymbolsMap['\x0031'] = new BarcodeSymbol(
                '\x0031', 49,
                new byte[] { 1, 1, 1, 2, 2, 1, 1, 2, 2, 1 });

            // The entries keep ascending by one, so a pair's value is also its position in the
            // sequence of entries; '\x0032' is 50 and carries value 50.
            barcodeSymbolsMap['\x0032'] = new BarcodeSymbol(
                '\x0032', 50,
                new byte[] { 2, 1, 1, 1, 2, 2, 1, 2, 1, 1 });

            barcodeSymbolsMap['\x0033'] = new BarcodeSymbol(
                '\x0033', 51,
                new byte[] { 2, 2, 1, 1, 2, 1, 1, 1, 1, 2 });

            barcodeSymbolsMap['\x0034'] = new BarcodeSymbol(
                '\x0034', 52,
                new byte[] { 2, 1, 1, 2, 2, 1, 1, 1, 1, 2 });

            barcodeSymbolsMap['\x0035'] = new BarcodeSymbol(
                '\x0035', 53,
                new byte[] { 2, 2, 1, 2, 2, 1, 1, 1, 1, 1 });

            barcodeSymbolsMap['\x0036'] = new BarcodeSymbol(
                '\x0036', 54,
                new byte[] { 2, 1, 1, 1, 2, 2, 1, 1, 1, 2 });

            barcodeSymbolsMap['\x0037'] = new BarcodeSymbol(
                '\x0037', 55,
                new byte[] { 2, 2, 1, 1, 2, 2, 1, 1, 1, 1 });

            barcodeSymbolsMap['\x0038'] = new BarcodeSymbol(
                '\x0038', 56,
                new byte[] { 2, 1, 1, 2, 2, 2, 1, 1, 1, 1 });

            barcodeSymbolsMap['\x0039'] = new BarcodeSymbol(
                '\x0039', 57,
                new byte[] { 2, 1, 1, 1, 2, 1, 1, 2, 1, 2 });

            barcodeSymbolsMap['\x003a'] = new BarcodeSymbol(
                '\x003a', 58,
                new byte[] { 2, 2, 1, 1, 2, 1, 1, 2, 1, 1 });

            barcodeSymbolsMap['\x003b'] = new BarcodeSymbol(
                '\x003b', 59,
                new byte[] { 2, 1, 1, 2, 2, 1, 1, 2, 1, 1 });

            barcodeSymbolsMap['\x003c'] = new BarcodeSymbol(
                '\x003c', 60,
                new byte[] { 1, 1, 2, 1, 2, 2, 1, 2, 1, 1 });

            barcodeSymbolsMap['\x003d'] = new BarcodeSymbol(
                '\x003d', 61,
                new byte[] { 1, 2, 2, 1, 2, 1, 1, 1, 1, 2 });

            barcodeSymbolsMap['\x003e'] = new BarcodeSymbol(
                '\x003e', 62,
                new byte[] { 1, 1, 2, 2, 2, 1, 1, 1, 1, 2 });

            barcodeSymbolsMap['\x003f'] = new BarcodeSymbol(
                '\x003f', 63,
                new byte[] { 1, 2, 2, 2, 2, 1, 1, 1, 1, 1 });

            barcodeSymbolsMap['\x0040'] = new BarcodeSymbol(
                '\x0040', 64,
                new byte[] { 1, 1, 2, 1, 2, 2, 1, 1, 1, 2 });

            barcodeSymbolsMap['\x0041'] = new BarcodeSymbol(
                '\x0041', 65,
                new byte[] { 1, 2, 2, 1, 2, 2, 1, 1, 1, 1 });

            barcodeSymbolsMap['\x0042'] = new BarcodeSymbol(
                '\x0042', 66,
                new byte[] { 1, 1, 2, 2, 2, 2, 1, 1, 1, 1 });

            barcodeSymbolsMap['\x0043'] = new BarcodeSymbol(
                '\x0043', 67,
                new byte[] { 1, 1, 2, 1, 2, 1, 1, 2, 1, 2 });

            barcodeSymbolsMap['\x0044'] = new BarcodeSymbol(
                '\x0044', 68,
                new byte[] { 1, 2, 2, 1, 2, 1, 1, 2, 1, 1 });

            barcodeSymbolsMap['\x0045'] = new BarcodeSymbol(
                '\x0045', 69,
                new byte[] { 1, 1, 2, 2, 2, 1, 1, 2, 1, 1 });

            barcodeSymbolsMap['\x0046'] = new BarcodeSymbol(
                '\x0046', 70,
                new byte[] { 1, 1, 1, 1, 1, 2, 2, 2, 2, 1 });

            barcodeSymbolsMap['\x0047'] = new BarcodeSymbol(
                '\x0047', 71,
                new byte[] { 1, 2, 1, 1, 1, 1, 2, 1, 2, 2 });

            barcodeSymbolsMap['\x0048'] = new BarcodeSymbol(
                '\x0048', 72,
                new byte[] { 1, 1, 1, 2, 1, 1, 2, 1, 2, 2 });

            barcodeSymbolsMap['\x0049'] = new BarcodeSymbol(
                '\x0049', 73,
                new byte[] { 1, 2, 1, 2, 1, 1, 2, 1, 2, 1 });

            barcodeSymbolsMap['\x004a'] = new BarcodeSymbol(
                '\x004a', 74,
                new byte[] { 1, 1, 1, 1, 1, 2, 2, 1, 2, 2 });

            barcodeSymbolsMap['\x004b'] = new BarcodeSymbol(
                '\x004b', 75,
                new byte[] { 1, 2, 1, 1, 1, 2, 2, 1, 2, 1 });

            barcodeSymbolsMap['\x004c'] = new BarcodeSymbol(
                '\x004c', 76,
                new byte[] { 1, 1, 1, 2, 1, 2, 2, 1, 2, 1 });

            barcodeSymbolsMap['\x004d'] = new BarcodeSymbol(
                '\x004d', 77,
                new byte[] { 1, 1, 1, 1, 1, 1, 2, 2, 2, 2 });

            barcodeSymbolsMap['\x004e'] = new BarcodeSymbol(
                '\x004e', 78,
                new byte[] { 1, 2, 1, 1, 1, 1, 2, 2, 2, 1 });

            barcodeSymbolsMap['\x004f'] = new BarcodeSymbol(
                '\x004f', 79,
                new byte[] { 1, 1, 1, 2, 1, 1, 2, 2, 2, 1 });

            barcodeSymbolsMap['\x0050'] = new BarcodeSymbol(
                '\x0050', 80,
                new byte[] { 2, 1, 1, 1, 1, 2, 2, 2, 1, 1 });

            barcodeSymbolsMap['\x0051'] = new BarcodeSymbol(
                '\x0051', 81,
                new byte[] { 2, 2, 1, 1, 1, 1, 2, 1, 1, 2 });

            barcodeSymbolsMap['\x0052'] = new BarcodeSymbol(
                '\x0052', 82,
                new byte[] { 2, 1, 1, 2, 1, 1, 2, 1, 1, 2 });

            barcodeSymbolsMap['\x0053'] = new BarcodeSymbol(
                '\x0053', 83,
                new byte[] { 2, 2, 1, 2, 1, 1, 2, 1, 1, 1 });

            barcodeSymbolsMap['\x0054'] = new BarcodeSymbol(
                '\x0054', 84,
                new byte[] { 2, 1, 1, 1, 1, 2, 2, 1, 1, 2 });

            barcodeSymbolsMap['\x0055'] = new BarcodeSymbol(
                '\x0055', 85,
                new byte[] { 2, 2, 1, 1, 1, 2, 2, 1, 1, 1 });

            barcodeSymbolsMap['\x0056'] = new BarcodeSymbol(
                '\x0056', 86,
                new byte[] { 2, 1, 1, 2, 1, 2, 2, 1, 1, 1 });

            barcodeSymbolsMap['\x0057'] = new BarcodeSymbol(
                '\x0057', 87,
                new byte[] { 2, 1, 1, 1, 1, 1, 2, 2, 1, 2 });

            barcodeSymbolsMap['\x0058'] = new BarcodeSymbol(
                '\x0058', 88,
                new byte[] { 2, 2, 1, 1, 1, 1, 2, 2, 1, 1 });

            barcodeSymbolsMap['\x0059'] = new BarcodeSymbol(
                '\x0059', 89,
                new byte[] { 2, 1, 1, 2, 1, 1, 2, 2, 1, 1 });

            barcodeSymbolsMap['\x005a'] = new BarcodeSymbol(
                '\x005a', 90,
                new byte[] { 1, 1, 2, 1, 1, 2, 2, 2, 1, 1 });

            barcodeSymbolsMap['\x005b'] = new BarcodeSymbol(
                '\x005b', 91,
                new byte[] { 1, 2, 2, 1, 1, 1, 2, 1, 1, 2 });

            barcodeSymbolsMap['\x005c'] = new BarcodeSymbol(
                '\x005c', 92,
                new byte[] { 1, 1, 2, 2, 1, 1, 2, 1, 1, 2 });

            barcodeSymbolsMap['\x005d'] = new BarcodeSymbol(
                '\x005d', 93,
                new byte[] { 1, 2, 2, 2, 1, 1, 2, 1, 1, 1 });

            barcodeSymbolsMap['\x005e'] = new BarcodeSymbol(
                '\x005e', 94,
                new byte[] { 1, 1, 2, 1, 1, 2, 2, 1, 1, 2 });

            barcodeSymbolsMap['\x005f'] = new BarcodeSymbol(
                '\x005f', 95,
                new byte[] { 1, 2, 2, 1, 1, 2, 2, 1, 1, 1 });

            barcodeSymbolsMap['\x0060'] = new BarcodeSymbol(
                '\x0060', 96,
                new byte[] { 1, 1, 2, 2, 1, 2, 2, 1, 1, 1 });

            barcodeSymbolsMap['\x0061'] = new BarcodeSymbol(
                '\x0061', 97,
                new byte[] { 1, 1, 2, 1, 1, 1, 2, 2, 1, 2 });

            barcodeSymbolsMap['\x0062'] = new BarcodeSymbol(
                '\x0062', 98,
                new byte[] { 1, 2, 2, 1, 1, 1, 2, 2, 1, 1 });

            // This is the last pair entry. Two decimal digits can never parse to more than 99, so
            // GetDataToEncode never produces a key past '\x0063'.
            barcodeSymbolsMap['\x0063'] = new BarcodeSymbol(
                '\x0063', 99,
                new byte[] { 1, 1, 2, 2, 1, 1, 2, 2, 1, 1 });

            // The start entry has four pattern entries and value 0. That value is shared with the
            // '\x0000' entry, so the value alone cannot tell the start symbol apart from the pair
            // 00; only the key 'þ' can.
            barcodeSymbolsMap['þ'] = new BarcodeSymbol(
                'þ', 0,
                new byte[] { 1, 1, 1, 1 });

            // The stop entry has three pattern entries and also carries value 0, keyed by 'ÿ'.
            barcodeSymbolsMap['ÿ'] = new BarcodeSymbol(
                'ÿ', 0,
                new byte[] { 2, 1, 1 });
        }

        /// <summary>
        /// Gets barcode symbols.
        /// </summary>
        /// <returns>String that represents barcode symbols.</returns>
        protected override string GetBarcodeSymbols()
        {
            // Each boundary string is empty when its symbol is '\0' or when
            // showStartStopCharacters is false; in that case the result holds only the encoded
            // digit pairs.
            string startSymbolString = (startSymbol == '\0' || !showStartStopCharacters ? String.Empty : new string(startSymbol, 1));
            string stopSymbolString = (stopSymbol == '\0' || !showStartStopCharacters ? String.Empty : new string(stopSymbol, 1));

            // The null initial value is replaced at once by the result of GetCheckSumSymbols.
            char[] checkSumSymbols = null;

            string checkSumSymbolsString = String.Empty;

            // A null result from GetCheckSumSymbols is treated as having no checksum, and
            // checkSumSymbolsString stays empty.
            checkSumSymbols = GetCheckSumSymbols();
            if (checkSumSymbols != null)
            {
                // Checksum characters are appended to the raw digits before pairing, so they must
                // be digit characters too. They also change the length whose parity decides
                // padding. For example, data "123" plus checksum '4' gives "1234", which needs no
                // leading zero.
                for (int i = 0; i < checkSumSymbols.Length; i++)
                {
                    checkSumSymbolsString += checkSumSymbols[i];
                }
            }

            // Start and stop are added around the output of GetDataToEncode rather than passed
            // through it, because int.Parse would reject 'þ' and 'ÿ'. For example, data "1234"
            // with no checksum and start/stop shown yields 'þ', '\x000C', '\x0022', 'ÿ'. Here 12
            // becomes 0x0C and 34 becomes 0x22.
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
            // The builder collects one output character per digit pair.
            System.Text.StringBuilder encoddedDataBuilder = new System.Text.StringBuilder();

            // originalData must not be null, because its Length is read right after this
            // assignment.
            string modifiedData = originalData;

            // Interleaving needs whole pairs, so an odd-length input gets a leading "0". This does
            // not change the numeric value. For example, "123" becomes "0123" and then pairs 01
            // and 23.
            if (modifiedData.Length % 2 == 1)
            {
                modifiedData = "0" + modifiedData;
            }

            // The loop advances two characters at a time. Because the length is now even,
            // Substring(i, 2) never runs past the end. An empty input skips the loop and returns
            // an empty string.
            for (int i = 0; i < modifiedData.Length; i += 2)
            {
                string twoDigits = modifiedData.Substring(i, 2);
                // The two digits are read as a decimal number and cast to the character with that
                // code. For example, "05" gives 5 and then '\x0005', and "99" gives '\x0063'. Both
                // match keys set in Initialize.
                char character = (char)int.Parse(twoDigits);
                encoddedDataBuilder.Append(character);
            }

            // The result has half as many characters as the padded input. For example, a 6-digit
            // input becomes 3 characters, and a 5-digit input is padded to 6 and also becomes 3.
            return encoddedDataBuilder.ToString();
        }
    }
}
