using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf
{
    using System;
    using System.Collections.ObjectModel;
    using Mivoza.Pdf.Core;

    /// <summary>
    /// Represents a collection of page labeling ranges in the document.
    /// </summary>
    /// <example>
    /// <code>
    /// // Creating new PDF document.
    /// PdfFixedDocument document = new PdfFixedDocument();
    ///
    /// // Adding 2 empty pages.
    /// document.Pages.Add();
    /// document.Pages.Add();
    ///
    /// // Page labels will start with roman numerals: i, ii, iii, iv, v, vi, vii, viii, ix, ...
    /// PdfPageLabelingRange pageLabelRange = new PdfPageLabelingRange(PdfNumberingStyles.LowercaseRomanNumerals, 1, "Page ", 0);
    /// document.PageLabelingRanges.Add(pageLabelRange);
    ///
    /// // Page labels will start with arabic numerals with suffix: 1A, 2A, 3A, 4A, 5A, 6A, ...
    /// pageLabelRange = new PdfPageLabelingRange(PdfNumberingStyles.ArabicNumerals, 1, "", 1);
    /// document.PageLabelingRanges.Add(pageLabelRange);
    /// 
    /// // Saving the document.
    /// document.Save("Sample.pdf");
    /// </code>
    /// </example>
    public class PdfPageLabelingRangeCollection : Collection<PdfPageLabelingRange>
    {
        private PdfCosDictionary cosDictionary;

        /// <summary>
        /// The collection mirrors the flat Nums array of the PageLabels entry; item i always sits
        /// at array slots 2*i (start page number) and 2*i+1 (label dictionary).
        /// </summary>
        internal PdfPageLabelingRangeCollection(PdfCosDictionary cosDictionary)
        {
            this.cosDictionary = cosDictionary;

            PdfCosDictionary pageLabels = this.cosDictionary[PdfNames.PageLabels] as PdfCosDictionary;

            if (pageLabels != null)
            {
                // Ranges are loaded only when a PageLabels dictionary is already present;
                // otherwise the collection starts empty and the tree is created on the first
                // insert or set.
                LoadRanges(pageLabels);
            }
        }

        /// <summary>
        /// Walks a number tree depth first, children before the node's own Nums, so ranges are
        /// appended in tree order.
        /// </summary>
        private void LoadRanges(PdfCosDictionary node)
        {
            PdfCosArray kids = node[PdfNames.Kids] as PdfCosArray;
            if (kids != null)
            {
                for (int i = 0; i < kids.Length; i++)
                {
                    PdfCosDictionary kid = kids[i] as PdfCosDictionary;
                    if (kid != null)
                    {
                        LoadRanges(kid);
                    }
                }
            }

            PdfCosArray nums = node[PdfNames.Nums] as PdfCosArray;
            if (nums != null)
            {
                // Nums holds key/value pairs; stopping at Length - 1 drops a trailing unpaired
                // key, so an array of 5 entries yields 2 ranges.
                for (int i = 0; i < nums.Length - 1; i += 2)
                {
                    int pageNumber = nums.UpdateComponent(i);
                    PdfCosDictionary r = nums[i + 1] as PdfCosDictionary;
                    PdfPageLabelingRange range = new PdfPageLabelingRange(r);
                    // The range takes the key of the array, so a new start page is saved with it.
                    if (nums[i] is PdfCosNumber)
                    {
                        range.PageNumberKey = (PdfCosNumber)nums[i];
                    }
                    range.DocumentPageNumber = pageNumber;
                    // Calls the base insert directly so loading does not write the pairs back into
                    // the Nums array it is reading.
                    base.InsertItem(Count, range);
                }
            }
        }

        /// <summary>
        /// Returns the Nums array of the PageLabels dictionary, creating the dictionary and the
        /// array only when create is true; with create false it may return null.
        /// </summary>
        private PdfCosArray GetNumsArray(bool create)
        {
            PdfCosArray nums = null;

            PdfCosDictionary pageLabelTree = this.cosDictionary[PdfNames.PageLabels] as PdfCosDictionary;

            if (pageLabelTree == null)
            {
                if (create)
                {
                    pageLabelTree = new PdfCosDictionaryContainer();
                    this.cosDictionary[PdfNames.PageLabels] = pageLabelTree;
                }
            }

            if (pageLabelTree != null)
            {
                nums = pageLabelTree[PdfNames.Nums] as PdfCosArray;
                if (nums == null)
                {
                    if (create)
                    {
                        nums = new PdfCosArray();
                        pageLabelTree[PdfNames.Nums] = nums;
                    }
                }
            }

            return nums;
        }

        /// <summary>
        /// Replaces a page label tree that has child nodes with a root holding one flat Nums array
        /// built from the current items, so item i sits at slots 2*i and 2*i+1.
        /// </summary>
        private void FlattenTree()
        {
            PdfCosDictionary pageLabelTree = this.cosDictionary[PdfNames.PageLabels] as PdfCosDictionary;

            if ((pageLabelTree != null) && (pageLabelTree[PdfNames.Kids] is PdfCosArray))
            {
                PdfCosArray nums = new PdfCosArray();
                for (int i = 0; i < Count; i++)
                {
                    nums.Insert(nums.Length, this[i].PageNumberKey);
                    nums.Insert(nums.Length, this[i].DisconnectServer);
                }

                PdfCosDictionary flatTree = new PdfCosDictionaryContainer();
                flatTree[PdfNames.Nums] = nums;
                this.cosDictionary[PdfNames.PageLabels] = flatTree;
            }
        }

        /// <summary>
        /// Inserts a page labeling range into the collection.
        /// </summary>
        /// <param name="index"> The zero-based index at which range should be inserted.</param>
        /// <param name="newItem"> The page labeling range to insert.</param>
        protected override void InsertItem(int index, PdfPageLabelingRange newItem)
        {
            if (newItem == null)
            {
                throw new ArgumentNullException("PageLabelingRange");
            }

            // The list is updated before the array; if GetNumsArray or Insert throws, the list
            // already holds the new item and the two are out of step.
            FlattenTree();
            base.InsertItem(index, newItem);

            PdfCosArray nums = GetNumsArray(true);
            // Inserting at 2*index keeps the pair layout: inserting at index 1 puts the page
            // number at slot 2 and the dictionary at slot 3, shifting later pairs by two.
            nums.Insert((2 * index), newItem.PageNumberKey);
            nums.Insert((2 * index) + 1, newItem.DisconnectServer);
        }

        /// <summary>
        /// Sets the element at the specified index to the specified object.
        /// </summary>
        /// <param name="index"> The zero-based index of the element to set.</param>
        /// <param name="newItem"> The object to be set.</param>
        protected override void SetItem(int index, PdfPageLabelingRange newItem)
        {
            if (newItem == null)
            {
                throw new ArgumentNullException("PageLabelingRange");
            }

            FlattenTree();
            base.SetItem(index, newItem);

            // Assumes the array already holds a pair at this index, which holds while it is kept
            // in step with the list.
            PdfCosArray nums = GetNumsArray(true);
            nums[(2 * index)] = newItem.PageNumberKey;
            nums[(2 * index) + 1] = newItem.DisconnectServer;
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove</param>
        protected override void RemoveItem(int index)
        {
            FlattenTree();
            base.RemoveItem(index);

            // Nothing is created on removal; if no Nums array exists, only the list changes.
            PdfCosArray nums = GetNumsArray(false);

            if (nums != null)
            {
                // Both removals use the same slot because the first shifts the label dictionary
                // down into 2*index.
                nums.RemoveAt(2 * index);
                nums.RemoveAt(2 * index);
            }
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            FlattenTree();
            base.ClearItems();

            PdfCosArray nums = GetNumsArray(false);

            if (nums != null)
            {
                // Clears the pairs but leaves the PageLabels dictionary and its empty Nums array
                // in place.
                nums.Clear();
            }
        }
    }
}
