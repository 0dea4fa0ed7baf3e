/*
 * Exposes three boolean flags of a mark information dictionary: Marked, UserProperties and
 * Suspects. Each flag is read with false passed as the default and written as a PdfCosBoolean.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.LogicalStructure
{
	public class PdfMarkInformation
	{
		private PdfCosDictionary dictionary;
		
		// Methods

		public PdfMarkInformation()
		{
			dictionary = new PdfCosDictionary();
		}

		internal PdfMarkInformation(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
		}

		/// <summary>
		/// Returns the wrapped dictionary itself, so flag changes made here show up in whatever
		/// holds it.
		/// </summary>
		internal PdfCosDictionary AddToolbar
		{
			get { return dictionary; }
		}

		// Properties
		public bool IsTaggedPdf 
		{
			get { return dictionary.GetKeyValueAsBool(PdfNames.Marked, false); }
			set { dictionary[PdfNames.Marked] = new PdfCosBoolean(value); }
		}

		public bool HasUserProperties
		{
			get { return dictionary.GetKeyValueAsBool(PdfNames.UserProperties, false); }
			set { dictionary[PdfNames.UserProperties] = new PdfCosBoolean(value); }
		}

		public bool HasTagSuspects
		{
			get { return dictionary.GetKeyValueAsBool(PdfNames.Suspects, false); }
			set { dictionary[PdfNames.Suspects] = new PdfCosBoolean(value); }
		}
	}
}
