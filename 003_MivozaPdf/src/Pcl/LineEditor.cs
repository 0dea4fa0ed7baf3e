namespace Mivoza.Pdf.Pcl
{
	/// <summary>
	/// Index map used by MenuItemToken: turns an unresolved index into the one the wrapped
	/// OptionsQueue expects.
	/// </summary>
	internal abstract class LineEditor
	{
		internal abstract int ResolveReference(int currentUserData);
	}
}
