/*
 * Configures the EAN base for nine data characters, with separateCheckDigit cleared, splitData set
 * and groups of six for encoding and display. GetDataPrefix returns "978", and nine digits plus
 * those three make twelve.
 */
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Graphics
{
    public class PdfIsbnBarcode : PdfEanBarcode
    {
        public PdfIsbnBarcode()
            : base()
        {
        }

        public PdfIsbnBarcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            separateCheckDigit = false;
            splitData = true;
            requiredLength = new int[] { 9 };
            groupEncodeCount = 6;
            groupDisplayCount = 6;
        }

        protected override string GetDataPrefix()
        {
            return "978";
        }
    }
}
