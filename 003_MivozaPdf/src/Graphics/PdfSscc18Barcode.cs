using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the Serial Shipping Container Code (SSCC-18) barcode symbology.
    /// </summary>
    public class PdfSscc18Barcode : PdfCode128CBarcode
    {
        /// <summary>
        /// Represents the Serial Shipping Container Code (SSCC-18) barcode symbology.
        /// </summary>
        public PdfSscc18Barcode()
        {
        }

        /// <summary>
        /// Represents the Serial Shipping Container Code (SSCC-18) barcode symbology.
        /// </summary>
        /// <param name="data">Data.</param>
        public PdfSscc18Barcode(string data) : base(data)
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            // Only the 17 digits before the check digit are accepted; the check digit is always
            // computed here.
            base.Initialize();
            allowedSymbols = "0123456789";
            requiredLength = new int[1] { 17 };
            showCheckSum = true;
            enableCheckSum = true;
            drawsFnc1 = true;
        }

        /// <summary>
        /// Gets the check sum symbol.
        /// </summary>
        /// <returns></returns>
        protected internal override char[] GetCheckSumSymbols()
        {
            if (enableCheckSum)
            {
                char[] checkSum = new char[1];
                int result = 0;
                bool weightThree = true;

                // Weights run from the rightmost digit, 3,1,3,...; for example 00000000000000001
                // gives weighted sum 3, so the check digit is 7.
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    int mnozenie = (weightThree) ? 3 : 1;
                    int number = (int)data[i] - 48;
                    result = result + (number * mnozenie);
                    weightThree = !weightThree;
                }

                // A sum that is a multiple of ten gives '0'; otherwise 10 minus the remainder
                // keeps the digit within 1..9.
                if (result % 10 == 0)
                    checkSum[0] = '0';
                else
                    checkSum[0] = (char)(48 + (10 - result % 10));

                return checkSum;
            }

            return null;
        }

        /// <summary>
        /// Gets the digits drawn after FNC1: the application identifier, the data and its check digit.
        /// </summary>
        /// <returns></returns>
        protected internal override string GetDataForChecksum()
        {
            return "00" + data + GetCheckSumSymbols()[0];
        }

        /// <summary>
        /// Gets the barcode text.
        /// </summary>
        /// <returns></returns>
        protected override string GetBarcodeText()
        {
            string checkSumText = "";

            if (showCheckSum)
            {
                char[] checkSumSymbols = GetCheckSumSymbols();
                if (checkSumSymbols != null)
                    checkSumText = new string(checkSumSymbols[0], 1);
            }
            return "(00)" + data + checkSumText;
        }

        /// <summary>
        /// Gets the barcode symbols.
        /// </summary>
        /// <returns></returns>
        protected override string GetBarcodeSymbols()
        {
            string startSym = (startSymbol == 0 || !showStartStopCharacters ? "" : new string(startSymbol, 1));
            string stopSym = (stopSymbol == 0 || !showStartStopCharacters ? "" : new string(stopSymbol, 1));

            // This character is placed right after start as the GS1 marker, followed by
            // application identifier 00.
            string gs1 = new string('\u00F0', 1);
            // The Code 128 check character, counted over FNC1 and the digit pairs.
            char[] checkSumSymbols = base.GetCheckSumSymbols();
            // When enableCheckSum is false GetCheckSumSymbols returns null and this line throws;
            // Initialize turns it on.
            string checkSum = new string(checkSumSymbols[0], 1);

            string newCharSets = startSym + gs1 + GetDataToEncode(GetDataForChecksum()) + checkSum + stopSym;

            return newCharSets;
        }
    }
}
