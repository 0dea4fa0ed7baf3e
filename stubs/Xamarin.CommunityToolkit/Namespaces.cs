// Replaces Xamarin.CommunityToolkit (NuGet, not served): namespaces the code names only in `using` lines.
namespace Xamarin.CommunityToolkit.Extensions
{
    /// <summary>
    /// No public types here, unlike the toolkit namespace of this name.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.Effects
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.Converters
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.ValueConverters.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    internal static class NamespaceMarker
    {
    }
}
