/*
 * Holds the product, assembly and file version strings as constants.
 */
namespace Mivoza.Pdf.Pcl
{
	internal class VersionInfo
	{
		private const string ProductVersion = "9.5.2";
		internal const string AssemblyVersion = "9.5.2.0";
		internal const string FileVersion = "9.5.2";
	}
}
