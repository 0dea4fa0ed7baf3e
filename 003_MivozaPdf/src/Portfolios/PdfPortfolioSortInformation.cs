/*
 * Wraps a collection sort dictionary, reading and writing its A entry as a bool array and its S
 * entry as a string array. Each getter accepts either a single value or an array, and returns null
 * when the entry is absent. The public constructor makes a new dictionary typed CollectionSort.
 * The internal constructor wraps an existing dictionary, so edits write straight into it, and
 * AddToolbar exposes that dictionary.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Portfolios
{
	public class PdfPortfolioSortInformation
	{
		private PdfCosDictionary sortDictionary;

		public bool[] Ascending
		{
			get
			{
				bool[] array = null;
				PdfCosArray pdfCosArray = sortDictionary[PdfNames.A] as PdfCosArray;
				if (pdfCosArray == null)
				{
					// A single boolean is read as a one-element array.
					PdfCosBoolean pdfCosBoolean = sortDictionary[PdfNames.A] as PdfCosBoolean;
					if (pdfCosBoolean != null)
					{
						pdfCosArray = new PdfCosArray();
						pdfCosArray.Add(pdfCosBoolean);
					}
				}
				if (pdfCosArray != null)
				{
					array = new bool[pdfCosArray.Length];
					for (int i = 0; i < array.Length; i++)
					{
						PdfCosBoolean pdfCosBoolean2 = pdfCosArray[i] as PdfCosBoolean;
						if (pdfCosBoolean2 != null)
						{
							array[i] = pdfCosBoolean2.Value;
						}
						else
						{
							// Elements that are not booleans read as true, so A = [false, 5] gives
							// {false, true}.
							array[i] = true;
						}
					}
				}
				return array;
			}
			set
			{
				if (value == null || value.Length == 0)
				{
					// A null or empty array assigns null to the A entry instead of writing an
					// empty array.
					sortDictionary[PdfNames.A] = null;
					return;
				}
				PdfCosArray pdfCosArray = new PdfCosArray();
				for (int i = 0; i < value.Length; i++)
				{
					pdfCosArray.Add(new PdfCosBoolean(value[i]));
				}
				sortDictionary[PdfNames.A] = pdfCosArray;
			}
		}

		public string[] SortFields
		{
			get
			{
				string[] array = null;
				PdfCosArray pdfCosArray = sortDictionary[PdfNames.S] as PdfCosArray;
				if (pdfCosArray == null)
				{
					PdfCosName pdfCosName = sortDictionary[PdfNames.S] as PdfCosName;
					if (pdfCosName != null)
					{
						pdfCosArray = new PdfCosArray();
						pdfCosArray.Add(pdfCosName);
					}
				}
				if (pdfCosArray != null)
				{
					array = new string[pdfCosArray.Length];
					for (int i = 0; i < array.Length; i++)
					{
						string text = pdfCosArray.GetElementAsString(i);
						// A leading slash in the string form is stripped before
						// AspectContext.GenerateBitmap maps the text. The setter reverses this,
						// applying AspectContext.DetachAspect and adding the slash back.
						if (text.StartsWith("/"))
						{
							text = text.Substring(1);
						}
						text = AspectContext.GenerateBitmap(text);
						array[i] = text;
					}
				}
				return array;
			}
			set
			{
				if (value == null || value.Length == 0)
				{
					// Unlike Ascending, a null or empty value is rejected here rather than
					// clearing S.
					throw new ArgumentNullException("SortFields", "SortFields property cannot be null or empty.");
				}
				PdfCosArray pdfCosArray = new PdfCosArray();
				for (int i = 0; i < value.Length; i++)
				{
					string text = "/" + AspectContext.DetachAspect(value[i]);
					pdfCosArray.Add(new PdfCosName(text));
				}
				sortDictionary[PdfNames.S] = pdfCosArray;
			}
		}

		public PdfPortfolioSortInformation()
		{
			sortDictionary = new PdfCosDictionary();
			sortDictionary[PdfNames.Type] = PdfNames.CollectionSort;
		}

		internal PdfPortfolioSortInformation(PdfCosDictionary sortDictionary)
		{
			this.sortDictionary = sortDictionary;
		}

		internal PdfCosDictionary AddToolbar
		{
			get
			{
				return sortDictionary;
			}
		}
	}
}
