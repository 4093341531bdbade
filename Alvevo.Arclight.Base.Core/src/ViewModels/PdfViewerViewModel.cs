/*
 * Shows one or two PDF documents from a PdfViewerParameter and copies each one to a file in the
 * app cache directory, so the user can share or delete it. Initialize writes the standard stream
 * and the optional alternative stream to disk, then stores their paths and streams in bindable
 * properties; ShareUriAsync later reads those paths. IsCreditInfoVisible is the shared switch: it
 * decides whether sharing uses the alternative file or the standard one. ShowCreditInfoToggle is
 * true only when an alternative file exists. Deleting closes the view with true once the user
 * confirms.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    using Alvevo.Arclight.Base.Core.Services;
    using Alvevo.Arclight.Base.Core.Resources;
    using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using MvvmCross.ViewModels;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class PdfViewerViewModel : BaseViewModel<PdfViewerParameter, bool>
    {
        /// <summary>
        /// Shares local files with the platform; only ShareUriAsync uses it.
        /// </summary>
        private readonly ISharingService _sharingService;

        private string _titlePage;

        private Stream _pdfDocumentStandardStream;
        private Stream _pdfDocumentAlternativeStream;
        private IList<Stream> _pdfDocumentStreamList = new List<Stream>(); 

        private string _standardFilePath;
        private string _alternativeFilePath;

        /// <summary>
        /// When true, the alternative document is the one ShareUriAsync shares; ToggleCreditInfo
        /// flips it.
        /// </summary>
        private bool _isCreditInfoVisible;

        private bool _canDelete;

        /// <summary>
        /// Initializes the PdfViewerViewModel
        /// </summary>
        public PdfViewerViewModel(ISharingService sharingService)
        {
            _sharingService = sharingService;
        }

        #region Properties
        /// <summary>
        /// Title to display in toolbar
        /// </summary>
        public override string Title => TitlePage;
        /// <summary>
        /// Title of the action
        /// </summary>
        public string TitlePage
        {
            get => _titlePage;
            set
            {
                // The ordinal comparison skips notifications when the title is unchanged. Title is
                // raised as well because it simply returns TitlePage.
                if (string.Equals(_titlePage, value, StringComparison.Ordinal))
                    return;
                
                _titlePage = value;
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => TitlePage);
            }
        }

        /// <summary>
        /// Check if we need to display toggle credit information
        /// </summary>
        public bool ShowCreditInfoToggle =>
            !string.IsNullOrEmpty(AlternativeFilePath);

        /// <summary>
        /// Standard document stream
        /// </summary>
        public Stream PdfDocumentStandardStream
        {
            get => _pdfDocumentStandardStream;
            set
            {
                // Stream does not override Equals, so this is a reference check: assigning the
                // same stream object raises nothing.
                if (Equals(_pdfDocumentStandardStream, value))
                    return;
                _pdfDocumentStandardStream = value;
                RaisePropertyChanged(() => PdfDocumentStandardStream);
            }
        }

        /// <summary>
        /// Alternative document stream
        /// </summary>
        public Stream PdfDocumentAlternativeStream
        {
            get => _pdfDocumentAlternativeStream;
            set
            {
                if (Equals(_pdfDocumentAlternativeStream, value))
                    return;
                _pdfDocumentAlternativeStream = value;
                RaisePropertyChanged(() => PdfDocumentAlternativeStream);
            }
        }

        /// <summary>
        /// Current Pdf Document Stream list
        /// </summary>
        public IList<Stream> PdfDocumentStreamList
        {
            get => _pdfDocumentStreamList;
            set
            {
                // The list starts empty rather than null, so bindings can enumerate it before
                // anything is assigned.
                if (Equals(PdfDocumentStreamList, value))
                    return;
                _pdfDocumentStreamList = value;
                RaisePropertyChanged(() => PdfDocumentStreamList);
            }
        }

        /// <summary>
        /// Local file path of the standard document
        /// </summary>
        public string StandardFilePath
        {
            get => _standardFilePath;
            set
            {
                if (string.Equals(_standardFilePath, value, StringComparison.Ordinal))
                    return;

                _standardFilePath = value;
                RaisePropertyChanged(() => StandardFilePath);
            }
        }

        /// <summary>
        /// Local file path of the alternative document
        /// </summary>
        public string AlternativeFilePath
        {
            get => _alternativeFilePath;
            set
            {
                if (string.Equals(_alternativeFilePath, value, StringComparison.Ordinal))
                    return;

                _alternativeFilePath = value;
                // ShowCreditInfoToggle is derived from this path, so it must be raised again when
                // the path changes; for example, going from null to a cache path makes it true.
                RaisePropertyChanged(() => ShowCreditInfoToggle);
                RaisePropertyChanged(() => AlternativeFilePath);
            }
        }

        public bool IsCreditInfoVisible
        {
            get => _isCreditInfoVisible;
            set
            {
                if (_isCreditInfoVisible == value)
                    return;
                _isCreditInfoVisible = value;

                // Raising the command property makes bindings fetch it again, and because the
                // getter builds a new Command on each call, they receive a fresh instance.
                RaisePropertyChanged(() => ToggleCreditInfoCommand);
                RaisePropertyChanged(() => IsCreditInfoVisible);
            }
        }

        public bool CanDelete
        {
            get => _canDelete;
            set
            {
                if (_canDelete == value)
                    return;
                _canDelete = value;

                RaisePropertyChanged(() => CanDelete);
            }
        }
        #endregion

        #region ICommands
        /// <summary>
        /// Command that opens the document in the platform for sharing
        /// </summary>
        public ICommand ShareUriCommand =>
            new Command(async () => await ShareUriAsync());

        /// <summary>
        /// Command that open toggle credit information
        /// </summary>
        public ICommand ToggleCreditInfoCommand =>
            new Command(ToggleCreditInfo);

        /// <summary>
        /// Command to delete attachment
        /// </summary>
        public ICommand DeleteAttachmentCommand =>
            new Command(DeleteAttachmentAsync);
        #endregion

        /// <summary>
        /// Copies the incoming streams to disk and fills the properties inside the callback given
        /// to RunInBackground, then returns an already completed task without awaiting that work.
        /// Views should therefore rely on property change notifications rather than on Initialize
        /// finishing.
        /// </summary>
        public override Task Initialize()
        {
            RunInBackground(() =>
            {
                TitlePage = InitialParameter.Title;
                CanDelete = InitialParameter.CanDelete;

                // Each document is optional: a null stream leaves its path empty, and an empty
                // AlternativeFilePath hides the credit toggle.
                if (InitialParameter.PdfStandardStream != null)
                {
                    // The file is written before its path is published, so a non-empty
                    // StandardFilePath set here points at a file that has already been written.
                    var standardFilePath = GetFileFromStream(InitialParameter.PdfStandardStream, ".pdf");
                    StandardFilePath = standardFilePath;
                    PdfDocumentStandardStream = InitialParameter.PdfStandardStream;
                }

                if (InitialParameter.PdfAlternativeStream != null)
                {
                    // A distinct suffix keeps the alternative from overwriting the standard file.
                    var alternativeFilePath = GetFileFromStream(InitialParameter.PdfAlternativeStream, "_alternative.pdf");
                    AlternativeFilePath = alternativeFilePath;
                    PdfDocumentAlternativeStream = InitialParameter.PdfAlternativeStream;
                }
            }, false, false);

            return Task.CompletedTask;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Hides the loading indicator once the view is on screen.
            Dialog.HideLoading();
        }

        /// <summary>
        /// Writes the stream to a file in the cache directory and returns its path
        /// </summary>
        private string GetFileFromStream(Stream stream, string extension)
        {
            // For example, Filename "invoice" with extension "_alternative.pdf" gives
            // invoice_alternative.pdf. When Filename is null, each call gets its own GUID, so the
            // two documents get unrelated names.
            var filename = $"{InitialParameter.Filename ?? Guid.NewGuid().ToString()}{extension}";
            var filePath = Path.Combine(FileSystem.CacheDirectory, filename);
            // FileMode.Create replaces any file with the same name, so opening the same document
            // again rewrites the cached copy.
            using (var fileStream =
                new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                // Rewinds so the whole document is copied even if the stream was read before. This
                // needs a seekable stream, because setting Position on a stream that cannot seek
                // throws NotSupportedException.
                stream.Position = 0;
                stream.CopyTo(fileStream);
            }

            return filePath;
        }

        /// <summary>
        /// Shares the selected file
        /// </summary>
        public async Task ShareUriAsync()
        {
            // While credit info is hidden the standard file is shared, otherwise the alternative
            // one. If the chosen path is empty, an error alert is shown instead, for example when
            // the toggle is on but there is no alternative document.
            if (!IsCreditInfoVisible)
            {
                if (!string.IsNullOrEmpty(StandardFilePath))
                {
                    await _sharingService.ShareFileAsync(StandardFilePath, "pdfFile");
                }
                else
                {
                    Dialog.AlertAsync(AppResource.ErrorSharingMessage);
                }
            }
            else if(!string.IsNullOrEmpty(AlternativeFilePath))
            {
                await _sharingService.ShareFileAsync(AlternativeFilePath, "pdfFile");
            }
            else
            {
                Dialog.AlertAsync(AppResource.ErrorSharingMessage);
            }

            // Every branch reaches this line, so the menu closes whether the file was shared or
            // the error alert was shown.
            IsMenuVisible = false;
        }

        /// <summary>
        /// Toggle credit information
        /// </summary>
        private void ToggleCreditInfo()
        {
            // Flipping this changes which file ShareUriAsync picks.
            IsCreditInfoVisible = !IsCreditInfoVisible;
        }

        /// <summary>
        /// Asks to confirm deleting the attachment and closes with the result
        /// </summary>
        private async void DeleteAttachmentAsync()
        {           
            // Nothing happens if the user declines; on confirm, the view closes and returns true
            // to the caller.
            if (await Dialog.ConfirmAsync(AppResource.DeleteAttachmentMessage, AppResource.DeleteAttachment))
            {
                await Navigation.Close(this, true);
            }
        }

    }
}
