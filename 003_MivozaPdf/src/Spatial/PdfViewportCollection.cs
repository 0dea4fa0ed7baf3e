using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents array of viewport dictionaries.
    /// </summary>
    public class PdfViewportCollection : Collection<PdfViewport>
    {
        private PdfCosArray viewportArray;

        /// <summary>
        /// Initializes a new instance of the PdfViewportCollection class.
        /// </summary>
        public PdfViewportCollection()
        {
            viewportArray = new PdfCosArray();
        }

        /// <summary>
        /// Shares the given array; entries that are not dictionaries are skipped.
        /// </summary>
        internal PdfViewportCollection(PdfCosArray viewportArray)
        {
            // store ref to dic container
            this.viewportArray = viewportArray;

            // populate collection with items from provided dic container
            for (int i = 0; i < viewportArray.Length; i++)
            {
                PdfCosDictionary d = viewportArray[i] as PdfCosDictionary;
                if (d != null)
                {
                    PdfViewport v = new PdfViewport(d);
                    // Calls base.InsertItem so the items read from the array are not inserted into
                    // it a second time.
                    base.InsertItem(Count, v);
                }
            }
        }

        internal PdfCosArray AddToolbar
        {
          get { return viewportArray; }
        }

        /// <summary>
        /// Inserts an item to the <see cref="Collection{T}" /> at specified index.
        /// </summary>
        protected override void InsertItem(int index, PdfViewport newViewport)
        {
            base.InsertItem(index, newViewport);

            // The check stops a viewport whose dictionary is already in the array from being added
            // twice.
            if (viewportArray.IndexOf(newViewport.DetachAspect) == -1)
            {
                viewportArray.Insert(index, newViewport.DetachAspect);
            }
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        protected override void SetItem(int index, PdfViewport viewport)
        {
            // The COS array entry holding the old dictionary is replaced by the new one.
            PdfViewport oldViewport = this[index];
            base.SetItem(index, viewport);
            int arrayIndex = viewportArray.IndexOf(oldViewport.DetachAspect);
            if (arrayIndex != -1)
            {
                viewportArray.Remove(oldViewport.DetachAspect);
                viewportArray.Insert(arrayIndex, viewport.DetachAspect);
            }
        }

        /// <summary>
        /// Removes the <see cref="Collection{T}" /> item at specified index.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            // Captured before removal because the base call drops the item from the list.
            PdfViewport removedViewport = this[index];

            base.RemoveItem(index);

            // Removes by dictionary identity, not by index.
            viewportArray.Remove(removedViewport.DetachAspect);
        }

        /// <summary>
        /// Removes all the elements of the <see cref="Collection{T}" />.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();

            viewportArray.Clear();
        }
    }
}
