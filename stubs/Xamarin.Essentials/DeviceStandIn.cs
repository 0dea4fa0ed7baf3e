// Replaces Xamarin.Essentials (NuGet; its netstandard build only throws): DeviceStandIn is NOT part of Essentials.
// It is the stand-in control surface of the device the app runs on: the one device state that the Essentials
// replacement and the Plugin.Permissions, Plugin.Geolocator and Plugin.Media replacements answer from. The device
// stand-in (and tests) set it; the app only reads it through those APIs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class DeviceStandIn
    {
        static readonly object gate = new object();
        static string dataFolder;

        /// <summary>
        /// The app's data folder: VALLETO_DATA_DIR when set, else LocalApplicationData/ValleTo (the folder the
        /// MonkeyCache replacement uses too).
        /// </summary>
        public static string DataFolder
        {
            get
            {
                lock (gate)
                {
                    if (dataFolder == null)
                    {
                        var fromEnv = Environment.GetEnvironmentVariable("VALLETO_DATA_DIR");
                        dataFolder = !string.IsNullOrEmpty(fromEnv)
                            ? fromEnv
                            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValleTo");
                    }
                    return dataFolder;
                }
            }
            set { lock (gate) dataFolder = value; }
        }

        #region Permissions
        // Permission names: Camera, LocationAlways, LocationWhenInUse, Phone (Essentials and Plugin.Permissions share them).
        static readonly Dictionary<string, PermissionStatus> permissionStatus = new Dictionary<string, PermissionStatus>();
        static readonly Dictionary<string, PermissionStatus> permissionAnswer = new Dictionary<string, PermissionStatus>();
        // Where the statuses are kept with the app's data, as a phone keeps them; null until the phone turns on.
        static string permissionsPath;

        /// <summary>
        /// The phone turns on: the statuses kept in the data folder hold again, and each change is kept there.
        /// </summary>
        public static void LoadPermissions()
        {
            lock (gate)
            {
                permissionsPath = Path.Combine(DataFolder, "permissions.json");
                if (File.Exists(permissionsPath))
                    foreach (var kept in JsonConvert.DeserializeObject<Dictionary<string, PermissionStatus>>(File.ReadAllText(permissionsPath)))
                        permissionStatus[kept.Key] = kept.Value;
                KeepPermissions();
            }
        }

        static void KeepPermissions()
        {
            if (permissionsPath != null)
                File.WriteAllText(permissionsPath, JsonConvert.SerializeObject(permissionStatus));
        }

        /// <summary>What the user answers when the app asks for the permission (Granted unless set).</summary>
        public static void SetPermissionAnswer(string permission, PermissionStatus answer)
        {
            lock (gate) permissionAnswer[permission] = answer;
        }

        /// <summary>Sets the permission's status as if changed in the device settings.</summary>
        public static void SetPermissionStatus(string permission, PermissionStatus status)
        {
            lock (gate)
            {
                permissionStatus[permission] = status;
                KeepPermissions();
            }
        }

        /// <summary>The permission's status: Unknown until the app has asked for it.</summary>
        public static PermissionStatus CheckPermission(string permission)
        {
            lock (gate)
                return permissionStatus.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown;
        }

        /// <summary>The app asks for the permission; a granted one stays granted, else the user's answer holds.</summary>
        public static PermissionStatus RequestPermission(string permission)
        {
            lock (gate)
            {
                if (permissionStatus.TryGetValue(permission, out var status) && status == PermissionStatus.Granted)
                    return status;
                status = permissionAnswer.TryGetValue(permission, out var answer) ? answer : PermissionStatus.Granted;
                permissionStatus[permission] = status;
                KeepPermissions();
                return status;
            }
        }
        #endregion

        #region Location, camera and gallery
        /// <summary>The device's current position; null while it has no fix.</summary>
        public static Location Location { get; set; }

        /// <summary>The address of the position last set (its Location), as the geocoder answers it; null: none known.</summary>
        public static Placemark Place { get; set; }

        /// <summary>Whether the device's location service is on.</summary>
        public static bool GeolocationEnabled { get; set; } = true;

        public static bool CameraAvailable { get; set; } = true;

        public static bool PickPhotoSupported { get; set; } = true;

        /// <summary>The image file the next camera shot or gallery pick returns; null: the user cancels.</summary>
        public static string NextPhotoPath { get; set; }
        #endregion

        #region App, device and network
        public static string AppName { get; set; } = "ValleTo";
        public static string AppPackageName { get; set; } = "ElreviaRep.Android";
        public static string AppVersionString { get; set; } = "1.0.0";
        public static string AppBuildString { get; set; } = "1";

        public static DevicePlatform DevicePlatform { get; set; } = DevicePlatform.Android;
        public static string DeviceVersionString { get; set; } = "10";
        public static string DeviceName { get; set; } = "Device stand-in";
        public static string DeviceModel { get; set; } = "Stand-in";

        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;

        public static string ClipboardText { get; set; }
        #endregion

        #region Requests to the outside
        public sealed class OutsideRequest
        {
            public OutsideRequest(string kind, string target)
            {
                Kind = kind;
                Target = target;
            }

            /// <summary>dialer, browser, map or clipboard.</summary>
            public string Kind { get; }

            public string Target { get; }

            public override string ToString() => Kind + ": " + Target;
        }

        static readonly List<OutsideRequest> requests = new List<OutsideRequest>();

        /// <summary>Raised when the app hands something to the outside; the device shows it to the user.</summary>
        public static event EventHandler<OutsideRequest> RequestMade;

        /// <summary>What the app handed to the outside (dialer, browser, map, clipboard), oldest first.</summary>
        public static IReadOnlyList<OutsideRequest> Requests
        {
            get { lock (gate) return requests.ToList(); }
        }

        internal static void Request(string kind, string target)
        {
            var request = new OutsideRequest(kind, target);
            lock (gate) requests.Add(request);
            Console.WriteLine("[device] " + request);
            RequestMade?.Invoke(null, request);
        }
        #endregion

        #region Secure storage (a file in the data folder)
        static string SecureStoragePath => Path.Combine(DataFolder, "securestorage.json");

        internal static Dictionary<string, string> ReadSecureStorage()
        {
            var path = SecureStoragePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        internal static void WriteSecureStorage(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(SecureStoragePath, JsonConvert.SerializeObject(values));
        }

        internal static object SecureStorageGate => gate;
        #endregion
    }
}
