/*
 * Defines the delivery task and its executor. Performing a delivery first loads the order from the
 * local cache, fetching and caching it when absent. It stops with an alert when the order cannot
 * be loaded or the delivery is already recorded as complete. Otherwise it opens the order page for
 * tasks with IsFromJpV2Trip set, or a stock-out cart for the customer. The task converts to a
 * WpTask carrying the order id and trip ids, which the executor stores locally, deletes or posts
 * to the cloud, and which completion checks match by document and trip id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(DeliveryTaskExecutor))]
    public class DeliveryTask : BaseTask
    {
        public int? OrderId { get; set; }

        /// <summary>
        /// The internal setters mean these are set only within this assembly; when IsFromJpV2Trip
        /// is true, PerformAsync sends the task to the order page instead of the stock-out cart.
        /// </summary>
        public bool IsFromJpV2Trip { get; internal set; }
        public int? TripId { get; internal set; }
        public int? TripTaskId { get; internal set; }

        /// <summary>
        /// Unlike the other task shapes here, TimestampScheduled is set whether or not the task
        /// belongs to a journey plan, and the order id travels in TaskData.
        /// </summary>
        public override WpTask ToWpTask()
        {
            var value = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                TimestampScheduled = ScheduledDate,
                CustomerUserId = VisiteeId,
                RepresentativeId = VisitorId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup,
                TripId = TripId,
                TripTaskId = TripTaskId,
                TaskData = new WpTaskData
                {
                    OrderId = OrderId,
                }
            };
            return value;
        }
    }

    public class DeliveryTaskExecutor : BaseTaskExecutor<DeliveryTask>
    {
        private readonly IMvxNavigationService _navigation;
        private readonly ISessionService _session;
        private readonly ITaskRepository _taskRepository;
        private readonly IUserDialogs _dialog;
        private readonly IOrderRepository _orderRepository;
        private readonly ISettingsService _settings;

        public DeliveryTaskExecutor(
            IMvxNavigationService navigation,
            ISessionService session,
            ITaskRepository taskRepository,
            IUserDialogs dialog,
            IOrderRepository orderRepository,
            ISettingsService settings)
        {
            _navigation = navigation;
            _session = session;
            _taskRepository = taskRepository;
            _dialog = dialog;
            _orderRepository = orderRepository;
            _settings = settings;
        }

        public override string SuccessfulMessage
        {
            get { return AppResource.SuccessfullySaved; }
        }

        /// <summary>
        /// Uses the label of the first enabled task of type "delivery", falling back to
        /// AppResource.TakeOrder when none exists or its label is null.
        /// </summary>
        public override string GetTaskName()
        {
            var task = _taskRepository.GetAvailableEnabledTask().FirstOrDefault(t => t.TaskType == "delivery");
            return task?.TaskLabel ?? AppResource.TakeOrder;
        }

        protected override async Task CommitToCloud(DeliveryTask task)
        {
            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, _session.CurrentUser.Id, task.ToWpTask());
        }

        protected override void CommitToLocalDatabase(DeliveryTask task)
        {
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        protected override void UncommitFromLocalDatabase(DeliveryTask task)
        {
            _taskRepository.DeleteTask(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        /// <summary>
        /// The order id is passed as documentId and the trip id as tripId, on top of customer, type
        /// and the scheduled day; PerformAsync also calls this before opening any page.
        /// </summary>
        protected override bool IsCompleted(DeliveryTask task)
        {
            return _taskRepository.IsTaskCompleted(
                _session.Supplier,
                _session.CurrentUser.Id,
                customerUserId: task.VisiteeId,
                isUserToVisit: task.IsPartOfJourneyPlan,
                documentId: task.OrderId,
                tripId: task.TripId,
                fromTimestamp: task.ScheduledDate.GetValueOrDefault().Date,
                taskType: task.TaskType
            );
        }

        protected override bool IsPendingUpload(DeliveryTask task)
        {
            return _taskRepository.IsTaskPendingUpload(
                _session.Supplier,
                _session.CurrentUser.Id,
                customerUserId: task.VisiteeId,
                isUserToVisit: task.IsPartOfJourneyPlan,
                documentId: task.OrderId,
                tripId: task.TripId,
                fromTimestamp: task.ScheduledDate.GetValueOrDefault().Date,
                taskType: task.TaskType
            );
        }

        protected override async Task<bool> PerformAsync(DeliveryTask task)
        {
            WpOrder order = null;
            // A null OrderId makes .Value throw InvalidOperationException, and a failing fetch
            // also throws; the catch turns both into a null order, so either case ends in the
            // load-failure alert below.
            try
            {
                order = await GetOrderAsync(task.OrderId.Value);
            }
            catch (Exception)
            {
                // do nothing
            }
            if (order == null)
            {
                await _dialog.AlertAsync(AppResource.DocumentCannotBeLoadedMessage, AppResource.NoInternet);
                return false;
            }

            // An order whose delivery is already recorded is not reopened. A StatusSlug of
            // "not-delivered" shows the failed-delivery message, and any other status shows the
            // shipped message.
            if (IsCompleted(task))
            {
                if (order.StatusSlug == "not-delivered")
                    await _dialog.AlertAsync(AppResource.OrderIsFailedDelivered, AppResource.OrderIsNotDelivered);
                else
                    await _dialog.AlertAsync(AppResource.OrderIsShippedMessage, AppResource.OrderIsShipped);
                return false;
            }

            if (task.IsFromJpV2Trip)
            {
                // The page receives this same parameter object, and the outcome is read back from
                // its IsSuccessfulChangedToValidStatus flag; the navigation's own bool result is
                // ignored.
                var orderParam = new OrderParameter(order)
                {
                    TripTask = task,
                };
                await _navigation.Navigate<OrderViewModel, OrderParameter, bool>(orderParam);
                if (orderParam.IsSuccessfulChangedToValidStatus)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // The cart name is per customer: visitee 42 gives "VanStockOut.42". The cart page's
            // bool result becomes the result of PerformAsync.
            var navParams = new StockOperationCartParameter(order, Enums.InventoryMode.DeliveryStockOut)
            {
                CartName = $"VanStockOut.{task.VisiteeId}",
            };
            return await _navigation.Navigate<StockOperationCartViewModel, StockOperationCartParameter, bool>(navParams);
        }

        /// <summary>
        /// Reads the local copy first. Only on a miss does it fetch and cache the order, then read
        /// the cache again, so a fetch that stores nothing yields null and exceptions from the
        /// fetch reach the caller.
        /// </summary>
        private async Task<WpOrder> GetOrderAsync(int orderId)
        {
            var data = _orderRepository.GetOrder(_session.Supplier, orderId);
            if (data != null)
            {
                return data;
            }
            await _orderRepository.FetchAndCacheOrderAsync(_session.Supplier, orderId);
            data = _orderRepository.GetOrder(_session.Supplier, orderId);
            return data;
        }
    }
}
