/*
 * Builds one history row for a WpTask. Date, local date, status, description and its visibility
 * are computed from the task on each read, so the Task setter raises notifications for all of
 * them. The constructor stores the navigation service and company name, sets the task, then wraps
 * each task image in an attachment row. Tapping an attachment opens the image viewer through
 * MvvmCross navigation with deletion turned off.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Humanizer;
using MvvmCross.Navigation;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels
{
    public class HistoryTaskItemViewModel : HistoryItemViewModel
    {
        private IMvxNavigationService _navigation;
        private WpTask _task;
        private int _id;
        private string _companyName;
        private ObservableCollection<HistoryTaskAttachmentItemViewModel> _taskImages;

        #region Constructors

        public HistoryTaskItemViewModel(WpTask task, string companyName, IMvxNavigationService navigation)
        {
            Navigation = navigation;
            CompanyName = companyName;
            // task must not be null: the next line and the computed properties dereference it
            // directly.
            Task = task;

            // When TaskData or its Images is null an empty collection is used, so TaskImages is
            // never null after construction.
            var images = task.TaskData?.Images?.Select(x => new HistoryTaskAttachmentItemViewModel(x)).ToObservableCollection() ??
                         new ObservableCollection<HistoryTaskAttachmentItemViewModel>();

            TaskImages = images;
        }

        #endregion Constructors

        #region Protected Properties

        protected IMvxNavigationService Navigation
        {
            get => _navigation;
            private set
            {
                if (Equals(_navigation, value))
                {
                    return;
                }
                _navigation = value;
                RaisePropertyChanged(() => Navigation);
            }
        }

        #endregion Protected Properties

        #region Public Properties

        public WpTask Task
        {
            get => _task;
            set
            {
                if (Equals(_task, value))
                {
                    return;
                }
                _task = value;
                // These values are all computed from Task, so they are raised here; without this,
                // bound views would keep showing the old task's data.
                RaisePropertyChanged(() => Date);
                RaisePropertyChanged(() => LocalDate);
                RaisePropertyChanged(() => Status);
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => ShouldShowDescription);
                RaisePropertyChanged(() => Task);
            }
        }

        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        /// <summary>
        /// A task without a timestamp gets DateTime.MinValue, which sorts before any real date.
        /// </summary>
        public DateTime Date => Task.Timestamp ?? DateTime.MinValue;

        /// <summary>
        /// ToLocalTime treats an Unspecified kind as UTC, so the shown value depends on how
        /// Timestamp was parsed.
        /// </summary>
        public DateTime LocalDate => Date.ToLocalTime();

        public string CompanyName
        {
            get => _companyName;
            set
            {
                if (string.Equals(_companyName, value))
                {
                    return;
                }
                _companyName = value;
                RaisePropertyChanged(() => ShouldShowCompanyName);
                RaisePropertyChanged(() => CompanyName);
            }
        }

        /// <summary>
        /// Humanizer turns the type slug into words in title case, for example "check_in" becomes
        /// "Check In".
        /// </summary>
        public string Status => Task.TaskType.Humanize(LetterCasing.Title);

        public bool ShouldShowCompanyName => !string.IsNullOrWhiteSpace(CompanyName);

        public bool ShouldShowDescription => !string.IsNullOrWhiteSpace(Description);

        /// <summary>
        /// ?? binds tighter than ?:, so check-in tasks show their remark and every other type shows
        /// TaskData.Notes, or an empty string when notes or task data are missing.
        /// </summary>
        public string Description => Task.TaskType == "check_in" ? Task.Remark : Task.TaskData?.Notes ?? string.Empty;

        public ObservableCollection<HistoryTaskAttachmentItemViewModel> TaskImages
        {
            get => _taskImages;
            set
            {
                // Assigning the same collection raises nothing; a new instance raises both
                // HasTaskImages and TaskImages.
                if (Equals(TaskImages, value))
                {
                    return;
                }
                _taskImages = value;
                RaisePropertyChanged(() => HasTaskImages);
                RaisePropertyChanged(() => TaskImages);
            }
        }

        public bool HasTaskImages => !TaskImages.IsNullOrEmpty();

        #endregion Public Properties

        public override DateTime GetDateForSorting() => Task.Timestamp ?? DateTime.MinValue;

        /// <summary>
        /// The history id is the order id carried in the task data, 0 when there is none, not the
        /// Id property.
        /// </summary>
        public override int GetId() => Task.TaskData?.OrderId ?? 0;

        #region Commands

        public ICommand ViewAttachmentCommand
        {
            get
            {
                // A new command is built on each read; the attachment to open arrives as the
                // command parameter.
                return new Command<HistoryTaskAttachmentItemViewModel>(
                    async (HistoryTaskAttachmentItemViewModel item) => { await ViewAttachmentAsync(item); });
            }
        }

        #endregion Commands

        #region Methods

        private async Task ViewAttachmentAsync(HistoryTaskAttachmentItemViewModel media)
        {
            // EnableDeletion false opens the viewer read-only, since history attachments are only
            // viewed here.
            var viewImageAttachmentParameter = new ViewImageAttachmentParameter()
            {
                ImageUrlAttachment = media.ImageUrl,
                EnableDeletion = false
            };

            // Waits for the viewer to close; its bool result is not used.
            await Navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter, bool>(
                viewImageAttachmentParameter);
        }

        #endregion Methods
    }
}
