using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Core.Encodings
{
	/// <summary>
	/// Represents a collection of PdfEncoding.
	/// </summary>
	public class PdfEncodingCollection : Collection<PdfEncoding>
	{
		#region constructors

		/// <summary>
		/// Internal constructor means only this library creates instances; callers receive it
		/// filled and can still add or remove items through the Collection methods.
		/// </summary>
		internal PdfEncodingCollection()
		{
		}

		#endregion
	}
}
