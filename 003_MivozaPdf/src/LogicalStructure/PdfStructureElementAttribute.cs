/*
 * Base wrapper for an attribute dictionary: a new instance creates its own
 * PdfCosDictionaryContainer, the internal constructor uses the one passed in, and subclasses write
 * entries through CosDictionary.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.LogicalStructure
{
	public class PdfStructureElementAttribute
	{
		private PdfCosDictionary dictionary;
		
		// Methods

		public PdfStructureElementAttribute()
		{
			dictionary = new PdfCosDictionaryContainer();
		}

		internal PdfStructureElementAttribute(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
		}

		// Properties

		public PdfCosDictionary CosDictionary
		{
			get { return dictionary; }
		}
	}
}
