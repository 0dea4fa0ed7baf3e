/*
 * Models a go-to action whose /D entry holds a destination, and translates between that entry and
 * a PdfDestination object. When read from a dictionary, an array whose first element is a number
 * becomes a page-number destination and any other array becomes a direct-page destination. A
 * string becomes a named destination. The Destination setter writes the matching form back.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Destinations;

namespace Mivoza.Pdf.Actions
{
    /// <summary>
    /// Represents an action to display specific page.
    /// </summary>
    public class PdfGoToAction : PdfAction
    {
        private PdfDestination pdfDestination;

        /// <summary>
        /// Initializes new instance of the PdfGoToAction class.
        /// </summary>
        public PdfGoToAction() : base()
        {
            this.CosAction[PdfNames.S] = PdfNames.GoTo;
        }

        internal PdfGoToAction(PdfCosDictionary cosAction) : base(cosAction)
        {
            var destArray = cosAction[PdfNames.D] as PdfCosArray;
            if (destArray != null)
            {
                // For example, [0 /Fit] starts with a number and becomes a page-number
                // destination; an array starting with anything else takes the direct form.
                if (destArray[0] is PdfCosNumber)
                {
                    this.pdfDestination = new PdfPageNumberDestination(destArray);
                }
                else
                {
                    this.pdfDestination = new PdfPageDirectDestination(destArray);
                }
            }
            else
            {
                var destString = cosAction[PdfNames.D] as PdfCosString;
                if (destString != null)
                {
                    this.pdfDestination = new PdfNamedDestination();
                    (this.pdfDestination as PdfNamedDestination).CopyMenuItem = destString;
                }
            }
        }

        /// <summary>
        /// Gets or sets the PdfDestination to go to.
        /// </summary>
        public PdfDestination Destination
        {
            get
            {
                return this.pdfDestination;
            }
            set
            {
                // Assigning the instance already held is a no-op, so the dictionary is not
                // rewritten.
                if (this.pdfDestination != value)
                {
                    this.pdfDestination = value;
                    if (this.pdfDestination == null)
                    {
                        this.CosAction[PdfNames.D] = null;
                    }
                    else if (this.pdfDestination is PdfNamedDestination)
                    {
                        var namedDestination = this.pdfDestination as PdfNamedDestination;
                        // A named destination is written back as the string it holds rather than
                        // as an array.
                        this.CosAction[PdfNames.D] = namedDestination.CopyMenuItem;
                    }
                    else
                    {
                        this.CosAction[PdfNames.D] = this.pdfDestination.GenerateBitmap;
                    }
                }
            }
        }
    }
}
