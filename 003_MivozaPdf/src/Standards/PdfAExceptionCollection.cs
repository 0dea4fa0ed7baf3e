using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Standards
{
    /// <summary>
    /// Represents read only collection of PDF/A-related exceptions.
    /// </summary>
    public class PdfAExceptionCollection : ReadOnlyCollection<PdfAException>
    {
        /// <summary>
        /// Wraps the list without copying, so the collection reflects any later changes made to the
        /// list.
        /// </summary>
        internal PdfAExceptionCollection(List<PdfAException> exceptions)
          : base(exceptions)
        {
        }
    }
}
