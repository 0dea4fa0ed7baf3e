namespace Mivoza.Pdf
{
	/// <summary>
	/// Specifies the order in which annotations are presented to the user.
	/// </summary>
	public enum PdfPageTabOrder
	{
		/// <summary>
		/// Rows.
		/// </summary>
		Row,
		/// <summary>
		/// Columns.
		/// </summary>
		Column,
		/// <summary>
		/// Document structure.
		/// </summary>
		Structure,
		/// <summary>
		/// Annotations array.
		/// </summary>
		Annotations,
		/// <summary>
		/// Widgets arrangement.
		/// </summary>
		Widgets
	}
}
