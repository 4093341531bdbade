/*
 * Backs a screen where the user answers a journey plan task's questions and attaches photos or
 * files to the ones that take attachments, then returns the edited question list to the caller. It
 * reads its context from the initial parameter. InitializeTaskQuestion and
 * InitializeReferenceImage fill the question and reference image collections. Choosing a question
 * through AddAttachmentCommand records that question's attachment list, sequence and allowed
 * sources, and the take, pick and view commands pass that recorded state to the attachment
 * service. SaveAsync flags unanswered required questions and, once none fail, confirms and closes
 * with the list as the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Questions;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Validators;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using DynamicData;
using MvvmCross.ViewModels;
using Stormlion.PhotoBrowser;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Opens with a JourneyPlanTaskListItemViewModel as InitialParameter, which most read-only
    /// properties below read through, and closes with an IList of LvTaskQuestion as its result.
    /// </summary>
    public abstract class BaseAttachmentQuestionViewModel
        : BaseViewModel<JourneyPlanTaskListItemViewModel, IList<LvTaskQuestion>>
    {
        #region Variables

        /// <summary>
        /// Attachment service used by the take, pick and view commands; each call gets the selected
        /// attachment list and question sequence.
        /// </summary>
        public readonly IAttachmentService _attachment;
        public readonly IJourneyPlanRepository _journeyPlanRepository;
        public readonly ISessionService _sessionService;
        public readonly IUserDialogs _userDialogs;

        /// <summary>
        /// One browser instance is reused for every reference image view on non-iOS platforms, with
        /// its grid view turned off.
        /// </summary>
        private readonly PhotoBrowser _photoBrowser = new PhotoBrowser { EnableGrid = false };
        /// <summary>
        /// Starts at 1 so that it matches the initial zero-based SelectedImageIndex of 0 plus one.
        /// </summary>
        private int _selectedImageIndexDisplay = 1;
        private int _selectedImageIndex;
        private bool _isCameraAllow;
        private bool _isDeviceImageFileAllow;
        private bool _isDevicePdfFileAllow;
        /// <summary>
        /// Sequence of the question whose attachments are being edited; the attachment service
        /// receives it with each take or pick call.
        /// </summary>
        private int _selectedAttachmentQuestionSequence;
        private LvTaskQuestion _selectedAttachmentQuestion;
        private IList<MediaAttachmentItemViewModel> _selectedMediaAttachment;
        private ObservableCollection<LvTaskQuestion> _taskQuestions = new ObservableCollection<LvTaskQuestion>();
        private IList<JourneyPlanTaskImageModel> _referenceImages = new List<JourneyPlanTaskImageModel>();
        private Dictionary<int, AttachmentQuestionModel> _attachmentTypeTaskQuestions = new Dictionary<int, AttachmentQuestionModel>();

        #endregion

        #region Properties

        public BaseAttachmentQuestionViewModel(
           IAttachmentService attachmentService,
           IJourneyPlanRepository journeyPlanRepository,
           ISessionService sessionService,
           IUserDialogs userDialogs)
        {
            _attachment = attachmentService;
            _journeyPlanRepository = journeyPlanRepository;
            _sessionService = sessionService;
            _userDialogs = userDialogs;
        }

        /// <summary>
        /// The page title is the task rule name carried by the initial parameter.
        /// </summary>
        public override string Title => InitialParameter.TaskRuleName;

        public bool IsCameraAllow
        {
            get => _isCameraAllow;
            set
            {
                if (_isCameraAllow == value) { return; }
                _isCameraAllow = value;
                RaisePropertyChanged(() => IsCameraAllow);
            }
        }

        /// <summary>
        /// The setter also raises IsDeviceFileAllow, because that property is derived from this
        /// flag and has no setter of its own to notify.
        /// </summary>
        public bool IsDeviceImageFileAllow
        {
            get => _isDeviceImageFileAllow;
            set
            {
                if (_isDeviceImageFileAllow == value) { return; }
                _isDeviceImageFileAllow = value;
                RaisePropertyChanged(() => IsDeviceFileAllow);
                RaisePropertyChanged(() => IsDeviceImageFileAllow);
            }
        }

        public bool IsDevicePdfFileAllow
        {
            get => _isDevicePdfFileAllow;
            set
            {
                if (_isDevicePdfFileAllow == value) { return; }
                _isDevicePdfFileAllow = value;
                RaisePropertyChanged(() => IsDeviceFileAllow);
                RaisePropertyChanged(() => IsDevicePdfFileAllow);
            }
        }

        /// <summary>
        /// True when either device source is allowed, for example image files off and PDF on gives
        /// true; both setters raise its change notice.
        /// </summary>
        public bool IsDeviceFileAllow => IsDeviceImageFileAllow || IsDevicePdfFileAllow;

        public int SelectedImageIndexDisplay
        {
            get
            {
                return _selectedImageIndexDisplay;
            }
            set
            {
                if (_selectedImageIndexDisplay == value) { return; }
                _selectedImageIndexDisplay = value;
                RaisePropertyChanged(() => SelectedImageIndexDisplay);
            }
        }

        /// <summary>
        /// Counted from the list on each read, so it only updates in the UI when the
        /// ReferenceImages setter or InitializeReferenceImage raises its change.
        /// </summary>
        public int ReferenceImageCount => ReferenceImages.Count();

        /// <summary>
        /// The setter keeps the one-based display value in step, so index 2 shows as 3.
        /// </summary>
        public int SelectedImageIndex
        {
            get
            {
                return _selectedImageIndex;
            }
            set
            {
                if (_selectedImageIndex == value) { return; }
                // Returns early on an equal value, so the display value is only pushed when the
                // index really changes.
                _selectedImageIndex = value; RaisePropertyChanged(() => SelectedImageIndex);
                this.SelectedImageIndexDisplay = _selectedImageIndex + 1;
            }
        }

        public bool IsPartOfJourneyPlan => InitialParameter.IsPartOfJourneyPlan;

        public bool IsAdhoc => InitialParameter.IsAdhoc;

        public int VisiteeId => InitialParameter.VisiteeId;

        public int VisitorId => InitialParameter.VisitorId;

        public int SelectedAttachmentQuestionSequence
        {
            get
            {
                return _selectedAttachmentQuestionSequence;
            }
            set
            {
                if (_selectedAttachmentQuestionSequence == value) { return; }
                _selectedAttachmentQuestionSequence = value;
                RaisePropertyChanged(() => SelectedAttachmentQuestionSequence);
            }
        }

        public WpUser SelectedCustomer => InitialParameter.SelectedCustomer;

        public LvTaskRule JourneyPlanTaskRule => InitialParameter.JourneyPlanTaskRule;

        public LvTaskFromJourneyPlan TaskFromJourneyPlan => InitialParameter.TaskFromJourneyPlan;

        public LvCustomer TaskRuleCustomer => InitialParameter.TaskRuleCustomer;

        public LvTaskQuestion SelectedAttachmentQuestion
        {
            get
            {
                return _selectedAttachmentQuestion;
            }
            set
            {
                if (Equals(_selectedAttachmentQuestion, value)) { return; }
                _selectedAttachmentQuestion = value;
                RaisePropertyChanged(() => SelectedAttachmentQuestion);
            }
        }

        /// <summary>
        /// Holds the attachment list of the question currently selected, not a separate copy; the
        /// take and pick commands work on this list.
        /// </summary>
        public IList<MediaAttachmentItemViewModel> SelectedMediaAttachment
        {
            get
            {
                return _selectedMediaAttachment;
            }
            set
            {
                if (Equals(SelectedMediaAttachment, value)) { return; }
                _selectedMediaAttachment = value;
                RaisePropertyChanged(() => SelectedMediaAttachment);
            }
        }

        public ObservableCollection<LvTaskQuestion> TaskQuestions
        {
            get
            {
                return _taskQuestions;
            }
            set
            {
                if (Equals(TaskQuestions, value)) { return; }
                _taskQuestions = value;
                RaisePropertyChanged(() => TaskQuestions);
            }
        }

        /// <summary>
        /// Replacing the list also raises ReferenceImageCount, since the count is read from
        /// whichever list is current.
        /// </summary>
        public IList<JourneyPlanTaskImageModel> ReferenceImages
        {
            get
            {
                return _referenceImages;
            }
            set
            {
                if (Equals(ReferenceImages, value)) { return; }
                _referenceImages = value;
                RaisePropertyChanged(() => ReferenceImageCount);
                RaisePropertyChanged(() => ReferenceImages);
            }
        }

        public Dictionary<int, AttachmentQuestionModel> AttachmentTypeTaskQuestions
        {
            get
            {
                return _attachmentTypeTaskQuestions;
            }
            set
            {
                if (Equals(AttachmentTypeTaskQuestions, value)) { return; }

                _attachmentTypeTaskQuestions = value;
                RaisePropertyChanged(() => AttachmentTypeTaskQuestions);
            }
        }

        /// <summary>
        /// Each read of a command property builds a new Command instance wrapping the matching
        /// method below.
        /// </summary>
        public ICommand ViewReferenceImageCommand =>
            new Command<JourneyPlanTaskImageModel>(
                (referenceImage) => ViewReferenceImageCommandFunction(referenceImage));

        public ICommand ViewAttachmentCommand =>
                    new Command<MediaAttachmentItemViewModel>(
                        async mediaAttachment => await ViewSelectedAttachmentAsync(mediaAttachment));

        public ICommand AddAttachmentCommand =>
                    new Command<LvTaskQuestion>(
                        attachmentQuestion => AddAttachmentCommandFunction(attachmentQuestion));

        /// <summary>
        /// The take and pick commands use SelectedMediaAttachment and
        /// SelectedAttachmentQuestionSequence, so a question must have been chosen through
        /// AddAttachmentCommand first.
        /// </summary>
        public ICommand TakePhotoCommand => new Command(async () => await TakeMediaAsync());

        public ICommand PickPhotoCommand => new Command(async () => await PickMediaAsync());

        public ICommand PickFileCommand => new Command(async () => await PickFileAsync());

        public ICommand SaveCommand => new Command(async () => await SaveAsync());

        public ICommand RequiredQuestionErrorCommand => new Command<LvTaskQuestion>(
            (question) => RequiredQuestionErrorCommandFunction(question));

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing to the list when TaskRuleCustomer is null; otherwise it appends one model
        /// per customer reference image to whatever ReferenceImages already holds, so a second call
        /// duplicates entries.
        /// </summary>
        public void InitializeReferenceImage()
        {
            if (TaskRuleCustomer is LvCustomer taskRuleCustomer)
            {
                foreach (var referenceImage in taskRuleCustomer.Data.ReferenceImage)
                {
                    // Each reference image becomes three Photo entries, one per size, all titled
                    // "Reference Image"; the viewers below only use the large one.
                    var RImageModel = new JourneyPlanTaskImageModel
                    {
                        Id = referenceImage.Id,
                        SmallImageUrl = new Photo
                        {
                            Title = "Reference Image",
                            URL = referenceImage.ImageUrlSmall
                        },
                        MediumImageUrl = new Photo
                        {
                            Title = "Reference Image",
                            URL = referenceImage.ImageUrlMedium
                        },
                        LargeImageUrl = new Photo
                        {
                            Title = "Reference Image",
                            URL = referenceImage.ImageUrlLarge
                        }
                    };

                    // Adding to the list in place does not go through the ReferenceImages setter,
                    // which is why the count change is raised by hand after the loop.
                    ReferenceImages.Add(RImageModel);
                }
            }
            RaisePropertyChanged(() => ReferenceImageCount);
        }

        public void InitializeTaskQuestion()
        {
            // Questions are sorted by Sequence ascending before being appended, so a list of
            // sequences 3, 1, 2 is shown as 1, 2, 3.
            var question = TaskFromJourneyPlan.Question.OrderBy(i => i.Sequence)
                                                                            .ToObservableCollection();
            // Appends rather than replaces, so questions already in the collection stay ahead of
            // these and a repeated call adds them again.
            TaskQuestions.AddRange(question);
        }

        /// <summary>
        /// Makes the given question the target of the attachment commands and sets the allowed
        /// sources from its data.
        /// </summary>
        public void InitializeSelectedAttachmentQuestion(LvTaskQuestion attachmentQuestion)
        {
            SelectedAttachmentQuestion = attachmentQuestion;
            SelectedAttachmentQuestionSequence = attachmentQuestion.Sequence;
            // Both names now point at the same list object, so media that the attachment service
            // adds to SelectedMediaAttachment end up in the question's own model.
            SelectedMediaAttachment = SelectedAttachmentQuestion.MediaAttachmentModel.MediaAttachment;
            // These three flags drive which source buttons are offered; setting the two device
            // flags also refreshes IsDeviceFileAllow.
            IsCameraAllow = SelectedAttachmentQuestion.Data.AllowImageFromCamera;
            IsDeviceImageFileAllow = SelectedAttachmentQuestion.Data.AllowImageFromDeviceFile;
            IsDevicePdfFileAllow = SelectedAttachmentQuestion.Data.AllowPdf;
        }

        /// <summary>
        /// Returns true at once so the default back handling does not run; the page only closes
        /// later if the user confirms leaving without saving.
        /// </summary>
        public override bool OnBack()
        {
            RunInForeground(async () =>
             {
                 if (await Dialog.ConfirmAsync(
                                                AppResource.ChangesNotSavedWarningMessage,
                                                AppResource.LeavePageWarningMessage))
                 {
                     await Navigation.Close(this);
                 }
             }, false);

            return true;
        }

        /// <summary>
        /// On iOS it opens a separate image page for the tapped image; on other platforms it opens
        /// the photo browser over all reference images, starting at SelectedImageIndex rather than
        /// at the tapped image's position.
        /// </summary>
        public void ViewReferenceImageCommandFunction(JourneyPlanTaskImageModel referenceImage)
        {
            try
            {
                EnsureOneButtonPressed(() =>
                {
                    // The index is read once, before the platform branch, inside the single-press
                    // guard.
                    var index = SelectedImageIndex;

                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        NavigateToImageViewIOSAsync(referenceImage);
                    }
                    else
                    {
                        // Only the large size of each reference image is handed to the browser, in
                        // the order of ReferenceImages.
                        var photos = ReferenceImages.Select(i => i.LargeImageUrl).ToList();

                        _photoBrowser.Photos = photos;
                        _photoBrowser.StartIndex = index;
                        _photoBrowser.Show();
                    }
                });
            }
            catch (Exception ex)
            {
                // Errors from building or showing the browser are passed to HandleException
                // instead of escaping the command.
                HandleException(ex, false);
            }
        }

        /// <summary>
        /// Wrapped in EnsureSingleNavigationAsync so repeated taps do not push the image page more
        /// than once; sharing is turned off for reference images.
        /// </summary>
        public async void NavigateToImageViewIOSAsync(JourneyPlanTaskImageModel referenceImage)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter>(
                                                     new ViewImageAttachmentParameter
                                                     {
                                                         ImageUrlAttachment = referenceImage.LargeImageUrl.URL,
                                                         ImageTitle = referenceImage.LargeImageUrl.Title,
                                                         EnableImageSharing = false,
                                                     });
            });
        }

        /// <summary>
        /// The selection is set before the popup is shown, so the popup's bindings already see this
        /// question's attachment list and allowed sources.
        /// </summary>
        public void AddAttachmentCommandFunction(LvTaskQuestion attachmentQuestion)
        {
            EnsureOneButtonPressed(() =>
            {
                InitializeSelectedAttachmentQuestion(attachmentQuestion);
                IsPopupVisible = true;
            });
        }

        public async Task TakeMediaAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await _attachment.TakeMediaForJourneyPlanAsync(
                                                SelectedMediaAttachment,
                                                SelectedAttachmentQuestionSequence);
            });
        }

        /// <summary>
        /// When PDFs are allowed the general file picker is used; otherwise it falls back to the
        /// media picker, so with AllowPdf false and device images allowed a tap on pick file opens
        /// the media picker.
        /// </summary>
        public async Task PickFileAsync()
        {
            if (IsDevicePdfFileAllow)
            {
                await PickDeviceFilesAsync();
                return;
            }

            await PickMediaAsync();
        }

        public async Task PickMediaAsync()
        {
            await _attachment.PickMediaForJourneyPlanAsync(
                                                SelectedMediaAttachment,
                                                SelectedAttachmentQuestionSequence);
        }

        public async Task PickDeviceFilesAsync()
        {
            await _attachment.PickFilesForJourneyPlanAsync(
                                                    SelectedMediaAttachment,
                                                    SelectedAttachmentQuestionSequence);
        }

        /// <summary>
        /// Finds the question that owns the tapped attachment by its stored question sequence,
        /// switches the selection to that question's list, and hands the list plus the tapped item
        /// to the attachment viewer.
        /// </summary>
        public async Task ViewSelectedAttachmentAsync(MediaAttachmentItemViewModel selectedMediaAttachment)
        {
            var attachmentQuestion = TaskQuestions.FirstOrDefault(i =>
            i.Sequence == selectedMediaAttachment.JourneyPlanAttachmentTaskQuestionSequence);

            // An attachment whose sequence matches no question is ignored and nothing is shown.
            if (attachmentQuestion == default(LvTaskQuestion))
                return;

            SelectedMediaAttachment = attachmentQuestion.MediaAttachmentModel.MediaAttachment;

            await EnsureOneButtonPressedAsync(async () =>
            {
                await _attachment.ViewAttachmentFile(
                    SelectedMediaAttachment,
                    selectedMediaAttachment,
                    true);
            });
        }

        /// <summary>
        /// Validates before asking for confirmation, so the save dialog only appears when every
        /// required question passes.
        /// </summary>
        public async Task SaveAsync()
        {
            int failedToComplywithAttachmentRequiredCount = 0;

            // Failures are matched by Sequence, so all questions sharing a failing sequence are
            // flagged together.
            var failedQuestionValidationResult = LvTaskQuestionValidator.GetFailedValidationQuestions(TaskQuestions)
                                                                    .Select(i => i.Sequence);


            foreach (var taskQuestion in TaskQuestions)
            {
                bool isRequiredQuestionNotAnswered = failedQuestionValidationResult.Contains(taskQuestion.Sequence);

                if (isRequiredQuestionNotAnswered)
                    failedToComplywithAttachmentRequiredCount++;

                // Set on every question, which also clears the flag on questions that failed in an
                // earlier attempt but pass now.
                taskQuestion.IsRequiredDisplayVisible = isRequiredQuestionNotAnswered;
            }

            // Any failure stops here with a toast, for example two failing questions out of five,
            // leaving the page open and the flags shown.
            if (failedToComplywithAttachmentRequiredCount > 0)
            {
                _userDialogs.ShowToast(AppResource.AllRequiredQuestionsNeedToBeAnswered);

                return;
            }

            var confirm = await Dialog.ConfirmAsync(
                            AppResource.AreYouSureYouWantToSaveYourChanges,
                            AppResource.Confirm);

            if (!confirm) return;

            // The result is a new List holding the same question objects, including the attachment
            // lists edited on this page.
            await Navigation.Close(this, TaskQuestions.ToList());
        }

        /// <summary>
        /// Shows the toast only for a question flagged by the last SaveAsync run; unflagged
        /// questions get no message.
        /// </summary>
        public void RequiredQuestionErrorCommandFunction(LvTaskQuestion question)
        {
            if (!question.IsRequiredDisplayVisible)
                return;

            _userDialogs.ShowToast(AppResource.ThisQuestionIsRequired);
        }

        #endregion
    }
}
