// Replaces Xamarin.Essentials (NuGet; its netstandard build only throws): PhoneDialer, Browser, Map and Clipboard.
// Each hands its request to the device (DeviceStandIn.Requests), which shows it to the user.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            // The number goes to DeviceStandIn, and no platform dialer is opened, unlike
            // Xamarin.Essentials.
            DeviceStandIn.Request("dialer", number);
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            DeviceStandIn.Request("browser", new Uri(uri).AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public enum NavigationMode
    {
        None = 0,
        Default = 1,
        Bicycling = 2,
        Driving = 3,
        Transit = 4,
        Walking = 5
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; } = string.Empty;

        public NavigationMode NavigationMode { get; set; } = NavigationMode.None;
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            DeviceStandIn.Request("map", string.Format(CultureInfo.InvariantCulture, "{0},{1} {2} ({3})",
                location.Latitude, location.Longitude, options.Name, options.NavigationMode));
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            // The text is kept in DeviceStandIn.ClipboardText, not on the system clipboard.
            DeviceStandIn.ClipboardText = text;
            DeviceStandIn.Request("clipboard", text);
            return Task.CompletedTask;
        }
    }
}
