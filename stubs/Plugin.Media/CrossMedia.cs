// Replaces Plugin.Media (NuGet, not served): CrossMedia.Current takes a photo or picks one from the gallery. The
// device (Xamarin.Essentials.DeviceStandIn) says whether a camera is there and which image file the user takes or
// picks (none: the user cancelled, the result is null). A taken photo is stored under the app's data folder in
// Pictures/<Directory>/<Name>.jpg; with SaveToAlbum the device's own file is its album copy (AlbumPath).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear,
        Front
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        public CameraDevice DefaultCamera { get; set; }

        public bool SaveMetaData { get; set; } = true;

        public bool AllowCropping { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public bool SaveToAlbum { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        readonly Func<Stream> streamGetter;
        bool isDisposed;

        public MediaFile(string path, Func<Stream> streamGetter, string albumPath = null)
        {
            Path = path;
            AlbumPath = albumPath;
            this.streamGetter = streamGetter;
        }

        public string Path { get; }

        public string AlbumPath { get; }

        public Stream GetStream()
        {
            if (isDisposed)
                throw new ObjectDisposedException(null);
            return streamGetter();
        }

        public void Dispose() => isDisposed = true;
    }

    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsPickPhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync();
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly Lazy<IMedia> implementation = new Lazy<IMedia>(() => new DeviceMedia());

        public static IMedia Current => implementation.Value;
    }

    sealed class DeviceMedia : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => DeviceStandIn.CameraAvailable;

        public bool IsPickPhotoSupported => DeviceStandIn.PickPhotoSupported;

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!IsCameraAvailable)
                throw new NotSupportedException();
            if (await Permissions.RequestAsync<Permissions.Camera>() != PermissionStatus.Granted)
                throw new MediaPermissionException("Camera");
            var taken = DeviceStandIn.NextPhotoPath;
            if (taken == null)
                return null;

            var folder = Path.Combine(DeviceStandIn.DataFolder, "Pictures", options.Directory ?? string.Empty);
            Directory.CreateDirectory(folder);
            var name = string.IsNullOrWhiteSpace(options.Name) ? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") : Path.GetFileNameWithoutExtension(options.Name);
            var path = Path.Combine(folder, name + ".jpg");
            for (var i = 1; File.Exists(path); i++)
                path = Path.Combine(folder, name + "_" + i + ".jpg");
            // The file is copied unchanged, so PhotoSize, CompressionQuality, DefaultCamera,
            // AllowCropping and SaveMetaData have no effect here, whereas Plugin.Media resizes and
            // compresses the photo according to them.
            File.Copy(taken, path);
            return new MediaFile(path, () => File.OpenRead(path), options.SaveToAlbum ? taken : null);
        }

        public Task<MediaFile> PickPhotoAsync()
        {
            if (!IsPickPhotoSupported)
                throw new NotSupportedException();
            var picked = DeviceStandIn.NextPhotoPath;
            return Task.FromResult(picked == null ? null : new MediaFile(picked, () => File.OpenRead(picked), picked));
        }
    }

    public class MediaPermissionException : Exception
    {
        public MediaPermissionException(params string[] permissions)
            : base(string.Join(", ", permissions) + " permission(s) are required.")
        {
        }
    }
}
