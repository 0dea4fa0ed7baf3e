namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Specifies 3D annotation stream format.
	/// </summary>
	public enum Pdf3DStreamFormat
	{
		/// <summary>
		/// Unknown format.
		/// </summary>
		Unknown,
		/// <summary>
		/// Universal 3D format.
		/// </summary>
		U3D,
		/// <summary>
		/// Product Representation Compact format.
		/// </summary>
		PRC
	}
}
