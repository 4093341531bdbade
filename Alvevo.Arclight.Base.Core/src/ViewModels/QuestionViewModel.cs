/*
 * Shows a QuestionTask's questions in Sequence order, lets the user attach files to one question
 * at a time through a popup, and closes with true once validation passes. AddAttachmentCommand
 * selects a question, copies that question's media list and its camera, image and PDF permission
 * flags into view model state, and opens the popup. The take, pick and view commands then pass
 * that shared SelectedMediaAttachment list to the attachment service. SaveAsync flags every
 * question that fails LvTaskQuestionValidator, then either shows a toast and stays open or closes
 * the screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Validators;
using MvvmCross.ViewModels;
using Stormlion.PhotoBrowser;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class QuestionViewModel : BaseViewModel<QuestionTask, bool>
    {
        public readonly IAttachmentService _attachment;
        public readonly ISessionService _sessionService;
        public readonly IUserDialogs _userDialogs;

        private readonly PhotoBrowser _photoBrowser = new PhotoBrowser { EnableGrid = false };
        private bool _isCameraAllow;
        private bool _isDeviceImageFileAllow;
        private bool _isDevicePdfFileAllow;
        private LvTaskQuestion _selectedAttachmentQuestion;
        /// <summary>
        /// Holds the same list object as the selected question's MediaAttachmentModel, so any
        /// changes the attachment service makes to it are made to the question's own list.
        /// </summary>
        private IList<MediaAttachmentItemViewModel> _selectedMediaAttachment;

        private ObservableCollection<LvTaskQuestion> _taskQuestions = new ObservableCollection<LvTaskQuestion>();

        public QuestionViewModel(
            IAttachmentService attachmentService, 
            ISessionService sessionService, 
            IUserDialogs userDialogs)
        {
            _attachment = attachmentService;
            _sessionService = sessionService;
            _userDialogs = userDialogs;
        }

        public override string Title => AppResource.Question;

        public bool IsCameraAllow
        {
            get => _isCameraAllow;
            set
            {
                if (_isCameraAllow == value) return;
                _isCameraAllow = value;
                RaisePropertyChanged(() => IsCameraAllow);
            }
        }

        public bool IsDeviceImageFileAllow
        {
            get => _isDeviceImageFileAllow;
            set
            {
                if (_isDeviceImageFileAllow == value) return;
                _isDeviceImageFileAllow = value;
                // IsDeviceFileAllow is derived from both file flags, so a change is raised for it
                // whenever either of them changes.
                RaisePropertyChanged(() => IsDeviceFileAllow);
                RaisePropertyChanged(() => IsDeviceImageFileAllow);
            }
        }

        public bool IsDevicePdfFileAllow
        {
            get => _isDevicePdfFileAllow;
            set
            {
                if (_isDevicePdfFileAllow == value) return;
                _isDevicePdfFileAllow = value;
                RaisePropertyChanged(() => IsDeviceFileAllow);
                RaisePropertyChanged(() => IsDevicePdfFileAllow);
            }
        }


        public bool IsDeviceFileAllow => IsDeviceImageFileAllow || IsDevicePdfFileAllow;

        public LvTaskQuestion SelectedAttachmentQuestion
        {
            get => _selectedAttachmentQuestion;
            set
            {
                if (Equals(_selectedAttachmentQuestion, value)) return;
                _selectedAttachmentQuestion = value;
                RaisePropertyChanged(() => SelectedAttachmentQuestion);
            }
        }

        public IList<MediaAttachmentItemViewModel> SelectedMediaAttachment
        {
            get => _selectedMediaAttachment;
            set
            {
                if (Equals(_selectedMediaAttachment, value)) return;
                _selectedMediaAttachment = value;
                RaisePropertyChanged(() => SelectedMediaAttachment);
            }
        }

        public ObservableCollection<LvTaskQuestion> TaskQuestions
        {
            get => _taskQuestions;
            set
            {
                if (Equals(TaskQuestions, value)) return;
                _taskQuestions = value;
                RaisePropertyChanged(() => TaskQuestions);
            }
        }

        public ICommand ViewAttachmentCommand =>
            new Command<MediaAttachmentItemViewModel>(async mediaAttachment => { await ViewSelectedAttachmentAsync(mediaAttachment); });

        public ICommand AddAttachmentCommand =>
            new Command<LvTaskQuestion>(attachmentQuestion =>
            {
                AddAttachmentCommandFunction(attachmentQuestion);
            });

        public ICommand TakePhotoCommand => new Command(async () => { await TakeMediaAsync(); });

        public ICommand PickPhotoCommand => new Command(async () => { await PickMediaAsync(); });

        public ICommand PickFileCommand => new Command(async () => { await PickFileAsync(); });

        public ICommand SaveCommand => new Command(async () => { await SaveAsync(); });

        public ICommand RequiredQuestionErrorCommand =>
            new Command<LvTaskQuestion>(question => { RequiredQuestionErrorCommandFunction(question); });

        public override async Task Initialize()
        {
            InitializeTaskQuestions();
            await base.Initialize();
        }

        public void InitializeTaskQuestions()
        {
            // Sorted ascending, so sequences 3, 1, 2 are shown as 1, 2, 3. AddRange appends to
            // whatever TaskQuestions already holds rather than replacing it.
            var taskQuestionList = InitialParameter.Questions
                .OrderBy(i => i.Sequence).ToList();
            TaskQuestions.AddRange(taskQuestionList);
        }

        /// <summary>
        /// Expects the question, its MediaAttachmentModel and its Data to be non-null. The
        /// permission flags set here decide which picker PickFileAsync uses.
        /// </summary>
        public void InitializeSelectedAttachmentQuestion(LvTaskQuestion attachmentQuestion)
        {
            SelectedAttachmentQuestion = attachmentQuestion;
            SelectedMediaAttachment = SelectedAttachmentQuestion.MediaAttachmentModel.MediaAttachment;
            IsCameraAllow = SelectedAttachmentQuestion.Data.AllowImageFromCamera;
            IsDeviceImageFileAllow = SelectedAttachmentQuestion.Data.AllowImageFromDeviceFile;
            IsDevicePdfFileAllow = SelectedAttachmentQuestion.Data.AllowPdf;
        }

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
                await _attachment.TakeMediaAsync(SelectedMediaAttachment);
            });
        }

        public async Task PickFileAsync()
        {
            // When PDFs are allowed the device file picker is used; otherwise the image media
            // picker is used.
            if (IsDevicePdfFileAllow)
            {
                await PickDeviceFilesAsync();
                return;
            }

            await PickMediaAsync();
        }

        public async Task PickMediaAsync()
        {
            await _attachment.PickMediaAsync(SelectedMediaAttachment);
        }

        public async Task PickDeviceFilesAsync()
        {
            await _attachment.PickFilesAsync(SelectedMediaAttachment);
        }

        public async Task ViewSelectedAttachmentAsync(
            MediaAttachmentItemViewModel selectedMediaAttachment)
        {
            await EnsureOneButtonPressedAsync(async () =>
            {
                // Passes the whole list together with the tapped item, so the viewer can place
                // that item among the rest.
                await _attachment.ViewAttachmentFile(SelectedMediaAttachment, selectedMediaAttachment, true);
            });

        }

        public async Task SaveAsync()
        {
            var failureCount = 0;

            // Questions are matched by Sequence, so two questions sharing a Sequence are flagged
            // together. For example, with sequences 1, 2 and 3 and only 2 failing, question 2 is
            // flagged, failureCount becomes 1, the toast is shown and the screen stays open.
            var failureQuestionList = LvTaskQuestionValidator.GetFailedValidationQuestions(TaskQuestions)
                .Select(i => i.Sequence);

            foreach (var item in TaskQuestions)
            {
                var isFailedValidation = failureQuestionList.Contains(item.Sequence) ? true : false;

                if(isFailedValidation)
                {
                    failureCount++;
                }

                // Every question's flag is rewritten on each save, which clears flags left over
                // from an earlier attempt.
                item.IsRequiredDisplayVisible = isFailedValidation;
            }

            if (failureCount > 0)
            {
                _userDialogs.ShowToast(AppResource.AllRequiredQuestionsNeedToBeAnswered);

                return;
            }

            // The screen closes with the result true only on this path; a failed validation leaves
            // it open.
            await Navigation.Close(this, true);
        }

        public void RequiredQuestionErrorCommandFunction(LvTaskQuestion question)
        {
            // The toast appears only for a question flagged by the most recent SaveAsync.
            if (question.IsRequiredDisplayVisible == false) return;

            _userDialogs.ShowToast(AppResource.ThisQuestionIsRequired);
        }
    }
}
