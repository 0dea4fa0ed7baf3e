using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Content {
    /// <summary>
    /// Represents PDF visual object collection.
    /// </summary>
    public class PdfVisualObjectCollection : ReadOnlyCollection<PdfVisualObject> {
        /// <summary>
        /// A read-only view over the given list; the list itself is not copied.
        /// </summary>
        internal PdfVisualObjectCollection(IList<PdfVisualObject> list) : base(list) {}
    }

}
