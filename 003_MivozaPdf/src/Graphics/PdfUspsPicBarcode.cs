using System;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the USPS PIC barcode symbology.
    /// </summary>
    public class PdfUspsPicBarcode : PdfCode128CBarcode
    {
        /// <summary>
        /// Represents the USPS PIC barcode symbology.
        /// </summary>
        public PdfUspsPicBarcode()
        {
        }

        /// <summary>
        /// Represents the USPS PIC barcode symbology.
        /// </summary>
        /// <param name="data">Data.</param>
        public PdfUspsPicBarcode(string data) : base(data)
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            allowedSymbols = "0123456789";
            // Either 21 or 29 digits are accepted; the check digit is appended, giving 22 or 30.
            requiredLength = new int[2] { 21, 29 };
            showCheckSum = true;
            enableCheckSum = true;
            drawsFnc1 = true;
        }

        /// <summary>
        /// Gets the barcode text.
        /// </summary>
        /// <returns></returns>
        protected override string GetBarcodeText()
        {
            string formattedData = GetDataForChecksum();
            // A 22-digit result is grouped 4-4-4-4-4-2; other lengths use
            // the 30-digit grouping 3-5-4-4-4-4-4-2.
            if (formattedData.Length == 22)
                return formattedData.Substring(0, 4) + " " + formattedData.Substring(4, 4) + " " + formattedData.Substring(8, 4) + " " + formattedData.Substring(12, 4) + " " + formattedData.Substring(16, 4) + " " + formattedData.Substring(20);

            return formattedData.Substring(0, 3) + " " + formattedData.Substring(3, 5) + " " + formattedData.Substring(8, 4) + " " + formattedData.Substring(12, 4) + " " + formattedData.Substring(16, 4) + " " + formattedData.Substring(20, 4) + " " + formattedData.Substring(24, 4) + " " + formattedData.Substring(28);
        }

        /// <summary>
        /// Gets the data used to calculate checksum.
        /// </summary>
        /// <returns></returns>
        protected internal override string GetDataForChecksum()
        {
            string dataToCalculateChecksum = data;
            if (dataToCalculateChecksum.StartsWith("420"))
                dataToCalculateChecksum = dataToCalculateChecksum.Substring(8);

            int oddSum = 0;
            int evenSum = 0;
            int index;
            for (index = 0; index < dataToCalculateChecksum.Length; index++)
            {
                // Even positions counted from the left get weight 3 and odd positions weight 1.
                if (index % 2 == 0)
                    evenSum += 3 * ((byte)dataToCalculateChecksum[index] - 48);
                else
                    oddSum += (byte)dataToCalculateChecksum[index] - 48;
            }
            int remainder = (oddSum + evenSum) % 10;
            // The final mod 10 turns a remainder of 0 into check digit 0 rather than 10.
            int checkDigit = (10 - remainder) % 10;
            return data + (char)(checkDigit + 48);
        }

        /// <summary>
        /// Gets the barcode symbols.
        /// </summary>
        /// <returns></returns>
        protected override string GetBarcodeSymbols()
        {
            string startSym = (startSymbol == 0 || !showStartStopCharacters ? "" : new string(startSymbol, 1));
            string stopSym = (stopSymbol == 0 || !showStartStopCharacters ? "" : new string(stopSymbol, 1));

            string gs1 = new string('\u00F0', 1);
            char[] checkSumSymbols = GetCheckSumSymbols();

            string upsData = GetDataForChecksum();
            // GetCheckSumSymbols adds the base Code 128 symbol check character after the data,
            // which already carries its own check digit.
            string newCharSets = startSym + gs1 + GetDataToEncode(upsData) + checkSumSymbols[0] + stopSym;

            return newCharSets;
        }
    }
}
