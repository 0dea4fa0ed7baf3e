/*
 * Configures the EAN base for ten data characters, with separateCheckDigit cleared, splitData set
 * and groups of six for encoding and display. GetDataPrefix returns "49", and ten digits plus
 * those two make twelve.
 */
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Graphics
{
    public class PdfJan13Barcode : PdfEanBarcode
    {
        public PdfJan13Barcode()
            : base()
        {
        }

        public PdfJan13Barcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            separateCheckDigit = false;
            splitData = true;
            requiredLength = new int[] { 10 };
            groupEncodeCount = 6;
            groupDisplayCount = 6;
        }

        protected override string GetDataPrefix()
        {
            return "49";
        }
    }
}
