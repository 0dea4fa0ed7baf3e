using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Represents collection of PdfTextWord type.
    /// </summary>
    public sealed class PdfTextWordCollection : ReadOnlyCollection<PdfTextWord>
    {
        /// <summary>
        /// Wraps the given list without copying, so later changes to that list show through.
        /// </summary>
        internal PdfTextWordCollection(IList<PdfTextWord> list)
            : base(list)
        {
        }
    } // End public sealed class PdfTextWordCollection : ReadOnlyCollection<PdfTextWord>
}
