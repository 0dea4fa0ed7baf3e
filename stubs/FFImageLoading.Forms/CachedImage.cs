// Replaces FFImageLoading.Forms (NuGet Xamarin.FFImageLoading.Forms, not served): CachedImage is a Forms Image
// (Source, Aspect); loading and caching the picture is the renderer's part.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
