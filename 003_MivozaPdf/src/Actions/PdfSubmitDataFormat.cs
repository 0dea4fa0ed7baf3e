namespace Mivoza.Pdf.Actions
{
	/// <summary>
	/// Specifies data format that will be used to submit data to a URL.
	/// </summary>
	public enum PdfSubmitDataFormat
	{
		/// <summary>
		/// Submit as HTML.
		/// </summary>
		HTML,
		/// <summary>
		/// Submit as Forms Data Format (FDF).
		/// </summary>
		FDF,
		/// <summary>
		/// Submit as XFDF.
		/// </summary>
		XFDF,
		/// <summary>
		/// Submit as Pdf.
		/// </summary>
		Pdf
	}
}
