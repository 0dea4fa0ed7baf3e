// Replaces Xamarin.Essentials (NuGet; its netstandard build only throws): Location, Geolocation and Geocoding. The
// position is DeviceStandIn.Location; a placemark is DeviceStandIn.Place for that position, else it holds only what
// the coordinates give (no address data).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public Location(Location point)
        {
            Latitude = point.Latitude;
            Longitude = point.Longitude;
            Timestamp = point.Timestamp;
            Accuracy = point.Accuracy;
        }

        public DateTimeOffset Timestamp { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Accuracy { get; set; }

        public override string ToString()
            => string.Format(CultureInfo.InvariantCulture, "Latitude: {0}, Longitude: {1}", Latitude, Longitude);
    }

    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest()
        {
            Timeout = TimeSpan.Zero;
            DesiredAccuracy = GeolocationAccuracy.Default;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            Timeout = TimeSpan.Zero;
            DesiredAccuracy = accuracy;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            Timeout = timeout;
            DesiredAccuracy = accuracy;
        }

        public TimeSpan Timeout { get; set; }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        public static async Task<Location> GetLastKnownLocationAsync()
        {
            await Permissions.EnsureGrantedAsync<Permissions.LocationWhenInUse>();
            var current = DeviceStandIn.Location;
            return current == null ? null : new Location(current);
        }

        public static Task<Location> GetLocationAsync() => GetLocationAsync(new GeolocationRequest(), default);

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => GetLocationAsync(request, default);

        public static async Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            await Permissions.EnsureGrantedAsync<Permissions.LocationWhenInUse>();
            // The request's accuracy and timeout and the cancellation token are ignored. This stub
            // returns DeviceStandIn.Location at once, stamped now, whereas Xamarin.Essentials
            // waits for a fix within the timeout and honours cancellation.
            if (!DeviceStandIn.GeolocationEnabled)
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            var current = DeviceStandIn.Location;
            return current == null ? null : new Location(current) { Timestamp = DateTimeOffset.UtcNow };
        }
    }

    public class Placemark
    {
        public Location Location { get; set; }

        public string CountryCode { get; set; }

        public string CountryName { get; set; }

        public string FeatureName { get; set; }

        public string PostalCode { get; set; }

        public string SubLocality { get; set; }

        public string Thoroughfare { get; set; }

        public string SubThoroughfare { get; set; }

        public string Locality { get; set; }

        public string AdminArea { get; set; }

        public string SubAdminArea { get; set; }
    }

    public static class Geocoding
    {
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));
            return GetPlacemarksAsync(location.Latitude, location.Longitude);
        }

        // The address given for the position (DeviceStandIn.Place), else a placemark that names only the coordinates.
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            // This stub always gives exactly one placemark, unlike the platform geocoder used by
            // Xamarin.Essentials, which may give several or none. DeviceStandIn.Place is used only
            // when its coordinates match exactly.
            var place = DeviceStandIn.Place;
            IEnumerable<Placemark> placemarks = new[]
            {
                place != null && place.Location.Latitude == latitude && place.Location.Longitude == longitude ? place :
                new Placemark
                {
                    Location = new Location(latitude, longitude),
                    FeatureName = string.Format(CultureInfo.InvariantCulture, "{0}, {1}", latitude, longitude),
                    CountryCode = string.Empty,
                    CountryName = string.Empty,
                    PostalCode = string.Empty,
                    SubLocality = string.Empty,
                    Thoroughfare = string.Empty,
                    SubThoroughfare = string.Empty,
                    Locality = string.Empty,
                    AdminArea = string.Empty,
                    SubAdminArea = string.Empty
                }
            };
            return Task.FromResult(placemarks);
        }
    }
}
