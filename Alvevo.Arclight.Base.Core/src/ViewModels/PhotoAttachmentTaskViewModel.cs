using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Photo attachment task allows the user to take or pick photos and attach them to a task
    /// </summary>
    public class PhotoAttachmentTaskViewModel : BaseViewModel<PhotoAttachmentTaskParameter, PhotoAttachmentTask>
    {
        private readonly IMedia _media;
        private readonly IPhotoService _photo;
        private readonly ITaskRepository _task;
        private readonly ICameraService _camera;
        private readonly ISettingsService _settingsService;

        private bool _isRunning;
        private bool _isBusy;
        private IList<WpTaskDataImage> _images = new List<WpTaskDataImage>();
        private ObservableCollection<MediaAttachmentItemViewModel> _mediaItems = new ObservableCollection<MediaAttachmentItemViewModel>();

        public PhotoAttachmentTaskViewModel(
            IMedia media,
            IPhotoService photo,
            ITaskRepository task,
            ICameraService camera,
            ISettingsService settingsService)
        {
            _media = media;
            _photo = photo;
            _task = task;
            _camera = camera;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Device file picking is shown unless the cloud settings require attachments to come from
        /// the camera. With no journey plan settings at all it stays visible.
        /// </summary>
        public bool IsDeviceFilesVisible
        {
            get
            {
                var result = true;

                var settingsJourneyPlan = _settingsService.CloudSettings.SettingsJourneyPlan;
                if (settingsJourneyPlan == null) return result;

                result = settingsJourneyPlan.MustSendAttachmentsUsingCamera;

                return !result;
            }
        }

        public override string Title => InitialParameter?.Title ?? AppResource.Attachment;

        /// <summary>
        /// Flag if the view model is busy
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            // Every command and flag that depends on IsBusy is raised here, so buttons bound to
            // CanExecute re-query when the busy state flips.
            set
            {
                if (_isBusy == value) return;

                _isBusy = value;
                RaisePropertyChanged(() => CanSave);
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => TakePhotoCommand);
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// Verify if the data can be saved
        /// </summary>
        public bool CanSave => !IsBusy && HasImage;

        /// <summary>
        /// Verify we have images on the list
        /// </summary>
        public bool HasImage => Images != null && Images.Any();

        /// <summary>
        /// Get the list of images
        /// </summary>
        public IList<WpTaskDataImage> Images
        {
            get => _images;
            set
            {
                // Equals compares list references, so changing items inside the same list does not
                // notify from here. UpdateUi covers that after Add and Remove.
                if (Equals(Images, value)) return;

                _images = value;
                RaisePropertyChanged(() => HasImage);
                RaisePropertyChanged(() => CanSave);
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => Images);
            }
        }

        /// <summary>
        /// Get the list of media items
        /// </summary>
        public ObservableCollection<MediaAttachmentItemViewModel> MediaAttachmentItems
        {
            get => _mediaItems;
            set
            {
                if (Equals(MediaAttachmentItems, value)) return;

                _mediaItems = value;
                RaisePropertyChanged(() => MediaAttachmentItems);
            }
        }

        /// <summary>
        /// Open the camera to take photo
        /// </summary>
        public ICommand TakePhotoCommand => new Command(async () => await TakePhotoAsync(), () => !IsBusy);

        /// <summary>
        /// Pick a photo from the device files
        /// </summary>
        public ICommand PickPhotoCommand => new Command(async () => await PickPhotoAsync());

        /// <summary>
        /// Preview the selected attachment
        /// </summary>
        public ICommand ViewSelectedAttachmentCommand => new Command<MediaAttachmentItemViewModel>(async (item) => await ViewAttachmentAsync(item));

        /// <summary>
        /// Save Command
        /// </summary>
        public ICommand SaveCommand => new Command(async () => await SaveAsync(), () => CanSave);

        /// <summary>
        /// Initialize view model data
        /// </summary>
        /// <returns></returns>
        public override Task Initialize()
        {
            // History is loaded off the UI thread and Initialize returns at once, so the page can
            // appear before earlier attachments do.
            RunInBackground(async () =>
            {
                // Clears the reentrancy guard for a fresh screen before loading history.
                _isRunning = false;
                await _media.Initialize();

                var images = _task
                    .GetTaskHistory(
                        Session.Supplier,
                        Session.CurrentUser.Id,
                        customerUserId: InitialParameter.UserId,
                        isUserToVisit: InitialParameter.IsUserToVisit,
                        fromTimestamp: InitialParameter.VisitDate.Date,
                        taskType: "send_attachments",
                        journeyPlanTaskId: InitialParameter.JourneyPlanTaskId)
                    ?.FirstOrDefault()
                    ?.TaskData
                    ?.Images;

                // With no earlier images, the default empty lists are kept, so Images and
                // MediaAttachmentItems are never null after initialization.
                if (images == null || !images.Any()) return;

                var attachments = new List<MediaAttachmentItemViewModel>();
                foreach (var image in images)
                {
                    attachments.Add(ConvertToItemViewModel(image));
                }

                // History images are placed ahead of any photos already added on this screen, and the
                // merged lists become the working lists for later Add and Remove calls.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Images = images.Concat(Images).ToList();
                    MediaAttachmentItems = attachments.Concat(MediaAttachmentItems).ToObservableCollection();
                });
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Item view models wrap the same WpTaskDataImage instance, which RemoveSelectedImage
        /// relies on to remove the matching image.
        /// </summary>
        private MediaAttachmentItemViewModel ConvertToItemViewModel(WpTaskDataImage image) => new MediaAttachmentItemViewModel(image);

        /// <summary>
        /// Update UI values
        /// </summary>
        private void UpdateUi()
        {
            RaisePropertyChanged(() => MediaAttachmentItems);
            RaisePropertyChanged(() => Images);
            RaisePropertyChanged(() => CanSave);
            RaisePropertyChanged(() => SaveCommand);
        }

        /// <summary>
        /// Both collections must stay in step. Removing from only one would save an image the user
        /// no longer sees, or the reverse.
        /// </summary>
        private void RemoveSelectedImage(WpTaskDataImage item, MediaAttachmentItemViewModel itemViewModel)
        {
            Images.Remove(item);
            MediaAttachmentItems.Remove(itemViewModel);

            UpdateUi();
        }

        /// <summary>
        /// Add new image
        /// </summary>
        /// <param name="image"></param>
        private void AddNewImage(string image)
        {
            var imageItem = new WpTaskDataImage { ImageFilePath = image };
            var itemViewModel = new MediaAttachmentItemViewModel(imageItem);

            Images.Add(imageItem);
            MediaAttachmentItems.Add(itemViewModel);

            UpdateUi();
        }

        /// <summary>
        /// Take photo option
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task TakePhotoAsync()
        {
            // The _isRunning guard blocks a second camera open while one is still in progress. The
            // finally block always releases it.
            if (_isRunning) return;

            try
            {
                _isRunning = true;

                // open camera to take photo
                await EnsureSingleNavigationAsync(async () =>
                {
                    var file = await _camera.TakePhotoAsync();
                    if (file != null && !string.IsNullOrEmpty(file.Path))
                    {
                        AddNewImage(file.Path);
                    }
                });
            }
            finally
            {
                _isRunning = false;
            }
        }

        /// <summary>
        /// Pick photo option
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task PickPhotoAsync()
        {
            // Picking is refused while busy or while another take or pick is running, so only one
            // media operation is active at a time.
            if (IsBusy) return;
            if (_isRunning) return;

            try
            {
                _isRunning = true;

                if (!_media.IsPickPhotoSupported)
                {
                    ShowToast(AppResource.PickPhotoIsNotSupportedOnThisDevice);
                    return;
                }

                if (AnalyticsServiceUtil.IsUsingIos)
                {
                    // On iOS a short loading overlay is shown before the picker opens. Its 700 ms
                    // delay imitates the behaviour on other platforms.
                    Dialog.ShowLoading(string.Empty);

                    // simulate the same behavior that is used on other platforms
                    await Task.Delay(700);

                    // Select file option does not close correctly on iOS, so the same behavior that is used on other platforms is simulated.
                    Dialog.HideLoading();
                }

                var file = await _media.PickPhotoAsync();
                if (file == null) return;

                // The path is captured before compression and used for the attachment, so the
                // compressed file is expected at the same path.
                var path = file.Path;

                // compress the image in storage
                _photo.CompressImageInStorage(file.Path);

                AddNewImage(path);
            }
            catch (Exception ex)
            {
                // Failures are handled without rethrowing. The finally block still clears
                // _isRunning, so a later pick can start.
                await HandleExceptionAsync(ex, false);
            }
            finally
            {
                _isRunning = false;
            }

            // Hides the loading overlay on every exit path that reaches here, including cancel and
            // after an error.
            Dialog.HideLoading();
        }

        /// <summary>
        /// Preview selected attachment
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private async System.Threading.Tasks.Task ViewAttachmentAsync(MediaAttachmentItemViewModel image)
        {
            var isDeleted = await Navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter, bool>(new ViewImageAttachmentParameter
            {
                ImageToUploadPath = image.ImageToUploadPath,
                ImageUrlAttachment = image.ImageUrl,
                EnableDeletion = true
            });

            // The preview returns true only when the user deleted the attachment. Any other
            // outcome leaves both lists unchanged.
            if (!isDeleted)
            {
                return;
            }

            RemoveSelectedImage(image.ImageItem, image);
        }

        /// <summary>
        /// Save and return the changes to the calling route
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task SaveAsync()
        {
            // Returns the whole Images list, both history and new images, to the caller when the
            // page closes.
            var result = new PhotoAttachmentTask
            {
                Images = Images,
            };

            await Navigation.Close(this, result);
        }
    }
}
