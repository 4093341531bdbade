/*
 * Captures a photo either through the media plugin or from raw image bytes handed in by a view.
 * The stored file is compressed through the photo service, and the view model closes with the
 * resulting MediaFile, or with null when no image came back.
 */
using System;
using Alvevo.Arclight.Base.Core.Resources;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media;
using Alvevo.Arclight.Base.Core.Services;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using Acr.UserDialogs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class CameraViewModel : BaseViewModel<string, MediaFile>
    {
        readonly IMedia _media;
        readonly IPhotoService _photo;
        readonly IUserDialogs _dialogs;
        public CameraViewModel(IPhotoService photo, IMedia media, IUserDialogs userDialogs)
        {
            _media = media;
            _photo = photo;
            _dialogs = userDialogs;
        }

        public override Task Initialize()
        {
            IsCheckConcurrentLoginDisabled = true;
            return Task.CompletedTask;
        }

        public override string Title => AppResource.Camera;

        public ICommand ExternalTakePhotoCommand =>
            new Xamarin.Forms.Command(async () => await ExternalTakePhotoCommandAsync());

        public async Task ExternalTakePhotoCommandAsync()
        {
            // The loading indicator is hidden on every exit path: after a failure, and after
            // closing in the other two.
            _dialogs.ShowLoading();
            MediaFile mediaFile;
            try {
                await _media.Initialize();
                mediaFile = await _media.TakePhotoAsync(new StoreCameraMediaOptions());
            } catch (Exception) {
                _dialogs.HideLoading();
                ShowToast(AppResource.PhotoCapturedError);
                return;
            }

            // A null result from the plugin closes with a null MediaFile, so callers must handle
            // the no-photo case.
            if (mediaFile == null) {
                await Navigation.Close(this, default(MediaFile));
                _dialogs.HideLoading();
                return;
            }

            var filePath = mediaFile.Path;
            // The file is compressed in place at its path, and the same MediaFile, still pointing
            // there, is returned.
            _photo.CompressImageInStorage(filePath);
            await Navigation.Close(this, mediaFile);
            _dialogs.HideLoading();
        }

        public async Task CaptureImageAsync(byte[] imageData, double rotationDegree)
        {
            if (imageData is null) {
                ShowToast(AppResource.PhotoCapturedError);
                await Navigation.Close(this, default(MediaFile));
                return;
            }

            string filePath = string.Empty;
            MediaFile mediaFile = null;

            // The name is the local time as day, month, year, hour, minute and second with no
            // extension, so it only varies from one second to the next.
            var fileName = $"IMG_{DateTime.Now.ToString("ddMMyyyyHHmmss")}";
            filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);

            using (var ms = new MemoryStream(imageData)) {
                // The bytes go to disk first because the photo service compresses by file path.
                ms.Seek(0, SeekOrigin.Begin);
                using (var stream = new FileStream(filePath, FileMode.OpenOrCreate)) {
                    ms.CopyTo(stream);
                    stream.Flush();
                }

                _photo.CompressImageInStorage(filePath, rotationDegree);
                // The returned file's stream delegate opens the compressed file on disk.
                mediaFile = new MediaFile(filePath, () => File.OpenRead(filePath));
            }

            await Navigation.Close(this, mediaFile);
        }
    }
}
