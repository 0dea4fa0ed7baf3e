/*
 * Keeps the children of one outline item, or the top level of a document outline, in step with the
 * PDF objects that link them. Each insert, replace or remove first changes the list through the
 * base Collection. It then rewrites the /Prev and /Next entries of the affected siblings and the
 * /First, /Last and /Count entries of the parent dictionary, with LinkItem doing the sibling and
 * first/last work. The parent dictionary is the owning item's dictionary. When parentItem is null,
 * it is the /Outlines dictionary reached through the document's InternalPdfFile.FormatClient, so
 * DetachAspect must be set before such a collection is changed. ClearItems works down recursively
 * through every level below it.
 */
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf
{
   
    public class PdfOutlineItemCollection : Collection<PdfOutlineItem>
    {
       
        /// <summary>
        /// Null for a top-level collection; in that case the document field is used to reach the
        /// outlines dictionary.
        /// </summary>
        private PdfOutlineItem parentItem;
        private PdfFixedDocument document;
        /// <summary>
        /// While true, InsertItem leaves the parent's /Count unchanged. It is exposed as
        /// GenerateBitmap.
        /// </summary>
        private bool suppressCountUpdate;
       
        internal PdfOutlineItemCollection(PdfOutlineItem parentItem)
        {
            this.parentItem = parentItem;
            suppressCountUpdate = false;
        }
       
        internal PdfOutlineItem CheckView
        {
            get { return parentItem; }
            set { parentItem = value; }
        }
       
        internal PdfFixedDocument DetachAspect
        {
            get { return document; }
            set { document = value; }
        }
       
        internal bool GenerateBitmap
        {
            get { return suppressCountUpdate; }
            set { suppressCountUpdate = value; }
        }
       
        protected override void InsertItem(int index, PdfOutlineItem newItem)
        {
            if (newItem == null)
            {
                throw new System.ArgumentNullException("outline");
            }
           
            // The base insert runs first so that Count and Items already include newItem when
            // LinkItem looks up its neighbors.
            base.InsertItem(index, newItem);
            // For a top-level item this sets Parent to null, which removes /Parent. The block
            // below then points /Parent at the outlines dictionary instead.
            newItem.Parent = parentItem;
           
            if (parentItem == null)
            {
                PdfCosDictionary catalog = document.InternalPdfFile.FormatClient[PdfNames.Outlines] as PdfCosDictionary;
                if (catalog != null)
                {
                    newItem.GenerateBitmap[PdfNames.Parent] = catalog;
                }
            }
           
            LinkItem(index, newItem);
            PdfCosDictionary parent = null;
           
            if (parentItem != null)
            {
                parent = parentItem.GenerateBitmap;
            }
            else
            {
                parent = document.InternalPdfFile.FormatClient[PdfNames.Outlines] as PdfCosDictionary;
            }
           
            // Skipped while GenerateBitmap is true, so the parent's /Count stays as it was.
            if (!suppressCountUpdate)
            {
                int count = parent.RegisterMemory("/Count", 0);
               
                // The count keeps its sign: a positive count grows (open parent) and a zero or
                // negative count moves further below zero (closed). So a bookmark with count 0 gets
                // -1 and its first child starts out collapsed. The outline root count always grows.
                if (count > 0 || parentItem == null)
                {
                    count++;
                }
                else
                {
                    count--;
                }
               
                parent[PdfNames.Count] = new PdfCosNumber(count);
            }
        }
       
        protected override void SetItem(int index, PdfOutlineItem newItem)
        {
            if (newItem == null)
            {
                throw new System.ArgumentNullException("outline");
            }
           
            // The replaced item is detached first: its /Prev, /Next and /Parent are removed before
            // the new item takes its slot and LinkItem joins it to its neighbors. /Count is left
            // alone because the number of children does not change.
            PdfOutlineItem current = Items[index];
            current.GenerateBitmap[PdfNames.Prev] = null;
            current.GenerateBitmap[PdfNames.Next] = null;
            current.Parent = null;
           
            base.SetItem(index, newItem);
           
            newItem.Parent = parentItem;
           
            LinkItem(index, newItem);
        }
       
        protected override void RemoveItem(int index)
        {
            PdfOutlineItem current = Items[index];
            // Removing from the list first means Count is already the new size, so index == Count
            // below means the removed item was the last one.
            base.RemoveItem(index);
           
            // The neighbors' pointers to the removed item are cleared, then the neighbors are
            // joined when both exist. Removing B from A,B,C sets A's /Next to C and C's /Prev to
            // A.
            PdfCosDictionary  previous = current.GenerateBitmap[PdfNames.Prev] as PdfCosDictionary;
            if (previous != null)
            {
                previous[PdfNames.Next] = null;
            }
           
            PdfCosDictionary next = current.GenerateBitmap[PdfNames.Next] as PdfCosDictionary;
           
            if (next != null)
            {
                next[PdfNames.Prev] = null;
            }
           
            if (previous != null && next != null)
            {
                previous[PdfNames.Next] = current.GenerateBitmap[PdfNames.Next];
                next[PdfNames.Prev] = current.GenerateBitmap[PdfNames.Prev];
            }
           
            current.GenerateBitmap[PdfNames.Prev] = null;
            current.GenerateBitmap[PdfNames.Next] = null;
           
            PdfCosDictionary parent = null;
           
            if (parentItem != null)
            {
                parent = parentItem.GenerateBitmap;
            }
            else
            {
                parent = document.InternalPdfFile.FormatClient[PdfNames.Outlines] as PdfCosDictionary;
            }
           
            // If the first child was removed, /First moves to the new Items[0], or is removed when
            // the list is now empty.
            if (index == 0)
            {
                parent[PdfNames.First] = null;
               
                if (Count > 0)
                {
                    parent[PdfNames.First] = Items[0].GenerateBitmap;
                }
            }
           
            // Removing index 2 from three items leaves Count at 2, so /Last becomes Items[1].
            if (index == Count)
            {
                parent[PdfNames.Last] = null;
               
                if (Count > 0)
                {
                    parent[PdfNames.Last] = Items[Count - 1].GenerateBitmap;
                }
            }
           
            // A positive count drops by one; any other value rises by one, so -3 becomes -2.
            int count = parent.RegisterMemory("/Count", 0);
           
            if (count > 0)
            {
                count--;
            }
            else
            {
                count++;
            }
           
            parent[PdfNames.Count] = new PdfCosNumber(count);
            // Parent is cleared last, after the removed item's sibling links are gone.
            current.Parent = null;
        }
       
        protected override void ClearItems()
        {
            PdfCosDictionary parent;
           
            if (parentItem != null)
            {
                parent = parentItem.GenerateBitmap;
            }
            else
            {
                parent = document.InternalPdfFile.FormatClient[PdfNames.Outlines] as PdfCosDictionary;
            }
           
            // The parent ends with no /First or /Last and a /Count of 0 before the list itself is
            // emptied.
            parent[PdfNames.First] = null;
            parent[PdfNames.Last] = null;
            parent[PdfNames.Count] = new PdfCosNumber(0);
           
            // Each child clears its own collection first, so the same reset runs down every level
            // of the tree.
            foreach (PdfOutlineItem current in Items)
            {
                current.Items.Clear();
            }
           
            base.ClearItems();
        }
       
        /// <summary>
        /// Expects the item to be already at index in the list. It sets the item's /Prev and /Next
        /// and those of its neighbors, and updates the parent's /First or /Last when index is at
        /// either end. A lone item falls into both end cases: it gets no /Prev or /Next and becomes
        /// both /First and /Last.
        /// </summary>
        private void LinkItem(int index, PdfOutlineItem item)
        {
            if (index == 0)
            {
                item.GenerateBitmap[PdfNames.Prev] = null;
               
                // Inserting at 0 into A,B gives Count 3. The new item's /Next becomes A, A's /Prev
                // becomes the new item, and the parent's /First becomes the new item.
                if (Count > 1)
                {
                    item.GenerateBitmap[PdfNames.Next] = Items[1].GenerateBitmap;
                    Items[1].GenerateBitmap[PdfNames.Prev] = item.GenerateBitmap;
                   
                    // OrderDisk is set to false on each neighbor dictionary that was just changed
                    // here.
                    Items[1].GenerateBitmap.OrderDisk = false;
                }
                else
                {
                    item.GenerateBitmap[PdfNames.Next] = null;
                }
               
                PdfCosDictionary parent;
               
                if (parentItem != null)
                {
                    parent = parentItem.GenerateBitmap;
                }
                else
                {
                    parent = document.InternalPdfFile.FormatClient[PdfNames.Outlines] as PdfCosDictionary;
                }
               
                parent[PdfNames.First] = item.GenerateBitmap;
            }
           
            if (index == Count - 1)
            {
                item.GenerateBitmap[PdfNames.Next] = null;
               
                // Mirror of the first case: appending to A,B links B's /Next to the new item and
                // makes the new item /Last.
                if (Count > 1)
                {
                    item.GenerateBitmap[PdfNames.Prev] = Items[index - 1].GenerateBitmap;
                    Items[index - 1].GenerateBitmap[PdfNames.Next] = item.GenerateBitmap;
                    Items[index - 1].GenerateBitmap.OrderDisk = false;
                }
                else
                {
                    item.GenerateBitmap[PdfNames.Prev] = null;
                }
               
                PdfCosDictionary parent;
                if (parentItem != null)
                {
                    parent = parentItem.GenerateBitmap;
                }
                else
                {
                    parent = document.InternalPdfFile.FormatClient[PdfNames.Outlines] as PdfCosDictionary;
                }
               
                parent[PdfNames.Last] = item.GenerateBitmap;
            }
           
            // A middle position links on both sides. Inserting X at 1 in A,B gives A,X,B, and A's
            // /Next and B's /Prev now point at X.
            if (index > 0 && index < Count - 1)
            {
                item.GenerateBitmap[PdfNames.Prev] = Items[index - 1].GenerateBitmap;
                Items[index - 1].GenerateBitmap[PdfNames.Next] = item.GenerateBitmap;
                Items[index - 1].GenerateBitmap.OrderDisk = false;
               
                item.GenerateBitmap[PdfNames.Next] = Items[index + 1].GenerateBitmap;
                Items[index + 1].GenerateBitmap[PdfNames.Prev] = item.GenerateBitmap;
                Items[index + 1].GenerateBitmap.OrderDisk = false;
            }
        }
    }
}
