namespace Mivoza.Pdf
{
	/// <summary>
	/// Specifies document print scaling mode.
	/// </summary>
	public enum PdfPrintScaling
	{
		/// <summary>
		/// None.
		/// </summary>
		None,
		/// <summary>
		/// AppDefault.
		/// </summary>
		AppDefault
	}
}
