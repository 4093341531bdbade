/*
 * Shows one image attachment, given either by URL or by a local upload path, and closes with a
 * bool result. Initialize copies the navigation parameter into bindable properties and fills in
 * defaults. The page closes with true only after the user confirms deletion, and with false when
 * the close command is used. Sharing goes through the injected sharing service, and only when a
 * URL is present.
 */
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// The second type argument is the result passed to Navigation.Close: true after a confirmed
    /// delete, false on a plain close.
    /// </summary>
    public class ViewImageAttachmentViewModel : BaseViewModel<ViewImageAttachmentParameter, bool>
    {
        private readonly ISharingService _share;

        private bool _enableDeletion;
        public override string Title => AppResource.AttachmentDetails;

        private bool _enableImageSharing;
        private string _imageUrlAttachment;
        private object _imageAttachment;
        private string _imageTitle;
        private string _imageToUploadPath;
        private bool _hasImagePath;
        private bool _hasImageUrl;
        private string _remarks;

        public bool EnableDeletion
        {
            get => _enableDeletion;
            set
            {
                if (_enableDeletion == value)
                {
                    return;
                }
                _enableDeletion = value;
                RaisePropertyChanged(() => EnableDeletion);
            }
        }

        public bool EnableImageSharing
        {
            get => _enableImageSharing;
            set
            {
                if (_enableImageSharing == value)
                {
                    return;
                }
                _enableImageSharing = value;
                RaisePropertyChanged(() => EnableImageSharing);
            }
        }

        public string ImageTitle
        {
            get => _imageTitle;
            set
            {
                if (_imageTitle == value)
                {
                    return;
                }

                _imageTitle = value;
                // Raising ShareAttachmentCommand makes bindings read its getter again. Since the
                // getter builds a new Command each time, the view then picks up a new command
                // instance.
                RaisePropertyChanged(() => ShareAttachmentCommand);
                RaisePropertyChanged(() => ImageTitle);
            }
        }

        public object ImageAttachment
        {
            get => _imageAttachment;
            set
            {
                if (Equals(_imageAttachment, value))
                {
                    return;
                }

                _imageAttachment = value;
                RaisePropertyChanged(() => ImageAttachment);
            }
        }

        public string ImageUrlAttachment
        {
            get => _imageUrlAttachment;
            set
            {
                if (_imageUrlAttachment == value)
                {
                    return;
                }
                _imageUrlAttachment = value;
                // The sharing call reads the URL when the command runs, so the command is
                // re-announced whenever the URL changes.
                RaisePropertyChanged(() => ShareAttachmentCommand);
                RaisePropertyChanged(() => ImageUrlAttachment);
            }
        }

        public string ImageToUploadPath
        {
            get => _imageToUploadPath;
            set
            {
                if (_imageToUploadPath == value)
                {
                    return;
                }
                _imageToUploadPath = value;
                RaisePropertyChanged(() => ImageToUploadPath);
            }
        }
        public bool HasImagePath
        {
            get => _hasImagePath;
            set
            {
                if (_hasImagePath == value)
                {
                    return;
                }
                _hasImagePath = value;
                RaisePropertyChanged(() => HasImagePath);
            }
        }

        public bool HasImageUrl
        {
            get => _hasImageUrl;
            set
            {
                if (_hasImageUrl == value)
                {
                    return;
                }

                _hasImageUrl = value;
                RaisePropertyChanged(() => HasImageUrl);
            }
        }

        public string Remarks
        {
            get => _remarks;
            set
            {
                if (_remarks == value)
                {
                    return;
                }
                _remarks = value;
                RaisePropertyChanged(() => Remarks);
            }
        }

        /// <summary>
        /// Each get returns a new Command. The async void wrapper lets the Command run an awaited
        /// delete without returning a Task.
        /// </summary>
        public ICommand DeleteAttachmentCommand
        {
            get
            {
                async void Action() => await DeleteAttachmentAsync();
                return new Command(Action);
            }
        }

        public ICommand ShareAttachmentCommand
        {
            get
            {
                void Action() => ShareAttachment();
                return new Command(Action);
            }
        }

        public ICommand ClosePageCommand
        {
            get
            {
                async void Action() => await ClosePageAsync();
                return new Command(Action);
            }
        }

        public ViewImageAttachmentViewModel(ISharingService share)
        {
            _share = share;
        }

        /// <summary>
        /// With no parameter, the values fall back to: no URL, no path, deletion enabled, sharing
        /// disabled, and the title "attachment_image".
        /// </summary>
        public override Task Initialize()
        {
            ImageUrlAttachment = InitialParameter?.ImageUrlAttachment;
            HasImageUrl = !string.IsNullOrEmpty(ImageUrlAttachment);

            ImageToUploadPath = InitialParameter?.ImageToUploadPath;
            // HasImagePath is true whenever there is no URL, even if the path is empty. For
            // example, a URL with a null path gives HasImageUrl true and HasImagePath false. A
            // null URL gives HasImagePath true whatever the path is.
            HasImagePath = !HasImageUrl
                || !string.IsNullOrEmpty(ImageToUploadPath);

            EnableDeletion = InitialParameter?.EnableDeletion ?? true;
            EnableImageSharing = InitialParameter?.EnableImageSharing ?? false;

            ImageTitle = InitialParameter?.ImageTitle ?? "attachment_image";

            return Task.CompletedTask;
        }

        /// <summary>
        /// Declining the confirmation leaves the page open and returns nothing to the caller.
        /// </summary>
        private async Task DeleteAttachmentAsync()
        {
            if (!(await Dialog.ConfirmAsync(
                AppResource.DeleteAttachmentMessage,
                AppResource.DeleteAttachment)))
            {
                return;
            }

            await Navigation.Close(this, result: true);
        }

        /// <summary>
        /// Does nothing when there is no URL, so a local upload path on its own cannot be shared.
        /// The share call is passed to RunInForeground rather than invoked directly.
        /// </summary>
        public void ShareAttachment()
        {
            if (string.IsNullOrEmpty(ImageUrlAttachment))
            {
                return;
            }

            void AsyncLoadAction() => _share.ShareImage(ImageUrlAttachment, "", ImageTitle);
            RunInForeground(AsyncLoadAction);
        }
        /// <summary>
        /// Closing this way reports false, so the caller can tell it apart from a confirmed
        /// deletion.
        /// </summary>
        private async Task ClosePageAsync()
        {
            await Navigation.Close(this, result: false);
        }
    }
}
