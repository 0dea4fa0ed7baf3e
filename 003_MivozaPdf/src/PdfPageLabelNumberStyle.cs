namespace Mivoza.Pdf
{
	/// <summary>
	/// Specifies how page numbering system should be displayed.
	/// </summary>
	public enum PdfPageLabelNumberStyle
	{
		/// <summary>
		/// Uppercase Roman numerals.
		/// </summary>
		UppercaseRoman,
		/// <summary>
		/// Lowercase Roman numerals.
		/// </summary>
		LowercaseRoman,
		/// <summary>
		/// Uppercase letters.
		/// </summary>
		UppercaseLetter,
		/// <summary>
		/// Lowercase letters.
		/// </summary>
		LowercaseLetter,
		/// <summary>
		/// Decimal Arabic numerals.
		/// </summary>
		Arabic,
		/// <summary>
		/// No numerical style.
		/// </summary>
		None
	}
}
