// Stand-in for Plugin.Media (Xam.Plugin.Media): CrossMedia.Current and the types the app uses. The camera
// and the gallery are the stand-in device's: taking a photo returns a copy of the file the setting
// ALVEVO_CAMERA_PHOTO names, picking one a copy of ALVEVO_PICK_PHOTO; with no such file the user
// cancelled (null). Copies go to the app's data folder, as the device stores new photos there.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
    }

    public class PickMediaOptions
    {
    }

    public class MediaFile : IDisposable
    {
        readonly Func<Stream> streamGetter;
        bool disposed;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            this.streamGetter = streamGetter;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(MediaFile));
            return streamGetter();
        }

        public void Dispose() => disposed = true;
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly Lazy<IMedia> implementation = new Lazy<IMedia>(() => new MediaImplementation());

        public static IMedia Current => implementation.Value;
    }

    public class MediaImplementation : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            => Task.FromResult(Deliver("ALVEVO_CAMERA_PHOTO", Path.Combine(FileSystem.AppDataDirectory, "Pictures"), "IMG_"));

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            => Task.FromResult(Deliver("ALVEVO_PICK_PHOTO", Path.Combine(FileSystem.CacheDirectory, "Pictures"), "PICK_"));

        static MediaFile Deliver(string setting, string folder, string prefix)
        {
            var source = DeviceStandIn.Setting(setting);
            if (string.IsNullOrWhiteSpace(source) || !File.Exists(source))
            {
                DeviceStandIn.Record("Media." + prefix.TrimEnd('_'), "cancelled");
                return null;
            }
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, prefix + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + Path.GetExtension(source));
            File.Copy(source, target, true);
            DeviceStandIn.Record("Media." + prefix.TrimEnd('_'), target);
            return new MediaFile(target, () => File.OpenRead(target));
        }
    }
}
