/*
 * Mirrors a list of attribute class names onto the PDF object that holds them, which is either a
 * single name or an array of names. Each change goes to the list first and then to the array. A
 * lone name is turned into a one-element array before the array is touched.
 */
using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.LogicalStructure
{
	public class PdfAttributeClassCollection : Collection<string>
	{
		/// <summary>
		/// Only one of these two backs the collection at a time; EnsureArray moves className into a
		/// new classArray and clears className.
		/// </summary>
		private PdfCosArray classArray;
		private PdfCosName className;

		// Methods

		public PdfAttributeClassCollection()
		{
			classArray = new PdfCosArray();
		}

		internal PdfAttributeClassCollection(PdfCosArray classArray)
		{
			this.classArray = classArray;
			for (int i = 0; i < classArray.Length; i++)
			{
				// Entries that are not names become null items so that list indexes stay aligned
				// with array indexes.
				PdfCosName name = classArray[i] as PdfCosName;
				if (name != null)
				{
					// Calls the base method so that loading does not write the names back into the
					// array.
					base.InsertItem(i, name.Value);
				}
				else
				{
					base.InsertItem(i, null);
				}
			}
		}

		internal PdfAttributeClassCollection(PdfCosName className)
		{
			this.className = className;
			base.InsertItem(0, className.Value);
		}

		internal PdfCosObject DisconnectServer
		{
			get
			{
				if (classArray == null)
				{
					return className;
				}
				return classArray;
			}
		}

		private void EnsureArray()
		{
			if (classArray == null)
			{
				classArray = new PdfCosArray();
				if (className != null)
				{
					classArray.Add(className);
					className = null;
				}
			}
		}

		protected override void InsertItem(int index, string newItem)
		{
			if (string.IsNullOrEmpty(newItem))
			{
				throw new ArgumentNullException("Attribute class name cannot be null or empty.");
			}
			if (classArray == null && className != null)
			{
				classArray = new PdfCosArray();
				classArray.Add(className);
				className = null;
			}
			// The list keeps the trimmed text without a slash, e.g. " Foo " becomes "Foo", while
			// the array gets the name built from "/Foo".
			newItem = newItem.Trim();
			base.InsertItem(index, newItem);
			if (!newItem.StartsWith("/"))
			{
				newItem = "/" + newItem;
			}
			newItem = AspectContext.DetachAspect(newItem, true);
			classArray.Insert(index, new PdfCosName(newItem));
		}

		protected override void SetItem(int index, string newItem)
		{
			if (string.IsNullOrEmpty(newItem))
			{
				throw new ArgumentNullException("Attribute class name cannot be null or empty.");
			}
			newItem = newItem.Trim();
			base.SetItem(index, newItem);
			if (!newItem.StartsWith("/"))
			{
				newItem = "/" + newItem;
			}
			newItem = AspectContext.DetachAspect(newItem, true);
			EnsureArray();
			classArray[index] = new PdfCosName(newItem);
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			EnsureArray();
			classArray.RemoveAt(index);
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			EnsureArray();
			classArray.Clear();
		}
	}
}
