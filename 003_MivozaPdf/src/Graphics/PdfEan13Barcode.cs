/*
 * Configures the EAN base for 12 data digits encoded as two groups of six, with the computed check
 * digit kept inside the printed groups rather than drawn on its own.
 */
namespace Mivoza.Pdf.Graphics
{
    public class PdfEan13Barcode : PdfEanBarcode
    {
        //constructors

        public PdfEan13Barcode()
        {
        }

        public PdfEan13Barcode(string data)
            : base(data)
        {
        }


        protected override void Initialize()
        {
            base.Initialize();
            separateCheckDigit = false;
            splitData = true;
            requiredLength = new int[] { 12 };
            groupEncodeCount = 6;
            groupDisplayCount = 6;
        }
    }
}
