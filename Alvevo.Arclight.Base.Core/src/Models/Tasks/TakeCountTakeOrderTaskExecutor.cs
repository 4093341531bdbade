/*
 * Serves two journey plan back ends. The SettingsJourneyPlan.Version2 cloud setting chooses the
 * task name, the upload form and the completion and pending checks. The local database always
 * stores the WP form of the task. Performing loads branches and the customer, matches them, makes
 * the customer the session's selected one, stamps the device id and opens the count-order catalog
 * on the main thread.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    /// <summary>
    /// Executes the take count take order visit task: resolves the visited customer's branch the
    /// way the stock count task does and opens the count-order catalog for it. Counting and
    /// ordering happen inside that catalog, so, like the take order task, performing reports no
    /// result of its own.
    /// </summary>
    public class TakeCountTakeOrderTaskExecutor : BaseTaskExecutor<TakeCountTakeOrderTask>
    {
        private readonly IDeviceService _device;
        private readonly IMvxNavigationService _navigation;
        private readonly IUserRepository _userRepository;
        private readonly IUserDialogs _dialog;
        private readonly ISessionService _session;
        private readonly ITaskRepository _taskRepository;
        private readonly IBranchRepository _branchRepository;
        private readonly ISettingsService _settings;
        private readonly IMainThread _mainThread;

        public TakeCountTakeOrderTaskExecutor(
            IDeviceService device,
            IMvxNavigationService navigation,
            IUserRepository userRepository,
            IUserDialogs dialog,
            ISessionService session,
            ITaskRepository taskRepository,
            IBranchRepository branchRepository,
            ISettingsService settings,
            IMainThread mainThread)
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
        /// With Version2 the fixed resource text is used. Otherwise the label of the first enabled
        /// task of this type is used, falling back to the resource text when there is no such task
        /// or its label is null.
        /// </summary>
        public override string GetTaskName() => _settings.CloudSettings.SettingsJourneyPlan.Version2 ? AppResource.TakeCountTakeOrder : _taskRepository
            .GetAvailableEnabledTask().FirstOrDefault(t => t.TaskType == WpTask.TakeCountTakeOrderTaskType)?.TaskLabel ?? AppResource.TakeCountTakeOrder;

        protected override async Task CommitToCloud(TakeCountTakeOrderTask task)
        {
            // Version2 posts the LV form without a user id; the other path posts the WP form
            // together with the current user's id.
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                await _taskRepository.PostTaskToCloudAsync(_session.Supplier, task.ToLvTask());
            }
            else
            {
                await _taskRepository.PostTaskToCloudAsync(_session.Supplier, _session.CurrentUser.Id, task.ToWpTask());
            }
        }

        /// <summary>
        /// Stored by supplier, visitor id and visitee id in the WP form whatever Version2 says; the
        /// delete below uses the same form and ids.
        /// </summary>
        protected override void CommitToLocalDatabase(TakeCountTakeOrderTask task) =>
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);

        protected override void UncommitFromLocalDatabase(TakeCountTakeOrderTask task) =>
            _taskRepository.DeleteTask(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);

        /// <summary>
        /// Version2 also matches on journey plan id and plan task id. Both paths compare only the
        /// date part, and a null ScheduledDate becomes default(DateTime), the first day of year 1.
        /// </summary>
        protected override bool IsCompleted(TakeCountTakeOrderTask task) => _settings.CloudSettings.SettingsJourneyPlan.Version2 ? _taskRepository.IsTaskCompleted(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, task.ScheduledDate.GetValueOrDefault().Date, task.TaskType) : _taskRepository.IsTaskCompleted
            (_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.ScheduledDate.GetValueOrDefault().Date, task.TaskType);

        /// <summary>
        /// Uses the same key choice as IsCompleted, so both checks look at the same stored task.
        /// </summary>
        protected override bool IsPendingUpload(TakeCountTakeOrderTask task) => _settings.CloudSettings.SettingsJourneyPlan.Version2 ? _taskRepository.IsTaskPendingUpload(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, task.ScheduledDate.GetValueOrDefault().Date, task.TaskType) : _taskRepository.IsTaskPendingUpload
            (_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.ScheduledDate.GetValueOrDefault().Date, task.TaskType);

        protected override async Task<bool> PerformAsync(TakeCountTakeOrderTask task)
        {
            var supplier = _session.Supplier;
            var visiteeId = task.VisiteeId;
            var branches = _branchRepository.GetBranches(supplier, true);

            // The cached branches are used first; the loading dialog appears and the branches are
            // fetched only when that list is empty.
            if (branches.IsNullOrEmpty())
            {
                _dialog.ShowLoading("Getting branch...");
                branches = await _branchRepository.FetchAndGetBranchesAsync(supplier, true);
            }

            // The customer is read from the cache, else fetched and cached. HideLoading follows in
            // either case, even when no loading dialog was shown.
            var customer = _userRepository.GetUser(supplier, visiteeId) ?? await _userRepository.FetchAndCacheUserAsync(supplier, visiteeId);
            _dialog.HideLoading();

            // A branch matches when its LocationCode equals the customer's DebtorCode or its
            // CustomerId equals the visitee id. With no customer, no branch is searched and the
            // alert follows.
            var branch = customer != null ? branches.FirstOrDefault(b => b.LocationCode == customer.DebtorCode || b.CustomerId == visiteeId) : null;

            if (branch == null)
            {
                await _dialog.AlertAsync(AppResource.BranchDoesntExist, AppResource.TakeCountTakeOrder);
                return false;
            }

            // The session's customer is replaced only when it is a different one, so the catalog
            // works for the visited customer.
            if (_session.SelectedCustomer?.Id != visiteeId)
            {
                _session.SetSelectedCustomer(customer);
            }

            task.DeviceId = _device.GetId();

            // The cart name carries the prefix the scanner and catalog use to recognise the
            // count-order cart, keyed by branch like the stock count cart.
            await _mainThread.InvokeOnMainThreadAsync(async () =>
                await _navigation.Navigate<CountOrderCatalogViewModel, CatalogParameter, int?>(new CatalogParameter
                {
                    Branch = branch,
                    Supervisor = _session.CurrentUser,
                    CartName = $"{WpTask.TakeCountTakeOrderTaskType}.OrderPrompt.{branch.Id}"
                }));

            // The catalog's int? result is ignored and false is returned, the same as on the
            // missing-branch path.
            return false;
        }
    }
}
