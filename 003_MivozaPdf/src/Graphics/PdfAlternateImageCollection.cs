using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represebts collection of alternate images.
	/// </summary>
	public class PdfAlternateImageCollection : Collection<PdfAlternateImage>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfAlternateImageCollection"/> class.
		/// </summary>
		public PdfAlternateImageCollection()
		{
			mArray = new PdfCosArray();
		}
		internal PdfCosArray AddToolbar
		{
			get
			{
				return mArray;
			}
		}
		protected override void InsertItem(int index, PdfAlternateImage alternateImage)
		{
			// An image whose dictionary is already present is ignored silently, so Add can leave
			// the count unchanged. The COS array mirrors the list index for index.
			if(mArray.IndexOf(alternateImage.DisconnectServer) == -1)
			{
				base.InsertItem(index, alternateImage);
				mArray.Insert(index, alternateImage.DisconnectServer);
			}
		}

		/// <summary>
		/// SetItem skips the duplicate check, so the same dictionary can appear twice through it.
		/// </summary>
		protected override void SetItem(int index, PdfAlternateImage alternateImage)
		{		
			base.SetItem(index, alternateImage);
			mArray[index] = alternateImage.DisconnectServer;
		}

		/// <summary>
		/// Removes item at the specified index.
		/// </summary>
		/// <param name="index"></param>
		protected override void RemoveItem(int index)
		{
			PdfAlternateImage alternateImage = this[index];
			base.RemoveItem(index);
			// Removal is by value, so it takes out the first matching dictionary. With duplicates,
			// that entry may not be at index.
			mArray.Remove(alternateImage.DisconnectServer);
		}

		/// <summary>
		/// Removes all items from the collection.
		/// </summary>
		protected override void ClearItems()
		{
			base.ClearItems();
			mArray.Clear();
		}

		#region Private Fields

		private PdfCosArray mArray;

		#endregion
	}
}
