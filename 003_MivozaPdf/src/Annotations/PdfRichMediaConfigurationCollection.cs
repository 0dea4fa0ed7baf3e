using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// The configurations of a rich media content; the collection is kept in step with the /Configurations array of its
    /// dictionary.
    /// </summary>
    public class PdfRichMediaConfigurationCollection : Collection<PdfRichMediaConfiguration>
    {
        private PdfCosDictionary ownerDictionary;

        /// <summary>
        /// Loads the configurations already in the dictionary; their assets are resolved against the
        /// shared asset collection.
        /// </summary>
        internal PdfRichMediaConfigurationCollection(PdfRichMediaContent owner, PdfRichMediaAssetCollection assets)
        {
            ownerDictionary = owner.CheckView;

            PdfCosArray array = ownerDictionary["/Configurations"] as PdfCosArray;
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    PdfCosDictionary itemDictionary = array[i] as PdfCosDictionary;
                    if (itemDictionary != null)
                    {
                        // The base insert, so the dictionary already in the array is not added twice.
                        base.InsertItem(Count, new PdfRichMediaConfiguration(itemDictionary, assets));
                    }
                }
            }
        }

        private PdfCosArray Array
        {
            get
            {
                PdfCosArray array = ownerDictionary["/Configurations"] as PdfCosArray;
                if (array == null)
                {
                    array = new PdfCosArray();
                    ownerDictionary["/Configurations"] = array;
                }

                return array;
            }
        }

        protected override void InsertItem(int index, PdfRichMediaConfiguration newItem)
        {
            Array.Insert(index, newItem.DisconnectServer);
            base.InsertItem(index, newItem);
        }

        protected override void SetItem(int index, PdfRichMediaConfiguration newItem)
        {
            Array[index] = newItem.DisconnectServer;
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
