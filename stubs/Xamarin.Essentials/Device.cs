// Replaces Xamarin.Essentials (NuGet; its netstandard build only throws): AppInfo, DeviceInfo, DevicePlatform,
// Connectivity, MainThread and SecureStorage, answered by DeviceStandIn (the main thread is Xamarin.Forms' dispatcher).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>
        /// These come from DeviceStandIn's settable values, not from the installed package as in
        /// Essentials.
        /// </summary>
        public static string Name => DeviceStandIn.AppName;

        public static string PackageName => DeviceStandIn.AppPackageName;

        public static string VersionString => DeviceStandIn.AppVersionString;

        public static Version Version => VersionParser.Parse(VersionString);

        public static string BuildString => DeviceStandIn.AppBuildString;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DeviceStandIn.DevicePlatform;

        public static string VersionString => DeviceStandIn.DeviceVersionString;

        public static Version Version => VersionParser.Parse(VersionString);

        public static string Name => DeviceStandIn.DeviceName;

        public static string Model => DeviceStandIn.DeviceModel;
    }

    static class VersionParser
    {
        // "10" and "10.0.1" alike; what does not parse gives 0.0.
        internal static Version Parse(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
                return new Version(0, 0);
            if (Version.TryParse(version, out var parsed))
                return parsed;
            if (int.TryParse(version, out var major))
                return new Version(major, 0);
            return new Version(0, 0);
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string devicePlatform;

        /// <summary>
        /// Only Android, iOS and Unknown are defined here; Essentials also has UWP, macOS, tvOS,
        /// watchOS and Tizen.
        /// </summary>
        public static DevicePlatform Android { get; } = new DevicePlatform(nameof(Android));

        public static DevicePlatform iOS { get; } = new DevicePlatform(nameof(iOS));

        public static DevicePlatform Unknown { get; } = new DevicePlatform(nameof(Unknown));

        DevicePlatform(string devicePlatform) => this.devicePlatform = devicePlatform;

        public static DevicePlatform Create(string devicePlatform) => new DevicePlatform(devicePlatform);

        public bool Equals(DevicePlatform other) => Equals(other.devicePlatform);

        internal bool Equals(string other) => string.Equals(devicePlatform, other, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => devicePlatform == null ? 0 : devicePlatform.GetHashCode();

        public override string ToString() => devicePlatform ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => DeviceStandIn.NetworkAccess;
    }

    public static class MainThread
    {
        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            // The action is always queued, even when called on the main thread, where Essentials
            // runs it at once.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }
    }

    /// <summary>
    /// Values are kept as plain JSON in the data folder; Essentials encrypts them with the platform
    /// key store.
    /// </summary>
    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            lock (DeviceStandIn.SecureStorageGate)
                return Task.FromResult(DeviceStandIn.ReadSecureStorage().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            lock (DeviceStandIn.SecureStorageGate)
            {
                var values = DeviceStandIn.ReadSecureStorage();
                values[key] = value;
                DeviceStandIn.WriteSecureStorage(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (DeviceStandIn.SecureStorageGate)
            {
                var values = DeviceStandIn.ReadSecureStorage();
                if (!values.Remove(key))
                    return false;
                DeviceStandIn.WriteSecureStorage(values);
                return true;
            }
        }
    }
}
