/*
 * Builds and holds the top level of an optional content display tree. The internal constructor
 * walks a COS array once and turns group dictionaries known to the group list, and label strings,
 * into top-level nodes. Each nested array becomes the children of the node just before it. ToArray
 * writes the nodes back out through the collection's ToArray.
 */
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.OptionalContent
{
    public class PdfOptionalContentDisplayTree
    {
        private PdfOptionalContentDisplayTreeNodeCollection mNodes;

        public PdfOptionalContentDisplayTree()
        {
            mNodes = new PdfOptionalContentDisplayTreeNodeCollection();
        }

        internal PdfOptionalContentDisplayTree(PdfCosArray treeArray, PdfOptionalContentGroupList groupList) : this()
        {
            // This is the latest top-level node created, and a following nested array becomes its
            // children. It keeps its value across elements that produce no node.
            PdfOptionalContentDisplayTreeNode parentNode = null;

            // Example: [A, [B, C], D], with A to D all known groups, gives top-level nodes A and
            // D, and B and C become A's children.
            for (int i = 0; i < treeArray.Length; ++i)
            {
                PdfCosDictionaryContainer ocg = treeArray[i] as PdfCosDictionaryContainer;
                if (ocg != null)
                {
                    PdfOptionalContentGroup group = groupList.GetOptionalContentGroupForCosObject(ocg);
                    // A dictionary with no matching group adds nothing and leaves parentNode at
                    // the earlier node, so a following array attaches there.
                    if (group != null)
                    {
                        parentNode = new PdfOptionalContentDisplayTreeNode(group);
                        mNodes.Add(parentNode);
                    }
                }

                PdfCosString label = treeArray[i] as PdfCosString;
                if (label != null)
                {
                    parentNode = new PdfOptionalContentDisplayTreeNode(label.Value);
                    mNodes.Add(parentNode);
                }

                PdfCosArray childNodesArray = treeArray[i] as PdfCosArray;
                if (childNodesArray != null)
                {
                    // An array with no preceding node is parsed on its own and all of its nodes
                    // are added at the top level.
                    if (parentNode != null)
                    {
                        // This assignment replaces any children set before, so a second array
                        // after the same node overwrites the first.
                        parentNode.Nodes = new PdfOptionalContentDisplayTreeNodeCollection(childNodesArray, groupList);
                    }
                    else
                    {
                        PdfOptionalContentDisplayTreeNodeCollection tmpNodes = new PdfOptionalContentDisplayTreeNodeCollection(childNodesArray, groupList);
                        for (int j = 0; j < tmpNodes.Count; ++j)
                        {
                            mNodes.Add(tmpNodes[j]);
                        }
                    }
                }
            }
        }

        public PdfOptionalContentDisplayTreeNodeCollection Nodes
        {
            get { return mNodes; }
        }

        internal PdfCosArray ToArray()
        {
            return mNodes.ToArray();
        }
    }
}
