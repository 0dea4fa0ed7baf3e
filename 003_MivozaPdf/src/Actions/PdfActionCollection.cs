using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    /// <summary>
    /// Represents a collection of actions.
    /// </summary>
    public class PdfActionCollection : Collection<PdfAction>
    {
        private PdfCosArray cosActionsArray;

        /// <summary>
        /// Initializes new instance of PdfActionCollection class.
        /// </summary>
        public PdfActionCollection()
        {
            this.cosActionsArray = new PdfCosArray();
        }

        /// <summary>
        /// Only dictionary entries become actions; anything else in the array is skipped, and items
        /// are appended in array order.
        /// </summary>
        internal PdfActionCollection(PdfCosArray cosActionsArray)
        {
            this.cosActionsArray = cosActionsArray;
            for (int i = 0; i < cosActionsArray.Length; i++)
            {
                var cosAction = cosActionsArray[i] as PdfCosDictionary;
                if (cosAction != null)
                {
                    PdfAction action = PdfAction.CreateAction(cosAction);
                    // The base insert is called so the array, which already holds these
                    // dictionaries, is not written to again.
                    base.InsertItem(this.Count, action);
                }
            }
        }

        internal PdfCosArray AddToolbar
        {
            get
            {
                return this.cosActionsArray;
            }
        }

        /// <summary>
        /// Inserts an action into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which action should be inserted.</param>
        /// <param name="newAction">The action to insert.</param>
        protected override void InsertItem(int index, PdfAction newAction)
        {
            base.InsertItem(index, newAction);

            // A dictionary already in the array is not added twice, which keeps the array free of
            // duplicates when an existing action is inserted again.
            if (cosActionsArray.IndexOf(newAction.CosAction) == -1)
            {
                cosActionsArray.Insert(index, newAction.CosAction);
            }
        }

        /// <summary>
        /// Replaces the action at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the action to replace.</param>
        /// <param name="action">The new action.</param>
        protected override void SetItem(int index, PdfAction action)
        {
            // The managed list is replaced and the old dictionary in the array is swapped for the new one.
            var oldCosAction = this[index].CosAction;
            int cosIndex = cosActionsArray.IndexOf(oldCosAction);
            base.SetItem(index, action);
            if (cosIndex != -1)
            {
                cosActionsArray.Remove(oldCosAction);
                cosActionsArray.Insert(cosIndex, action.CosAction);
            }
        }

        /// <summary>
        /// Removes the action at the specified index from the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the action to remove.</param>
        protected override void RemoveItem(int index)
        {
            // The action is read before removal because its dictionary is needed to remove the
            // matching array entry afterwards.
            var removedAction = this[index];
            base.RemoveItem(index);
            cosActionsArray.Remove(removedAction.CosAction);
        }

        /// <summary>
        /// Removes all actions from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            cosActionsArray.Clear();
        }
    }
}
