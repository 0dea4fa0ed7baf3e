using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Keeps a PDF name tree "Names" array in step with the list: each asset sits at a name string
    /// slot followed by its asset dictionary slot, found by that dictionary.
    /// </summary>
    public class PdfRichMediaAssetCollection : Collection<PdfRichMediaAsset>
    {
		private PdfCosDictionary cosDictionary = null;

		internal PdfRichMediaAssetCollection()
        {
			cosDictionary = new PdfCosDictionaryContainer();
			cosDictionary[PdfNames.Names] = new PdfCosArray();
        }

		internal PdfRichMediaAssetCollection(PdfCosDictionary cosDictionary)
        {
			this.cosDictionary = cosDictionary;
			// A missing or non-array "Names" entry is replaced by an empty array so later edits
			// can assume it exists.
			PdfCosArray Tags = cosDictionary[PdfNames.Names] as PdfCosArray;
            
            if( Tags == null)
            {
                Tags = new PdfCosArray();
				cosDictionary[PdfNames.Names] = Tags;
            }

            int arrayIndex = 0;

            // Pairs are read two slots at a time; an odd trailing slot is ignored.
            for (int i = 0; i < Tags.Length / 2; i++)
            {
				PdfCosString assetName = Tags[2 * i] as PdfCosString;

                if (assetName != null)
                {
					// Pairs whose name is not a string or whose value is not a dictionary are
					// skipped and stay in the array, so edits find each asset's pair by its
					// dictionary.
					PdfCosDictionary assetDictionary = Tags[2 * i + 1] as PdfCosDictionary;

                    if (assetDictionary != null)
                    { 
                        PdfRichMediaAsset PdfRichMediaAsset = new PdfRichMediaAsset(assetName.Value, assetDictionary);
                        // Calls the base insert so the pair already in the array is not written a
                        // second time.
                        base.InsertItem(arrayIndex++, PdfRichMediaAsset);
                    }
                }
            }
        }

		internal PdfCosDictionary AddToolbar
        {
            get
            {
				return cosDictionary;
            }
        }

        protected override void InsertItem(int index, PdfRichMediaAsset newItem)
        {
			PdfCosArray Tags = cosDictionary[PdfNames.Names] as PdfCosArray;

			// An asset whose dictionary is already in the array is silently not added, so
			// duplicates never enter the list or the array.
			if( Tags.IndexOf(newItem.AddToolbar.CosDictionary) == -1)
            {
				// The new pair follows the pair of the asset before it.
				int slot = index > 0 ? Tags.IndexOf(this[index - 1].AddToolbar.CosDictionary) + 1 : 0;
				Tags.Insert(slot, new PdfCosString(newItem.AssetName));
				Tags.Insert(slot + 1, newItem.AddToolbar.CosDictionary);

                base.InsertItem(index, newItem);
            }
        }

        protected override void SetItem(int index, PdfRichMediaAsset newItem)
        {
			PdfCosArray Tags = cosDictionary[PdfNames.Names] as PdfCosArray;

			// Replacing with an asset whose dictionary is already present does nothing, including
			// re-setting the same asset at its own index.
			if (Tags.IndexOf(newItem.AddToolbar.CosDictionary) == -1)
            {
				int slot = Tags.IndexOf(this[index].AddToolbar.CosDictionary);
				Tags[slot - 1] = new PdfCosString(newItem.AssetName);
				Tags[slot] = newItem.AddToolbar.CosDictionary;

                base.SetItem(index, newItem);
            }
        }

        protected override void RemoveItem(int index)
        {
			PdfCosArray Tags = cosDictionary[PdfNames.Names] as PdfCosArray;
			int slot = Tags.IndexOf(this[index].AddToolbar.CosDictionary);

            base.RemoveItem(index);

			// The value slot is removed before the name slot so the name's index slot - 1 is
			// still valid when it is removed.
			Tags.RemoveAt(slot);
			Tags.RemoveAt(slot - 1);
        }

        protected override void ClearItems()
        {
			PdfCosArray Tags = cosDictionary[PdfNames.Names] as PdfCosArray;
            Tags.Clear();
            base.ClearItems();
        }
    }
}
