using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF content stream operator collection.
	/// </summary>
	public class PdfContentStreamOperatorCollection : Collection<PdfContentStreamOperator>
	{
		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		public
			PdfContentStreamOperatorCollection()
		{
		}
	}
}
