/*
 * Defines a four-state postal barcode over digits and capital letters, with a one-element start
 * '(' and stop ')'. Its check character is chosen from a 6 by 6 table. Each character's CheckValue
 * packs two numbers, read back as its high byte (value >> 8) and low byte (value & 255).
 * GetCheckSumSymbols sums each part over the data, reduces both modulo 6, and uses them as row and
 * column into versionID. Initialize must run before the check is computed, because it builds
 * versionID.
 */
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    public class PdfRm4sccBarcode : PdfPostalBarcode
    {
        /// <summary>
        /// Row r, column c holds the character whose own CheckValue has high byte r and low byte c.
        /// All 36 allowed characters appear exactly once across the 36 cells.
        /// </summary>
        private char[][] versionID;

        /// <summary>
        /// With no initializer, this constructor still calls the parameterless base constructor.
        /// </summary>
        public PdfRm4sccBarcode()
        {
        }

        public PdfRm4sccBarcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            startSymbol = '(';
            stopSymbol = ')';
            enableCheckSum = true;
            allowedSymbols = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            versionID = new char[6][];
            versionID[0] = new char[6] { 'Z', 'U', 'V', 'W', 'X', 'Y' };
            versionID[1] = new char[6] { '5', '0', '1', '2', '3', '4' };
            versionID[2] = new char[6] { 'B', '6', '7', '8', '9', 'A' };
            versionID[3] = new char[6] { 'H', 'C', 'D', 'E', 'F', 'G' };
            versionID[4] = new char[6] { 'N', 'I', 'J', 'K', 'L', 'M' };
            versionID[5] = new char[6] { 'T', 'O', 'P', 'Q', 'R', 'S' };

            // The high and low bytes of each CheckValue range from 0 to 5 and must stay matched to
            // versionID, or the check lookup picks the wrong character.
            barcodeSymbolsMap['0'] = new UniformBarcodeSymbol('0', 0x101, new byte[4] { 0, 0, 2, 2 });
            barcodeSymbolsMap['1'] = new UniformBarcodeSymbol('1', 0x102, new byte[4] { 0, 6, 3, 2 });
            barcodeSymbolsMap['2'] = new UniformBarcodeSymbol('2', 0x103, new byte[4] { 0, 6, 2, 3 });
            barcodeSymbolsMap['3'] = new UniformBarcodeSymbol('3', 0x104, new byte[4] { 6, 0, 3, 2 });
            barcodeSymbolsMap['4'] = new UniformBarcodeSymbol('4', 0x105, new byte[4] { 6, 0, 2, 3 });
            barcodeSymbolsMap['5'] = new UniformBarcodeSymbol('5', 0x100, new byte[4] { 6, 6, 3, 3 });
            barcodeSymbolsMap['6'] = new UniformBarcodeSymbol('6', 0x201, new byte[4] { 0, 3, 6, 2 });
            barcodeSymbolsMap['7'] = new UniformBarcodeSymbol('7', 0x202, new byte[4] { 0, 2, 0, 2 });
            barcodeSymbolsMap['8'] = new UniformBarcodeSymbol('8', 0x203, new byte[4] { 0, 2, 6, 3 });
            barcodeSymbolsMap['9'] = new UniformBarcodeSymbol('9', 0x204, new byte[4] { 6, 3, 0, 2 });
            barcodeSymbolsMap['A'] = new UniformBarcodeSymbol('A', 0x205, new byte[4] { 6, 3, 6, 3 });
            barcodeSymbolsMap['B'] = new UniformBarcodeSymbol('B', 0x200, new byte[4] { 6, 2, 0, 3 });
            barcodeSymbolsMap['C'] = new UniformBarcodeSymbol('C', 0x301, new byte[4] { 0, 3, 2, 6 });
            barcodeSymbolsMap['D'] = new UniformBarcodeSymbol('D', 0x302, new byte[4] { 0, 2, 3, 6 });
            barcodeSymbolsMap['E'] = new UniformBarcodeSymbol('E', 0x303, new byte[4] { 0, 2, 2, 0 });
            barcodeSymbolsMap['F'] = new UniformBarcodeSymbol('F', 0x304, new byte[4] { 6, 3, 3, 6 });
            barcodeSymbolsMap['G'] = new UniformBarcodeSymbol('G', 0x305, new byte[4] { 6, 3, 2, 0 });
            barcodeSymbolsMap['H'] = new UniformBarcodeSymbol('H', 0x300, new byte[4] { 6, 2, 3, 0 });
            barcodeSymbolsMap['I'] = new UniformBarcodeSymbol('I', 0x401, new byte[4] { 3, 0, 6, 2 });
            barcodeSymbolsMap['J'] = new UniformBarcodeSymbol('J', 0x402, new byte[4] { 3, 6, 0, 2 });
            barcodeSymbolsMap['K'] = new UniformBarcodeSymbol('K', 0x403, new byte[4] { 3, 6, 6, 3 });
            barcodeSymbolsMap['L'] = new UniformBarcodeSymbol('L', 0x404, new byte[4] { 2, 0, 0, 2 });
            barcodeSymbolsMap['M'] = new UniformBarcodeSymbol('M', 0x405, new byte[4] { 2, 0, 6, 3 });
            barcodeSymbolsMap['N'] = new UniformBarcodeSymbol('N', 0x400, new byte[4] { 2, 6, 0, 3 });
            barcodeSymbolsMap['O'] = new UniformBarcodeSymbol('O', 0x501, new byte[4] { 3, 0, 2, 6 });
            barcodeSymbolsMap['P'] = new UniformBarcodeSymbol('P', 0x502, new byte[4] { 3, 6, 3, 6 });
            barcodeSymbolsMap['Q'] = new UniformBarcodeSymbol('Q', 0x503, new byte[4] { 3, 6, 2, 0 });
            barcodeSymbolsMap['R'] = new UniformBarcodeSymbol('R', 0x504, new byte[4] { 2, 0, 3, 6 });
            barcodeSymbolsMap['S'] = new UniformBarcodeSymbol('S', 0x505, new byte[4] { 2, 0, 2, 0 });
            barcodeSymbolsMap['T'] = new UniformBarcodeSymbol('T', 0x500, new byte[4] { 2, 6, 3, 0 });
            barcodeSymbolsMap['U'] = new UniformBarcodeSymbol('U', 0x001, new byte[4] { 3, 3, 6, 6 });
            barcodeSymbolsMap['V'] = new UniformBarcodeSymbol('V', 0x002, new byte[4] { 3, 2, 0, 6 });
            barcodeSymbolsMap['W'] = new UniformBarcodeSymbol('W', 0x003, new byte[4] { 3, 2, 6, 0 });
            barcodeSymbolsMap['X'] = new UniformBarcodeSymbol('X', 0x004, new byte[4] { 2, 3, 0, 6 });
            barcodeSymbolsMap['Y'] = new UniformBarcodeSymbol('Y', 0x005, new byte[4] { 2, 3, 6, 0 });
            barcodeSymbolsMap['Z'] = new UniformBarcodeSymbol('Z', 0x000, new byte[4] { 2, 2, 0, 0 });

            // The frame bars have CheckValue 0 and are never summed, because the checksum loop
            // reads only the data.
            barcodeSymbolsMap['('] = new UniformBarcodeSymbol('(', 0, new byte[1] { 3 });
            barcodeSymbolsMap[')'] = new UniformBarcodeSymbol(')', 0, new byte[1] { 2 });
        }

        protected internal override char[] GetCheckSumSymbols()
        {
            if (enableCheckSum)
            {
                var symbols = new char[1] { '\0' };

                var checkSum1 = 0;
                var checkSum2 = 0;
                for (var i = 0; i < data.Length; i++)
                {
                    // The cast yields null for any entry that is not a UniformBarcodeSymbol; every
                    // entry set in Initialize is one.
                    var activator = barcodeSymbolsMap[data[i]] as UniformBarcodeSymbol;
                    checkSum1 += activator.CheckValue >> 8;
                    checkSum2 += activator.CheckValue & 255;
                }

                // Example: data "1A" gives '1' = 0x102 and 'A' = 0x205. That makes checkSum1 = 3
                // and checkSum2 = 7, reduced to 3 and 1, and versionID[3][1] is 'C', whose
                // CheckValue is 0x301.
                checkSum1 %= 6;
                checkSum2 %= 6;

                symbols[0] = versionID[checkSum1][checkSum2];
                return symbols;
            }

            return null;
        }
    }
}
