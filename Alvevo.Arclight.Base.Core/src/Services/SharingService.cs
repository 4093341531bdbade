/*
 * Shares downloaded images, streams, files and text through the Xamarin.Essentials share sheet.
 * Images and streams are first written to a uniquely named file in the cache directory, then
 * passed to the file-path overload of ShareFileAsync. Every share request runs on the main thread
 * and anchors its popover near the bottom centre of the screen.
 */
#region Using Directives

using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

#endregion

namespace Alvevo.Arclight.Base.Core.Services
{
    public class SharingService : ISharingService
    {
        private readonly IMainThread _mainThread;
        private readonly IShare _share;
        private readonly IDeviceDisplay _deviceDisplay;


        public SharingService(IMainThread mainThread, IShare share, IDeviceDisplay deviceDisplay)
        {
            _mainThread = mainThread;
            _share = share;
            _deviceDisplay = deviceDisplay;
        }


        #region ISharingService Implementation

        /// <summary>
        /// Returns before the download finishes; the share happens later in the OpenReadCompleted
        /// handler. With no extension given, it is taken from the url, and if that is blank too
        /// nothing is downloaded or shared.
        /// </summary>
        public void ShareImage(string url, string extension = "", string title = "")
        {
            var client = new WebClient();

            if (string.IsNullOrWhiteSpace(extension))
            {
                extension = url.GetFileExtension();
                if (string.IsNullOrWhiteSpace(extension))
                {
                    return;
                }
            }

            client.OpenReadCompleted += async (s, e) =>
            {
                // A failed download ends the handler, so no file is written and nothing is shared.
                if (e.Error != null)
                {
                    return;
                }

                // The Guid keeps cache file names from colliding. The extension is appended as is,
                // so no dot is added here, unlike the stream overload.
                var fileName = Guid.NewGuid().ToString() + extension;
                fileName = Path.Combine(FileSystem.CacheDirectory, fileName);

                using (var fs = System.IO.File.OpenWrite(fileName))
                {
                    if (e.Error == null)
                    {
                        e.Result.CopyTo(fs);
                    }
                }

                await ShareFileAsync(fileName, title);
            };

            client.OpenReadAsync(new Uri(url));
        }

        public async Task ShareFileAsync(Stream stream, string extension = "", string title = "")
        {
            // Ensures a leading dot: "png" becomes ".png", and an empty extension becomes ".".
            if (!extension.StartsWith('.'))
            {
                extension = "." + extension;
            }

            var fileName = Guid.NewGuid().ToString() + extension;
            fileName = Path.Combine(FileSystem.CacheDirectory, fileName);

            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                // Rewinding copies the whole stream even if it was already read, which requires a
                // seekable stream.
                stream.Position = 0;
                stream.CopyTo(fs);
            }

            await ShareFileAsync(fileName, title);
        }

        private Rectangle GetBottomScreenBounds()
        {
            var displayInfo = this._deviceDisplay.MainDisplayInfo;

            // Converts pixels to device-independent units: 1080x1920 at density 3 gives 360x640,
            // so the 10x10 rectangle sits at (180, 640).
            var width = Convert.ToInt32(displayInfo.Width / displayInfo.Density);
            var height = Convert.ToInt32(displayInfo.Height / displayInfo.Density);

            return new Rectangle(width / 2, height, 10, 10);
        }

        public async Task ShareFileAsync(string filePath, string title = "")
        {
            // Dispatches the share request to the main thread so the share UI is shown from there.
            await _mainThread.InvokeOnMainThreadAsync(async () =>
            {
                await _share.RequestAsync(new ShareFileRequest
                {
                    File = new ShareFile(filePath),
                    Title = title,
                    PresentationSourceBounds = GetBottomScreenBounds(),
                });
            });
        }

        public async Task ShareTextAsync(string text, string title)
        {
            await _mainThread.InvokeOnMainThreadAsync(async () =>
            {
                await _share.RequestAsync(new ShareTextRequest
                {
                    Text = text,
                    Title = title,
                    PresentationSourceBounds = GetBottomScreenBounds(),
                });
            });
        }

        #endregion
    }
}
