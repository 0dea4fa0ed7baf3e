using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Keeps a PDF name tree "Names" array in step with the list: asset i sits at array slots 2*i
    /// (name string) and 2*i+1 (asset dictionary).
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
					// skipped, so list indices can drift from pair indices in loaded files.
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
				Tags.Insert(2 * index, new PdfCosString(newItem.AssetName));
				Tags.Insert(2 * index + 1, newItem.AddToolbar.CosDictionary);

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
				Tags[2 * index] = new PdfCosString(newItem.AssetName);
				Tags[2 * index + 1] = newItem.AddToolbar.CosDictionary;

                base.SetItem(index, newItem);
            }
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);

			PdfCosArray Tags = cosDictionary[PdfNames.Names] as PdfCosArray;

			// The value slot is removed before the name slot so the name's index 2*index is still
			// valid when it is removed.
			Tags.RemoveAt(2 * index + 1);
			Tags.RemoveAt(2 * index);
        }

        protected override void ClearItems()
        {
			PdfCosArray Tags = cosDictionary[PdfNames.Names] as PdfCosArray;
            Tags.Clear();
            base.ClearItems();
        }
    }
}
