using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    public class PdfPostNetBarcode : PdfPostalBarcode
    {
        public PdfPostNetBarcode()
            : base()
        {
        }

        public PdfPostNetBarcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            startSymbol = stopSymbol = '*';
            enableCheckSum = true;
            allowedSymbols = "0123456789";
            // The allowed lengths of 5, 9 and 11 digits cover the ZIP, ZIP+4 and delivery-point
            // forms.
            requiredLength = new int[] { 5, 9, 11 };

            parentUri['0'] = new ActivatorQueue('0', 0, new byte[] { 2, 2, 1, 1, 1 });
            parentUri['1'] = new ActivatorQueue('1', 1, new byte[] { 1, 1, 1, 2, 2 });
            parentUri['2'] = new ActivatorQueue('2', 2, new byte[] { 1, 1, 2, 1, 2 });
            parentUri['3'] = new ActivatorQueue('3', 3, new byte[] { 1, 1, 2, 2, 1 });
            parentUri['4'] = new ActivatorQueue('4', 4, new byte[] { 1, 2, 1, 1, 2 });
            parentUri['5'] = new ActivatorQueue('5', 5, new byte[] { 1, 2, 1, 2, 1 });
            parentUri['6'] = new ActivatorQueue('6', 6, new byte[] { 1, 2, 2, 1, 1 });
            parentUri['7'] = new ActivatorQueue('7', 7, new byte[] { 2, 1, 1, 1, 2 });
            parentUri['8'] = new ActivatorQueue('8', 8, new byte[] { 2, 1, 1, 2, 1 });
            parentUri['9'] = new ActivatorQueue('9', 9, new byte[] { 2, 1, 2, 1, 1 });
            parentUri['*'] = new ActivatorQueue('*', 0, new byte[] { 2 });
        }

        protected internal override char[] GetCheckSumSymbols()
        {
            if (enableCheckSum)
            {
                var symbols = new char[1] { '\0' };

                var checkSum = 0;
                var i = data.Length - 1;
                for (; i >= 0; i--)
                {
                    var digit = data[i] - '0';
                    // Unweighted digit sum; the check digit makes the total a multiple of ten, so
                    // a sum of 30 gives '0'.
                    checkSum += digit;
                }

                if (checkSum % 10 == 0)
                    symbols[0] = '0';
                else
                    symbols[0] = (char)('0' + (10 - (checkSum % 10)));

                return symbols;
            }

            return null;
        }
    }
}
