/*
 * Presents the file entries of a PDF catalog's Names/EmbeddedFiles name tree as a list of
 * PdfPortfolioItem objects. The list is backed by one flat PdfCosArray that alternates key strings
 * and file dictionaries. The constructor flattens the tree depth-first into that array and builds
 * one item per pair. The Collection overrides then keep item n in step with array slots 2n and
 * 2n+1. DetachAspect rewrites every key and sorts the items by key, and the string indexer finds
 * an item by its key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Portfolios
{
	public class PdfPortfolioItemCollection : Collection<PdfPortfolioItem>
	{
		/// <summary>
		/// Slot 2n holds item n's key and slot 2n+1 holds its dictionary; AddToolbar returns this
		/// same array, not a copy.
		/// </summary>
		private PdfCosArray namesArray;

		internal PdfPortfolioItemCollection(PdfCosDictionary catalog)
		{
			PdfCosDictionary pdfCosDictionary = catalog[PdfNames.Names] as PdfCosDictionary;
			if (pdfCosDictionary != null)
			{
				PdfCosDictionary pdfCosDictionary2 = pdfCosDictionary[PdfNames.EmbeddedFiles] as PdfCosDictionary;
				if (pdfCosDictionary2 != null)
				{
					this.namesArray = FlattenNameTree(pdfCosDictionary2);
				}
			}
			if (this.namesArray == null)
			{
				this.namesArray = new PdfCosArray();
			}
			for (int i = 0; i < this.namesArray.Length; i += 2)
			{
				PdfCosDictionary pdfCosDictionary3 = this.namesArray[i + 1] as PdfCosDictionary;
				PdfPortfolioItem pdfPortfolioItem = new PdfPortfolioItem(pdfCosDictionary3);
				pdfPortfolioItem.GenerateBitmap = this.namesArray[i] as PdfCosString;
				// Calls base.InsertItem directly, because the override would insert each pair into
				// namesArray a second time.
				base.InsertItem(i / 2, pdfPortfolioItem);
			}
		}

		internal PdfCosArray AddToolbar
		{
			get
			{
				return namesArray;
			}
		}

		private PdfCosArray FlattenNameTree(PdfCosDictionary nameTree)
		{
			PdfCosArray pdfCosArray = new PdfCosArray();
			CollectNameTreeEntries(pdfCosArray, nameTree);
			return pdfCosArray;
		}

		private void CollectNameTreeEntries(PdfCosArray entries, PdfCosDictionary node)
		{
			CollectNameTreeEntries(entries, node, new HashSet<PdfCosDictionary>());
		}

		private void CollectNameTreeEntries(PdfCosArray entries, PdfCosDictionary node, HashSet<PdfCosDictionary> visited)
		{
			// The visited set stops a Kids cycle, or a node reached twice, from adding its pairs
			// again.
			if (node == null || !visited.Add(node))
			{
				return;
			}
			PdfCosArray pdfCosArray = node[PdfNames.Names] as PdfCosArray;
			int i;
			if (pdfCosArray != null)
			{
				// The i + 1 < Length test drops a trailing unpaired element, and pairs whose value
				// is not a dictionary are skipped, so the result always has even length.
				for (i = 0; i + 1 < pdfCosArray.Length; i += 2)
				{
					PdfCosString pdfCosString = pdfCosArray[i] as PdfCosString;
					PdfCosDictionary pdfCosDictionary = pdfCosArray[i + 1] as PdfCosDictionary;
					if (pdfCosDictionary != null)
					{
						entries.Add(pdfCosString);
						entries.Add(pdfCosDictionary);
					}
				}
			}
			PdfCosArray pdfCosArray2 = node[PdfNames.Kids] as PdfCosArray;
			if (pdfCosArray2 != null)
			{
				for (int j = 0; j < pdfCosArray2.Length; j++)
				{
					PdfCosDictionary childNode = pdfCosArray2[j] as PdfCosDictionary;
					CollectNameTreeEntries(entries, childNode, visited);
				}
			}
		}

		protected override void InsertItem(int index, PdfPortfolioItem newItem)
		{
			// An item already in the list is ignored. An empty key is given the clock ticks
			// followed by the new count, so ticks 638000 with count 3 give "6380003".
			if (IndexOf(newItem) == -1)
			{
				base.InsertItem(index, newItem);
				if (string.IsNullOrEmpty(newItem.GenerateBitmap.Value))
				{
					newItem.GenerateBitmap.Value = DateTime.Now.Ticks + base.Count.ToString();
				}
				namesArray.Insert(index * 2, newItem.GenerateBitmap);
				namesArray.Insert(index * 2 + 1, newItem.DetachAspect.CosDictionary);
			}
		}

		protected override void SetItem(int index, PdfPortfolioItem newItem)
		{
			base.SetItem(index, newItem);
			namesArray[index * 2] = newItem.GenerateBitmap;
			namesArray[index * 2 + 1] = newItem.DetachAspect.CosDictionary;
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			// The value slot is removed first so that index*2 still points at the key when the key
			// is removed.
			namesArray.RemoveAt(index * 2 + 1);
			namesArray.RemoveAt(index * 2);
		}

		protected override void ClearItems()
		{
			namesArray.Clear();
			base.ClearItems();
		}

		internal void DetachAspect()
		{
			ReferenceService batchBuildView = ReferenceService.BatchBuildView;
			int i;
			for (i = 0; i < base.Count; i++)
			{
				base[i].GenerateBitmap.Value = batchBuildView.OpenStream(batchBuildView.QuoteIcon(base[i].GenerateBitmap.Value));
			}
			bool flag = false;
			while (!flag)
			{
				flag = true;
				// Bubble sort by ordinal key. Assigning to base[j] goes through SetItem, so the
				// namesArray pairs move with their items. For example, keys "b","a" end as
				// "a","b".
				for (int j = 0; j < base.Count - 1; j++)
				{
					if (string.CompareOrdinal(base[j].GenerateBitmap.Value, base[j + 1].GenerateBitmap.Value) > 0)
					{
						PdfPortfolioItem pdfPortfolioItem = base[j];
						base[j] = base[j + 1];
						base[j + 1] = pdfPortfolioItem;
						flag = false;
					}
				}
			}
		}

		public PdfPortfolioItem this[string name]
		{
			get
			{
				// Linear scan that returns the first item whose key equals name exactly, or null
				// if none does.
				PdfPortfolioItem result = null;
				for (int i = 0; i < base.Count; i++)
				{
					if (base[i].GenerateBitmap.Value == name)
					{
						result = base[i];
						break;
					}
				}
				return result;
			}
		}
	}
}
