namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Specifies 3D animation style.
	/// </summary>
	public enum Pdf3DAnimationStyle
	{
		/// <summary>
		/// No animation should be present when activating the rendering.
		/// </summary>
		None,
		/// <summary>
		/// The rendering should be continuously animated in a linear fashion. By convention, viewer applications should rotate the rendered object about its vertical (“yaw”) axis when this animation style is specified.
		/// </summary>
		Linear,
		/// <summary>
		/// The rendering should be continuously animated in an oscillating fashion. By convention, viewer applications should rotate the rendered object about its vertical (“yaw”) axis when this animation style is specified.
		/// </summary>
		Oscillating
	}
}
