using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// The items of a rich media dictionary's array (/Configurations, /Instances); the collection is kept in step with
    /// that array of its dictionary.
    /// </summary>
    public abstract class PdfRichMediaCollection<T> : Collection<T>
    {
        private PdfCosDictionary ownerDictionary;
        private string arrayName;
        private Func<T, PdfCosDictionary> itemDictionaryOf;

        /// <summary>
        /// Loads the items already in the dictionary's array, each made by newItem from its dictionary.
        /// </summary>
        private protected PdfRichMediaCollection(PdfCosDictionary ownerDictionary, string arrayName,
            Func<PdfCosDictionary, T> newItem, Func<T, PdfCosDictionary> itemDictionaryOf)
        {
            this.ownerDictionary = ownerDictionary;
            this.arrayName = arrayName;
            this.itemDictionaryOf = itemDictionaryOf;

            PdfCosArray array = ownerDictionary[arrayName] as PdfCosArray;
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    PdfCosDictionary itemDictionary = array[i] as PdfCosDictionary;
                    if (itemDictionary != null)
                    {
                        // The base insert, so the dictionary already in the array is not added twice.
                        // Other entries are skipped and stay, so edits find each item by its dictionary.
                        base.InsertItem(Count, newItem(itemDictionary));
                    }
                }
            }
        }

        private PdfCosArray Array
        {
            get
            {
                PdfCosArray array = ownerDictionary[arrayName] as PdfCosArray;
                if (array == null)
                {
                    array = new PdfCosArray();
                    ownerDictionary[arrayName] = array;
                }

                return array;
            }
        }

        protected override void InsertItem(int index, T newItem)
        {
            Array.Insert(index > 0 ? Array.IndexOf(itemDictionaryOf(this[index - 1])) + 1 : 0, itemDictionaryOf(newItem));
            base.InsertItem(index, newItem);
        }

        protected override void SetItem(int index, T newItem)
        {
            Array[Array.IndexOf(itemDictionaryOf(this[index]))] = itemDictionaryOf(newItem);
            base.SetItem(index, newItem);
        }

        protected override void RemoveItem(int index)
        {
            Array.RemoveAt(Array.IndexOf(itemDictionaryOf(this[index])));
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            Array.Clear();
            base.ClearItems();
        }
    }
}
