using System;
using System.Text;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    /// <summary>
    /// A URI action causes a URI to be resolved.
    /// </summary>
    public class PdfUriAction : PdfAction
    {
        //=======================================================//
        #region Constructors
        //=======================================================//

        /// <summary>
        /// This constructor is used by the inflater. 
        /// </summary>
        internal PdfUriAction(PdfCosDictionary dictionary)
            : base(dictionary)
        {

        }

        /// <summary>
        /// Constructs an instance of the <see cref="PdfUriAction">PdfUriAction</see> class.
        /// </summary>
        public PdfUriAction()
        {
            // /S marks the dictionary as a URI action.
            CosAction[PdfNames.S] = PdfNames.URI;
        }

        /// <summary>
        /// Constructs an instance of the <see cref="PdfUriAction">PdfUriAction</see> class.
        /// </summary>
        /// <param name="uri">A string that contains an uri to launch on a PdfAction event.</param>
        /// <exception cref="ArgumentNullException">Thrown when uri is null.</exception>
        public PdfUriAction(string uri)
            : this()
        {
            // The property setter throws on null, so a null argument fails here, after /S has been
            // written.
            this.URI = uri;
        }

        #endregion

        //=======================================================//
        #region Properties
        //=======================================================//

        /// <summary>
        /// Gets or sets an uri to resolve.
        /// </summary>
        /// <value>A string that contains the uri to resolve.</value>
        /// <exception cref="ArgumentNullException">Thrown when property is set to null.</exception>
        public string URI
        {
            get
            {
                string uri = "";

                // A missing /URI entry, or one that is not a string, reads as an empty string.
                PdfCosString urlDecoded = CosAction[PdfNames.URI] as PdfCosString;
                if (urlDecoded != null)
                {
                    // Raw bytes, when present, are decoded as UTF-8 rather than taken from Value.
                    if (urlDecoded.BinaryValue != null)
                    {
                        uri = Encoding.UTF8.GetString(urlDecoded.BinaryValue, 0, urlDecoded.BinaryValue.Length);
                    }
                    else
                    {
                        uri = urlDecoded.Value;
                    }
                }

                return uri;
            }
            set
            {
                // Null is rejected, but an empty string is accepted and stored.
                if (value == null)
                {
                    throw new ArgumentNullException("URI");
                }

                CosAction[PdfNames.URI] = new PdfCosString(value);
            }
        }

        #endregion
    }
}
