using System.Collections.Generic;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Represents a read-only collection of PdfVisualImage instances.
    /// </summary>
    public class PdfVisualImageCollection : System.Collections.ObjectModel.ReadOnlyCollection<PdfVisualImage>
    {
        internal PdfVisualImageCollection(IList<PdfVisualImage> images)
            : base(images)
        {

        }
    }
}
