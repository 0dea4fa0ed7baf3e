namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Specifies the 3D annotation projection clipping style.
	/// </summary>
	public enum Pdf3DProjectionClippingStyle
	{
		/// <summary>
		/// The near and far clipping planes determining whether objects are to be rendered shall be explicitly specified.
		/// </summary>
		ExplicitNearFar,
		/// <summary>
		/// The near and far clipping planes shall be determined automatically.
		/// </summary>
		AutomaticNearFar
	}
}
