/*
 * Integer chunk-type codes, compared against the type field PngImageDecoder reads for each chunk.
 */
namespace Mivoza.Pdf.Pcl
{
	internal class PngChunkType
	{
		internal const int Ihdr = 1229472850;
		internal const int Plte = 1347179589;
		internal const int Idat = 1229209940;
		internal const int Iend = 1229278788;
		internal const int Trns = 1951551059;
	}
}
