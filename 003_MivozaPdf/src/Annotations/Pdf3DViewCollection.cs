/*
 * Keeps a list of Pdf3DView wrappers in step with a PDF array of view dictionaries, which is VA
 * when the list belongs to a Pdf3DStream. The constructor wraps each dictionary entry already in
 * the array, and the overridden Collection hooks repeat each insert, replace, remove and clear on
 * the array.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents collection of Pdf3DView objects.
    /// </summary>
    public class Pdf3DViewCollection : Collection<Pdf3DView>
    {
        private PdfCosArray cosArray;

        internal Pdf3DViewCollection(PdfCosArray cosArray)
        {
            this.cosArray = cosArray;
            for (int i = 0; i < cosArray.Length; i++)
            {
                PdfCosDictionary cosView = cosArray[i] as PdfCosDictionary;
                if (cosView != null)
                {
                    Pdf3DView view = new Pdf3DView(cosView);
                    // base.InsertItem bypasses the override so loading does not write the array it
                    // reads from.
                    base.InsertItem(this.Count, view);
                }
            }
        }

        protected override void InsertItem(int index, Pdf3DView newItem)
        {
            // A view whose dictionary is already in the array is ignored, leaving both the list
            // and the array unchanged, so adding the same view twice keeps one copy.
            if (cosArray.IndexOf(newItem.CopyMenuItem) == -1)
            {
                base.InsertItem(index, newItem);
                cosArray.Insert(index, newItem.CopyMenuItem);
            }
        }

        protected override void SetItem(int index, Pdf3DView newItem)
        {
            base.SetItem(index, newItem);
            // There is no duplicate check here, unlike InsertItem.
            cosArray[index] = newItem.CopyMenuItem;
        }

        protected override void RemoveItem(int index)
        {
            // The item is fetched before the base removal, because after it the index refers to
            // the next view; the array entry is then removed by value.
            Pdf3DView removedItem = this[index];
            base.RemoveItem(index);
            cosArray.Remove(removedItem.CopyMenuItem);
        }

        protected override void ClearItems()
        {
            // The list is cleared first, then the array.
            base.ClearItems();
            cosArray.Clear();
        }
    }
}
