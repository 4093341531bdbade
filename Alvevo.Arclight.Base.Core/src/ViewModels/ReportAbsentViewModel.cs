/*
 * Lists the current user's absence-report tasks for the session supplier and lets the user file a
 * new one. Initialize and ReloadAsync fetch the list from the cloud through the task repository
 * and then rebuild Items from it. ReportAbsentCommand runs a chain of dialogs: confirm, pick a
 * date, pick a remark. It then rejects a date already present in Items and posts either an LvTask
 * or a WpTask, depending on the cloud setting SettingsJourneyPlan.Version2. It records analytics
 * and closes the page on success. Items is the state shared between loading and reporting, so the
 * duplicate check only sees what the last rebuild loaded.
 */
#nullable enable
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Humanizer;
    using MvvmCross.ViewModels;
    using Xamarin.Forms;

    using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results;
    using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
    using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
    using Alvevo.Arclight.Base.Core.Models.Tasks.Exceptions;
    using Alvevo.Arclight.Base.Core.Repositories;
    using Alvevo.Arclight.Base.Core.Services;

    using Alvevo.Arclight.Base.Core.Resources;

    /// <summary>
    /// View model for reporting representative absences.
    /// </summary>
    /// <seealso cref="Alvevo.Arclight.Base.Core.ViewModels.BaseViewModel" />
    public class ReportAbsentViewModel : BaseViewModel
    {
        #region Fields

        private readonly IDeviceService _device;

        private readonly ISettingsService _settings;

        private readonly ITaskRepository _taskRepository;

        private readonly IAnalyticsService _analytics;

        private System.DateTime selectedDate;

        private bool isBusy;

        private bool reportAbsentSuccessful;

        /// <summary>
        /// Filled by ObtainDeviceId just before a task is built, then copied into the DeviceId of
        /// the task being posted.
        /// </summary>
        private string? deviceId;

        /// <summary>
        /// Starts as an empty ObservableCollection, so bindings and the duplicate check see an
        /// empty list before the first load. InitializeAbsenceList later replaces it with a plain
        /// List, so views learn of changes through the Items property notification rather than
        /// collection events.
        /// </summary>
        private System.Collections.Generic.IList<WpTask> items = new ObservableCollection<WpTask>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportAbsentViewModel"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="settingsService">The settings service that gets Cloud Settings.</param>
        /// <param name="taskRepository">The task repository.</param>
        /// <param name="analytics">The analytics.</param>
        public ReportAbsentViewModel(
            IDeviceService device,
            ISettingsService settingsService,
            ITaskRepository taskRepository,
            IAnalyticsService analytics)
        {
            // The constructor only stores the services; no loading happens until Initialize.
            this._device = device;
            this._settings = settingsService;
            this._taskRepository = taskRepository;
            this._analytics = analytics;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public override string Title => AppResource.ReportAbsence;

        /// <summary>
        /// Gets or sets the selected date.
        /// </summary>
        /// <value>
        /// The selected date.
        /// </value>
        public System.DateTime SelectedDate
        {
            get => this.selectedDate;
            set
            {
                // Assigning an equal value returns early, so bindings are not notified when
                // nothing changed.
                if (System.DateTime.Equals(this.selectedDate, value))
                {
                    return;
                }

                this.selectedDate = value;
                this.RaisePropertyChanged(nameof(this.SelectedDate));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        public bool IsBusy
        {
            get => this.isBusy;
            set
            {
                if (this.isBusy == value)
                {
                    return;
                }

                this.isBusy = value;
                this.RaisePropertyChanged(nameof(this.IsBusy));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is report absent successful.
        /// </summary>
        /// <value><c>true</c> if this instance is report absent successful; otherwise, <c>false</c>.</value>
        public bool IsReportAbsentSuccessful
        {
            get => this.reportAbsentSuccessful;
            set
            {
                if (this.reportAbsentSuccessful == value)
                {
                    return;
                }

                this.reportAbsentSuccessful = value;
                this.RaisePropertyChanged(nameof(this.IsReportAbsentSuccessful));
            }
        }

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>The items.</value>
        public System.Collections.Generic.IList<WpTask> Items
        {
            get => this.items;
            set
            {
                // object.Equals compares list references here, so assigning a new list with the
                // same contents still raises the notification.
                if (Equals(this.Items, value))
                {
                    return;
                }

                this.items = value;
                this.RaisePropertyChanged(nameof(this.Items));
            }
        }

        /// <summary>
        /// Gets the report absent command.
        /// </summary>
        /// <value>The report absent command.</value>
        public ICommand ReportAbsentCommand => new Command(this.ReportAbsent);

        /// <summary>
        /// Gets or sets device identifier.
        /// </summary>
        /// <value>device identifier.</value>
        public string? DeviceId
        {
            get => this.deviceId;
            set
            {
                // Ordinal comparison; two nulls count as equal, so setting null over null raises
                // nothing.
                if (string.Equals(this.deviceId, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.deviceId = value;
                this.RaisePropertyChanged(nameof(this.DeviceId));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public override Task Initialize()
        {
            // Initialize returns a completed task at once and hands all loading to the delegate
            // passed to RunInBackground.
            this.RunInBackground(
                async () =>
                    {
                        this.SelectedDate = System.DateTime.Today;
                        // Items is filled from the repository before the network fetch and again
                        // after it, so the list can show before the fetch completes and then
                        // reflects the fetched data.
                        this.InitializeAbsenceList();

                        await this.FetchAndCacheRepresentativeAbsentListAsync();
                        this.InitializeAbsenceList();
                    });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fetches the and cache representative absent list from cloud.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task FetchAndCacheRepresentativeAbsentListAsync()
        {
            // The current user's id is the visitor key; InitializeAbsenceList reads with the same
            // supplier and id, so the fetch and the read refer to the same list.
            var visitorId = Session.CurrentUser.Id;
            await this._taskRepository.FetchAndCacheRepresentativeAbsentListAsync(Session.Supplier, visitorId);
        }

        /// <summary>
        /// Initializes the absence list.
        /// </summary>
        public void InitializeAbsenceList()
        {
            var visitorId = Session.CurrentUser.Id;
            var repUnavailableTaskList = this._taskRepository.GetRepresentativeAbsentList(Session.Supplier, visitorId);

            foreach (var repUnavailableTask in repUnavailableTaskList)
            {
                // Stored timestamps are treated as UTC and shifted to local time; a null timestamp
                // becomes DateTime.MinValue. For example, 23:30 UTC on a device at UTC+2 becomes
                // 01:30 the next day, so that entry sorts and matches under the next local date.
                repUnavailableTask.Timestamp = System.DateTime
                    .SpecifyKind(repUnavailableTask.Timestamp.GetValueOrDefault(), System.DateTimeKind.Utc)
                    .ToLocalTime();
            }

            // Sorted newest local date first. Entries on the same date keep repository order,
            // because OrderByDescending is a stable sort.
            this.Items = repUnavailableTaskList.OrderByDescending(i => i.Timestamp.GetValueOrDefault().Date).ToList();
        }

        private void ReportAbsent()
        {
            this.RunInBackground(
                async () =>
                    {
                        // Dialogs and posting run in the background delegate; the result decides
                        // whether the page closes.
                        var doneReportAbsence = await this.ReportAbsentAsync(Session.CurrentUser.Id);

                        if (doneReportAbsence)
                        {
                            // The page is closed only when the report was posted. A cancelled
                            // dialog, a duplicate date or a caught error leaves it open.
                            this.RunInForeground(
                                async () =>
                                    {
                                        await this.Navigation.Close(this);
                                    },
                                false);
                        }
                    },
                true);
        }

        private async Task<bool> ReportAbsentAsync(int visitorId)
        {
            // Each dialog step returns false when the user cancels, so nothing is posted unless a
            // confirmation, a date and a remark were all given.
            if (!await this.Dialog.ConfirmAsync(AppResource.ReportAbsentQuestion))
            {
                return false;
            }

            IResult<System.DateTime> dateResult = await this.Dialog.GetDateAsync();
            if (!dateResult.IsSuccessful)
            {
                return false;
            }

            // A fixed set of localized remark choices offered by the remark dialog.
            IList<string>? sampleStock = new List<string>
                                             {
                                                 AppResource.AnnualLeave, AppResource.MedicalLeave,
                                                 AppResource.PublicHoliday, AppResource.Training,
                                                 AppResource.NaturalDisaster
                                             };

            IResult<string> remarkResult = await this.Dialog.GetRemarkAsync(possibleRemarks: sampleStock);

            if (!remarkResult.IsSuccessful)
            {
                return false;
            }

            // The duplicate check runs only after all three dialogs, and it compares against Items
            // as last loaded.
            if (!this.ValidateAbsentPickedDate(dateResult.Value))
            {
                // The picked date, formatted dd/MM/yyyy, and the duplicate title resource are both
                // passed as format arguments to the message.
                await this.Dialog.AlertAsync(
                    message: string.Format(
                        AppResource.ReportAbsenceDuplicateMessage,
                        dateResult.Value.ToString("dd/MM/yyyy"),
                        AppResource.ReportAbsenceDuplicateTitle));
                return false;
            }

            try
            {
                // Only TimeManagementException is caught below; any other exception propagates out
                // of ReportAbsentAsync.
                var confirmUseV2Task = this._settings.CloudSettings.SettingsJourneyPlan.Version2;

                // Must run before ToLvTask or ToWpTask, because both copy DeviceId into the task.
                this.ObtainDeviceId();

                // The picked date is marked Local, and .Date.ToUniversalTime() sends local
                // midnight as UTC. At UTC+8, picking a day yields 16:00 UTC on the previous day.
                var selectedDate = System.DateTime.SpecifyKind(
                    dateResult.Value,
                    System.DateTimeKind.Local);

                // The V2 path posts an LvTask through the overload that takes no visitor id. The
                // other path posts a WpTask and passes visitorId as well.
                if (confirmUseV2Task)
                {
                    LvTask? lvTaskReportAbsent = this.ToLvTask(
                        date: selectedDate.Date.ToUniversalTime(),
                        representativeID: visitorId,
                        remark: remarkResult.Value);

                    await this._taskRepository.PostTaskToCloudAsync(
                        this.CurrentSupplier,
                        lvTaskReportAbsent);

                    // Analytics receives the same UTC-converted midnight that was posted.
                    AnalyticsServiceUtil.TrackReportAbsent(
                        this._analytics,
                        lvTaskReportAbsent.TaskType,
                        lvTaskReportAbsent.RepresentativeId,
                        selectedDate.Date.ToUniversalTime(),
                        remarkResult.Value);
                }
                else
                {
                    var wpTaskReportAbsent = this.ToWpTask(
                        date: selectedDate.Date.ToUniversalTime(),
                        representativeID: visitorId,
                        remark: remarkResult.Value);

                    await this._taskRepository.PostTaskToCloudAsync(
                        this.CurrentSupplier,
                        visitorId,
                        wpTaskReportAbsent);

                    AnalyticsServiceUtil.TrackReportAbsent(
                        this._analytics,
                        wpTaskReportAbsent.TaskType,
                        wpTaskReportAbsent.RepresentativeId,
                        selectedDate.Date.ToUniversalTime(),
                        remarkResult.Value);
                }

                // The success message shows the date as picked, not the UTC value that was sent.
                await this.Dialog.AlertAsync(
                    message: string.Format(
                        AppResource.ReportAbsenceSuccessfulMessage,
                        dateResult.Value.ToString("dd/MM/yyyy"),
                        AppResource.ReportAbsenceSuccessfulTitle));

                return true;
            }
            catch (TimeManagementException e)
            {
                // The exception message is shown and false is returned, so the page stays open for
                // another attempt.
                await this.Dialog.AlertAsync(e.Message);
                return false;
            }
        }

        private bool ValidateAbsentPickedDate(System.DateTime date)
        {
            // Returns true when no loaded item falls on the picked calendar date. Item timestamps
            // were already shifted to local time in InitializeAbsenceList. Equals on boxed
            // DateTime values compares ticks only, ignoring Kind.
            return !this.Items.Any(i => Equals(i.Timestamp.GetValueOrDefault().Date, date.Date));
        }

        /// <summary>
        /// Method that build the Lumen Task
        /// </summary>
        /// <param name="date">The date</param>
        /// <param name="representativeID">The representative ID</param>
        /// <param name="remark">The Remark</param>
        /// <returns>The task</returns>
        public LvTask ToLvTask(System.DateTime date, int representativeID, string remark)
        {
            // Both builders use the same task type string. Here the remark goes into
            // TaskData.Text, whereas ToWpTask puts it in Remark.
            const string TASK = "report_absence";
            var taskData = new WpTaskData
                    {
                        Text = remark
                    };

            // The date is passed both to the constructor and to Timestamp.
            var taskJson = new LvTask(date, TASK)
                    {
                        TaskType = TASK,
                        RepresentativeId = representativeID,
                        Timestamp = date,
                        DeviceId = this.DeviceId,
                        TaskData = taskData
                    };

            return taskJson;
        }

        private WpTask ToWpTask(System.DateTime date, int representativeID, string remark)
        {
            const string TASK = "report_absence";

            // Same shape as ToLvTask, but the remark is a direct property and there is no
            // TaskData.
            var taskJson = new WpTask(date, TASK)
                    {
                        TaskType = TASK,
                        RepresentativeId = representativeID,
                        Timestamp = date,
                        Remark = remark,
                        DeviceId = this.DeviceId
                    };

            return taskJson;
        }

        /// <summary>
        /// Does the reload asynchronous.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public override async Task ReloadAsync()
        {
            // Fetch first, then rebuild, so Items reflects the cloud copy rather than the state
            // before the fetch.
            await this.FetchAndCacheRepresentativeAbsentListAsync();
            this.InitializeAbsenceList();
        }

        private bool ObtainDeviceId()
        {
            // The id is read from the device service on every report, and assigning it notifies
            // bindings of DeviceId.
            this.DeviceId = this._device.GetId();
            return true;
        }

        #endregion
    }
}
