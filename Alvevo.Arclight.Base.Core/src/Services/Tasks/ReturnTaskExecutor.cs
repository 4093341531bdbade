/*
 * Starts a sales return by preparing the SalesReturn cart and opening the sales return catalog for
 * the visited customer. Before navigating, it sets the cart's document type or initial status from
 * the cloud ordering settings. It also switches the selected customer when the visitee differs.
 * Cloud posting, local save and delete all use the WpTask built by ReturnTask. Completion checks
 * pass no journey plan ids.
 */
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public class ReturnTaskExecutor : BaseTaskExecutor<ReturnTask>
    {
        private readonly IMvxNavigationService _navigation;
        private readonly IUserRepository _userRepository;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly ITaskRepository _taskRepository;
        private readonly ICartService _cart;
        public ReturnTaskExecutor(
            IMvxNavigationService navigation,
            IUserRepository userRepository,
            ISessionService session,
            ISettingsService settings,
            ITaskRepository taskRepository,
            ICartService cart)
        {
            _navigation = navigation;
            _userRepository = userRepository;
            _session = session;
            _settings = settings;
            _taskRepository = taskRepository;
            _cart = cart;
        }

        public override string SuccessfulMessage => Resources.AppResource.SuccessfullySaved;

        public override string GetTaskName()
            => _taskRepository.GetAvailableEnabledTask().FirstOrDefault(t => t.TaskType == @"delivery")?.TaskLabel ?? Resources.AppResource.TakeOrder;

        protected override async Task CommitToCloud(ReturnTask task)
        { 
            // Unlike the other executors, this post also passes the current user id.
            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, _session.CurrentUser.Id, task.ToWpTask());
        }

        protected override void CommitToLocalDatabase(ReturnTask task)
        {
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        protected override void UncommitFromLocalDatabase(ReturnTask task)
        {
            _taskRepository.DeleteTask(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        /// <summary>
        /// Checks by visitee, journey plan flag and the date part of ScheduledDate, without journey
        /// plan ids; an unset date becomes DateTime.MinValue.
        /// </summary>
        protected override bool IsCompleted(ReturnTask task) => _taskRepository.IsTaskCompleted(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, fromTimestamp: task.ScheduledDate.GetValueOrDefault().Date, taskType: task.TaskType);

        protected override bool IsPendingUpload(ReturnTask task) => _taskRepository.IsTaskPendingUpload(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, fromTimestamp: task.ScheduledDate.GetValueOrDefault().Date, taskType: task.TaskType);

        protected override async Task<bool> PerformAsync(ReturnTask task)
        {
            // The same cart name feeds the document type, the status and the catalog parameter, so
            // all three act on one cart.
            var CartName = "SalesReturn";

            // If the configured initial status for sales returns is one of the credit note slugs,
            // the cart becomes a Credit Note document. Otherwise the cart only gets its initial
            // order status.
            if(WpOrderStatuses.CreditNoteStatusSlugs.Contains(_settings.CloudSettings.Ordering.GetSalesReturnInitialOrderStatus()))
            {
                _cart.UpdateCartDocumentType("Credit Note", CartName);
            }
            else
            {
                _cart.SetInitialOrderStatus(CartName);
            }
            
            // A null SelectedCustomer also counts as different, so the visitee is loaded and
            // selected before the catalog opens.
            if (_session.SelectedCustomer?.Id != task.VisiteeId)
            {
                var user = _userRepository.GetUser(_session.Supplier, task.VisiteeId);
                _session.SetSelectedCustomer(user);
            }
            await _navigation.Navigate<SalesReturnCatalogViewModel, CatalogParameter>(new CatalogParameter() { CartName = CartName});
            // Returns false in every case once navigation ends; the catalog's outcome is not read
            // here.
            return false;
        }
    }
}
