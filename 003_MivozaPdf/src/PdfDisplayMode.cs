namespace Mivoza.Pdf
{
	/// <summary>
	/// Specifies document display mode.
	/// </summary>
	public enum PdfDisplayMode
	{
		/// <summary>
		/// Neither document outline nor thumbnail images visible.
		/// </summary>
		UseNone,
		/// <summary>
		/// Document outline  visible.
		/// </summary>
		UseOutlines,
		/// <summary>
		/// Thumbnail images  visible.
		/// </summary>
		UseThumbs,
		/// <summary>
		/// Undocumented members; their values follow declaration order, so reordering changes
		/// stored numbers.
		/// </summary>
		FullScreen,
		UseOC,
		UseAttachments
	}
}
