using Mivoza.Pdf.Core.Cos;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents collection of PdfNumberFormat.
    /// </summary>
    public class PdfNumberFormatCollection : Collection<PdfNumberFormat>
    {
        private PdfCosArray cosArray;

        /// <summary>
        /// Initializes new instance of the PdfNumberFormatCollection class.
        /// </summary>
        public PdfNumberFormatCollection()
        {
            this.cosArray = new PdfCosArray();
        }

        /// <summary>
        /// Wraps the given array without copying it, so list changes are written back into the
        /// document's array.
        /// </summary>
        internal PdfNumberFormatCollection(PdfCosArray cosArray)
        {
            this.cosArray = cosArray;
            // Non-dictionary entries are skipped; each loaded item is appended at the list end.
            for (int i = 0; i < cosArray.Length; i++)
            {
                PdfCosDictionary cosDictionary = cosArray[i] as PdfCosDictionary;
                if (cosDictionary != null)
                {
                    PdfNumberFormat numberFormat = new PdfNumberFormat(cosDictionary);
                    // Calls base.InsertItem directly so the override does not insert the
                    // dictionary into cosArray a second time.
                    base.InsertItem(this.Count, numberFormat);
                }
            }
        }

        internal PdfCosArray CosArray
        {
            get
            {
                return this.cosArray;
            }
        }

        /// <summary>
        /// Inserts PdfNumberFormat object at the specified index position.
        /// </summary>
        /// <param name="index">The zero-based index at which PdfNumberFormat object should be inserted.</param>
        /// <param name="numberFormat">The PdfNumberFormat object to insert.</param>
        protected override void InsertItem(int index, PdfNumberFormat numberFormat)
        {
            base.InsertItem(index, numberFormat);
            // The IndexOf check stops a duplicate array entry when the dictionary is already
            // present, for example during loading.
            if (cosArray.IndexOf(numberFormat.CosDictionary) == -1)
            {
                cosArray.Insert(index, numberFormat.CosDictionary);
            }
        }

        /// <summary>
        /// Replaces the PdfNumberFormat object at the specified index position.
        /// </summary>
        /// <param name="index">The zero-based index of PdfNumberFormat object to be replaced.</param>
        /// <param name="viewport">The new PdfNumberFormat object.</param>
        protected override void SetItem(int index, PdfNumberFormat viewport)
        {
            // Replacing an item also replaces the old dictionary in the backing array.
            PdfCosDictionary oldDictionary = base[index].CosDictionary;
            int cosIndex = cosArray.IndexOf(oldDictionary);
            base.SetItem(index, viewport);
            if (cosIndex != -1)
            {
                cosArray.Remove(oldDictionary);
                cosArray.Insert(cosIndex, viewport.CosDictionary);
            }
        }

        /// <summary>
        /// Removes the PdfNumberFormat object at the specified index position.
        /// </summary>
        /// <param name="index">The zero-based index of PdfNumberFormat object to remove.</param>
        protected override void RemoveItem(int index)
        {
            PdfNumberFormat numberFormat = base[index];
            base.RemoveItem(index);
            // Removes the dictionary by value rather than by index, so the first matching entry is
            // removed even if list and array positions differ.
            cosArray.Remove(numberFormat.CosDictionary);
        }

        /// <summary>
        /// Removes all the PdfNumberFormat objects.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            // Clears both the list and the backing array so they stay in step.
            cosArray.Clear();
        }
    }
}
