/*
 * Runs a stock count task. It finds the visited customer's branch, opens the stock count details
 * screen and records the result on the task. PerformAsync reads branches and the customer from
 * local repositories, fetches them from the cloud when they are missing, then navigates on the
 * main thread. The journey plan Version2 setting chooses between the LvTask and WpTask forms when
 * posting to the cloud. It also chooses which repository overloads check completion and pending
 * upload. Local upsert and delete always use the WpTask form.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    public class StockCountTaskExecutor : BaseTaskExecutor<StockCountTask>
    {
        private readonly IDeviceService _device;
        private readonly IMvxNavigationService _navigation;
        private readonly IUserRepository _userRepository;
        private readonly IUserDialogs _dialog;
        private readonly ISessionService _session;
        private readonly ITaskRepository _taskRepository;
        private readonly IBranchRepository _branchRepository;
        protected readonly ISettingsService _settings;
        private readonly IMainThread _mainThread;

        public StockCountTaskExecutor(
            IDeviceService device,
            IMvxNavigationService navigation,
            IUserRepository userRepository,
            IUserDialogs dialog,
            ISessionService session,
            ITaskRepository taskRepository,
            IBranchRepository branchRepository,
            ISettingsService settings,
            IMainThread mainThread
        )
        {
            _device = device;
            _navigation = navigation;
            _userRepository = userRepository;
            _dialog = dialog;
            _session = session;
            _taskRepository = taskRepository;
            _branchRepository = branchRepository;
            _settings = settings;
            _mainThread = mainThread;
        }

        public override string SuccessfulMessage => AppResource.SuccessfullySaved;

        /// <summary>
        /// Under Version2 the name is always the stock count resource. Otherwise it uses the label
        /// of the first enabled task of type take_stock_count, and falls back to the resource when
        /// there is no such task or its label is null.
        /// </summary>
        public override string GetTaskName() => _settings.CloudSettings.SettingsJourneyPlan.Version2 ? AppResource.StockCount : _taskRepository
            .GetAvailableEnabledTask().FirstOrDefault(t => t.TaskType == "take_stock_count")?.TaskLabel ?? AppResource.StockCount;

        protected override async Task CommitToCloud(StockCountTask task)
        {
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                await _taskRepository.PostTaskToCloudAsync(_session.Supplier, task.ToLvTask());
            }
            else
            {
                await _taskRepository.PostTaskToCloudAsync(_session.Supplier, _session.CurrentUser.Id, task.ToWpTask());
            }
        }

        protected override void CommitToLocalDatabase(StockCountTask task) =>
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);

        protected override void UncommitFromLocalDatabase(StockCountTask task) =>
            _taskRepository.DeleteTask(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);

        /// <summary>
        /// The Version2 overload also passes JourneyPlanId and JourneyPlanTaskId. A null
        /// ScheduledDate becomes the date of default(DateTime).
        /// </summary>
        protected override bool IsCompleted(StockCountTask task) => _settings.CloudSettings.SettingsJourneyPlan.Version2 ? _taskRepository.IsTaskCompleted(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, task.ScheduledDate.GetValueOrDefault().Date, task.TaskType!) : _taskRepository.IsTaskCompleted
            (_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.ScheduledDate.GetValueOrDefault().Date, task.TaskType!);

        protected override bool IsPendingUpload(StockCountTask task) => _settings.CloudSettings.SettingsJourneyPlan.Version2 ? _taskRepository.IsTaskPendingUpload(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, task.ScheduledDate.GetValueOrDefault().Date, task.TaskType!) : _taskRepository.IsTaskPendingUpload
                (_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.ScheduledDate.GetValueOrDefault().Date, task.TaskType!);

        protected override async Task<bool> PerformAsync(StockCountTask task)
        {
            var supplier = _session.Supplier;
            var visiteeId = task.VisiteeId;
            var branches = _branchRepository.GetBranches(supplier, true);

            // A loading dialog is shown only when the cloud must be queried. If shown, it stays up
            // during the customer fetch below until HideLoading runs.
            if (branches.IsNullOrEmpty())
            {
                _dialog.ShowLoading("Getting branch...");
                branches = await _branchRepository.FetchAndGetBranchesAsync(supplier, true);
            }

            var customer = _userRepository.GetUser(supplier, visiteeId);

            // HideLoading is also called again after this branch, so the dialog from the branch
            // fetch is closed on both paths.
            if (customer != null)
            {
                _dialog.HideLoading();
            }
            else
            {
                customer = await _userRepository.FetchAndCacheUserAsync(supplier, visiteeId);
            }

            _dialog.HideLoading();

            // A branch matches when its LocationCode equals the customer's DebtorCode or its
            // CustomerId equals the visitee id. With no customer, branch stays null and the alert
            // below ends the task with false.
            var branch = customer != null ? branches.FirstOrDefault(b => b.LocationCode == customer.DebtorCode || b.CustomerId == visiteeId) : null;

            if (branch == null)
            {
                await _dialog.AlertAsync(AppResource.BranchDoesntExist, AppResource.StockCount);
                return false;
            }

            // The cart is keyed per branch; for example, branch Id 42 gives "StockCount.42".
            task.CartName = $"StockCount.{branch.Id}";

            var supervisor = _session.CurrentUser;
            // The session's selected customer is replaced only when it differs from the visitee.
            // The replacement is read again from the local repository, not taken from customer.
            if (_session.SelectedCustomer?.Id != visiteeId)
            {
                var selectedCustomer = _userRepository.GetUser(supplier, visiteeId);
                _session.SetSelectedCustomer(selectedCustomer);
            }

            // Navigation runs on the main thread and awaits the result returned by the details
            // screen. A null result means no result was given, and the task returns false.
            var parameter = await _mainThread.InvokeOnMainThreadAsync(async () =>
                await _navigation.Navigate<StockCountDetailsViewModel, StockCountDetailsParameter, StockCountTaskParameter>(new StockCountDetailsParameter
                {
                    Branch = branch,
                    IsStockCountEventStarted = false,
                    Supervisor = supervisor,
                    Customer = customer
                }));

            if (parameter == null) return false;

            // When offline creation is requested with an event id, the task is stored locally
            // against that offline event and PerformAsync returns false.
            if (parameter.ShouldCreateOfflineTask && !parameter.OfflineStockCountEventId.IsNullOrEmpty())
            {
                _taskRepository.InsertOfflineStockCountTaskToLocalDatabase(_session.Supplier, task, parameter.OfflineStockCountEventId);
                return false;
            }

            ObtainDeviceId(task);
            // Value throws InvalidOperationException if the screen returned no StockCountEventId.
            task.StockCountEventId = parameter.StockCountEventId.Value;
            return true;
        }

        /// <summary>
        /// Stamps the task with the id reported by the device service.
        /// </summary>
        private bool ObtainDeviceId(StockCountTask task)
        {
            task.DeviceId = _device.GetId();
            return true;
        }
    }
}
