using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// The instances of a rich media configuration; the collection is kept in step with the /Instances array of its
    /// dictionary.
    /// </summary>
    public class PdfRichMediaInstanceCollection : Collection<PdfRichMediaInstance>
    {
        private PdfCosDictionary ownerDictionary;

        /// <summary>
        /// Loads the instances already in the dictionary; their assets are resolved against the
        /// shared asset collection.
        /// </summary>
        internal PdfRichMediaInstanceCollection(PdfRichMediaConfiguration owner, PdfRichMediaAssetCollection assets)
        {
            ownerDictionary = owner.DisconnectServer;

            PdfCosArray array = ownerDictionary["/Instances"] as PdfCosArray;
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    PdfCosDictionary itemDictionary = array[i] as PdfCosDictionary;
                    if (itemDictionary != null)
                    {
                        // The base insert, so the dictionary already in the array is not added twice.
                        base.InsertItem(Count, new PdfRichMediaInstance(itemDictionary, assets));
                    }
                }
            }
        }

        private PdfCosArray Array
        {
            get
            {
                PdfCosArray array = ownerDictionary["/Instances"] as PdfCosArray;
                if (array == null)
                {
                    array = new PdfCosArray();
                    ownerDictionary["/Instances"] = array;
                }

                return array;
            }
        }

        protected override void InsertItem(int index, PdfRichMediaInstance newItem)
        {
            Array.Insert(index, newItem.CheckView);
            base.InsertItem(index, newItem);
        }

        protected override void SetItem(int index, PdfRichMediaInstance newItem)
        {
            Array[index] = newItem.CheckView;
            base.SetItem(index, newItem);
        }

        protected override void RemoveItem(int index)
        {
            Array.RemoveAt(index);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            Array.Clear();
            base.ClearItems();
        }
    }
}
