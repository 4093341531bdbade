/*
 * Lets the user pick one photo through the media plugin or several files through the
 * Xamarin.Essentials file picker. Both methods first ask for storage-read permission. On Android
 * the request is still shown, but a denial does not stop picking. Elsewhere a denial shows a toast
 * and returns null.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Resources;
using Microsoft.AppCenter.Analytics;
using Plugin.Media.Abstractions;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class FilePickingService : IFilePickingService
    {
        readonly IPermissionService _permission;
        readonly IMedia _media;
        readonly IUserDialogs _dialogs;

        public FilePickingService(
            IPermissionService permission,
            IMedia media,
            IUserDialogs dialogs)
        {
            _permission = permission;
            _media = media;
            _dialogs = dialogs;
        }

        /// <summary>
        /// Returns null when permission is denied off Android or when photo picking is unsupported;
        /// otherwise returns whatever PickPhotoAsync gives.
        /// </summary>
        public async Task<MediaFile> PickFileAsync()
        {
            if (await _permission.EnsurePermissionsAsync<Permissions.StorageRead>() || AnalyticsServiceUtil.IsUsingAndroid)
            {

                // Initialize runs before IsPickPhotoSupported is read, so the support check sees
                // an initialized plugin.
                await _media.Initialize();

                if (!_media.IsPickPhotoSupported)
                {
                    _dialogs.ShowToast(AppResource.PickPhotoIsNotSupportedOnThisDevice);
                    return null;
                }

                if (AnalyticsServiceUtil.IsUsingIos)
                {
                    // On iOS, an untitled loading dialog is shown for 700 ms and then hidden
                    // before the picker opens.
                    _dialogs.ShowLoading(string.Empty);
                    await Task.Delay(700);
                    _dialogs.HideLoading();
                }

                return await _media.PickPhotoAsync();
            }

            _dialogs.ShowToast(AppResource.StoragePermissionIsNotAllowed);
            return null;
        }

        public async Task<IEnumerable<FileResult>> PickFilesAsync()
        {
            if (await _permission.EnsurePermissionsAsync<Permissions.StorageRead>() || AnalyticsServiceUtil.IsUsingAndroid)
            {
                if (AnalyticsServiceUtil.IsUsingIos)
                {
                    // Unlike PickFileAsync, the iOS pause here shows no loading dialog.
                    await Task.Delay(700);
                }
                // No file types are passed, so the picker is not limited to particular types; a
                // cancelled pick may give null.
                var result = await FilePicker.PickMultipleAsync(new PickOptions { FileTypes = null, PickerTitle = "Pick files" });

                return result;
            }

            _dialogs.ShowToast(AppResource.StoragePermissionIsNotAllowed);
            return null;
        }
    }
}
