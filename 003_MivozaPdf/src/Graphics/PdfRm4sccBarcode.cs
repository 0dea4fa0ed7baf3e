using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    public class PdfRm4sccBarcode : PdfPostalBarcode
    {
        private char[][] versionID;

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
            // Rows are indexed by checkSum1 and columns by checkSum2, each 0..5, so every sum pair
            // maps to one allowed symbol.
            versionID = new char[6][];
            versionID[0] = new char[6] { 'Z', 'U', 'V', 'W', 'X', 'Y' };
            versionID[1] = new char[6] { '5', '0', '1', '2', '3', '4' };
            versionID[2] = new char[6] { 'B', '6', '7', '8', '9', 'A' };
            versionID[3] = new char[6] { 'H', 'C', 'D', 'E', 'F', 'G' };
            versionID[4] = new char[6] { 'N', 'I', 'J', 'K', 'L', 'M' };
            versionID[5] = new char[6] { 'T', 'O', 'P', 'Q', 'R', 'S' };

            // The second argument packs two values: the high byte is a row index and the low byte
            // a column index, each 0..5. The check sum reads them back out.
            parentUri['0'] = new ActivatorQueue('0', 0x101, new byte[4] { 0, 0, 2, 2 });
            parentUri['1'] = new ActivatorQueue('1', 0x102, new byte[4] { 0, 6, 3, 2 });
            parentUri['2'] = new ActivatorQueue('2', 0x103, new byte[4] { 0, 6, 2, 3 });
            parentUri['3'] = new ActivatorQueue('3', 0x104, new byte[4] { 6, 0, 3, 2 });
            parentUri['4'] = new ActivatorQueue('4', 0x105, new byte[4] { 6, 0, 2, 3 });
            parentUri['5'] = new ActivatorQueue('5', 0x100, new byte[4] { 6, 6, 3, 3 });
            parentUri['6'] = new ActivatorQueue('6', 0x201, new byte[4] { 0, 3, 6, 2 });
            parentUri['7'] = new ActivatorQueue('7', 0x202, new byte[4] { 0, 2, 0, 2 });
            parentUri['8'] = new ActivatorQueue('8', 0x203, new byte[4] { 0, 2, 6, 3 });
            parentUri['9'] = new ActivatorQueue('9', 0x204, new byte[4] { 6, 3, 0, 2 });
            parentUri['A'] = new ActivatorQueue('A', 0x205, new byte[4] { 6, 3, 6, 3 });
            parentUri['B'] = new ActivatorQueue('B', 0x200, new byte[4] { 6, 2, 0, 3 });
            parentUri['C'] = new ActivatorQueue('C', 0x301, new byte[4] { 0, 3, 2, 6 });
            parentUri['D'] = new ActivatorQueue('D', 0x302, new byte[4] { 0, 2, 3, 6 });
            parentUri['E'] = new ActivatorQueue('E', 0x303, new byte[4] { 0, 2, 2, 0 });
            parentUri['F'] = new ActivatorQueue('F', 0x304, new byte[4] { 6, 3, 3, 6 });
            parentUri['G'] = new ActivatorQueue('G', 0x305, new byte[4] { 6, 3, 2, 0 });
            parentUri['H'] = new ActivatorQueue('H', 0x300, new byte[4] { 6, 2, 3, 0 });
            parentUri['I'] = new ActivatorQueue('I', 0x401, new byte[4] { 3, 0, 6, 2 });
            parentUri['J'] = new ActivatorQueue('J', 0x402, new byte[4] { 3, 6, 0, 2 });
            parentUri['K'] = new ActivatorQueue('K', 0x403, new byte[4] { 3, 6, 6, 3 });
            parentUri['L'] = new ActivatorQueue('L', 0x404, new byte[4] { 2, 0, 0, 2 });
            parentUri['M'] = new ActivatorQueue('M', 0x405, new byte[4] { 2, 0, 6, 3 });
            parentUri['N'] = new ActivatorQueue('N', 0x400, new byte[4] { 2, 6, 0, 3 });
            parentUri['O'] = new ActivatorQueue('O', 0x501, new byte[4] { 3, 0, 2, 6 });
            parentUri['P'] = new ActivatorQueue('P', 0x502, new byte[4] { 3, 6, 3, 6 });
            parentUri['Q'] = new ActivatorQueue('Q', 0x503, new byte[4] { 3, 6, 2, 0 });
            parentUri['R'] = new ActivatorQueue('R', 0x504, new byte[4] { 2, 0, 3, 6 });
            parentUri['S'] = new ActivatorQueue('S', 0x505, new byte[4] { 2, 0, 2, 0 });
            parentUri['T'] = new ActivatorQueue('T', 0x500, new byte[4] { 2, 6, 3, 0 });
            parentUri['U'] = new ActivatorQueue('U', 0x001, new byte[4] { 3, 3, 6, 6 });
            parentUri['V'] = new ActivatorQueue('V', 0x002, new byte[4] { 3, 2, 0, 6 });
            parentUri['W'] = new ActivatorQueue('W', 0x003, new byte[4] { 3, 2, 6, 0 });
            parentUri['X'] = new ActivatorQueue('X', 0x004, new byte[4] { 2, 3, 0, 6 });
            parentUri['Y'] = new ActivatorQueue('Y', 0x005, new byte[4] { 2, 3, 6, 0 });
            parentUri['Z'] = new ActivatorQueue('Z', 0x000, new byte[4] { 2, 2, 0, 0 });

            // Start and stop are single bars and take no part in the check sum.
            parentUri['('] = new ActivatorQueue('(', 0, new byte[1] { 3 });
            parentUri[')'] = new ActivatorQueue(')', 0, new byte[1] { 2 });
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
                    // Every data character must have a table entry; an unmapped one fails the
                    // lookup or gives a null activator.
                    var activator = parentUri[data[i]] as ActivatorQueue;
                    checkSum1 += activator.GenerateBitmap >> 8;
                    checkSum2 += activator.GenerateBitmap & 255;
                }

                // Each sum is reduced to 0..5 to index versionID; e.g. row sums 7 and 2 give 1 and
                // 2, selecting '1'.
                checkSum1 %= 6;
                checkSum2 %= 6;

                symbols[0] = versionID[checkSum1][checkSum2];
                return symbols;
            }

            return null;
        }
    }
}
