/*
 * Holds display tree nodes, ignores an Add or Insert of a node instance it already holds, and can
 * parse or emit the nested COS array layout. The internal constructor fills itself from an array
 * and recurses for nested arrays. ToArray concatenates each node's output back into one array.
 */
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.OptionalContent
{
    public class PdfOptionalContentDisplayTreeNodeCollection : Collection<PdfOptionalContentDisplayTreeNode>
    {
        public PdfOptionalContentDisplayTreeNodeCollection()
        {

        }

        internal PdfOptionalContentDisplayTreeNodeCollection(PdfCosArray treeArray, PdfOptionalContentGroupList groupList)
        {
            // New nodes go into parentNodes. A label at index 0 switches it to that label's child
            // list, so everything after the label nests under it.
            PdfOptionalContentDisplayTreeNodeCollection parentNodes = this;
            PdfOptionalContentDisplayTreeNode parentNode = null;

            for (int i = 0; i < treeArray.Length; ++i)
            {
                PdfCosDictionaryContainer ocg = treeArray[i] as PdfCosDictionaryContainer;
                if (ocg != null)
                {
                    PdfOptionalContentGroup group = groupList.GetOptionalContentGroupForCosObject(ocg);
                    if (group != null)
                    {
                        parentNode = new PdfOptionalContentDisplayTreeNode(group);
                        parentNodes.Add(parentNode);
                    }
                }

                PdfCosString label = treeArray[i] as PdfCosString;
                if (label != null)
                {
                    parentNode = new PdfOptionalContentDisplayTreeNode(label.Value);
                    parentNodes.Add(parentNode);
                    // Example: ["L", A, B] gives one label node L with children A and B, not three
                    // siblings.
                    if (i == 0)
                    {
                        parentNodes = parentNode.Nodes;
                    }
                }

                PdfCosArray childNodesArray = treeArray[i] as PdfCosArray;
                if (childNodesArray != null)
                {
                    // An array with no preceding node is dropped here, unlike in the top-level
                    // tree constructor.
                    if (parentNode != null)
                    {
                        parentNode.Nodes = new PdfOptionalContentDisplayTreeNodeCollection(childNodesArray, groupList);
                    }
                }
            }
        }

        protected override void InsertItem(int index, PdfOptionalContentDisplayTreeNode newItem)
        {
            // IndexOf falls back to reference equality for nodes, so adding the same node instance
            // twice keeps one copy; both Add and Insert pass through here.
            if (this.IndexOf(newItem) == -1)
            {
                base.InsertItem(index, newItem);
            }
        }

        protected override void SetItem(int index, PdfOptionalContentDisplayTreeNode newItem)
        {       
            // Indexer assignment skips the duplicate check, so it can place a node that is already
            // in the list.
            base.SetItem(index, newItem);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
        }

        /// <summary>
        /// Example: node A with child B, then label L, gives [A's DetachAspect, [B's DetachAspect]]
        /// and ["L"], which concatenate to [A's DetachAspect, [B's DetachAspect], "L"].
        /// </summary>
        internal PdfCosArray ToArray()
        {
            PdfCosArray result = new PdfCosArray();

            for (int i = 0; i < this.Count; ++i)
            {
                PdfCosArray tmp = this[i].ToArray();
                for (int j = 0; j < tmp.Length; ++j)
                {
                    result.Add(tmp[j]);
                }

            }

            return result;
        }
    }
}
