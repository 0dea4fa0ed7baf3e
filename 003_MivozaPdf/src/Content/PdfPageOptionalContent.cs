/*
 * Adds nothing to its base; the page dictionary passes straight to the base constructor.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content
{
	
	public class PdfPageOptionalContent : PdfPageContent
	{
		
		internal PdfPageOptionalContent(PdfCosDictionary pageDictionary) : base(pageDictionary)
		{
		}
	}
}
