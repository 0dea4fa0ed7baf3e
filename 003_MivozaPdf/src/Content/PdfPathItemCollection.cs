/*
 * Read-only view over a list of path items; only code within this assembly can create one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Content {
    /// <summary>
    /// Represents path items collection.
    /// </summary>
    public class PdfPathItemCollection : ReadOnlyCollection<PdfPathItem> {
        internal PdfPathItemCollection(IList<PdfPathItem> list) : base(list) {}
    }
}
