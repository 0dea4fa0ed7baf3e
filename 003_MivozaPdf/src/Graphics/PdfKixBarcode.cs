/*
 * Reuses the four-state base symbol map and clears the start and stop symbols to '\0'.
 * GetCheckSumSymbols returns null instead of a check character.
 */
namespace Mivoza.Pdf.Graphics
{
    public class PdfKixBarcode : PdfRm4sccBarcode
    {
        public PdfKixBarcode()
            : base()
        {
        }

        public PdfKixBarcode(string data)
            : base(data)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            startSymbol = '\0';
            stopSymbol = '\0';
        }

        protected internal override char[] GetCheckSumSymbols()
        {
            return null;
        }
    }
}
