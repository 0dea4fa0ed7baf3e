/*
 * Draws a digit-only Code 25 barcode whose symbols are lists of bar and space elements, where a
 * value above 1 marks a wide element and 1 a narrow one. Initialize sets the digit patterns, the
 * 'þ' start and 'ÿ' stop entries and a wide-to-narrow ratio of 3, which WideToNarrowRatio lets
 * callers change. GetSymbolWidth passes that ratio to the symbol's GetWidth, and UpdateSymbol
 * multiplies the narrow width by it for each wide element. GetCheckSumSymbols derives one check
 * digit from the data modulo 10.
 */
using System;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a Code 25 non-typed barcode.
    /// </summary>
    public class PdfCode25Barcode : Pdf1DBarcode
    {
        /// <summary>
        /// Contains a wide to narrow ratio.
        /// </summary>
        protected double wideToNarrowRatio;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCode25Barcode"/> class.
        /// </summary>
        public PdfCode25Barcode()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCode25Barcode"/> class and sets the data to be encoded.
        /// </summary>
        /// <param name="data">The data.</param>
        public PdfCode25Barcode(String data)
            :
            base(data)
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
        /// Initializes Code 25 barcode.
        /// </summary>
        protected override void Initialize()
        {
            startSymbol = 'þ';
            stopSymbol = 'ÿ';
            allowedSymbols = "0123456789";
            // Default ratio. Width and drawing calls read the field on every call, so a later
            // change through WideToNarrowRatio applies to them.
            wideToNarrowRatio = 3;

            barcodeSymbolsMap['0'] = new BarcodeSymbol('0', 0, new Byte[] { 1, 1, 1, 1, 3, 1, 3, 1, 1 });
            barcodeSymbolsMap['1'] = new BarcodeSymbol('1', 1, new Byte[] { 3, 1, 1, 1, 1, 1, 1, 1, 3 });
            barcodeSymbolsMap['2'] = new BarcodeSymbol('2', 2, new Byte[] { 1, 1, 3, 1, 1, 1, 1, 1, 3 });
            barcodeSymbolsMap['3'] = new BarcodeSymbol('3', 3, new Byte[] { 3, 1, 3, 1, 1, 1, 1, 1, 1 });
            barcodeSymbolsMap['4'] = new BarcodeSymbol('4', 4, new Byte[] { 1, 1, 1, 1, 3, 1, 1, 1, 3 });
            barcodeSymbolsMap['5'] = new BarcodeSymbol('5', 5, new Byte[] { 3, 1, 1, 1, 3, 1, 1, 1, 1 });
            barcodeSymbolsMap['6'] = new BarcodeSymbol('6', 6, new Byte[] { 1, 1, 3, 1, 3, 1, 1, 1, 1 });
            barcodeSymbolsMap['7'] = new BarcodeSymbol('7', 7, new Byte[] { 1, 1, 1, 1, 1, 1, 3, 1, 3 });
            barcodeSymbolsMap['8'] = new BarcodeSymbol('8', 8, new Byte[] { 3, 1, 1, 1, 1, 1, 3, 1, 1 });
            barcodeSymbolsMap['9'] = new BarcodeSymbol('9', 9, new Byte[] { 1, 1, 3, 1, 1, 1, 3, 1, 1 });

            // The start and stop entries have five elements and check value 0. The checksum reads
            // digits from data directly, not from these values.
            barcodeSymbolsMap['þ'] = new BarcodeSymbol('þ', 0, new Byte[] { 3, 1, 3, 1, 1 });
            barcodeSymbolsMap['ÿ'] = new BarcodeSymbol('ÿ', 0, new Byte[] { 3, 1, 1, 1, 3 });
        }

        /// <summary>
        /// Generates checksum.
        /// </summary>
        protected internal override char[] GetCheckSumSymbols()
        {
            if (enableCheckSum)
            {
                char[] checkSymbol = new char[1];

                int sum = 0;
                bool flag = true;
                // Walks from the last digit leftward with weights 3, 1, 3 and so on. For "123" the
                // sum is 3*3 + 2*1 + 1*3 = 14.
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    int coef = flag ? 3 : 1;

                    // The digit's value comes from its character code, not from its map entry.
                    int symbolValue = data[i] - '0';

                    sum += symbolValue * coef;
                    flag = !flag;
                }

                // A multiple of 10 needs check '0', since 10 - 0 would give the character after
                // '9'.
                if (sum % 10 == 0)
                {
                    checkSymbol[0] = '0';
                }
                else
                {
                    // For sum 14, 10 - 4 = 6, so the check digit is '6'. Empty data gives sum 0
                    // and check '0'.
                    checkSymbol[0] = (char)('0' + (10 - (sum % 10)));
                }

                return checkSymbol;
            }

            return null;
        }

        /// <summary>
        /// Gets the width of a symbol.
        /// </summary>
        /// <param name="currentUserData">The current barcode's char.</param>
        /// <returns></returns>
        internal override double GetSymbolWidth(char currentUserData)
        {
            BarcodeSymbol symbol = barcodeSymbolsMap[currentUserData];

            // An unmapped character measures 0 wide.
            if (symbol == null)
            {
                return 0;
            }

            // The current ratio is passed in, so a changed WideToNarrowRatio affects the measured
            // width.
            return symbol.GetWidth(wideToNarrowRatio);
        }

        /// <summary>
        /// Draws a symbol.
        /// </summary>
        /// <param name="currentUserData">Current barcode's char.</param>
        /// <param name="nameID">StartX.</param>
        /// <param name="keywordsCount">Barcode's bars level.</param>
        /// <param name="timerCount">Barcode's bar height.</param>
        /// <param name="uriLength">Barcode's bar length.</param>
        /// <returns></returns>
        internal override double UpdateSymbol(char currentUserData, double nameID, double keywordsCount, double timerCount, double uriLength)
        {
            BarcodeSymbol symbol = barcodeSymbolsMap[currentUserData];

            // prevUri keeps the caller's x, so the return value is only the distance this symbol
            // moved it.
            double prevUri = nameID;
            // Drawing is offset by the left field, and the return value subtracts it again.
            nameID += left;
            if (symbol != null)
            {
                for (int i = 0; i < symbol.Bars.Length; i++)
                {
                    // Even indexes are bars and get filled. Odd indexes are spaces and only move
                    // x.
                    if (i % 2 == 0)
                    {
                        if (symbol.Bars[i] > 1)
                        {
                            // Each bar is shifted right by half of barWidthReduction and narrowed
                            // by all of it, so it stays centred in its slot while x still advances
                            // by the full slot. this.currentUserData is the drawing field, and the
                            // parameter of the same name is the character being drawn.
                            this.currentUserData.FillRectangle
                                (
                                    nameID + barWidthReduction / 2, keywordsCount,
                                    uriLength * wideToNarrowRatio - barWidthReduction, timerCount, barColor
                                );

                            nameID += uriLength * wideToNarrowRatio;
                        }
                        else
                        {
                            this.currentUserData.FillRectangle(nameID + barWidthReduction / 2, keywordsCount, uriLength - barWidthReduction, timerCount, barColor);

                            nameID += uriLength;
                        }
                    }
                    else
                    {
                        if (symbol.Bars[i] > 1)
                        {
                            nameID += uriLength * wideToNarrowRatio;
                        }
                        else
                        {
                            nameID += uriLength;
                        }
                    }
                }
            }

            // For elements {3, 1, 1} with narrow width 2 and ratio 2.5, the result is 5 + 2 + 2 =
            // 9. An unmapped character draws nothing and returns 0.
            return nameID - left - prevUri;
        }
    }
}
