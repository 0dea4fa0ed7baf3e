/*
 * Wraps an object reference dictionary exposing its Pg and Obj entries; a newly created one is
 * typed OBJR.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.LogicalStructure
{
	public class PdfObjectReference : IPdfStructureElementContent
	{
		private PdfCosDictionary dictionary;
		/// <summary>
		/// Set only by the Page setter, so a wrapped dictionary's existing Pg entry is not read
		/// back into it.
		/// </summary>
		private PdfPage page;

		// Methods
		public PdfObjectReference()
		{
			dictionary = new PdfCosDictionaryContainer();
			dictionary[PdfNames.Type] = PdfNames.OBJR;
		}

		internal PdfObjectReference(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
		}

		// Properties
		public PdfCosObject CosContent
		{
			get { return dictionary; }
		}

		public PdfPage Page
		{
			get { return page; }
			set
			{
				page = value;
				dictionary[PdfNames.Pg] = page != null ? page.CosDictionary : null;
			}
		}

		public PdfCosDictionaryContainer Stream
		{
			// The as cast yields null when Obj is missing or holds another type.
			get { return dictionary[PdfNames.Obj] as PdfCosDictionaryContainer; }
			set { dictionary[PdfNames.Obj] = value; }
		}
	}
}
