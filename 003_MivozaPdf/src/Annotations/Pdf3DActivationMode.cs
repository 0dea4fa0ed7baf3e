namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Specifies 3D animation activation mode.
	/// </summary>
	public enum Pdf3DActivationMode
	{
		/// <summary>
		/// The content of the annotation shall be activated whenever
		/// the page containing the annotation is opened. There is
		/// no explicit mechanism for deactivating content activated
		/// in this way. Content activated in this way is subject to
		/// the action described by the annotation’s <see cref="Pdf3DDeactivationMode"/>.
		/// </summary>
		PageOpen,
		/// <summary>
		/// The content of the annotation shall be activated whenever
		/// the page containing the annotation is opened and remains visible.
		/// Content activated in this way is subject to the action described
		/// by the annotation’s <see cref="Pdf3DDeactivationMode"/>.
		/// </summary>
		PageVisible,
		/// <summary>
		/// The content of the annotation shall be activated explicitly
		/// by some user action.
		/// </summary>
		ExplicitActivation
	}
}
