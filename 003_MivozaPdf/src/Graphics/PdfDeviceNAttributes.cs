/*
 * Holds the Cos dictionary used as the optional fifth element of a DeviceN colour space array. The
 * internal constructor adopts an existing dictionary, and the public one starts from a new empty
 * container.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    public class PdfDeviceNAttributes
    {
        private PdfCosDictionary dictionary;

        internal PdfDeviceNAttributes(PdfCosDictionary dictionary)
        {
            this.dictionary = dictionary;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfDeviceNAttributes" /> class.
        /// </summary>
        public PdfDeviceNAttributes()
            : this(new PdfCosDictionaryContainer())
        {
        }

        /// <summary>
        /// The owning colour space copies this dictionary into its array when Attributes is
        /// assigned, so replacing it here later does not change that array.
        /// </summary>
        internal PdfCosDictionary CosDictionary
        {
            get
            {
                return this.dictionary;
            }

            set
            {
                this.dictionary = value;
            }
        }
    }
}
