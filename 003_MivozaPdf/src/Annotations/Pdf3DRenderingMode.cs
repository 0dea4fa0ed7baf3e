namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Specifies 3D annotation rendering mode.
	/// </summary>
	public enum Pdf3DRenderingMode
	{
		/// <summary>
		/// For each face, shade its surface without displaying the lines bounding the face. The shading shall be as specified by the Lighting entry of the annotation.
		/// </summary>
		Solid,
		/// <summary>
		/// For each face, shade its surface and display the lines bounding the face as well. The shading can be of any form and need not be the same as that specified by the Lighting entry of the annotation.
		/// This option may be useful for exposing the mesh topology of a model that has been rendered using a projection that supports surface removal and shading of hidden lines.
		/// </summary>
		SolidWireframe,
		/// <summary>
		/// Display each face with a shading that reveals what is behind it.
		/// </summary>
		Transparent,
		/// <summary>
		/// For each face, display the face as in Transparent and display the lines bounding the face as well as in Wireframe.
		/// </summary>
		TransparentWireframe,
		/// <summary>
		/// For each face, display the bounding box of the face as specified by the renderer, with appropriately shaded surfaces.
		/// </summary>
		BoundingBox,
		/// <summary>
		/// For each face, display the transparently shaded surfaces of its bounding box as in Transparent.
		/// </summary>
		TransparentBoundingBox,
		/// <summary>
		/// For each face, display the transparently shaded surfaces of its bounding box as in Transparent and display the lines bounding each face as in Wireframe.
		/// </summary>
		TransparentBoundingBoxOutline,
		/// <summary>
		/// These members have no description; their numeric values follow from position, so
		/// inserting a member above shifts every later value.
		/// </summary>
		Wireframe,
		ShadedWireframe,
		HiddenWireframe,
		Vertices,
		ShadedVertices,
		/// <summary>
		/// The contract between the creator of the 3D artwork and the renderer is that the renderer shall use the object’s materials and lighting to reasonably emulate what the creator saw at stream authoring time. Thus, the options in the Lighting entry of the annotation shall not apply to this mode.
		/// </summary>
		Illustration,
		/// <summary>
		/// Like the other undocumented members, position sets the value; keep new entries after
		/// ShadedIllustration to preserve existing numbers.
		/// </summary>
		SolidOutline,
		ShadedIllustration,
	}
}
