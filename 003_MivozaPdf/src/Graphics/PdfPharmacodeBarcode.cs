/*
 * Draws a barcode in which a number becomes a string of '0' and '1' characters, each drawn as one
 * wide or narrow bar. GetDataToEncode does the conversion and UpdateSymbol draws one bar per
 * character. ValidateData limits the number to 3 through 131070. The wide width comes from the
 * wideToNarrowRatio field declared here, and IntercharacterSpaceSize exposes the base's
 * intercharacterGapSize.
 */
using System.Text;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    public class PdfPharmacodeBarcode : Pdf1DBarcode
    {

        public PdfPharmacodeBarcode()
            : base()
        {
        }

        public PdfPharmacodeBarcode(string data)
            : base(data)
        {
        }

        protected double wideToNarrowRatio;

        public double WideToNarrowRatio
        {
            get { return wideToNarrowRatio; }
            set { wideToNarrowRatio = value; }
        }

        public double IntercharacterSpaceSize
        {
            get { return intercharacterGapSize; }
            set { intercharacterGapSize = value; }
        }

        protected override void Initialize()
        {
            startSymbol = '\0';
            stopSymbol = '\0';
            // The defaults are a narrow width of 1.44, wide bars three times as wide and a gap of
            // 2.8.
            xDimension = 1.44f;
            wideToNarrowRatio = 3d;
            intercharacterGapSize = 2.8f;

            allowedSymbols = "0123456789";

            barcodeSymbolsMap['0'] = new BarcodeSymbol('0', 0, new byte[] { 3 });
            barcodeSymbolsMap['1'] = new BarcodeSymbol('1', 1, new byte[] { 1 });
        }

        internal override double UpdateSymbol(char character, double x, double y, double height, double width)
        {
            var symbol = barcodeSymbolsMap[character];

            var originalX = x;
            x = left + x;

            // A bar entry above 1 (only '0', mapped to 3) is drawn wideToNarrowRatio times the
            // narrow width. barWidthReduction is taken half from each side, so the bar stays
            // centred in its slot.
            if (symbol.Bars[0] > 1)
            {
                currentUserData.FillRectangle(x + barWidthReduction / 2, y, width * wideToNarrowRatio - barWidthReduction, height, barColor);
                x += width * wideToNarrowRatio;
            }
            else
            {
                currentUserData.FillRectangle(x + barWidthReduction / 2, y, width - barWidthReduction, height, barColor);
                x += width;
            }

            // Only this bar's advance is returned, because x was shifted by left above; with the
            // default ratio a wide bar returns 3 * width.
            return x - left - originalX;
        }

        protected override string GetDataToEncode(string originalData)
        {
            var encodedValue = new StringBuilder();
            var dataValue = int.Parse(originalData);
            // Even values emit '0' and odd values emit '1', each put in front of what is already
            // there. For 5, the odd step gives "1" and leaves 2, then the even step gives "01" and
            // leaves 0. An input of 0 returns an empty string.
            while (dataValue != 0)
            {
                if (dataValue % 2 == 0)
                {
                    encodedValue.Insert(0, "0");
                    dataValue = (dataValue - 2) / 2;
                }
                else
                {
                    encodedValue.Insert(0, "1");
                    dataValue = (dataValue - 1) / 2;
                }
            }

            return encodedValue.ToString();
        }

        protected internal override bool ValidateData(string rawData)
        {
            var valid = base.ValidateData(rawData);
            // int.Parse runs only after the base validation has passed.
            if (valid)
            {
                var intData = int.Parse(rawData);
                valid = intData >= 3 && intData <= 131070;
            }

            return valid;
        }
    }
}
