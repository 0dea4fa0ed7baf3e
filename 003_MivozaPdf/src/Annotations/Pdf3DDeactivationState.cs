namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Specifies 3D annotation deactivation state.
	/// </summary>
	public enum Pdf3DDeactivationState
	{
		/// <summary>
		/// Content shall not be instantiated.
		/// </summary>
		Uninstantiated,
		/// <summary>
		/// Content shall have been previously instantiated, but not yet activated, or it was activated earlier and has just been deactivated.
		/// </summary>
		Instantiated,
		/// <summary>
		/// Content shall have been instantiated and is live.
		/// </summary>
		Live
	}
}
