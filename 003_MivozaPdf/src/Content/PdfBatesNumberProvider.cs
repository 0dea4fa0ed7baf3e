using System.Globalization;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Provides information to build Bates number to apply to PDF document pages.
    /// </summary>
    public class PdfBatesNumberProvider
    {
        private int startNumber;
        private int numberOfDigits;
        private string prefix;
        private string suffix;

        /// <summary>
        /// Initializes a new instance of PdfBatesNumberProvider class.
        /// </summary>
        public PdfBatesNumberProvider()
        {
            // Defaults give "000001" for the first page.
            startNumber = 1;
            numberOfDigits = 6;
            prefix = "";
            suffix = "";
        }

        /// <summary>
        /// Gets or sets the first number to apply to a document page.
        /// </summary>
        public int StartNumber
        {
            get
            {
                return startNumber;
            }
            set
            {
                startNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of digits to display in Bates number for document pages.
        /// </summary>
        public int NumberOfDigits
        {
            get
            {
                return numberOfDigits;
            }
            set
            {
                numberOfDigits = value;
            }
        }

        /// <summary>
        /// Gets or sets the Bates number prefix.
        /// </summary>
        public string Prefix
        {
            get
            {
                return prefix;
            }
            set
            {
                // Null is kept as an empty string so the formatted number never holds "null" text.
                prefix = value ?? "";
            }
        }

        /// <summary>
        /// Gets or sets the Bates number suffix.
        /// </summary>
        public string Suffix
        {
            get
            {
                return suffix;
            }
            set
            {
                suffix = value ?? "";
            }
        }

        /// <summary>
        /// Builds an XML-like Bates element; prefix and suffix are inserted without escaping, so
        /// quote or angle-bracket characters pass into the output unchanged.
        /// </summary>
        internal string DetachAspect()
        {
            return string.Format(CultureInfo.InvariantCulture, "<Bates start=\"{0}\" ndigits=\"{1}\" prefix=\"{2}\" suffix=\"{3}\"/>",
                startNumber, numberOfDigits, prefix, suffix);
        }

        /// <summary>
        /// Page index is zero-based and added to the start number; with start 1, 6 digits and
        /// prefix "AB", index 4 gives "AB000005". A number longer than the digit count is not cut.
        /// </summary>
        internal string GenerateBitmap(int pageIndex)
        {
            int number = this.startNumber + pageIndex;

            // Invariant culture keeps digits free of locale formatting.
            string digits = number.ToString(CultureInfo.InvariantCulture).PadLeft(numberOfDigits, '0');

            string batesNumber = $"{prefix}{digits}{suffix}";

            return batesNumber;
        }
    }
}
