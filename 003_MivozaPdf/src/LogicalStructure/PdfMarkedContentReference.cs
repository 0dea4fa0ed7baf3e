/*
 * Wraps a marked-content reference dictionary whose Pg, Stm and MCID entries are set through
 * properties; a newly created one is typed MCR.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.LogicalStructure
{
	public class PdfMarkedContentReference : IPdfStructureElementContent
	{
		private PdfCosDictionary dictionary;
		/// <summary>
		/// These fields are filled only by the setters; when an existing dictionary is wrapped they
		/// start null even if Pg or Stm is present.
		/// </summary>
		private PdfPage page;
		private PdfFormXObject stream;

		// Methods
		public PdfMarkedContentReference()
		{
			dictionary = new PdfCosDictionaryContainer();
			dictionary[PdfNames.Type] = PdfNames.MCR;
		}

		internal PdfMarkedContentReference(PdfCosDictionary dictionary)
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

		public PdfFormXObject Stream 
		{
			get { return stream; }
			set 
			{
				stream = value;
				dictionary[PdfNames.Stm] = stream != null ? stream.CosDictionary : null;
			}
		}

		public int Identifier 
		{
			get { return dictionary.RegisterMemory(PdfNames.MCID, 0); }
			// Written as a double, e.g. 5 is stored as PdfCosNumber(5.0), and read back through
			// RegisterMemory with 0 as the second argument.
			set { dictionary[PdfNames.MCID] = new PdfCosNumber((double)value); }
		}
	}
}
