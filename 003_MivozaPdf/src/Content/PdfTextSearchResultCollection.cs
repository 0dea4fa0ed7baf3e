using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Represents collection of PdfTextSearchResult type.
    /// </summary>
    public sealed class PdfTextSearchResultCollection : ReadOnlyCollection<PdfTextSearchResult>
    {
        /// <summary>
        /// Wraps the given list without copying, so later changes to that list show through this
        /// collection.
        /// </summary>
        internal PdfTextSearchResultCollection(IList<PdfTextSearchResult> list)
            : base(list)
        {
        }
    } // End public sealed class PdfTextSearchResultCollection : ReadOnlyCollection<PdfTextSearchResult>
}
