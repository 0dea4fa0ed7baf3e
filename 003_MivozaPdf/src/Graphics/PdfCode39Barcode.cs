using System;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a Code 39 barcode: digits, uppercase letters, space and - . $ / + %, framed by
    /// the '*' start and stop character. Each character is five bars and four spaces, three of
    /// them wide. The optional check character is the sum of the character values modulo 43.
    /// </summary>
    public class PdfCode39Barcode : Pdf1DBarcode
    {
        /// <summary>
        /// Contains a wide to narrow ratio.
        /// </summary>
        protected double wideToNarrowRatio;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCode39Barcode"/> class.
        /// </summary>
        public PdfCode39Barcode()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCode39Barcode"/> class and sets the data to be encoded.
        /// </summary>
        /// <param name="data">The data.</param>
        public PdfCode39Barcode(string data)
            : base(data)
        {
        }

        /// <summary>
        /// Gets or sets the ratio of the wide bars to narrow bars.
        /// </summary>
        public double WideToNarrowRatio
        {
            get
            {
                return wideToNarrowRatio;
            }
            set
            {
                wideToNarrowRatio = value;
            }
        }

        /// <summary>
        /// Initializes Code 39 barcode.
        /// </summary>
        protected override void Initialize()
        {
            startSymbol = '*';
            stopSymbol = '*';
            allowedSymbols = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
            wideToNarrowRatio = 3;

            // Nine alternating bar and space widths starting with a bar; 3 marks a wide element,
            // drawn wideToNarrowRatio narrow units wide. The value is the check character weight.
            barcodeSymbolsMap['0'] = new BarcodeSymbol('0', 0, new byte[] { 1, 1, 1, 3, 3, 1, 3, 1, 1 });
            barcodeSymbolsMap['1'] = new BarcodeSymbol('1', 1, new byte[] { 3, 1, 1, 3, 1, 1, 1, 1, 3 });
            barcodeSymbolsMap['2'] = new BarcodeSymbol('2', 2, new byte[] { 1, 1, 3, 3, 1, 1, 1, 1, 3 });
            barcodeSymbolsMap['3'] = new BarcodeSymbol('3', 3, new byte[] { 3, 1, 3, 3, 1, 1, 1, 1, 1 });
            barcodeSymbolsMap['4'] = new BarcodeSymbol('4', 4, new byte[] { 1, 1, 1, 3, 3, 1, 1, 1, 3 });
            barcodeSymbolsMap['5'] = new BarcodeSymbol('5', 5, new byte[] { 3, 1, 1, 3, 3, 1, 1, 1, 1 });
            barcodeSymbolsMap['6'] = new BarcodeSymbol('6', 6, new byte[] { 1, 1, 3, 3, 3, 1, 1, 1, 1 });
            barcodeSymbolsMap['7'] = new BarcodeSymbol('7', 7, new byte[] { 1, 1, 1, 3, 1, 1, 3, 1, 3 });
            barcodeSymbolsMap['8'] = new BarcodeSymbol('8', 8, new byte[] { 3, 1, 1, 3, 1, 1, 3, 1, 1 });
            barcodeSymbolsMap['9'] = new BarcodeSymbol('9', 9, new byte[] { 1, 1, 3, 3, 1, 1, 3, 1, 1 });
            barcodeSymbolsMap['A'] = new BarcodeSymbol('A', 10, new byte[] { 3, 1, 1, 1, 1, 3, 1, 1, 3 });
            barcodeSymbolsMap['B'] = new BarcodeSymbol('B', 11, new byte[] { 1, 1, 3, 1, 1, 3, 1, 1, 3 });
            barcodeSymbolsMap['C'] = new BarcodeSymbol('C', 12, new byte[] { 3, 1, 3, 1, 1, 3, 1, 1, 1 });
            barcodeSymbolsMap['D'] = new BarcodeSymbol('D', 13, new byte[] { 1, 1, 1, 1, 3, 3, 1, 1, 3 });
            barcodeSymbolsMap['E'] = new BarcodeSymbol('E', 14, new byte[] { 3, 1, 1, 1, 3, 3, 1, 1, 1 });
            barcodeSymbolsMap['F'] = new BarcodeSymbol('F', 15, new byte[] { 1, 1, 3, 1, 3, 3, 1, 1, 1 });
            barcodeSymbolsMap['G'] = new BarcodeSymbol('G', 16, new byte[] { 1, 1, 1, 1, 1, 3, 3, 1, 3 });
            barcodeSymbolsMap['H'] = new BarcodeSymbol('H', 17, new byte[] { 3, 1, 1, 1, 1, 3, 3, 1, 1 });
            barcodeSymbolsMap['I'] = new BarcodeSymbol('I', 18, new byte[] { 1, 1, 3, 1, 1, 3, 3, 1, 1 });
            barcodeSymbolsMap['J'] = new BarcodeSymbol('J', 19, new byte[] { 1, 1, 1, 1, 3, 3, 3, 1, 1 });
            barcodeSymbolsMap['K'] = new BarcodeSymbol('K', 20, new byte[] { 3, 1, 1, 1, 1, 1, 1, 3, 3 });
            barcodeSymbolsMap['L'] = new BarcodeSymbol('L', 21, new byte[] { 1, 1, 3, 1, 1, 1, 1, 3, 3 });
            barcodeSymbolsMap['M'] = new BarcodeSymbol('M', 22, new byte[] { 3, 1, 3, 1, 1, 1, 1, 3, 1 });
            barcodeSymbolsMap['N'] = new BarcodeSymbol('N', 23, new byte[] { 1, 1, 1, 1, 3, 1, 1, 3, 3 });
            barcodeSymbolsMap['O'] = new BarcodeSymbol('O', 24, new byte[] { 3, 1, 1, 1, 3, 1, 1, 3, 1 });
            barcodeSymbolsMap['P'] = new BarcodeSymbol('P', 25, new byte[] { 1, 1, 3, 1, 3, 1, 1, 3, 1 });
            barcodeSymbolsMap['Q'] = new BarcodeSymbol('Q', 26, new byte[] { 1, 1, 1, 1, 1, 1, 3, 3, 3 });
            barcodeSymbolsMap['R'] = new BarcodeSymbol('R', 27, new byte[] { 3, 1, 1, 1, 1, 1, 3, 3, 1 });
            barcodeSymbolsMap['S'] = new BarcodeSymbol('S', 28, new byte[] { 1, 1, 3, 1, 1, 1, 3, 3, 1 });
            barcodeSymbolsMap['T'] = new BarcodeSymbol('T', 29, new byte[] { 1, 1, 1, 1, 3, 1, 3, 3, 1 });
            barcodeSymbolsMap['U'] = new BarcodeSymbol('U', 30, new byte[] { 3, 3, 1, 1, 1, 1, 1, 1, 3 });
            barcodeSymbolsMap['V'] = new BarcodeSymbol('V', 31, new byte[] { 1, 3, 3, 1, 1, 1, 1, 1, 3 });
            barcodeSymbolsMap['W'] = new BarcodeSymbol('W', 32, new byte[] { 3, 3, 3, 1, 1, 1, 1, 1, 1 });
            barcodeSymbolsMap['X'] = new BarcodeSymbol('X', 33, new byte[] { 1, 3, 1, 1, 3, 1, 1, 1, 3 });
            barcodeSymbolsMap['Y'] = new BarcodeSymbol('Y', 34, new byte[] { 3, 3, 1, 1, 3, 1, 1, 1, 1 });
            barcodeSymbolsMap['Z'] = new BarcodeSymbol('Z', 35, new byte[] { 1, 3, 3, 1, 3, 1, 1, 1, 1 });
            barcodeSymbolsMap['-'] = new BarcodeSymbol('-', 36, new byte[] { 1, 3, 1, 1, 1, 1, 3, 1, 3 });
            barcodeSymbolsMap['.'] = new BarcodeSymbol('.', 37, new byte[] { 3, 3, 1, 1, 1, 1, 3, 1, 1 });
            barcodeSymbolsMap[' '] = new BarcodeSymbol(' ', 38, new byte[] { 1, 3, 3, 1, 1, 1, 3, 1, 1 });
            barcodeSymbolsMap['$'] = new BarcodeSymbol('$', 39, new byte[] { 1, 3, 1, 3, 1, 3, 1, 1, 1 });
            barcodeSymbolsMap['/'] = new BarcodeSymbol('/', 40, new byte[] { 1, 3, 1, 3, 1, 1, 1, 3, 1 });
            barcodeSymbolsMap['+'] = new BarcodeSymbol('+', 41, new byte[] { 1, 3, 1, 1, 1, 3, 1, 3, 1 });
            barcodeSymbolsMap['%'] = new BarcodeSymbol('%', 42, new byte[] { 1, 1, 1, 3, 1, 3, 1, 3, 1 });
            // The start and stop mark; it takes no part in the check character.
            barcodeSymbolsMap['*'] = new BarcodeSymbol('*', 0, new byte[] { 1, 3, 1, 1, 3, 1, 3, 1, 1 });
        }

        /// <summary>
        /// Returns the modulo 43 check character when the checksum is enabled.
        /// </summary>
        protected internal override char[] GetCheckSumSymbols()
        {
            if (!enableCheckSum || string.IsNullOrEmpty(data))
            {
                return null;
            }

            // The sum runs over the encoded symbols, so the extended variant adds up the base
            // symbols its characters expand into.
            string encodedData = GetDataToEncode(data);
            int sum = 0;
            for (int i = 0; i < encodedData.Length; i++)
            {
                sum += barcodeSymbolsMap[encodedData[i]].CheckValue;
            }

            return new char[] { GetSymbolByValue(sum % 43) };
        }

        /// <summary>
        /// Gets the width of a symbol.
        /// </summary>
        internal override double GetSymbolWidth(char symbol)
        {
            BarcodeSymbol barcodeSymbol = barcodeSymbolsMap[symbol];

            if (barcodeSymbol == null)
            {
                return 0;
            }

            return barcodeSymbol.GetWidth(wideToNarrowRatio);
        }

        /// <summary>
        /// Draws a symbol: wide elements are wideToNarrowRatio narrow units wide.
        /// </summary>
        internal override double UpdateSymbol(char symbol, double left, double top, double barsHeight, double unitOfMeasure)
        {
            BarcodeSymbol barcodeSymbol = barcodeSymbolsMap[symbol];

            double x = left + this.left;
            if (barcodeSymbol != null)
            {
                for (int i = 0; i < barcodeSymbol.Bars.Length; i++)
                {
                    double width = barcodeSymbol.Bars[i] > 1 ? unitOfMeasure * wideToNarrowRatio : unitOfMeasure;

                    // Even indexes are bars; odd indexes are spaces and only advance the position.
                    if (i % 2 == 0)
                    {
                        this.currentUserData.FillRectangle(x + barWidthReduction / 2, top, width - barWidthReduction, barsHeight, barColor);
                    }

                    x += width;
                }
            }

            return x - this.left - left;
        }
    }
}
