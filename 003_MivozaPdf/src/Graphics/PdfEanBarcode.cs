/*
 * Builds and draws EAN-style barcodes on top of Pdf1DBarcode. Initialize fills barcodeSymbolsMap
 * and the parity tables; GetBarcodeText appends a weighted check digit; GetDataToEncode turns the
 * digits into map keys, left-half digits keeping code 0–9 or moving 16 higher as the parity row
 * says, right-half digits staying '0'–'9'. Render draws each key through UpdateSymbol and places
 * the printed digits around the bars. The EAN-13 and EAN-8 subclasses call base.Initialize first,
 * then set requiredLength, the group counts and the splitData and separateCheckDigit flags read by
 * Render and GetActualWidth. DrawSupplement adds an optional 2- or 5-digit supplement.
 */
using System;
using System.Linq;
using System.Text;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    public abstract class PdfEanBarcode : Pdf1DBarcode
    {
        /// <summary>
        /// Backs FirstDigitOnSameBaseline; Render reads it only when placing the first digit in the
        /// embedded text modes.
        /// </summary>
        bool variablePosition = false;
        protected string supplement;
        protected PdfBarcodeTextPosition supplementTextPosition;
        protected double supplementYDimension;
        /// <summary>
        /// Width adjustment, scaled by the module width, that UpdateSymbol applies to the keys
        /// named in its switch; the constructors set it to 0 and no other code here assigns it.
        /// </summary>
        private double barWidthCorrection;
        /// <summary>
        /// Digit symbols per half of the bars; Render multiplies it by digitModules and xDimension
        /// to size each text group.
        /// </summary>
        protected int groupEncodeCount;
        protected int groupDisplayCount;
        private int digitModules;
        /// <summary>
        /// When true, the check digit is measured in GetActualWidth, cut from the grouped text and
        /// drawn by itself after the bars.
        /// </summary>
        protected bool separateCheckDigit;
        /// <summary>
        /// When true, Render prints the text as two groups and keeps the symbol at index
        /// symbols.Length / 2 at full bar height.
        /// </summary>
        protected bool splitData;
        protected char middleSymbol;
        /// <summary>
        /// Indexed by the first digit; each row holds one offset, 0 or 16, per left-half position,
        /// added to that digit's code in GetDataToEncode.
        /// </summary>
        private byte[][] firstDigitParity;
        private byte[][] supplement2Parity;
        private byte[][] supplement5Parity;
        /// <summary>
        /// Gap in modules before the supplement; GetSupplementWidth adds it and DrawSupplement
        /// subtracts it again to find the drawn width.
        /// </summary>
        private double supplementGap;

        //constructors

        public PdfEanBarcode()
        {
            barWidthCorrection = 0d;
            variablePosition = false;
        }

        public PdfEanBarcode(string data)
            : base(data)
        {
            barWidthCorrection = 0d;
            variablePosition = false;
        }

        //public properties
        /// <summary>
        /// Gets or sets a value indicating whether the first digit is printed on the same base line with the data or not.
        /// <para>Set to false by default, the human readable string renders first digit smaller and lower than the rest of the text.</para>
        /// </summary>
        public bool FirstDigitOnSameBaseline
        {
            get { return variablePosition; }
            set { variablePosition = value; }
        }

        /// <summary>
        /// Gets or sets the 2 or 5 digit supplement appended to the barcode.
        /// </summary>
        public string Supplement
        {
            get { return supplement; }
            set
            {
                // Null or empty skips all checks and removes the supplement; otherwise characters
                // are checked before length, so "12a" fails on the character, not the length.
                if (value != null && value.Length > 0)
                {
                    for (int j = 0; j < value.Length; j++)
                    {
                        if (allowedSymbols.IndexOf(value[j]) == -1)
                            throw new ArgumentOutOfRangeException("Supplement", "Invalid characters in data supplement");
                    }

                    if (value.Length != 2 && value.Length != 5)
                        throw new ArgumentOutOfRangeException("Supplement", "Supplement allows only 2 or 5 digits.");
                }
                supplement = value;
            }
        }

        /// <summary>
        /// Gets or sets PdfBarcodeTextPosition value that specifies the position of the supplement human readable string.
        /// </summary>
        /// <value>The supplement text position.</value>
        public PdfBarcodeTextPosition SupplementTextPosition
        {
            get { return supplementTextPosition; }
            set { supplementTextPosition = value; }
        }

        /// <summary>
        /// Gets or sets the supplement barcode height, in device coordinates. (inches, millimeters, etc).
        /// </summary>
        /// <value>The supplement Y dimension.</value>
        public double SupplementYDimension
        {
            get { return supplementYDimension; }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("SupplementYDimension", "SupplementYDimension can not be less than or equal to zero.");

                supplementYDimension = value;
            }
        }

        protected override void Initialize()
        {
            // Seven modules per digit and a ten-module supplement gap; both are multiplied by
            // xDimension where used.
            digitModules = 7;
            supplementGap = 10;
            font.Size = 8.0d;

            startSymbol = '\u00FD';
            middleSymbol = '\u00FE';
            stopSymbol = '\u00FF';

            allowedSymbols = "0123456789";
            intercharacterGapSize = 0.0d;
            enableCheckSum = true;
            showCheckSum = true;
            // BottomEmbedded is one of the two modes in which Render draws bars and digits itself
            // instead of calling base.Render.
            barcodeTextPosition = PdfBarcodeTextPosition.BottomEmbedded;
            supplementTextPosition = PdfBarcodeTextPosition.Top;

            //prepare tables
            firstDigitParity = new byte[10][];
            // A 16 moves that position's digit to the key 16 higher: for first digit 1 the row
            // {0,0,16,0,16,16} turns left digits 2,3,4,5,6,7 into keys 2,3,20,5,22,23; row 0
            // leaves all six unchanged.
            firstDigitParity[0] = new byte[6] { 0, 0, 0, 0, 0, 0 };
            firstDigitParity[1] = new byte[6] { 0, 0, 16, 0, 16, 16 };
            firstDigitParity[2] = new byte[6] { 0, 0, 16, 16, 0, 16 };
            firstDigitParity[3] = new byte[6] { 0, 0, 16, 16, 16, 0 };
            firstDigitParity[4] = new byte[6] { 0, 16, 0, 0, 16, 16 };
            firstDigitParity[5] = new byte[6] { 0, 16, 16, 0, 0, 16 };
            firstDigitParity[6] = new byte[6] { 0, 16, 16, 16, 0, 0 };
            firstDigitParity[7] = new byte[6] { 0, 16, 0, 16, 0, 16 };
            firstDigitParity[8] = new byte[6] { 0, 16, 0, 16, 16, 0 };
            firstDigitParity[9] = new byte[6] { 0, 16, 16, 0, 16, 0 };

            supplement2Parity = new byte[4][];
            supplement2Parity[0] = new byte[2] { 0, 0 };
            supplement2Parity[1] = new byte[2] { 0, 16 };
            supplement2Parity[2] = new byte[2] { 16, 0 };
            supplement2Parity[3] = new byte[2] { 16, 16 };

            supplement5Parity = new byte[10][];
            supplement5Parity[0] = new byte[5] { 16, 16, 0, 0, 0 };
            supplement5Parity[1] = new byte[5] { 16, 0, 16, 0, 0 };
            supplement5Parity[2] = new byte[5] { 16, 0, 0, 16, 0 };
            supplement5Parity[3] = new byte[5] { 16, 0, 0, 0, 16 };
            supplement5Parity[4] = new byte[5] { 0, 16, 16, 0, 0 };
            supplement5Parity[5] = new byte[5] { 0, 0, 16, 16, 0 };
            supplement5Parity[6] = new byte[5] { 0, 0, 0, 16, 16 };
            supplement5Parity[7] = new byte[5] { 0, 16, 0, 16, 0 };
            supplement5Parity[8] = new byte[5] { 0, 16, 0, 0, 16 };
            supplement5Parity[9] = new byte[5] { 0, 0, 16, 0, 16 };

            // Keys 0–9 and 16–25 start with a zero entry, which UpdateSymbol skips without
            // switching between bar and space, so these patterns begin with a space while '0'–'9'
            // begin with a bar.
            barcodeSymbolsMap['\u0000'] = new BarcodeSymbol('\u0000', 0, new byte[] { 0, 3, 2, 1, 1 });
            barcodeSymbolsMap['\u0001'] = new BarcodeSymbol('\u0001', 1, new byte[] { 0, 2, 2, 2, 1 });
            barcodeSymbolsMap['\u0002'] = new BarcodeSymbol('\u0002', 2, new byte[] { 0, 2, 1, 2, 2 });
            barcodeSymbolsMap['\u0003'] = new BarcodeSymbol('\u0003', 3, new byte[] { 0, 1, 4, 1, 1 });
            barcodeSymbolsMap['\u0004'] = new BarcodeSymbol('\u0004', 4, new byte[] { 0, 1, 1, 3, 2 });
            barcodeSymbolsMap['\u0005'] = new BarcodeSymbol('\u0005', 5, new byte[] { 0, 1, 2, 3, 1 });
            barcodeSymbolsMap['\u0006'] = new BarcodeSymbol('\u0006', 6, new byte[] { 0, 1, 1, 1, 4 });
            barcodeSymbolsMap['\u0007'] = new BarcodeSymbol('\u0007', 7, new byte[] { 0, 1, 3, 1, 2 });
            barcodeSymbolsMap['\u0008'] = new BarcodeSymbol('\u0008', 8, new byte[] { 0, 1, 2, 1, 3 });
            barcodeSymbolsMap['\u0009'] = new BarcodeSymbol('\u0009', 9, new byte[] { 0, 3, 1, 1, 2 });
            barcodeSymbolsMap['\u0010'] = new BarcodeSymbol('\u0010', 0, new byte[] { 0, 1, 1, 2, 3 });
            barcodeSymbolsMap['\u0011'] = new BarcodeSymbol('\u0011', 1, new byte[] { 0, 1, 2, 2, 2 });
            barcodeSymbolsMap['\u0012'] = new BarcodeSymbol('\u0012', 2, new byte[] { 0, 2, 2, 1, 2 });
            barcodeSymbolsMap['\u0013'] = new BarcodeSymbol('\u0013', 3, new byte[] { 0, 1, 1, 4, 1 });
            barcodeSymbolsMap['\u0014'] = new BarcodeSymbol('\u0014', 4, new byte[] { 0, 2, 3, 1, 1 });
            barcodeSymbolsMap['\u0015'] = new BarcodeSymbol('\u0015', 5, new byte[] { 0, 1, 3, 2, 1 });
            barcodeSymbolsMap['\u0016'] = new BarcodeSymbol('\u0016', 6, new byte[] { 0, 4, 1, 1, 1 });
            barcodeSymbolsMap['\u0017'] = new BarcodeSymbol('\u0017', 7, new byte[] { 0, 2, 1, 3, 1 });
            barcodeSymbolsMap['\u0018'] = new BarcodeSymbol('\u0018', 8, new byte[] { 0, 3, 1, 2, 1 });
            barcodeSymbolsMap['\u0019'] = new BarcodeSymbol('\u0019', 9, new byte[] { 0, 2, 1, 1, 3 });
            barcodeSymbolsMap['0'] = new BarcodeSymbol('0', 0, new byte[] { 3, 2, 1, 1 });
            barcodeSymbolsMap['1'] = new BarcodeSymbol('1', 1, new byte[] { 2, 2, 2, 1 });
            barcodeSymbolsMap['2'] = new BarcodeSymbol('2', 2, new byte[] { 2, 1, 2, 2 });
            barcodeSymbolsMap['3'] = new BarcodeSymbol('3', 3, new byte[] { 1, 4, 1, 1 });
            barcodeSymbolsMap['4'] = new BarcodeSymbol('4', 4, new byte[] { 1, 1, 3, 2 });
            barcodeSymbolsMap['5'] = new BarcodeSymbol('5', 5, new byte[] { 1, 2, 3, 1 });
            barcodeSymbolsMap['6'] = new BarcodeSymbol('6', 6, new byte[] { 1, 1, 1, 4 });
            barcodeSymbolsMap['7'] = new BarcodeSymbol('7', 7, new byte[] { 1, 3, 1, 2 });
            barcodeSymbolsMap['8'] = new BarcodeSymbol('8', 8, new byte[] { 1, 2, 1, 3 });
            barcodeSymbolsMap['9'] = new BarcodeSymbol('9', 9, new byte[] { 3, 1, 1, 2 });
            barcodeSymbolsMap['\u00F0'] = new BarcodeSymbol('\u00F0', 0, new byte[] { 1, 1, 2 });
            barcodeSymbolsMap['\u00F1'] = new BarcodeSymbol('\u00F1', 1, new byte[] { 0, 1, 1 });
            // Start and stop are three one-module elements, 3 modules wide, matching the sw width
            // Render uses to offset the text.
            barcodeSymbolsMap['\u00FD'] = new BarcodeSymbol('\u00FD', 0, new byte[] { 1, 1, 1 });
            barcodeSymbolsMap['\u00FE'] = new BarcodeSymbol('\u00FE', 0, new byte[] { 0, 1, 1, 1, 1, 1 });
            barcodeSymbolsMap['\u00FF'] = new BarcodeSymbol('\u00FF', 0, new byte[] { 1, 1, 1 });
        }

        /// <summary>
        /// Returns the first character of GetBarcodeText, the digit that picks the parity row and
        /// is printed left of the bars; EAN-8 overrides it with an empty string.
        /// </summary>
        protected virtual string GetFirstDigit()
        {
            string data = GetBarcodeText();
            return data.Substring(0, 1);
        }

        /// <summary>
        /// Only the two embedded modes add text room: the first digit's font.ExitAssembly value,
        /// then either the check digit's value when separateCheckDigit is set or the first digit's
        /// value a second time. With EAN-8 the first digit is empty, so neither first-digit term is
        /// added. The supplement width is added in every mode.
        /// </summary>
        protected override double GetActualWidth()
        {
            double width = base.GetActualWidth();

            if (barcodeTextPosition == PdfBarcodeTextPosition.TopEmbedded || barcodeTextPosition == PdfBarcodeTextPosition.BottomEmbedded)
            {
                string firstDigit = GetFirstDigit();
                if (firstDigit.Length > 0)
                    width += font.ExitAssembly(firstDigit);

                //first and last digit
                if (separateCheckDigit)
                {
                    char[] cd = GetCheckSumSymbols();
                    width += font.ExitAssembly(new string(cd));
                }
                else if (firstDigit.Length > 0)
                {
                    width += font.ExitAssembly(firstDigit);
                }
            }

            width += GetSupplementWidth();
            return width;
        }

        protected override double GetActualHeight()
        {
            // Top and Bottom add a full font size; the embedded modes add only half, because
            // Render shortens the data bars by half a font size to make room.
            double height = yDimension + (SplitConnection + UpdateComponent) * xDimension;
            if (barcodeTextPosition != PdfBarcodeTextPosition.None)
            {
                double fontHeight = font.Size;
                if (barcodeTextPosition == PdfBarcodeTextPosition.Top || barcodeTextPosition == PdfBarcodeTextPosition.Bottom)
                    height += fontHeight;

                if (barcodeTextPosition == PdfBarcodeTextPosition.TopEmbedded || barcodeTextPosition == PdfBarcodeTextPosition.BottomEmbedded)
                    height += fontHeight / 2;
            }
            return height;
        }

        protected internal override char[] GetCheckSumSymbols()
        {
            return GetCheckSumSymbols(data);
        }

        /// <summary>
        /// Weights digits from the right 3, 1, 3, ... over GetDataPrefix() + data and returns what
        /// lifts the sum to a multiple of ten. Example: "123456789012" sums
        /// 6+1+0+9+24+7+18+5+12+3+6+1 = 92, so the check digit is 10 − 2 = 8.
        /// </summary>
        protected char[] GetCheckSumSymbols(string data)
        {
            char[] result = new char[1];
            int totalSum = 0;
            bool oddPosition = true;
            string dataWithPrefix = GetDataPrefix() + data;
            for (int i = dataWithPrefix.Length - 1; i >= 0; i--)
            {
                int K = oddPosition ? 3 : 1;
                int currentDigit = dataWithPrefix[i] - 48;
                totalSum += currentDigit * K;
                oddPosition = !oddPosition;
            }
            // A sum divisible by ten must give '0'; the subtraction branch would yield 10, which
            // is not a digit.
            if (totalSum % 10 == 0)
                result[0] = '0';
            else
                result[0] = (char)(48 + (10 - (totalSum % 10)));

            return result;
        }

        /// <summary>
        /// This full string feeds GetDataToEncode, GetFirstDigit and the printed text, so the check
        /// digit appears in all three only while enableCheckSum is true.
        /// </summary>
        protected override string GetBarcodeText()
        {
            char[] csd = null;
            string cstr = "";
            if (enableCheckSum)
            {
                csd = GetCheckSumSymbols();
                for (int i = 0; i < csd.Length; i++)
                {
                    cstr += csd[i];
                }
            }

            return GetDataPrefix() + data + cstr;
        }

        /// <summary>
        /// Empty here; whatever a subclass returns is weighted into the check digit and printed
        /// before the data.
        /// </summary>
        protected virtual string GetDataPrefix()
        {
            return "";
        }

        protected override string GetBarcodeSymbols()
        {
            // A start or stop key of (char)0, or showStartStopCharacters false, leaves that guard
            // out of the symbol string.
            string start = startSymbol == (char)0 || !showStartStopCharacters ? "" : new string(startSymbol, 1);
            string stop = stopSymbol == (char)0 || !showStartStopCharacters ? "" : new string(stopSymbol, 1);
            string originalData = GetBarcodeText();
            string result = start + GetDataToEncode(originalData) + stop;
            return result;
        }

        /// <summary>
        /// Expects the full text with its leading digit: for 13 characters barcodeLength is 6, so
        /// characters 1–6 become keys with their parity offsets, then middleSymbol, then characters
        /// 7–12 as '0'–'9'. Example: "1234567890128" gives keys 2,3,20,5,22,23, middle, "890128";
        /// the leading digit is not encoded as bars.
        /// </summary>
        protected override string GetDataToEncode(string originalData)
        {
            StringBuilder sb = new StringBuilder();

            int zeroCode = originalData[0] - 48;
            byte[] bs = firstDigitParity[zeroCode];

            int barcodeLength = (originalData.Length - 1) / 2;
            for (int i = 1; i <= barcodeLength; i++)
            {
                int code = originalData[i] - 48;
                code = code + bs[i - 1];
                sb.Append((char)code);
            }

            sb.Append(middleSymbol);
            sb.Append(originalData.Substring(barcodeLength + 1));
            return sb.ToString();
        }

        /// <summary>
        /// Picks the supplement parity row; callers must use it only when supplement is non-empty.
        /// Two digits: value mod 4, e.g. "34" gives 2. Five digits: 3 × (1st + 3rd + 5th) + 9 ×
        /// (2nd + 4th), mod 10; e.g. "52495" gives 42 + 99 = 141, so row 1.
        /// </summary>
        int GetSupplementParity()
        {
            int pair = 0;
            if (supplement.Length == 2)
            {
                int a = int.Parse(supplement);
                pair = a % 4;
            }
            if (supplement.Length == 5)
            {
                int a = (supplement[0] - 48);
                int b = (supplement[1] - 48);
                int c = (supplement[2] - 48);
                int d = (supplement[3] - 48);
                int e = (supplement[4] - 48);
                int pairR = (a + c + e) * 3;
                int pairQ = (b + d) * 9;
                pair = ((pairR + pairQ) % 10);
            }

            return pair;
        }

        private string GetSupplementSymbols()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('\u00F0');
            int pair = GetSupplementParity();
            byte[] bs = supplement.Length == 2 ? supplement2Parity[pair] : supplement5Parity[pair];
            for (int i = 0; i < supplement.Length; i++)
            {
                int code = supplement[i] - 48;
                code = code + bs[i];
                sb.Append((char)code);
                if (i != supplement.Length - 1)
                    sb.Append('\u00F1');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sums each supplement key's pattern width at one unit per module, times xDimension, then
        /// adds supplementGap and DeleteEmulator modules; with no supplement it returns 0, so
        /// GetActualWidth adds nothing.
        /// </summary>
        private double GetSupplementWidth()
        {
            double result = 0;
            if (supplement != null && supplement.Length > 0)
            {
                string barData = GetSupplementSymbols();
                for (int i = 0; i < barData.Length; i++)
                {
                    BarcodeSymbol pattern = barcodeSymbolsMap[barData[i]];
                    result += pattern.GetWidth(1.0d) * xDimension;
                }
                result = result + supplementGap * xDimension + DeleteEmulator * xDimension;
            }
            return result;
        }

        /// <summary>
        /// In the embedded modes this draws bars and digits directly: bars run left to right from
        /// after the first digit's text width, and the text groups are placed at offsets computed
        /// from the same widths.
        /// </summary>
        protected internal override void Render()
        {
            double xdim = xDimension;
            double ydim = yDimension;
            double height = GetActualHeight();
            double width = Width;
            double currentWidth = 0.0d;
            double fontHeight = 0.0d;
            string data = GetBarcodeText();
            currentWidth = font.ExitAssembly(data);
            fontHeight = font.Size;


            // Outside the two embedded modes the base class draws bars and text, and only the
            // supplement is added here.
            if (barcodeTextPosition != PdfBarcodeTextPosition.TopEmbedded && barcodeTextPosition != PdfBarcodeTextPosition.BottomEmbedded)
            {
                base.Render();
                DrawSupplement(height - (SplitConnection + UpdateComponent) * xdim, fontHeight);
                return;
            }

            string symbols = GetBarcodeSymbols(); 
            double barcodeWidth = GetBarcodeWidth();
            if (barcodeWidth == 0)
                return;

            double leftBrTop = nameID + SplitConnection * xdim;

            if (backgroundColor != null)
                currentUserData.FillRectangle(left, nameID, width, height, backgroundColor);

            // From here height excludes the SplitConnection and UpdateComponent modules; the text
            // boxes below use this value.
            height = height - (SplitConnection + UpdateComponent) * xdim;

            //Draw first digit and last digit as normal text
            double firstDigitWidth = font.ExitAssembly(GetFirstDigit());
            double lastDigitWidth = 0;
            char[] csd;
            if (separateCheckDigit)
            {
                csd = GetCheckSumSymbols();
                lastDigitWidth = font.ExitAssembly(new string(csd));
            }

            double currentLeft = firstDigitWidth + ClonePciture * xdim;

            //draw the barcode symbols

            double tOff = 0;
            double startX = 0;
            double startXOff = 0;
            double width2;
            int i;

            for (i = 0; i < symbols.Length; i++)
            {
                // Guards keep full height, data symbols lose half a font size. EAN-13 gives start,
                // six digits, middle, six digits, stop: 15 keys, and 15 / 2 = 7 is the middle;
                // EAN-8 gives 11 keys and index 5.
                if (i == 0 || i == symbols.Length - 1 || (splitData && i == symbols.Length / 2))
                {
                    startXOff = 0;
                }
                else
                {
                    startXOff = fontHeight / 2;
                }

                // TopEmbedded moves guards down half a font size and data bars a full font size,
                // leaving the top free for text; for BottomEmbedded startX stays 0 and data bars
                // end half a font size above the guards.
                if (barcodeTextPosition == PdfBarcodeTextPosition.TopEmbedded)
                {
                    startX = startXOff + fontHeight / 2;
                }

                width2 = UpdateSymbol(symbols[i], currentLeft, leftBrTop + startX, ydim - startXOff, xdim);
                currentLeft = currentLeft + width2;
            }

            PdfStringVerticalAlign aVAlign = barcodeTextPosition == PdfBarcodeTextPosition.TopEmbedded ? PdfStringVerticalAlign.Top : PdfStringVerticalAlign.Bottom;

            if (firstDigitWidth > 0)
            {
                // With variablePosition false the first digit's box starts half a font size lower
                // and is one font size shorter than the full box used when it is true.
                double yDisplayOut = variablePosition ? leftBrTop : leftBrTop + fontHeight / 2;
                double heightDisplayOut = variablePosition ? height : height - fontHeight;
                currentUserData.DrawText(GetFirstDigit(), font, left + ClonePciture * xdim, yDisplayOut, firstDigitWidth, heightDisplayOut, firstDigitWidth, PdfStringHorizontalAlign.Left, aVAlign, textColor, null);
            }

            // sw is the 3-module start guard width, used to place the text groups after the guard.
            double sw = 3 * xdim;
            if (splitData)
            {
                int offset = firstDigitWidth > 0 ? 1 : 0;
                // S is one encoded half: 7 modules × 6 digits = 42 modules for EAN-13, 28 for
                // EAN-8.
                double S = digitModules * xdim * groupEncodeCount;
                // offset skips a separately printed first digit: "1234567890128" gives groups
                // "234567" and "890128"; EAN-8, with no first digit, gives "1234" and "5670".
                string text = data.Substring(offset, groupDisplayCount);
                currentWidth = font.ExitAssembly(text);
                currentUserData.DrawText(text, font, left + ClonePciture * xdim + firstDigitWidth + sw, leftBrTop, S, height, currentWidth, aVAlign, textColor, null);

                text = data.Substring(groupDisplayCount + offset);
                if (separateCheckDigit)
                    text = text.Substring(0, text.Length - 1);
                currentWidth = font.ExitAssembly(text);
                currentUserData.DrawText(text, font, left + ClonePciture * xdim + firstDigitWidth + sw + S + sw + xdim, leftBrTop, S, height, currentWidth, aVAlign, textColor, null);

            }
            else
            {

                // Without splitData the digits form one box sized for requiredLength[0] symbols
                // plus a guard, minus the first digit and, when separate, the check digit.
                currentWidth = digitModules * xdim * requiredLength[0] + sw;
                string text = data;
                if (firstDigitWidth > 0)
                    text = text.Substring(1);
                if (separateCheckDigit)
                    text = text.Substring(0, text.Length - 1);
                currentUserData.DrawText(text, font, left + ClonePciture * xdim + firstDigitWidth + 1 + sw, leftBrTop, currentWidth, height, currentWidth, aVAlign, textColor, null);

            }

            if (separateCheckDigit)
            {
                PdfStringVerticalAlign verticalAlign = barcodeTextPosition == PdfBarcodeTextPosition.TopEmbedded ? PdfStringVerticalAlign.Top : PdfStringVerticalAlign.Bottom;

                // Taken from base.GetActualWidth so the text and supplement widths this class adds
                // are not counted.
                double BarcodeWidth = base.GetActualWidth() - (ClonePciture + DeleteEmulator) * xdim;

                //draw last digit
                string text = data.Substring(data.Length - 1);
                currentUserData.DrawText(text, font, left + ClonePciture * xdim + firstDigitWidth + BarcodeWidth, leftBrTop + fontHeight / 2, lastDigitWidth, height - fontHeight, lastDigitWidth, PdfStringHorizontalAlign.Right, verticalAlign, textColor, null);
            }

            DrawSupplement(height - (SplitConnection + UpdateComponent) * xdim, fontHeight);
        }

        /// <summary>
        /// Draws one key at startHorz, relative to left, and returns the distance used. Even
        /// pattern entries are bars, odd ones spaces; a zero entry neither draws, advances nor
        /// flips the alternation, and bars no wider than barWidthReduction are skipped but still
        /// advance. Example: start guard {1,1,1} at width x draws bars at 0 and 2x and returns 3x.
        /// </summary>
        internal override double UpdateSymbol(char symbol, double startHorz, double startBr, double v2, double uwidth)
        {
            int drawRect = 1;
            double drawH = 0;
            switch (symbol)
            {
                // The first key list gets drawH = barWidthCorrection, the second its negation;
                // each bar is narrowed by uwidth × drawH (widened when negative), and advances
                // alternately lose and gain that amount, starting with a loss in both lists.
                case '\u0001':
                case '\u0002':
                case '\u0017':
                case '\u0018':
                case '7':
                case '8':
                    drawH = barWidthCorrection;
                    drawRect = -1;
                    break;
                case '\u0007':
                case '\u0008':
                case '\u0011':
                case '\u0012':
                case '1':
                case '2':
                    drawH = -barWidthCorrection;
                    drawRect = 1;
                    break;
            }

            BarcodeSymbol pattern = barcodeSymbolsMap[symbol];
            double currentStart = startHorz;
            startHorz += left;
            // If the map yields null, nothing is drawn and 0 is returned.
            if (pattern != null)
            {
                double startHorz2 = uwidth * drawH;
                for (int j = 0; j < pattern.Bars.Length; j++)
                {
                    if (j % 2 == 0 && (pattern.Bars[j] * uwidth - barWidthReduction) > 0)
                        currentUserData.FillRectangle(startHorz + barWidthReduction / 2, startBr, (pattern.Bars[j] * uwidth - barWidthReduction - startHorz2), v2, barColor);

                    if (pattern.Bars[j] > 0)
                    {
                        startHorz = startHorz + pattern.Bars[j] * uwidth + drawRect * startHorz2;
                        drawRect = -drawRect;
                    }
                }
            }

            return (startHorz - left) - currentStart;
        }

        /// <summary>
        /// Places the supplement against the right edge of Width and centers a block of fontHeight,
        /// the bar height supplementYDimension plus textHeight when text is shown, within
        /// barcodeHeight; nothing happens without a supplement.
        /// </summary>
        void DrawSupplement(double barcodeHeight, double textHeight)
        {
            if (supplement != null && supplement.Length > 0)
            {
                double uwidth = xDimension;
                double height = supplementYDimension;
                double fontHeight = height; //font supplement height same as barcode height
                if (supplementTextPosition != PdfBarcodeTextPosition.None)
                    fontHeight += textHeight;

                // Removing the gap leaves the supplement keys plus DeleteEmulator modules as the
                // width placed against the right edge.
                double supplementWidth = GetSupplementWidth() - supplementGap * uwidth;

                // This local left is relative and shadows the field, which UpdateSymbol adds; the
                // text call below names this.left explicitly.
                double left = Width - supplementWidth;
                double top = nameID + SplitConnection * uwidth + (barcodeHeight - fontHeight) / 2;
                double dummyTop = top;
                // Text on top sits above the bars, so the bars move down by textHeight inside the
                // centered block.
                if (supplementTextPosition == PdfBarcodeTextPosition.Top || supplementTextPosition == PdfBarcodeTextPosition.TopEmbedded)
                    dummyTop += textHeight;

                string dat = GetSupplementSymbols();
                double addWidth = 0;
                for (int i = 0; i < dat.Length; i++)
                {
                    addWidth = UpdateSymbol(dat[i], left, dummyTop, height, uwidth);
                    left += addWidth;
                }

                if (supplementTextPosition != PdfBarcodeTextPosition.None)
                {
                    PdfStringVerticalAlign verticalAlign = supplementTextPosition == PdfBarcodeTextPosition.TopEmbedded || supplementTextPosition == PdfBarcodeTextPosition.Top ? PdfStringVerticalAlign.Top : PdfStringVerticalAlign.Bottom;
                    double displayWidth = font.ExitAssembly(supplement);
                    currentUserData.DrawText(supplement, font, this.left + Width - supplementWidth, top, supplementWidth, fontHeight, displayWidth, verticalAlign, textColor, null);
                }
            }
        }
    }
}
