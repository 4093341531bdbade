/*
 * Defines a collect-payment task and its executor. The task converts to a minimal WpTask carrying
 * only type, customer, representative, upload and cloud flags, plus TimestampScheduled for
 * journey-plan tasks. The executor stores that WpTask locally, deletes it, or posts it to the
 * cloud under the session supplier and current user. It answers completion and pending-upload
 * questions by querying the task repository for the same customer, type and scheduled day. It
 * performs the task by making the visitee the session's selected customer and then opening the
 * payment page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;
using Acr.UserDialogs;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(CollectPaymentTaskExecutor))]
    public class CollectPaymentTask : BaseTask
    {
        /// <summary>
        /// No device id, journey plan ids or task data are set on this shape, unlike the check-in
        /// and check-out shapes.
        /// </summary>
        public override WpTask ToWpTask()
        {
            var value = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                CustomerUserId = VisiteeId,
                RepresentativeId = VisitorId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup,
            };
            if (IsPartOfJourneyPlan)
            {
                value.TimestampScheduled = ScheduledDate;
            }
            return value;
        }
    }

    /// <summary>
    /// Each commit, uncommit and status method rebuilds the WpTask from the task through ToWpTask,
    /// so they all work from the same field values.
    /// </summary>
    public class CollectPaymentTaskExecutor : BaseTaskExecutor<CollectPaymentTask>
    {
        private readonly IMvxNavigationService _navigation;
        private readonly IUserRepository _userRepository;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly ITaskRepository _taskRepository;
        private readonly IBranchRepository _branchRepository;
        private readonly IUserDialogs _dialog;
        private readonly ICartService _cart;

        public CollectPaymentTaskExecutor(
            IMvxNavigationService navigation,
            IUserRepository userRepository,
            ISessionService session,
            ISettingsService settings,
            ITaskRepository taskRepository,
            IBranchRepository branchRepository,
            IUserDialogs dialog,
            ICartService cart)
        {
            _navigation = navigation;
            _userRepository = userRepository;
            _session = session;
            _settings = settings;
            _taskRepository = taskRepository;
            _branchRepository = branchRepository;
            _dialog = dialog;
            _cart = cart;
        }

        public override string SuccessfulMessage
        {
            get { return AppResource.SuccessfullySaved; }
        }

        public override string GetTaskName()
        {
            var task = _taskRepository.GetAvailableEnabledTask().FirstOrDefault(t => t.TaskType == "delivery");
            return task?.TaskLabel ?? AppResource.TakeOrder;
        }

        protected override async Task CommitToCloud(CollectPaymentTask task)
        {
            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, _session.CurrentUser.Id, task.ToWpTask());
        }

        protected override void CommitToLocalDatabase(CollectPaymentTask task)
        {
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        protected override void UncommitFromLocalDatabase(CollectPaymentTask task)
        {
            _taskRepository.DeleteTask(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        /// <summary>
        /// Matches on supplier, current user, visitee, journey-plan flag, task type and the date
        /// part of ScheduledDate, so a task scheduled at 14:30 is looked up from 00:00 that day; a
        /// null ScheduledDate becomes the date of default(DateTime).
        /// </summary>
        protected override bool IsCompleted(CollectPaymentTask task)
        {
            return _taskRepository.IsTaskCompleted(
                _session.Supplier,
                _session.CurrentUser.Id,
                customerUserId: task.VisiteeId,
                isUserToVisit: task.IsPartOfJourneyPlan,
                fromTimestamp: task.ScheduledDate.GetValueOrDefault().Date,
                taskType: task.TaskType
            );
        }

        /// <summary>
        /// Uses the same keys as IsCompleted, asking instead whether a matching record still waits
        /// for upload.
        /// </summary>
        protected override bool IsPendingUpload(CollectPaymentTask task)
        {
            return _taskRepository.IsTaskPendingUpload(
                _session.Supplier,
                _session.CurrentUser.Id,
                customerUserId: task.VisiteeId,
                isUserToVisit: task.IsPartOfJourneyPlan,
                fromTimestamp: task.ScheduledDate.GetValueOrDefault().Date,
                taskType: task.TaskType
            );
        }

        protected override async Task<bool> PerformAsync(CollectPaymentTask task)
        {
            // Loads the visitee only when the session holds a different customer or none at all,
            // since a null SelectedCustomer makes this comparison true; either way the session's
            // selected customer is the visitee before the payment page opens.
            if (_session.SelectedCustomer?.Id != task.VisiteeId)
            {
                var user = _userRepository.GetUser(_session.Supplier, task.VisiteeId);
                _session.SetSelectedCustomer(user);
            }

            // ClosePaymentPageAfterPlacingPayment asks the page to close once a payment is placed;
            // the awaited navigation result is not read.
            await _navigation.Navigate<PaymentViewModel, PaymentParameter>(new PaymentParameter()
            {
                ClosePaymentPageAfterPlacingPayment = true
            });

            // Returns false in every case, whatever happens on the payment page.
            return false;
        }
    }
}
