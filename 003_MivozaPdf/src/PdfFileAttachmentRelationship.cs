namespace Mivoza.Pdf
{
	/// <summary>
	/// Defines the relationship of attachment content to the document or page.
	/// </summary>
	public enum PdfFileAttachmentRelationship
	{
		/// <summary>
		/// The attachment content is the original source material for the document or page.
		/// </summary>
		Source,
		/// <summary>
		/// The attachment content represents data used to derive a visual presentation in the document or page.
		/// </summary>
		Data,
		/// <summary>
		/// The attachment content represents the source for one or more alternative representations of the document or page.
		/// </summary>
		Alternative,
		/// <summary>
		/// The attachment content is a supplemental representation of all or part of the document content.
		/// </summary>
		Supplement,
		/// <summary>
		/// Relationship is unknown.
		/// </summary>
		Unspecified
	}
}
