namespace Mivoza.Pdf
{
	/// <summary>
	/// Specifies version of the Pdf document.
	/// </summary>
	public enum PdfVersion
	{
		/// <summary>
		/// Unknown PDF version.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Pdf 1.0.
		/// </summary>
		Version10 = 10,
		/// <summary>
		/// Pdf 1.1.
		/// </summary>
		Version11 = 11,
		/// <summary>
		/// Pdf 1.2.
		/// </summary>
		Version12 = 12,
		/// <summary>
		/// Pdf 1.3.
		/// </summary>
		Version13 = 13,
		/// <summary>
		/// Pdf 1.4.
		/// </summary>
		Version14 = 14,
		/// <summary>
		/// Pdf 1.5.
		/// </summary>
		Version15 = 15,
		/// <summary>
		/// Pdf 1.6.
		/// </summary>
		Version16 = 16,
		/// <summary>
		/// Pdf 1.7.
		/// </summary>
		Version17 = 17,
		/// <summary>
		/// Pdf 2.0.
		/// </summary>
		Version20 = 20,
	}
}
