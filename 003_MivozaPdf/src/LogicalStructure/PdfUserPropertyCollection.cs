using System.Collections.ObjectModel;
using System.Linq;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents a collection of PdfUserProperty.
    /// </summary>
    public class PdfUserPropertyCollection : Collection<PdfUserProperty>
    {
        //===================================
        // private fields
        private PdfCosArray cosArray;

        /// <summary>
        /// Initializes a new instance of the PdfUserPropertyCollection class.
        /// </summary>
        public PdfUserPropertyCollection()
        {
            this.cosArray = new PdfCosArray();
        }


        /// <summary>
        /// The wrapper starts with a property for each item of the array, so the two are in sync.
        /// </summary>
        internal PdfUserPropertyCollection(PdfCosArray cosArray)
        {
            this.cosArray = cosArray;
            for (int i = 0; i < cosArray.Length; i++)
            {
                // The base insert, so the dictionary already in the array is not added twice.
                base.InsertItem(i, new PdfUserProperty(cosArray[i] as PdfCosDictionary));
            }
        }

        /// <summary>
        /// Edits made through the collection are mirrored here in the same order, so both always
        /// hold the same items at the same indexes.
        /// </summary>
        internal PdfCosObject CosArray
        {
            get
            {
                return cosArray;
            }
        }
        /// <summary>
        /// Inserts the element at the specified index .
        /// </summary>
        /// <param name="index">The zero-based index at which newItem should be inserted.</param>
        /// <param name="newItem">The user property to insert.</param>
        protected override void InsertItem(int index, PdfUserProperty newItem)
        {
            // The list is changed first; if the base call throws on a bad index, the array stays
            // untouched.
            base.InsertItem(index, newItem);
            cosArray.Insert(index, newItem.CosDictionary);
        }


        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="newItem">The new value for the element at the specified index.</param>
        protected override void SetItem(int index, PdfUserProperty newItem)
        {
            base.SetItem(index, newItem);
            cosArray[index] = newItem.CosDictionary;
        }


        /// <summary>
        /// Removes the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            cosArray.RemoveAt(index);
        }


        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            cosArray.Clear();
        }
    }
}
