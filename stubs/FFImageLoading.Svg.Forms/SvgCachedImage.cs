// Replaces FFImageLoading.Svg.Forms (NuGet Xamarin.FFImageLoading.Svg.Forms, not served): SvgCachedImage is a
// CachedImage whose source is an SVG file; drawing it is the renderer's part.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
