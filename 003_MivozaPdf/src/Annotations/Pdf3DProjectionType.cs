namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Specifies the type of 3D annotation projection.
	/// </summary>
	public enum Pdf3DProjectionType
	{
		/// <summary>
		/// Projection shall be orthographic. In this mode, the “position” vector given by the viewpoint’s camera transformation matrix signifies merely which direction the camera points in, but not where it is positioned in world space; the camera location has no effect in this mode. The field of view is likewise ignored for orthographic projection.
		/// This mode is useful for engineering applications, but often inappropriate for graphical (artistic) applications.
		/// </summary>
		Orthographic,
		/// <summary>
		/// The projection has the standard physical characteristic that distant objects appear smaller than near objects of identical size.
		/// </summary>
		Perspective
	}
}
