namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Specifies 3D annotation activation state.
	/// </summary>
	public enum Pdf3DActivationState
	{
		/// <summary>
		/// The content shall be instantiated but not yet activated.
		/// </summary>
		Instantiated,
		/// <summary>
		/// The content shall have been activated and is live.
		/// </summary>
		Live
	}
}
