using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Represents collection of PdfTextFragment type.
    /// </summary>
    public sealed class PdfTextFragmentCollection : ReadOnlyCollection<PdfTextFragment>
    {
        /// <summary>
        /// Wraps the given list without copying, so later changes to that list show through this
        /// collection.
        /// </summary>
        internal PdfTextFragmentCollection(IList<PdfTextFragment> list)
            : base(list)
        {
        }
    } // End public sealed class PdfTextFragmentCollection 
}
