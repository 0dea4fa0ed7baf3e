// Replaces Plugin.Geolocator (NuGet, not served): CrossGeolocator.Current.IsGeolocationEnabled, read from the device
// (Xamarin.Essentials.DeviceStandIn.GeolocationEnabled).
using System;
using Plugin.Geolocator.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Only one member here; the plugin's interface also gets and tracks positions.
    /// </summary>
    public interface IGeolocator
    {
        bool IsGeolocationEnabled { get; }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly Lazy<IGeolocator> implementation = new Lazy<IGeolocator>(() => new DeviceGeolocator());

        public static IGeolocator Current => implementation.Value;
    }

    sealed class DeviceGeolocator : IGeolocator
    {
        public bool IsGeolocationEnabled => DeviceStandIn.GeolocationEnabled;
    }
}
