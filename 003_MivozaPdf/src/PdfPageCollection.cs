/*
 * Keeps a list of PdfPage objects in step with the PDF page tree under the /Pages dictionary. Each
 * insert, replace, remove or clear updates both the managed list and the /Kids arrays and /Count
 * values in the tree. The constructor wraps the pages already parsed from the file. Later inserts
 * link a new page dictionary into the node that holds a neighbouring page and add one to /Count on
 * each ancestor. Removals walk upward, subtracting from /Count and pruning nodes that reach zero.
 * A page's Document property marks ownership: a page that already has one is refused, and removal
 * clears it.
 */
namespace Mivoza.Pdf
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Mivoza.Pdf.Actions;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Destinations;
    using Mivoza.Pdf.Graphics.OptionalContent;

    /// <summary>
    /// Represents collection of pages in the document.
    /// </summary>
    public class PdfPageCollection : Collection<PdfPage>
    {
        /// <summary>
        /// Owning document; its form fields, optional content properties and outline are updated as
        /// pages come and go.
        /// </summary>
        private PdfFixedDocument document;
        /// <summary>
        /// Root /Pages node; its /Kids and /Count are written directly when the tree is empty or
        /// cleared.
        /// </summary>
        private PdfCosDictionaryContainer pagesRoot;

        internal PdfPageCollection(PdfFixedDocument document, bool initBookmarks, bool initFields, bool initAssociatedFiles)
        {
            this.document = document;
            this.pagesRoot = (document.InternalPdfFile.FormatClient[PdfNames.Pages] as PdfCosDictionaryContainer);

            // /Count defaults to 0 when absent, so such a file yields no pages unless the parsed
            // list below replaces the count.
            int pageCount = pagesRoot.RegisterMemory("/Count", 0);

            PdfCosArray pageArray = pagesRoot[PdfNames.Kids] as PdfCosArray;
            // A root with no /Kids array gets an empty one and /Count 0, so InsertItem, SetItem
            // and ClearItems can rely on the array existing.
            if (pageArray == null)
            {
                pageArray = new PdfCosArray();
                pagesRoot[PdfNames.Kids] = pageArray;
                pagesRoot[PdfNames.Count] = new PdfCosNumber(0);
            }

            // The parsed page list overrides /Count. When the file has no parser the count
            // from /Count stays, and a nonzero value then fails on the directory lookup in the
            // loop.
            if (document.InternalPdfFile.IncreaseDeployment != null)
            {
                pageCount = document.InternalPdfFile.IncreaseDeployment.OrderDisk.Count;
            }

            for (int i = 0; i < pageCount; i++)
            {
                PdfPage page = new PdfPage(document.InternalPdfFile.IncreaseDeployment.OrderDisk[i] as PdfCosDictionaryContainer, initBookmarks, initFields, initAssociatedFiles);
                page.Document = document;
                page.ContentStreamContainer.OrderDisk = false;
                // base.InsertItem is called directly because these pages already sit in the tree
                // and already have Document set, so the override would reject them.
                base.InsertItem(i, page);
            }
        }

        /// <summary>
        /// Inserts an element into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="newItem">The object to insert.</param>
        protected override void InsertItem(int index, PdfPage newItem)
        {
            // A page whose Document is already set is rejected, so a page is linked into one tree
            // at a time.
            if (newItem.Document != null)
            {
                throw new InvalidOperationException("Page already belongs to a document.");
            }

            PdfCosArray kidsArray = this.pagesRoot[PdfNames.Kids] as PdfCosArray;

            // If the page dictionary is already a direct kid of the root, the call does nothing,
            // not even adding the page to the list.
            if (kidsArray.IndexOf(newItem.ContentStreamContainer) == -1)
            {
                // The page enters the list before the tree is touched, because
                // FindParentHierarchyForKidInsert finds its neighbour through this[index - 1] or
                // this[index + 1] in the updated list.
                base.InsertItem(index, newItem);

                //A kids array in the document is empty.
                if (kidsArray.Length == 0)
                {
                    kidsArray.Insert(index, newItem.ContentStreamContainer);
                    newItem.ContentStreamContainer[PdfNames.Parent] = this.pagesRoot;
                    this.pagesRoot[PdfNames.Count] = new PdfCosNumber(kidsArray.Length);
                }
                else
                {
                    this.FindParentHierarchyForKidInsert(index, newItem.CosDictionary);
                }

                newItem.Document = document;

                for (int i = 0; i < newItem.Fields.Count; i++)
                {
                    // The lookup runs before GenerateBitmap is called with the page field, so
                    // documentField reflects the form as it was before that call.
                    var documentField = this.document.Form.Fields[newItem.Fields[i].Name];

                    this.document.Form.Fields.GenerateBitmap(newItem.Fields[i]);

                    if (documentField != null)
                    {
                        // When the document already has a field of that name, the page field at i
                        // goes to AllocateDrive, then ListAspect receives the document's field for
                        // slot i.
                        newItem.Fields.AllocateDrive(newItem.Fields[i]);
                        newItem.Fields.ListAspect(i, documentField);
                    }
                }

                // The document's optional content properties are created on first need, then each
                // page group is matched against the document's groups through its DetachAspect
                // object.
                if (newItem.OptionalContentGroups.Count > 0)
                {
                    if (document.OptionalContentProperties == null)
                    {
                        document.OptionalContentProperties = new PdfOptionalContentProperties();
                    }

                    for (int i = 0; i < newItem.OptionalContentGroups.Count; i++)
                    {
                        var ocg = this.document.OptionalContentProperties.CopyMenuItem.GetOptionalContentGroupForCosObject(newItem.OptionalContentGroups[i].DetachAspect);

                        // A group unknown to the document is added to it; a known one replaces the
                        // page's own entry, so page and document share one group object.
                        // AddToolbar is true only around that assignment.
                        if (ocg == null)
                        {
                            this.document.OptionalContentProperties.CopyMenuItem.Add(newItem.OptionalContentGroups[i]);
                        }
                        else
                        {
                            newItem.OptionalContentGroups.AddToolbar = true;
                            newItem.OptionalContentGroups[i] = ocg;
                            newItem.OptionalContentGroups.AddToolbar = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the element at the specified position in the collection with the specified element.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="newItem">The new value for the element at the specified index.</param>
        protected override void SetItem(int index, PdfPage newItem)
        {
            // Unlike RemoveItem, nothing here clears the replaced page's fields, ownership or
            // outlines. The replaced page leaves its parent node and the new page is linked beside
            // a neighbouring page, as in InsertItem.
            if (newItem.Document != null)
            {
                throw new InvalidOperationException("Page already belongs to a document.");
            }

            // The old page is read before base.SetItem overwrites the slot.
            PdfPage oldPage = this[index];
            base.SetItem(index, newItem);
            // Tree removal follows the list replacement, so the insert below links the new page
            // beside this[index - 1], or beside this[index + 1] when index is 0.
            this.RemovePageFromTree(oldPage);

            PdfCosArray kidsArray = this.pagesRoot[PdfNames.Kids] as PdfCosArray;

            // Removing the old page may have emptied the root's /Kids; the new page then becomes
            // its only kid with /Count 1.
            if (kidsArray.Length == 0)
            {
                kidsArray.Insert(0, newItem.ContentStreamContainer);
                newItem.ContentStreamContainer[PdfNames.Parent] = this.pagesRoot;
                pagesRoot[PdfNames.Count] = new PdfCosNumber(kidsArray.Length);
            }
            else
            {
                this.FindParentHierarchyForKidInsert(index, newItem.CosDictionary);
            }

            newItem.Document = document;
        }

        /// <summary>
        /// Removes the element at the specified index of the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        protected override void RemoveItem(int index)
        {
            // Fields are cleared and Document reset while the page is still at index; the kept
            // reference serves the tree and outline cleanup after the list drops it.
            this[index].Fields.Clear();
            this[index].Document = null;
            PdfPage page = this[index];
            base.RemoveItem(index);
            this.RemovePageFromTree(page);
            // Every outline item is scanned, nested ones included.
            this.ClearOutlineDestinations(this.document.Outline, page);
        }

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            // Ownership is released on every page, so each can be inserted again later.
            for (int i = 0; i < this.Count; i++)
            {
                this[i].Document = null;
            }

            base.ClearItems();

            // Only the root's /Kids and /Count are reset; nodes below the root are no longer
            // reachable from it.
            PdfCosArray kidsArray = this.pagesRoot[PdfNames.Kids] as PdfCosArray;
            kidsArray.Clear();
            this.pagesRoot[PdfNames.Count] = new PdfCosNumber(0);
        }

        /// <summary>
        /// Returns index of the element with the given cos dictionary.
        /// </summary>
        /// <param name="pageRoot">Element cos dictionary.</param>
        /// <returns>Element index.</returns>
        internal int IndexOfPageDictionary(PdfCosDictionary pageRoot)
        {
            // Linear search by reference on ContentStreamContainer; returns the first match, or -1
            // when absent.
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].ContentStreamContainer == pageRoot)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Adds the empty page to the end of the collection.
        /// </summary>
        /// <returns>New page.</returns>
        public PdfPage Add()
        {
            // Goes through Add, so the new page passes through InsertItem and is appended at the
            // end of the tree.
            PdfPage page = new PdfPage();
            this.Add(page);
            return page;
        }

        /// <summary>
        /// Links a page dictionary into the node that holds a neighbouring page, then adds one to
        /// /Count on that node and each ancestor. The list must already hold the new page at index
        /// plus at least one other page. If the neighbour has no /Parent, nothing changes. Example:
        /// kids A, B, C in one node, insert X at 2: the neighbour is B at position 1, X goes in at
        /// 2 giving A, B, X, C, and /Count 3 becomes 4.
        /// </summary>
        private void FindParentHierarchyForKidInsert(int index, PdfCosDictionary pageRootContainer)
        {
            PdfPage pageTreeContainer = null;

            int indexIncrement = 1;

            if (index > 0)
            {
                pageTreeContainer = this[index - 1];
                indexIncrement = 1;
            }
            else
            {
                pageTreeContainer = this[index + 1];
                indexIncrement = -1;
            }

            PdfCosDictionary parent = pageTreeContainer.CosDictionary[PdfNames.Parent] as PdfCosDictionary;

            if (parent != null)
            {
                PdfCosArray parentArray = parent[PdfNames.Kids] as PdfCosArray;
                if (parentArray != null)
                {
                    var pos = parentArray.IndexOf(pageTreeContainer.CosDictionary);
                    // When index is 0 the neighbour is the page after, and if that neighbour is
                    // first in its node the new page goes to position 0, ahead of it.
                    if (pos == 0 && indexIncrement == -1)
                    {
                        indexIncrement = 0;
                    }

                    parentArray.Insert(pos + indexIncrement, pageRootContainer);
                    pageRootContainer[PdfNames.Parent] = parent;
                }

                // Counting starts at the neighbour's parent even if no /Kids array was found
                // there. Nodes without a numeric /Count are skipped, but the walk still goes on to
                // the root.
                while (parent != null)
                {
                    PdfCosNumber count = parent[PdfNames.Count] as PdfCosNumber;

                    if (count != null)
                    {
                        parent[PdfNames.Count] = new PdfCosNumber(count.Value + 1);
                    }

                    parent = parent[PdfNames.Parent] as PdfCosDictionary;
                }
            }
        }

        /// <summary>
        /// Walks from the page's parent up to the root, subtracting one from each /Count. The page
        /// dictionary is dropped from its parent's /Kids, and a node whose /Count falls to 0 is
        /// dropped from its own parent on the next step. Example: page P in node N (/Count 1) under
        /// root R (/Count 5): N goes to 0 and loses P, then R goes to 4 and loses N.
        /// </summary>
        private void RemovePageFromTree(PdfPage pageTreeContainer)
        {
            PdfCosDictionary pagesValue = null;
            PdfCosDictionary pageRootContainer = pageTreeContainer.CosDictionary;
            PdfCosDictionary treeStructure = pageRootContainer[PdfNames.Parent] as PdfCosDictionary;
            while (treeStructure != null)
            {
                pagesValue = null;
                PdfCosNumber count = treeStructure[PdfNames.Count] as PdfCosNumber;
                if (count != null)
                {
                    double countValue = count.Value - 1;
                    treeStructure[PdfNames.Count] = new PdfCosNumber(countValue);

                    if (countValue == 0)
                    {
                        pagesValue = treeStructure;
                    }
                }

                PdfCosArray kidsArray = treeStructure[PdfNames.Kids] as PdfCosArray;

                if (kidsArray != null && pageRootContainer != null)
                {
                    kidsArray.Remove(pageRootContainer);
                    pageRootContainer[PdfNames.Parent] = null;
                }

                // Null unless this node emptied, so higher levels only have their counts changed.
                pageRootContainer = pagesValue;
                treeStructure = treeStructure[PdfNames.Parent] as PdfCosDictionary;
            }
        }

        /// <summary>
        /// Visits every outline item recursively. A GoTo action's destination is checked in
        /// preference to the item's own destination, and only direct page destinations pointing at
        /// this exact page object are cleared.
        /// </summary>
        private void ClearOutlineDestinations(PdfOutlineItemCollection outline, PdfPage page)
        {
            for (int i = 0; i < outline.Count; i++)
            {
                PdfPageDirectDestination destination = null;

                PdfGoToAction action = outline[i].Action as PdfGoToAction;
                if (action != null)
                {
                    destination = action.Destination as PdfPageDirectDestination;
                }
                else
                {
                    destination = outline[i].Destination as PdfPageDirectDestination;
                }

                if (destination != null && destination.Page == page)
                {
                    destination.Page = null;
                }

                this.ClearOutlineDestinations(outline[i].Items, page);
            }
        }
    }
}
