/*
 * Represents one display tree entry: either a group or a text label, never both, plus a list of
 * child nodes. The Label and Group setters each reject null and clear the other field, which keeps
 * that either-or rule. ToArray returns the node's COS form wrapped in an array, which the
 * collection unpacks into its parent's array.
 */
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.OptionalContent
{
    public class PdfOptionalContentDisplayTreeNode
    {
        private string mLabel;
        private PdfOptionalContentGroup mGroup;
        private PdfOptionalContentDisplayTreeNodeCollection mNodes;

        /// <summary>
        /// The Group setter runs here, so a null group throws ArgumentNullException before the
        /// child list is created.
        /// </summary>
        public PdfOptionalContentDisplayTreeNode(PdfOptionalContentGroup group)
        {
            Group = group;
            mLabel = null;
            mNodes = new PdfOptionalContentDisplayTreeNodeCollection();
        }

        public PdfOptionalContentDisplayTreeNode(string label)
        {
            Label = label;
            mGroup = null;
            mNodes = new PdfOptionalContentDisplayTreeNodeCollection();
        }

        public string Label
        {
            get { return mLabel; }

            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("Label");
                }

                mLabel = value;
                mGroup = null;
            }
        }

        public PdfOptionalContentGroup Group
        {
            get { return mGroup; }

            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("Group");
                }

                mGroup = value;
                mLabel = null;
            }
        }

        public PdfOptionalContentDisplayTreeNodeCollection Nodes
        {
            get { return mNodes; }
            // The parsing constructors replace the whole child collection through this setter
            // instead of adding to it.
            internal set { mNodes = value; }
        }

        /// <summary>
        /// Returns a wrapper whose elements the caller splices in. A group G with children gives
        /// [G's DetachAspect, [children]], and without children just [G's DetachAspect]. A label L
        /// with children C1 and C2 gives the single nested element ["L", C1, C2], and without
        /// children just ["L"].
        /// </summary>
        internal PdfCosArray ToArray()
        {
            PdfCosArray result = new PdfCosArray();

            if (mGroup != null)
            {
                result.Add(mGroup.DetachAspect);
                if (mNodes.Count > 0)
                {
                    result.Add(mNodes.ToArray());
                }
            }
            else
            {
                // A label with children is written as one array that starts with the label string,
                // the same layout the collection parser reads as a label at index 0.
                if (mNodes.Count > 0)
                {
                    PdfCosArray nodeArray = new PdfCosArray();
                    nodeArray.Add(new PdfCosString(mLabel));

                    PdfCosArray childNodesArray = mNodes.ToArray();
                    for (int i = 0; i < childNodesArray.Length; ++i)
                    {
                        nodeArray.Add(childNodesArray[i]);
                    }

                    result.Add(nodeArray);
                }
                else
                {
                    result.Add(new PdfCosString(mLabel));
                }
            }

            return result;
        }
    }
}
