/*
 * Keeps a page's annotation list and the page dictionary's /Annots COS array in step. Each insert,
 * replace, remove and move is mirrored at the same index in that array. Added annotations get
 * their Page set and their dictionary's /P entry pointed at the page dictionary. /Annots is
 * created on the first insert or replace, and clearing the collection deletes the entry.
 */
using System;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents collection of annotations.
    /// </summary>
    public class PdfAnnotationCollection : Collection<PdfAnnotation>
    {
        /// <summary>
        /// The owning page; its ContentStreamContainer is the page dictionary that holds /Annots.
        /// </summary>
        private PdfPage page;

        internal PdfAnnotationCollection(PdfPage page)
        {
            this.page = page;
        }

        protected override void InsertItem(int index, PdfAnnotation newItem)
        {
            // Adding an annotation already in the collection is silently ignored.
            if (IndexOf(newItem) == -1)
            {
                Core.Cos.PdfCosArray annots = page.ContentStreamContainer[Core.PdfNames.Annots] as Core.Cos.PdfCosArray;
                if (annots == null)
                {
                    annots = new Core.Cos.PdfCosArray();
                    page.ContentStreamContainer[Core.PdfNames.Annots] = annots;
                }

                base.InsertItem(index, newItem);
                newItem.Page = page;

                // The dictionary is put into /Annots only if the array does not already hold it,
                // so the same COS object never appears twice.
                if (annots.IndexOf(newItem.OpenBookmark) == -1)
                {
                    annots.Insert(index, newItem.OpenBookmark);
                    newItem.OpenBookmark[Core.PdfNames.P] = page.ContentStreamContainer;
                }
            }
        }

        protected override void SetItem(int index, PdfAnnotation newItem)
        {
            // The outgoing annotation's Page is cleared before it is replaced.
            PdfAnnotation oldItem = Items[index];
            oldItem.Page = null;

            base.SetItem(index, newItem);
            newItem.Page = page;

            Core.Cos.PdfCosArray annots = page.ContentStreamContainer[Core.PdfNames.Annots] as Core.Cos.PdfCosArray;
            if (annots == null)
            {
                annots = new Core.Cos.PdfCosArray();
                page.ContentStreamContainer[Core.PdfNames.Annots] = annots;
            }

            // Overwrites the slot at the same index, keeping list order and array order aligned.
            annots[index] = newItem.OpenBookmark;
            newItem.OpenBookmark[Core.PdfNames.P] = page.ContentStreamContainer;
        }

        protected override void RemoveItem(int index)
        {
            PdfAnnotation item = Items[index];
            item.Page = null;

            base.RemoveItem(index);
            Core.Cos.PdfCosArray annots = page.ContentStreamContainer[Core.PdfNames.Annots] as Core.Cos.PdfCosArray;
            // Removes the array entry at the same index as the list entry.
            annots.RemoveAt(index);
        }

        protected override void ClearItems()
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                // Removes /P from each annotation dictionary before the whole /Annots entry is
                // dropped.
                this[i].OpenBookmark[Core.PdfNames.P] = null;
            }

            page.ContentStreamContainer[Core.PdfNames.Annots] = null;
            base.ClearItems();
        }

        /// <summary>
        /// Changes the position of the annotation by specified step.
        /// </summary>
        /// <param name="annotation">Annotation to move.</param>
        /// <param name="step">The number of positions to move the annotation.</param>
        /// <returns>True if the annotation has been moved; otherwise, false.</returns>
        public bool MoveAnnotation(PdfAnnotation annotation, int step)
        {
            // Calls the base Remove/Insert directly, so the overrides' Page, /P and /Annots
            // handling is bypassed; the array is reordered by hand below.
            int currentIndex = base.IndexOf(annotation);

            // Rejects a missing annotation, a zero step, or a target outside 0..Count-1. Example:
            // with Count 5 at index 3, step 1 gives 4 (allowed), step 2 gives 5 (rejected), and
            // step -4 gives -1 (rejected).
            if (currentIndex == -1 ||
                step == 0 ||
                (currentIndex + step < 0 && step < 0) ||
                (currentIndex + step >= Count && step > 0))
            {
                return false;
            }

            // After removal, inserting at currentIndex+step puts the item at exactly that final
            // index. Example: [A,B,C,D] moving B by 2 becomes [A,C,D] and then [A,C,D,B].
            base.RemoveItem(currentIndex);
            base.InsertItem(currentIndex + step, annotation);

            Core.Cos.PdfCosArray annots = page.ContentStreamContainer[Core.PdfNames.Annots] as Core.Cos.PdfCosArray;
            // Applies the same remove-then-insert to the COS array so it matches the list.
            Core.Cos.PdfCosObject item = annots[currentIndex];
            annots.RemoveAt(currentIndex);
            annots.Insert(currentIndex + step, item);
            return true;
        }
    }
}
