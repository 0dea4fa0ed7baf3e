namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Specifies 3D lighting style.
	/// </summary>
	public enum Pdf3DLightingStyle
	{
		/// <summary>
		/// Lighting scheme names for 3D content; member order sets each numeric value, so new
		/// members go at the end.
		/// </summary>
		Artwork,
		None,
		White,
		Day,
		Night,
		Hard,
		Primary,
		Blue,
		Red,
		Cube,
		CAD,
		Headlamp
	}
}
