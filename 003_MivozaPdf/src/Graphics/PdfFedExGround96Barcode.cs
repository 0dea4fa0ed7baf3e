namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Creates FedEx ground 96 barcode, which is similar to Code128C, used to encode shipping codes.
    /// </summary>
    public class PdfFedExGround96Barcode : PdfCode128CBarcode
    {
        public PdfFedExGround96Barcode()
        {

        }
        public PdfFedExGround96Barcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            allowedSymbols = "0123456789";
            requiredLength = new int[] { 21 };
            showCheckSum = true;
            enableCheckSum = true;
            drawsFnc1 = true;
        }

        protected override string GetBarcodeText()
        {
            string cstr = GetDataForChecksum();
            return "(" + cstr.Substring(0, 7) + ") " + cstr.Substring(7,7) + " " + cstr.Substring(14);
        }

        /// <summary>
        /// Only the 14 digits at positions 7–20 are weighted, alternately 1 and 3, and (10 − sum
        /// mod 10) mod 10 is appended. Example: "000000012345678901234" gives 29 + 3 × 26 = 107,
        /// check 3, printed as "(0000000) 1234567 89012343".
        /// </summary>
        protected internal override string GetDataForChecksum()
        {
            string data10 = data.Substring(7, 14);
            int oddSum = 0;
            int evenSum = 0;
            for (int i = 0; i < data10.Length; i++)
            {
                if (i % 2 == 0)
                    oddSum += data10[i] - 48;
                else
                    evenSum += 3 * (data10[i] - 48);
            }

            int checkDigit = (oddSum + evenSum) % 10;
            checkDigit = (10 - checkDigit) % 10;

            return this.data + (char)(checkDigit + 48);
        }

        protected override string GetBarcodeSymbols()
        {
            string start = startSymbol == (char)0 || !showStartStopCharacters ? "" : new string(startSymbol, 1);
            string stop = stopSymbol == (char)0 || !showStartStopCharacters ? "" : new string(stopSymbol, 1);
            string startC = new string('\u00F0', 1);
            char[] csd = GetCheckSumSymbols();
            string data = GetDataForChecksum();
            data = start + startC + GetDataToEncode(data) + csd[0] + stop;
            return data;
        }
    }
}
