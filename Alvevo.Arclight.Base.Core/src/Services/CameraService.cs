/*
 * Takes a photo after checking camera permission and returns it as a MediaFile, or null when
 * permission is refused or no photo is taken. On iOS it uses the media plugin directly and asks
 * the photo service to compress the stored file before returning it. On other platforms it
 * navigates to a camera view model and returns whatever that view hands back.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Navigation;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class CameraService : ICameraService
    {
        private readonly IMvxNavigationService _navigation;
        private readonly IMedia _media;
        private readonly IPermissionService _permission;
        private readonly IUserDialogs _dialog;
        private readonly IPhotoService _photo;

        public CameraService(IMvxNavigationService navigation, IMedia media, IPermissionService permission, IUserDialogs dialog, IPhotoService photo)
        {
            _navigation = navigation;
            _media = media;
            _permission = permission;
            _dialog = dialog;
            _photo = photo;
        }

        public async Task<MediaFile> TakePhotoAsync()
        {
            // A refused permission shows a toast and returns null, so neither capture path runs.
            if (!await _permission.EnsurePermissionsAsync<Permissions.Camera>())
            {
                _dialog.ShowToast(AppResource.NoCameraPermission);
                return null;
            }
            
            if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS)
            {
                await _media.Initialize();

                var mediaFile = await _media.TakePhotoAsync(new StoreCameraMediaOptions());
                // A null result returns here, before any compression is attempted.
                if (mediaFile == null)
                {
                    return null;
                }

                var originalPath = mediaFile.Path;

                // Compression works on the file at its stored path, and the same MediaFile is
                // returned afterwards.
                _photo.CompressImageInStorage(originalPath);

                return mediaFile;
            }
            
            // The navigation result is the MediaFile from the camera view, or null if that view
            // returns none.
            var media = await _navigation.Navigate<CameraViewModel,MediaFile>();

            return media;
        }
    }
}
