/*
 * Mirrors a folder's subfolders both as a list and as the PDF linked chain in which the parent's
 * /Child names the first subfolder and each subfolder's /Next names the one after it. Loading
 * walks that chain once and wraps each dictionary in a PdfPortfolioFolder, whose own constructor
 * builds its subcollection, so the whole tree is read recursively. Insert, replace, remove and
 * clear each pair the base Collection change with rewrites of /Child, /Next and /Parent, so the
 * dictionaries keep the list's order. Visited sets guard each chain walk against loops.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Represents a collection of folders.
    /// </summary>
    public class PdfPortfolioFolderCollection : Collection<PdfPortfolioFolder>
    {
        /// <summary>
        /// Folder whose /Child chain this collection mirrors; each folder added here gets it as
        /// Parent.
        /// </summary>
        private PdfPortfolioFolder m_parent;
        /// <summary>
        /// Only stored and returned here.
        /// </summary>
        private PdfPortfolio m_portfolio;

        internal PdfPortfolioFolderCollection(PdfPortfolioFolder parentPdfPortfolioFolder)
            : base()
        {
            this.m_parent = parentPdfPortfolioFolder;
            // Counts only the folders actually added, so a skipped dictionary leaves no gap in the
            // list.
            int insertIndex = 0;
            PdfCosDictionary childData = this.m_parent.ContainerElement[PdfNames.Child] as PdfCosDictionary;
            // Stops the walk when a /Next link returns to a dictionary already seen; for example,
            // A→B→A wraps A and B once each.
            HashSet<PdfCosDictionary> visited = new HashSet<PdfCosDictionary>();
            while (childData != null && visited.Add(childData))
            {
                // A child whose /Child subtree reaches back to this parent or to itself is
                // skipped. Wrapping it would rebuild its subfolders recursively without end. The
                // walk still moves on to its /Next.
                if (!DescendantsContain(childData, this.m_parent.ContainerElement))
                {
                    PdfPortfolioFolder childFolder = new PdfPortfolioFolder(childData);
                    // base.InsertItem is used so loading only wraps the existing links; the
                    // overridden InsertItem would rewrite /Next and /Child.
                    base.InsertItem(insertIndex, childFolder);
                    // The Parent setter also writes /Parent into the child's dictionary, pointing
                    // at this folder's dictionary.
                    childFolder.Parent = this.m_parent;
                    insertIndex++;
                }
                childData = childData[PdfNames.Next] as PdfCosDictionary;
            }
        }

        private static bool DescendantsContain(PdfCosDictionary start, PdfCosDictionary target)
        {
            HashSet<PdfCosDictionary> visited = new HashSet<PdfCosDictionary>();
            Stack<PdfCosDictionary> pending = new Stack<PdfCosDictionary>();
            // The search starts at start's first child, so start's own /Next siblings are not
            // explored. From there both /Child and /Next are followed, covering the whole subtree.
            PdfCosDictionary first = start[PdfNames.Child] as PdfCosDictionary;
            if (first != null)
            {
                pending.Push(first);
            }
            while (pending.Count > 0)
            {
                PdfCosDictionary current = pending.Pop();
                // Checked before the visited test, so reaching the target or start again by any
                // path still reports a cycle.
                if (current == target || current == start)
                {
                    return true;
                }
                // A dictionary reached through several links is expanded only once, so the walk
                // ends even on looping data.
                if (!visited.Add(current))
                {
                    continue;
                }
                PdfCosDictionary child = current[PdfNames.Child] as PdfCosDictionary;
                if (child != null)
                {
                    pending.Push(child);
                }
                PdfCosDictionary next = current[PdfNames.Next] as PdfCosDictionary;
                if (next != null)
                {
                    pending.Push(next);
                }
            }
            return false;
        }
        /// <summary>
        /// Gets the parent folder of this folders collection.
        /// </summary>
        public PdfPortfolioFolder Parent
        {
            get
            {
                return this.m_parent;
            }
        }

        internal PdfPortfolio Portfolio
        {
            get
            {
                return this.m_portfolio;
            }
            set
            {
                this.m_portfolio = value;
            }
        }
        /// <summary>
        /// Inserts a folder at specified index.
        /// </summary>
        /// <param name="index">Position of the folder in the collection.</param>
        /// <param name="newItem">Folder to insert.</param>
        protected override void InsertItem(int index, PdfPortfolioFolder newItem)
        {
            if (newItem == null)
            {
                throw new ArgumentNullException("folder");
            }
            // The list is changed before linking, so Count and the neighbours at index ± 1 already
            // reflect the new position when UpdateFolderReferences runs.
            base.InsertItem(index, newItem);
            newItem.Parent = this.m_parent;
            this.UpdateFolderReferences(index, newItem);
        }
        /// <summary>
        /// Fills folder in specified position.
        /// </summary>
        /// <param name="index">Position to change folder.</param>
        /// <param name="newItem">New Folder.</param>
        protected override void SetItem(int index, PdfPortfolioFolder newItem)
        {
            if (newItem == null)
            {
                throw new ArgumentNullException("folder");
            }

            // The predecessor is found while the dictionary chain still reaches the old item. The
            // old item is then detached, and UpdateFolderReferences later points the predecessor's
            // /Next at the new item.
            PdfPortfolioFolder oldItem = this.Items[index];
            PdfCosDictionary previousData = this.GetPreviousData(oldItem.ContainerElement);
            if (previousData != null)
            {
                previousData[PdfNames.Next] = null;
            }
            oldItem.ContainerElement[PdfNames.Next] = null;
            oldItem.Parent = null;

            base.SetItem(index, newItem);

            newItem.Parent = this.m_parent;
            this.UpdateFolderReferences(index, newItem);
        }
        /// <summary>
        /// Removes folder at the specified index.
        /// </summary>
        /// <param name="index">Position to remove folder.</param>
        protected override void RemoveItem(int index)
        {
            PdfPortfolioFolder oldItem = this.Items[index];

            // Only the list changes here; the dictionaries are untouched until below, so
            // GetPreviousData can still find the removed item in the /Child–/Next chain.
            base.RemoveItem(index);
            PdfCosDictionary previousData = this.GetPreviousData(oldItem.ContainerElement);

            if (previousData != null)
            {
                previousData[PdfNames.Next] = null;
            }

            PdfCosDictionary nextData = oldItem.ContainerElement[PdfNames.Next] as PdfCosDictionary;

            // Splices the chain: removing B from A→B→C sets A's /Next to C and clears B's /Next.
            // Removing the last item leaves the predecessor's /Next null.
            if (previousData != null && nextData != null)
            {
                previousData[PdfNames.Next] = nextData;
            }

            oldItem.ContainerElement[PdfNames.Next] = null;

            // The first item has no predecessor, so /Child itself moves. Removing A from A→B→C
            // points /Child at B, or clears it when the list becomes empty.
            if (index == 0)
            {
                this.m_parent.ContainerElement[PdfNames.Child] = null;
                if (Count > 0)
                {
                    this.m_parent.ContainerElement[PdfNames.Child] = this.Items[0].ContainerElement;
                }
            }

            oldItem.Parent = null;
        }

        /// <summary>
        /// Removes all elements in the collection.
        /// </summary>
        protected override void ClearItems()
        {
            this.m_parent.ContainerElement[PdfNames.Child] = null;
            foreach (PdfPortfolioFolder folder in this.Items)
            {
                // Clearing each subcollection runs this same method on it, so the whole subtree is
                // unlinked before the base list is emptied.
                folder.Folders.Clear();
                folder.ContainerElement[PdfNames.Next] = null;
                folder.Parent = null;
            }
            base.ClearItems();
        }

        private void UpdateFolderReferences(int index, PdfPortfolioFolder newItem)
        {
            // Front insert: the former first item, now at index 1, becomes the new item's /Next,
            // and /Child moves to the new item.
            if (index == 0)
            {
                if (Count > 1)
                {
                    newItem.ContainerElement[PdfNames.Next] = this[1].ContainerElement;
                }
                this.m_parent.ContainerElement[PdfNames.Child] = newItem.ContainerElement;
            }
            else if (index == Count - 1)
            {
                // Append: the new item ends the chain and the previous last item links to it.
                newItem.ContainerElement[PdfNames.Next] = null;
                if (Count > 1)
                {
                    this[index - 1].ContainerElement[PdfNames.Next] = newItem.ContainerElement;
                }
            }
            else
            {
                // Middle insert, for example B at index 1 into A,C: A's /Next becomes B and B's
                // /Next becomes C.
                this[index - 1].ContainerElement[PdfNames.Next] = newItem.ContainerElement;
                newItem.ContainerElement[PdfNames.Next] = this[index + 1].ContainerElement;
            }
        }

        private PdfCosDictionary GetPreviousData(PdfCosDictionary data)
        {
            PdfCosDictionary previous = null;
            // Walks from /Child along /Next and returns the node just before data, or null when
            // data is first. When data is not found, the last node reached is returned.
            PdfCosDictionary childData = this.m_parent.ContainerElement[PdfNames.Child] as PdfCosDictionary;
            HashSet<PdfCosDictionary> visited = new HashSet<PdfCosDictionary>();
            while (childData != null && childData != data && visited.Add(childData))
            {
                previous = childData;
                childData = childData[PdfNames.Next] as PdfCosDictionary;
            }
            return previous;
        }
    }
}
