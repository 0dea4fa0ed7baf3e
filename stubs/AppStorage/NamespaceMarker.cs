// Replaces the NuGet package AppStorage (not served): the code names only the namespace (a `using` line), so the
// namespace is all there is.
namespace AppStorage
{
    internal static class NamespaceMarker
    {
    }
}
