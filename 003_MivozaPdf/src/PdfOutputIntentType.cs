namespace Mivoza.Pdf
{
	/// <summary>
	/// Specifies the output intent subtype.
	/// </summary>
	public enum PdfOutputIntentType
	{
		/// <summary>
		/// PDF/X output intent.
		/// </summary>
		PdfX,
		/// <summary>
		/// PDF/A1 output intent.
		/// </summary>
		PdfA1,
		/// <summary>
		/// Unknown output intent.
		/// </summary>
		Unknown
	}
}
