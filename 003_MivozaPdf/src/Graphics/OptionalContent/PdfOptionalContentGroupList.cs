/*
 * Keeps a list of optional content groups in step with the /OCGs array of an optional content
 * properties dictionary. The loading constructor wraps each dictionary entry of that array in a
 * PdfOptionalContentGroup. The overridden insert, set, remove and clear operations change both the
 * list and the array, finding each group's array entry through its DetachAspect dictionary.
 * Entries that are not dictionaries are skipped on load, so a group's list index and array index
 * can differ.
 */
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    /// Represent a collection of optional content groups.
    /// </summary>
    internal class PdfOptionalContentGroupList : Collection<PdfOptionalContentGroup>
    {
        #region Constructors and Destructor

        internal PdfOptionalContentGroupList()
        {
            this.cosOCGArray = new PdfCosArray();
        }

        internal PdfOptionalContentGroupList(PdfCosDictionary cosOCPropertiesDictionary)
        {
            // Uses the existing /OCGs array when there is one; otherwise a new empty array is
            // created and stored back, so later changes reach the properties dictionary.
            this.cosOCGArray = cosOCPropertiesDictionary[PdfNames.OCGs] as PdfCosArray;

            if (this.cosOCGArray == null)
            {
                this.cosOCGArray = new PdfCosArray();
                cosOCPropertiesDictionary[PdfNames.OCGs] = this.cosOCGArray;
            }

            // Example: an array [dictA, 5, dictB] loads as two groups; dictA is at list index 0,
            // and dictB is at list index 1 while its array index is 2.
            for (int i = 0; i < this.cosOCGArray.Length; i++)
            {
                var cosOCGDictionary = this.cosOCGArray[i] as PdfCosDictionary;

                if (cosOCGDictionary != null)
                {
                    var ocg = new PdfOptionalContentGroup(cosOCGDictionary);
                    // Calls base.InsertItem directly so that loading skips the override, which
                    // would search for each dictionary in the array it was just read from.
                    base.InsertItem(Count, ocg);
                }
            }
        }

        #endregion // end of #region Constructors and Destructor

        #region Properties and indexers

        internal PdfCosArray CosOCGArray
        {
            get { return this.cosOCGArray; }
            set { this.cosOCGArray = value; }
        }

        #endregion // end of #region Properties and indexers

        #region Fields

        PdfCosArray cosOCGArray;

        #endregion

        #region Overrides

        protected override void InsertItem(int index, PdfOptionalContentGroup newItem)
        {
            // A group already in the list is not added again, but the array is checked separately,
            // so its dictionary is still added there if it is absent.
            if (base.IndexOf(newItem) == -1)
            {
                base.InsertItem(index, newItem);
            }

            if (this.cosOCGArray.IndexOf(newItem.DetachAspect) == -1)
            {
                // An index past the array's length appends. Otherwise the dictionary goes in at
                // the same index as in the list; for example, inserting at 1 into array [A, B]
                // gives [A, new, B].
                if (index > this.cosOCGArray.Length)
                {
                    this.cosOCGArray.Add(newItem.DetachAspect);
                }
                else
                {
                    this.cosOCGArray.Insert(index, newItem.DetachAspect);
                }
            }
        }

        protected override void SetItem(int index, PdfOptionalContentGroup newItem)
        {
            // Looks up the array position of the replaced group, since list and array indexes can differ.
            var arrayIndex = this.cosOCGArray.IndexOf(this[index].DetachAspect);
            base.SetItem(index, newItem);

            // If the replaced group's dictionary was not in the array, the new dictionary is
            // appended rather than put in its place.
            if (arrayIndex != -1)
            {
                this.cosOCGArray[arrayIndex] = newItem.DetachAspect;
            }
            else
            {
                this.cosOCGArray.Add(newItem.DetachAspect);
            }
        }

        protected override void RemoveItem(int index)
        {
            // The array position is found before the base removal, because after it this[index]
            // refers to a different group.
            var arrayIndex = this.cosOCGArray.IndexOf(this[index].DetachAspect);
            base.RemoveItem(index);

            if (arrayIndex != -1)
            {
                this.cosOCGArray.RemoveAt(arrayIndex);
            }
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            // Clearing empties both the list and the /OCGs array.
            this.cosOCGArray.Clear();
        }

        #endregion

        #region Internal Members

        internal PdfOptionalContentGroup GetOptionalContentGroupForCosObject(PdfCosObject cosOCG)
        {
            PdfOptionalContentGroup ocg = null;
            // Looks the object up in the list itself, since list and array indexes can differ;
            // null when not found.
            for (int i = 0; i < this.Count && ocg == null; i++)
            {
                if (Equals(this[i].DetachAspect, cosOCG))
                {
                    ocg = this[i];
                }
            }

            return ocg;
        }

        #endregion
    }
}
