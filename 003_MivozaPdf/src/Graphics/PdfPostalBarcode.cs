/*
 * Draws height-coded postal barcodes: Render lays out one UniformBarcodeSymbol per key at a fixed
 * pitch, and UpdateSymbol turns each pattern value into a bar of a set height and vertical
 * position. Text room is made by shrinking the bar height before any bar is drawn.
 */
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    public abstract class PdfPostalBarcode : Pdf1DBarcode
    {
        public PdfPostalBarcode()
        {

        }

        public PdfPostalBarcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            enableCheckSum = true;
        }

        protected internal override void Render()
        {
            string symbols = GetBarcodeSymbols();
            double barcodeWidth = GetBarcodeWidth();
            if (barcodeWidth == 0)
                return;

            double fontHeight = 0;
            double currentWidth = 0;
            // Bars get Height minus SplitConnection and UpdateComponent modules, and a further
            // font size plus 1 when text is shown; Top and TopEmbedded also move the bar top to
            // nameID + fontHeight + 1.
            double height = Height;
            height = height - (SplitConnection + UpdateComponent) * xDimension;
            double width = Width;
            double startBr = nameID + SplitConnection * xDimension;
            string data = GetBarcodeText();

            if (barcodeTextPosition != PdfBarcodeTextPosition.None)
            {
                currentWidth = font.ExitAssembly(data);
                fontHeight = font.Size;
                height = height - fontHeight - 1;
                if (barcodeTextPosition == PdfBarcodeTextPosition.Top || barcodeTextPosition == PdfBarcodeTextPosition.TopEmbedded)
                    startBr = nameID + fontHeight + 1;
            }

            if (backgroundColor != null)
                currentUserData.FillRectangle(left, nameID, width, Height, backgroundColor);

            double startHorz = ClonePciture * xDimension;
            for (int i = 0; i < symbols.Length; i++)
            {
                double dumm = UpdateSymbol(symbols[i], startHorz, startBr, height, xDimension);
                // Each key advances by its drawn width plus intercharacterGapSize modules.
                startHorz = startHorz + dumm + intercharacterGapSize * xDimension;
            }

            if (barcodeTextPosition != PdfBarcodeTextPosition.None)
            {
                PdfStringVerticalAlign verticalAlign = barcodeTextPosition == PdfBarcodeTextPosition.Top || barcodeTextPosition == PdfBarcodeTextPosition.TopEmbedded ? PdfStringVerticalAlign.Top : PdfStringVerticalAlign.Bottom;
                // Text is drawn across the full area, aligned top or bottom, so it falls in the
                // space the shortened bars left.
                currentUserData.DrawText(data, font, left, nameID + SplitConnection * xDimension, width, Height - (SplitConnection + UpdateComponent) * xDimension, currentWidth, verticalAlign, textColor, backgroundColor);
            }
        }

        internal override double UpdateSymbol(char symbol, double startHorz, double startBr, double v2, double uwidth)
        {
            // A direct cast: a map entry of another BarcodeSymbol type throws
            // InvalidCastException, while a null entry draws nothing and returns 0.
            UniformBarcodeSymbol dimmer = (UniformBarcodeSymbol)barcodeSymbolsMap[symbol];

            double result = startHorz;
            startHorz = left + startHorz;

            if (dimmer != null)
            {
                // Value 2 is full height, 1 the lower half, 3 the top 5/8, 6 the lower 5/8, 0 the
                // middle quarter from 3/8 to 5/8; other values draw nothing but keep their slot.
                // Each bar takes one uwidth plus one uwidth space, with no space after the last,
                // so three bars return 5 × uwidth.
                for (int i = 0; i < dimmer.Bars.Length; i++)
                {
                    if (dimmer.Bars[i] == 1)
                        currentUserData.FillRectangle(startHorz + barWidthReduction / 2, startBr + v2 / 2, uwidth - barWidthReduction, v2 / 2, barColor);

                    if (dimmer.Bars[i] == 2)
                        currentUserData.FillRectangle(startHorz + barWidthReduction / 2, startBr, uwidth - barWidthReduction, v2, barColor);

                    if (dimmer.Bars[i] == 3)
                        currentUserData.FillRectangle(startHorz + barWidthReduction / 2, startBr, uwidth - barWidthReduction, 5 * v2 / 8, barColor);

                    if (dimmer.Bars[i] == 0)
                        currentUserData.FillRectangle(startHorz + barWidthReduction / 2, startBr + 3 * v2 / 8, uwidth - barWidthReduction, 2 * v2 / 8, barColor);

                    if (dimmer.Bars[i] == 6)
                        currentUserData.FillRectangle(startHorz + barWidthReduction / 2, startBr + 3 * v2 / 8, uwidth - barWidthReduction, 5 * v2 / 8, barColor);

                    startHorz += uwidth;
                    if (i != dimmer.Bars.Length - 1)
                        startHorz += uwidth;
                }
            }
            return (startHorz - left) - result;
        }
    }
}
