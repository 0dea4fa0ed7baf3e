namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Specifies 3D animation deactivation mode.
	/// </summary>
	public enum Pdf3DDeactivationMode
	{
		/// <summary>
		/// The content shall be deactivated whenever the page containing the
		/// annotation is closed.
		/// </summary>
		PageClose,
		/// <summary>
		/// The content shall be deactivated whenever the page containing the
		/// annotation ceases to be visible.
		/// </summary>
		PageInvisible,
		/// <summary>
		/// The content shall be deactivated explicitly by some user action.
		/// </summary>
		ExplicitDeactivation
	}
}
