/*
 * Keeps a list of security store items in step with the underlying PDF array, so each insert,
 * replace, remove or clear on the collection is repeated on the array at the same index.
 */
using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.DigitalSignatures
{
	/// <summary>
	/// Represents a collection of PdfSecurityStoreItems.
	/// </summary>
	public class PdfDocumentSecurityStoreItemCollection : Collection<PdfDocumentSecurityStoreItem>
	{
		private PdfCosArray dictionary;

		/// <summary>
		/// Creates and initializes a new instance of PdfDocumentSecurityStoreItemCollection class.
		/// </summary>
		public PdfDocumentSecurityStoreItemCollection()
		{
			this.dictionary = new PdfCosArray();
		}

		internal PdfDocumentSecurityStoreItemCollection(PdfCosArray dictionary)
		{
			this.dictionary = dictionary;
			// Loading from an existing array calls base.InsertItem directly, which skips the
			// override so the array is not appended to a second time.
			for (int c = 0; c < dictionary.Length; c++)
			{
				base.InsertItem(c, new PdfDocumentSecurityStoreItem(dictionary[c] as PdfCosStream));
			}
		}

		internal PdfCosArray Dictionary
		{
			get
			{
				return this.dictionary;
			}
		}

		protected override void InsertItem(int index, PdfDocumentSecurityStoreItem newItem)
		{
			// An item that is already in the collection is silently ignored, which keeps both
			// lists the same length.
			if (base.IndexOf(newItem) == -1)
			{
				base.InsertItem(index, newItem);
				this.dictionary.Insert(index, newItem.Dictionary);
			}
		}

		protected override void SetItem(int index, PdfDocumentSecurityStoreItem newItem)
		{
			base.SetItem(index, newItem);
			this.dictionary[index] = newItem.Dictionary;
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			this.dictionary.RemoveAt(index);
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			this.dictionary.Clear();
		}
	}
}
