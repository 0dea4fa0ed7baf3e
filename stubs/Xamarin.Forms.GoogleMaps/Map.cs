// Replaces Xamarin.Forms.GoogleMaps (NuGet, not served): the Map view with its pins, polylines, UI settings and camera
// as Forms state (drawing the map is the renderer's part). The renderer reports a tap on a pin or a line through
// SendPinClicked and Polyline.SendTap.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        public static readonly BindableProperty MyLocationEnabledProperty =
            BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty HasZoomEnabledProperty =
            BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty InitialCameraUpdateProperty =
            BindableProperty.Create(nameof(InitialCameraUpdate), typeof(CameraUpdate), typeof(Map));

        readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();
        readonly ObservableCollection<Polyline> polylines = new ObservableCollection<Polyline>();

        public event EventHandler<PinClickedEventArgs> PinClicked;

        public bool MyLocationEnabled
        {
            get => (bool)GetValue(MyLocationEnabledProperty);
            set => SetValue(MyLocationEnabledProperty, value);
        }

        public bool HasZoomEnabled
        {
            get => (bool)GetValue(HasZoomEnabledProperty);
            set => SetValue(HasZoomEnabledProperty, value);
        }

        public CameraUpdate InitialCameraUpdate
        {
            get => (CameraUpdate)GetValue(InitialCameraUpdateProperty);
            set => SetValue(InitialCameraUpdateProperty, value);
        }

        public IList<Pin> Pins => pins;

        public IList<Polyline> Polylines => polylines;

        public UiSettings UiSettings { get; } = new UiSettings();

        /// <summary>The region last moved to.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            // This stub only records the span and ignores animate. In Xamarin.Forms.GoogleMaps,
            // the renderer moves the camera and VisibleRegion follows the map's actual view.
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }

        /// <summary>The renderer's report of a tap on a pin; true when a handler marked it handled.</summary>
        public bool SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            return args.Handled;
        }
    }

    public sealed class UiSettings
    {
        public bool ZoomControlsEnabled { get; set; } = true;

        public bool CompassEnabled { get; set; } = true;
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public class Pin
    {
        public string Label { get; set; }

        public Position Position { get; set; }

        public PinType Type { get; set; }

        public BitmapDescriptor Icon { get; set; }

        public bool IsDraggable { get; set; }

        public object Tag { get; set; }
    }

    public sealed class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin) => Pin = pin;

        public Pin Pin { get; }

        public bool Handled { get; set; }
    }

    public class Polyline
    {
        public IList<Position> Positions { get; } = new ObservableCollection<Position>();

        public Color StrokeColor { get; set; } = Color.Blue;

        public float StrokeWidth { get; set; } = 1f;

        public bool IsClickable { get; set; }

        public object Tag { get; set; }

        public event EventHandler Clicked;

        /// <summary>The renderer's report of a tap on the line (only a clickable line reports taps).</summary>
        public void SendTap()
        {
            if (IsClickable)
                Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string bundleName, View view)
        {
            BundleName = bundleName;
            View = view;
        }

        public string BundleName { get; }

        public View View { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string bundleName) => new BitmapDescriptor(bundleName, null);

        public static BitmapDescriptor FromView(View view) => new BitmapDescriptor(null, view);
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        const double MetersPerKilometer = 1000.0;

        public Distance(double meters) => Meters = meters;

        public double Meters { get; }

        public double Kilometers => Meters / MetersPerKilometer;

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);
    }

    public sealed class MapSpan
    {
        const double EarthCircumferenceKm = 40075.017;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.993216059693456E-06), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.993216059693456E-06), 180.0);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = radius.Kilometers / EarthCircumferenceKm * 360;
            var longitudeDegrees = radius.Kilometers / (EarthCircumferenceKm * Math.Cos(center.Latitude * Math.PI / 180.0)) * 360;
            return new MapSpan(center, 2 * latitudeDegrees, 2 * longitudeDegrees);
        }
    }

    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom, double bearing, double tilt)
        {
            Target = target;
            Zoom = zoom;
            Bearing = bearing;
            Tilt = tilt;
        }

        public Position Target { get; }

        public double Zoom { get; }

        public double Bearing { get; }

        public double Tilt { get; }
    }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(CameraPosition cameraPosition) => CameraPosition = cameraPosition;

        public CameraPosition CameraPosition { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(cameraPosition);
    }
}

namespace Xamarin.Forms.GoogleMaps.Android
{
    // Named only in the Android head's `using` line; its Init (Xamarin.FormsGoogleMaps.Init) lives with the Android
    // stand-in.
    internal static class NamespaceMarker
    {
    }
}
