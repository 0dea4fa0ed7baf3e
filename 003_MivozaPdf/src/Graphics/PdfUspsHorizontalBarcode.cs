/*
 * Draws the USPS Horizontal mark as a vertical stack of horizontal bars. Initialize fixes the
 * layout values, GetDataToEncode turns the data into a run of '1' characters, and Render draws one
 * bar per character of GetBarcodeSymbols. Because the bars lie on their side, GetActualWidth is
 * based on bar length (yDimension) and GetActualHeight on the symbol width times xDimension. Text
 * is off by default and is drawn only when barcodeTextPosition is changed from None.
 */
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the USPS Horizontal barcode symbology.
    /// </summary>
    public class PdfUspsHorizontalBarcode : Pdf1DBarcode
    {
        /// <summary>
        /// Represents the USPS Horizontal barcode symbology.
        /// </summary>
        public PdfUspsHorizontalBarcode()
        {
        }

        /// <summary>
        /// Represents the USPS Horizontal barcode symbology.
        /// </summary>
        /// <param name="data">Data.</param>
        public PdfUspsHorizontalBarcode(string data) : base(data)
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            QuietZones.Left = QuietZones.Right = QuietZones.Top = QuietZones.Bottom = 1;
            stopSymbol = 'E';
            barcodeTextPosition = PdfBarcodeTextPosition.None;
            allowedSymbols = "1";
            // In Render each bar is xDimension (9) tall and yDimension (72) long, and bars start 2
            // * xDimension (18) apart.
            xDimension = 9;
            yDimension = 72;
            intercharacterGapSize = 0;

            barcodeSymbolsMap['1'] = new Mivoza.Pdf.Pcl.BarcodeSymbol('1', 1, new byte[] { 1, 1 });
            barcodeSymbolsMap['E'] = new Mivoza.Pdf.Pcl.BarcodeSymbol('E', 1, new byte[] { 1 });
        }

        /// <summary>
        /// Gets the actual width of the barcode.
        /// </summary>
        protected override double GetActualWidth()
        {
            // Bar length plus the SplitConnection and UpdateComponent margins, each counted in
            // xDimension units; text at Top or Bottom adds the font size.
            double width = (yDimension + ((SplitConnection + UpdateComponent) * xDimension));
            if (barcodeTextPosition == PdfBarcodeTextPosition.Top || barcodeTextPosition == PdfBarcodeTextPosition.Bottom)
            {
                if (font != null)
                    width = width + font.Size;
            }

            return width;
        }

        /// <summary>
        /// Gets the actual height of the barcode.
        /// </summary>
        protected override double GetActualHeight()
        {
            return GetBarcodeWidth() * xDimension;
        }

        /// <summary>
        /// Peforms barcode drawing.
        /// </summary>
        protected internal override void Render()
        {
            string barcodeSymbols = GetBarcodeSymbols();
            double width = GetActualWidth();

            // Nothing is drawn, not even the background, when the computed width is zero.
            if (width == 0)
                return;

            double textWidth = 0;
            double textHeight = 0;

            double height = Height;
            double fullWidth = Width;

            double barTop = nameID + (SplitConnection * xDimension);
            string barcodeText = GetBarcodeText();

            if (barcodeTextPosition != PdfBarcodeTextPosition.None)
            {
                // font must be set whenever a position other than None is used, since its text
                // width and size are read here.
                textWidth = font.ExitAssembly(barcodeText);
                textHeight = font.Size;
            }

            if (backgroundColor != null)
                currentUserData.FillRectangle(left, nameID, fullWidth, height, backgroundColor);

            // The height left for the text box after both margins are removed.
            height = height - (((SplitConnection + UpdateComponent)) * xDimension);

            if (barcodeTextPosition != PdfBarcodeTextPosition.None)
            {
                if (barcodeTextPosition == PdfBarcodeTextPosition.Top || barcodeTextPosition == PdfBarcodeTextPosition.Bottom)
                {
                    if (barcodeTextPosition == PdfBarcodeTextPosition.Top)
                        barTop = barTop + textHeight + 1;
                }
            }
            double barLeft = left + (ClonePciture * xDimension);
            // Only the number of characters matters, not their values; three characters draw bars
            // at barTop, barTop + 18 and barTop + 36 with the default xDimension.
            for (int i = 0; i < barcodeSymbols.Length; i++)
            {
                currentUserData.FillRectangle(barLeft, barTop, yDimension, xDimension, barColor);
                barTop = barTop + (2 * xDimension);
            }

            if (barcodeTextPosition != PdfBarcodeTextPosition.None)
            {
                PdfStringVerticalAlign verticalAlign = (barcodeTextPosition == PdfBarcodeTextPosition.Top ||
                    barcodeTextPosition == PdfBarcodeTextPosition.TopEmbedded) ? PdfStringVerticalAlign.Top : PdfStringVerticalAlign.Bottom;

                // The text box starts below the top margin and spans the whole width and the
                // reduced height; Top and TopEmbedded align text to the top, every other position
                // to the bottom.
                currentUserData.DrawText(barcodeText, font, left, nameID + (SplitConnection * xDimension), width, height, textWidth, verticalAlign,
                    textColor, backgroundColor);
            }
        }

        /// <summary>
        /// Get data to be encoded by barcode encoder.
        /// </summary>
        /// <param name="originalData">Original data.</param>
        protected override string GetDataToEncode(string originalData)
        {
            // Yields one '1' fewer than the input length, so "111" gives "11"; an empty input
            // gives a length of -1, for which PadLeft throws ArgumentOutOfRangeException.
            return "".PadLeft(originalData.Length - 1, '1');
        }
    }
}
