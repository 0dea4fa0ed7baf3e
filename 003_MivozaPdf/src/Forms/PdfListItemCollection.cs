using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents collection of <see cref="PdfListItem"/> class.
	/// </summary>
	public class PdfListItemCollection : Collection<PdfListItem>
	{
		PdfListField field;
		/// <summary>
		/// While set, changes touch only this collection and leave Opt as it is, as when loading
		/// items that are already in Opt.
		/// </summary>
		bool suppressSync;

		internal PdfListItemCollection(PdfListField field)
		{
			this.field = field;
		}

		internal bool DisconnectServer
		{
			get
			{
				return suppressSync;
			}

			set
			{
				suppressSync = value;
			}
		}

		/// <summary>
		/// Inserts element to the list.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="newItem"></param>
		protected override void InsertItem(int index, PdfListItem newItem)
		{
			if (!suppressSync)
			{
				// Each Opt entry is a pair of export value then display name, kept at the same
				// index as the item.
				var opt = field.ToggleSelection[PdfNames.Opt] as PdfCosArray;

				var item = new PdfCosArray();
				item.Add(new PdfCosString(newItem.Value));
				item.Add(new PdfCosString(newItem.Name));

				opt.Insert(index, item);
			}

			base.InsertItem(index, newItem);
		}

		/// <summary>
		/// Sets element to the list.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="newItem"></param>
		protected override void SetItem(int index, PdfListItem newItem)
		{
			if (!suppressSync)
			{
				var opt = field.ToggleSelection[PdfNames.Opt] as PdfCosArray;

				var item = new PdfCosArray();
				item.Add(new PdfCosString(newItem.Value));
				item.Add(new PdfCosString(newItem.Name));

				opt[index] = item;
			}

			base.SetItem(index, newItem);
		}

		/// <summary>
		/// Removes item from the list.
		/// </summary>
		/// <param name="index"></param>
		protected override void RemoveItem(int index)
		{
			if (!suppressSync)
			{
				var opt = field.ToggleSelection[PdfNames.Opt] as PdfCosArray;
				opt.RemoveAt(index);
			}

			base.RemoveItem(index);
		}

		/// <summary>
		/// Clears items from the list.
		/// </summary>
		protected override void ClearItems()
		{
			// Opt is left as it is while sync is suppressed, like insert, set and remove.
			if (!suppressSync)
			{
				var opt = field.ToggleSelection[PdfNames.Opt] as PdfCosArray;
				opt.Clear();
			}

			base.ClearItems();
		}

		/// <summary>
		/// Returns the index of the first item whose Value matches exactly, or -1 if none match.
		/// </summary>
		internal int CheckView(string value)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Value == value)
				{
					return i;
				}
			}

			return -1;
		}
	}
}
