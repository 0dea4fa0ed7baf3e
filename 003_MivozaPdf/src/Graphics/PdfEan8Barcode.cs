/*
 * Configures the EAN base for 7 data digits in two groups of four with no leading printed digit,
 * and replaces the left-half encoding because no parity row is chosen.
 */
using System.Linq;
using System.Text;

namespace Mivoza.Pdf.Graphics
{
    public class PdfEan8Barcode : PdfEanBarcode
    {
        //constructors
        public PdfEan8Barcode()
        {
        }

        public PdfEan8Barcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            separateCheckDigit = false;
            splitData = true;
            requiredLength = new int[] { 7 };
            groupEncodeCount = 4;
            groupDisplayCount = 4;
        }

        protected override string GetFirstDigit()
        {
            return "";
        }

        /// <summary>
        /// The left four digits become plain keys 0–9 with no 16 offset, then middleSymbol, then
        /// the last four as '0'–'9'; e.g. "12345670" gives keys 1,2,3,4, middle, "5670".
        /// </summary>
        protected override string GetDataToEncode(string originalData)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < 4; i++)
            {
                int code = originalData[i] - 48;
                sb.Append((char)code);
            }

            sb.Append(middleSymbol);
            sb.Append(originalData.Substring(4));
            return sb.ToString();
        }
    }
}
