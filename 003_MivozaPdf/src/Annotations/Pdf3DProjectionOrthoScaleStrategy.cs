namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// For the case of an orthographic projection, determines the strategy the rendering engine shall use to scale the content within the annotation rectangle to fill the available space. The precise details of scaling an orthographic camera viewpoint interactively are viewer-implementation specific.
	/// </summary>
	public enum Pdf3DProjectionOrthoScaleStrategy
	{
		/// <summary>
		/// The specified width of the 3D content in world-space coordinates shall be made to fit the annotation rectangle width, and the aspect ratio shall be maintained when scaling in the height dimension.
		/// </summary>
		Width,
		/// <summary>
		/// The specified height of the 3D content in world-space coordinates shall be made to fit the annotation rectangle height, and the aspect ratio shall be maintained when scaling in the width dimension.
		/// </summary>
		Height,
		/// <summary>
		/// The behavior of this option shall be equivalent to either Width or Height, whichever is the smaller dimension of the annotation rectangle as given by its Rect entry.
		/// This option should be used for best results when scaling is interactively increased and decreased to fit the annotation rectangle within a viewer GUI element, while retaining proper aspect ratio.
		/// </summary>
		Min,
		/// <summary>
		/// The behavior of this option shall be equivalent to either Width or Height, whichever is the larger dimension of the annotation rectangle as given by its Rect entry.
		/// </summary>
		Max,
		/// <summary>
		/// In this style, no scaling shall be performed by the rendering engine. The specified value of OrthoScale shall be used as a factor to relate world-space units to the units of the rectangle’s width and height given by the annotation’s Rect entry. Thus, if the annotation’s Rect entry had a width of 100, and OrthoScale is 250.0, then the content would be rendered in a manner wider than the annotation rectangle since 250.0 &gt;100, with each user space unit of the annotation rectangle width corresponding to 2.5 world-space units.
		/// </summary>
		Absolute
	}
}
