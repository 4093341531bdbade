/*
 * Holds the attachments of a file-type checkout add-on and lets the user add, view and remove
 * them. The constructor turns a WpCheckoutAddOn into MediaAttachmentItemViewModel entries. Camera
 * capture, single pick and multi pick compress images through IPhotoService and then append the
 * local path. Viewing opens the PDF executor or the image viewer, and the item is dropped when
 * that returns true. GetObservable reports each change to the attachment collection, and
 * ConvertToWpCheckoutAddon turns the collection back into server ids, URLs and local upload paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class CheckoutAddonFileItemViewModel : BaseCheckoutAddonItemViewModel
    {
        private readonly IPhotoService _photo;
        private readonly ICameraService _camera;
        private readonly IMvxNavigationService _navigation;
        private readonly IPdfExecutor _pdfExecutor;
        private readonly IFilePickingService _filePickingService;
        private readonly IUserDialogs _dialog;

        private bool _canDelete;
        /// <summary>
        /// Starts empty so HasValue and the collection observers have a list before the constructor
        /// replaces it with the loaded attachments.
        /// </summary>
        private ObservableCollection<MediaAttachmentItemViewModel> _mediaAttachmentItems = new ObservableCollection<MediaAttachmentItemViewModel>();

        /// <summary>
        /// Describe the most recent camera capture only; the pick methods leave these two
        /// untouched.
        /// </summary>
        private Stream _lastMediaStream;
        private string _lastMedaPath;

        public CheckoutAddonFileItemViewModel(string name, WpCheckoutAddOn addOn,
            IPhotoService photo,
            ICameraService camera,
            IMvxNavigationService navigation,
            IPdfExecutor pdfExecutor,
            IFilePickingService filePickingService,
            IUserDialogs dialog,
            bool isRequired,
            bool isEditable = false,
            bool canDelete = false)
            : base(name, isEditable, isRequired)
        {
            _photo = photo;
            _camera = camera;
            _navigation = navigation;
            _pdfExecutor = pdfExecutor;
            _filePickingService = filePickingService;
            _dialog = dialog;
            CanDelete = canDelete;

            // Same tag that ConvertToWpCheckoutAddon writes as Type.
            OrderCheckoutAddOnType = "file";
            MediaAttachmentItems = InitializeMediaAttachments(addOn);
        }

        private ObservableCollection<MediaAttachmentItemViewModel> InitializeMediaAttachments(WpCheckoutAddOn addOn)
        {
            var mediaItems = new ObservableCollection<MediaAttachmentItemViewModel>();
            if (addOn == null)
            {
                return mediaItems;
            }

            // Null lists are treated as empty, so an add-on with only some of the three lists set
            // still loads.
            var imagePaths = addOn.FilePathsToUpload ?? new List<string>();
            var ids = addOn.Values ?? new List<string>();
            var urls = addOn.Urls ?? new List<string>();

            // Lazy query; it is enumerated once, by the AddRange below.
            var images = imagePaths.Select(x => new MediaAttachmentItemViewModel(x));

            var items = new List<MediaAttachmentItemViewModel>();
            // Ids and URLs are paired by index and ids set the count: ids [a, b] with urls [u1]
            // give (a, u1) and (b, null), and URLs beyond the last id are ignored.
            for (var i = 0; i < ids.Count; i++)
            {
                var id = ids[i];
                var url = i < urls.Count ? urls[i] : null;

                var item = new MediaAttachmentItemViewModel(id, url);
                items.Add(item);
            }

            // Server attachments come first, then files still waiting for upload.
            mediaItems.AddRange(items);
            mediaItems.AddRange(images);
            return mediaItems;
        }

        public bool CanDelete
        {
            get => _canDelete;
            set
            {
                if (_canDelete == value) return;
                _canDelete = value;
                RaisePropertyChanged(() => CanDelete);
            }
        }

        public ObservableCollection<MediaAttachmentItemViewModel> MediaAttachmentItems
        {
            get => _mediaAttachmentItems;
            set
            {
                // ObservableCollection keeps reference equality, so only a different instance
                // passes. HasValue and IsVisible depend on the collection, so they are raised here
                // too. Add and Remove on the same instance raise only CollectionChanged.
                if (Equals(MediaAttachmentItems, value)) return;
                _mediaAttachmentItems = value;
                RaisePropertyChanged(() => HasValue);
                RaisePropertyChanged(() => IsVisible);
                RaisePropertyChanged(() => MediaAttachmentItems);
            }
        }

        /// <summary>
        /// True once at least one attachment, uploaded or local, is present.
        /// </summary>
        public override bool HasValue => MediaAttachmentItems != null && MediaAttachmentItems.Any();

        private void AddNewMediaFile(string filePath)
        {
            // New entries carry no task image, only the local path, which ConvertToWpCheckoutAddon
            // later collects into FilePathsToUpload.
            var tempMedia = new MediaAttachmentItemViewModel(default(WpTaskDataImage), filePath);
            MediaAttachmentItems.Add(tempMedia);
        }

        public ICommand TakePhotoCommand => new Command(async () => await TakeMediaAsync());

        public async Task TakeMediaAsync(string[] watermarkStrings = null)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                // Cleared first so a cancelled capture leaves no data from an earlier photo.
                LastMediaStream = null;
                LastMediaPath = string.Empty;

                var mediaFile = await _camera.TakePhotoAsync();
                // A null result or a null path both end up as an empty string, and then nothing is
                // added.
                var localTakenPath = mediaFile?.Path ?? string.Empty;

                if (mediaFile != null && !string.IsNullOrEmpty(localTakenPath))
                {
                    LastMediaPath = localTakenPath;
                    LastMediaStream = GetImageStream(localTakenPath);

                    // Compression with watermark runs only when watermark strings are given.
                    // TakePhotoCommand passes none, so its photos are added as stored by the
                    // camera.
                    if (watermarkStrings != null)
                    {
                        CompressImageInStorage(localTakenPath, watermarkStrings);
                    }

                    AddNewMediaFile(mediaFile.Path);
                }
            });
        }

        private Stream GetImageStream(string filePath)
            => _photo.GetImageStream(filePath);

        public ICommand PickPhotoCommand => new Command(async () => await PickMediaAsync());
        public ICommand PickFilesCommand => new Command(async () => await PickFilesAsync());

        public async Task PickMediaAsync(string[] watermarkStrings = null)
        {
            // A null result means nothing was picked, and nothing is added.
            var media = await _filePickingService.PickFileAsync();
            if (media == null)
            {
                return;
            }

            var path = media.Path;
            // Unlike the camera path, this always compresses: plain when no watermark strings are
            // given, watermarked otherwise.
            CompressImageInStorage(path, watermarkStrings);

            AddNewMediaFile(path);
        }

        public async Task PickFilesAsync(string[] watermarkStrings = null)
        {
            var files = await _filePickingService.PickFilesAsync();
            if (files != null)
            {
                foreach (var file in files)
                {
                    var path = file.FullPath;
                    // The match is on the end of the file name, ignoring case: "Scan.JPG" is
                    // compressed in place and then added.
                    if (file.FileName.EndsWith("jpg", StringComparison.OrdinalIgnoreCase) ||
                        file.FileName.EndsWith("png", StringComparison.OrdinalIgnoreCase))
                    {
                        CompressImageInStorage(path, watermarkStrings);
                        AddNewMediaFile(path);
                    }

                    // PDFs are added without compression. Names matching neither check are
                    // skipped.
                    if (file.FileName.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        AddNewMediaFile(path);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the IPhotoService call that works on the file at its path: with watermark
        /// strings it compresses and watermarks, without them it only compresses.
        /// </summary>
        private void CompressImageInStorage(string filePath, string[] watermarkStrings = null)
        {
            if (watermarkStrings != null)
            {
                _photo.CompressImageAndWatermarkInStorage(filePath, watermarkStrings);
            }
            else
            {
                _photo.CompressImageInStorage(filePath);
            }
        }

        public ICommand ViewAttachmentCommand => new Command<MediaAttachmentItemViewModel>(async (item) => await ViewAttachmentAsync(item));

        public Stream LastMediaStream
        {
            get => _lastMediaStream;
            private set
            {
                if (Equals(_lastMediaStream, value)) return;
                _lastMediaStream = value;
                RaisePropertyChanged(() => LastMediaStream);
            }
        }

        public string LastMediaPath
        {
            get => _lastMedaPath;
            private set
            {
                if (string.Equals(_lastMedaPath, value, StringComparison.Ordinal)) return;
                _lastMedaPath = value;
                RaisePropertyChanged(() => LastMediaPath);
            }
        }

        private async Task ViewAttachmentAsync(MediaAttachmentItemViewModel media)
        {
            // Read once, so the viewer gets the value in force when viewing started.
            var candelete = CanDelete;

            if (media.IsPdf)
            {
                // The local upload path wins over the server URL, so a file not yet uploaded is
                // shown from disk.
                var path = media.ImageToUploadPath ?? media.ImageUrl;
                var result = false;

                // With no PDF executor, tapping a PDF does nothing.
                if (_pdfExecutor != null)
                {
                    if (File.Exists(path))
                    {
                        // The whole file is read into memory and handed to the executor as a
                        // stream.
                        var stream = new MemoryStream(File.ReadAllBytes(path));
                        result = await _pdfExecutor.ViewAsync(AppResource.ViewAttachment, stream, canDelete: candelete);
                    }
                    else if (path == media.ImageUrl)
                    {
                        // Reached when there is no local path, so the PDF is opened from its URL.
                        result = await _pdfExecutor.ViewAsync(AppResource.ViewAttachment, path, canDelete: candelete);
                    }
                    else
                    {
                        // The local path no longer exists, so an alert is shown. Result is then
                        // set to true, which removes the entry from the list.
                        await _dialog.AlertAsync(AppResource.FileNotFoundInCacheError);
                        result = true;
                    }

                    // A true result from the viewer means the attachment is removed from the list.
                    if (result)
                    {
                        MediaAttachmentItems.Remove(media);
                    }
                }
            }
            else
            {
                // Images go to the image viewer, which gets both the local path and the display
                // source and is told whether deletion is allowed.
                var navParam = new ViewImageAttachmentParameter
                {
                    ImageToUploadPath = media.ImageToUploadPath,
                    ImageUrlAttachment = media.ImageToDisplay,
                    EnableDeletion = candelete,
                };

                // The viewer returns a bool, and true removes the item the same way the PDF path
                // does.
                if (await _navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter, bool>(navParam))
                {
                    MediaAttachmentItems.Remove(media);
                }
            }
        }

        public override IObservable<BaseCheckoutAddonItemViewModel> GetObservable()
        {
            // Subscribes to the collection instance current at subscription time and emits this
            // item on each add, remove or reset, with no throttling.
            var observable = Observable
                .FromEventPattern<
                    System.Collections.Specialized.NotifyCollectionChangedEventHandler,
                    System.Collections.Specialized.NotifyCollectionChangedEventArgs>(
                    ev => MediaAttachmentItems.CollectionChanged += ev,
                    ev => MediaAttachmentItems.CollectionChanged -= ev)
                .Select(x => this);

            return observable;
        }

        public override WpCheckoutAddOn ConvertToWpCheckoutAddon()
        {
            // Each list is filtered on its own, so an item missing a field drops out of that list
            // only. Positions in Values and Urls may then no longer line up with each other when
            // loaded back by index.
            var files = MediaAttachmentItems
                .Where(x => !string.IsNullOrEmpty(x.ImageToUploadPath))
                .Select(x => x.ImageToUploadPath).ToList();
            var imageIds = MediaAttachmentItems
                .Where(x => !string.IsNullOrEmpty(x.ImageServerId))
                .Select(x => x.ImageServerId).ToList();
            var imageUrls = MediaAttachmentItems
                .Where(x => !string.IsNullOrEmpty(x.ImageUrl))
                .Select(x => x.ImageUrl).ToList();

            var wpCheckoutAddon = new WpCheckoutAddOn
            {
                Type = "file",
                Values = imageIds,
                Urls = imageUrls,
                FilePathsToUpload = files
            };

            return wpCheckoutAddon;
        }

        /// <summary>
        /// Read-only items without attachments are hidden, while editable ones always show.
        /// </summary>
        public bool IsVisible => IsEditable || HasValue;
    }
}
