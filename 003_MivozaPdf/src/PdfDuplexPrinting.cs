namespace Mivoza.Pdf
{
	/// <summary>
	/// Specifies document duplex printing mode.
	/// </summary>
	public enum PdfDuplexPrinting
	{
		/// <summary>
		/// None.
		/// </summary>
		None,
		/// <summary>
		/// Simplex.
		/// </summary>
		Simplex,
		/// <summary>
		/// DuplexFlipShortEdge.
		/// </summary>
		DuplexFlipShortEdge,
		/// <summary>
		/// DuplexFlipLongEdge.
		/// </summary>
		DuplexFlipLongEdge
	}
}
