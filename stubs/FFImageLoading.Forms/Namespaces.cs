// Replaces FFImageLoading (NuGet Xamarin.FFImageLoading, .Transformations; not served): namespaces the code names only
// in `using` lines.
namespace FFImageLoading
{
    internal static class NamespaceMarker
    {
    }
}

namespace FFImageLoading.Cache
{
    internal static class NamespaceMarker
    {
    }
}

namespace FFImageLoading.Transformations
{
    internal static class NamespaceMarker
    {
    }
}
