/*
 * Backs a screen listing the tasks for one customer visit, built from the navigation parameter,
 * the session and several repositories. Initialize subscribes to order and task messages and then,
 * in the background, sets SelectedUser and runs ReloadAsync. ReloadAsync resolves the trip once
 * and shows cached tasks. It then fetches and caches task history along a path chosen by the
 * journey-plan and trip settings, and rebuilds the list again. UpdateItems turns the task
 * manager's tasks into row view models and merges them into Items. Order messages first record the
 * order against a matching pending task, and tapping a row runs that task through the task
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using static System.DateTime;
using static Alvevo.Arclight.Base.Core.Models.Alvevo.TransactionResult<Alvevo.Arclight.Base.Core.Models.Tasks.ITask>;
using static MvvmCross.Mvx;
using static Alvevo.Arclight.Base.Core.Enums.MessagingCenterEvent;

namespace Alvevo.Arclight.Base.Core.ViewModels {
    public class TasksViewModel : BaseViewModel<TasksParameter> {
        private readonly ITaskManager _taskManager;
        private readonly ITaskRepository _taskRepository;
        private readonly IJourneyPlanRepository _journeyPlanRepository;
        private readonly IUserRepository _userRepository;
        private readonly ITripRepository _tripRepository;
        private readonly IOrderRepository _orderRepository;
        private bool _isBusy;
        private ObservableCollection<TaskItemViewModel> _items;
        private SelectedUserItemViewModel _selectedUser;
        /// <summary>
        /// Set only by ReloadAsync and then passed to the task manager when tasks are listed; its
        /// tasks' order ids also decide which orders are loaded for delivery rows.
        /// </summary>
        private LvTrip _trip;

        public TasksViewModel(ITaskManager taskManager,
            ITaskRepository taskRepository,
            IJourneyPlanRepository journeyPlanRepository,
            IUserRepository userRepository,
            ITripRepository tripRepository,
            IOrderRepository orderRepository) {
            _taskManager = taskManager;
            _taskRepository = taskRepository;
            _journeyPlanRepository = journeyPlanRepository;
            _userRepository = userRepository;
            _tripRepository = tripRepository;
            _orderRepository = orderRepository;
        }

        public bool IsBusy {
            get => _isBusy;
            set {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// ObservableCollection does not override Equals, so only assigning a different instance
        /// raises the change; rows replaced in place by UpdateItems notify through the collection
        /// itself.
        /// </summary>
        public ObservableCollection<TaskItemViewModel> Items {
            get => _items;
            set {
                if (Equals(Items, value))
                    return;

                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        public SelectedUserItemViewModel SelectedUser {
            get => _selectedUser;
            set {
                if (Equals(_selectedUser, value))
                    return;

                _selectedUser = value;
                RaisePropertyChanged(() => SelectedUser);
            }
        }

        public override string Title => AppResource.Tasks;

        /// <summary>
        /// Once a trip is found it is kept, because ReloadAsync looks up a trip only while this is
        /// null.
        /// </summary>
        public LvTrip Trip {
            get => _trip;
            private set {
                if (Equals(_trip, value))
                    return;

                _trip = value;
                RaisePropertyChanged(() => Trip);
            }
        }

        /// <summary>
        /// Returns at once and does the work in the background. SelectedUser must be set before
        /// ReloadAsync, because ReloadAsync reads SelectedUser.User.Id.
        /// </summary>
        public override Task Initialize() {
            SubscribeToEvents();

            RunInBackground(async () => {
                SelectedUser = SelectedUserItemViewModel.FromWpUser(this, InitialParameter.User);
                await ReloadAsync();
            });

            return Task.CompletedTask;
        }

        protected override void SubscribeToEvents() {
            // A confirmed order is first recorded against a matching task and then triggers a full
            // reload. A pending order created offline only rebuilds the list from local data.
            MessagingCenter.Subscribe<object, WpOrder>(this, nameof(OrderPlaced), (sender, order) => RunInBackground(async () => {
                HandleDocumentSubmissionEvents(order);

                await ReloadAsync();
            }));

            MessagingCenter.Subscribe<object, WpOrder>(this, nameof(PendingOrderCreated), (sender, order) => RunInBackground(() => {
                HandleDocumentSubmissionEvents(order);

                UpdateItems();
            }));

            // Once pending orders reach the cloud, a full reload pulls the updated task history.
            MessagingCenter.Subscribe<object, WpOrder>(this, nameof(PendingOrderPlacedToCloud), (sender, order)
                => RunInBackground(async () => await ReloadAsync()));

            MessagingCenter.Subscribe<object, WpOrder>(this, nameof(PendingTripOrderPlacedToCloud), (sender, order)
                => RunInBackground(async () => await ReloadAsync()));

            // Task messages only rebuild the list from what is already cached and make no network
            // calls.
            MessagingCenter.Subscribe<object, ITask>(this, nameof(PendingTaskCreated), (sender, task) => RunInBackground(() => { UpdateItems(); }));

            MessagingCenter.Subscribe<object, ITask>(this, nameof(PendingTaskSubmittedToCloud), (sender, order)
                => RunInBackground(() => { UpdateItems(); }));

            MessagingCenter.Subscribe<object, ITask>(this, nameof(PendingTaskFailedToBeSubmittedToCloud), (sender, order)
                => RunInBackground(() => { UpdateItems(); }));

            MessagingCenter.Subscribe<object, ITask>(this, nameof(PendingTripTaskCompleted), (sender, task) => RunInBackground(() => { UpdateItems(); }));
        }

        /// <summary>
        /// Each key is removed with the same sender and payload types it was subscribed with;
        /// MessagingCenter matches on those types as well as the key.
        /// </summary>
        protected override void UnsubscribeFromEvents() {
            MessagingCenter.Unsubscribe<object, WpOrder>(this, nameof(OrderPlaced));
            MessagingCenter.Unsubscribe<object, WpOrder>(this, nameof(PendingOrderCreated));
            MessagingCenter.Unsubscribe<object, WpOrder>(this, nameof(PendingOrderPlacedToCloud));
            MessagingCenter.Unsubscribe<object, WpOrder>(this, nameof(PendingTripOrderPlacedToCloud));
            MessagingCenter.Unsubscribe<object, ITask>(this, nameof(PendingTaskCreated));
            MessagingCenter.Unsubscribe<object, ITask>(this, nameof(PendingTaskSubmittedToCloud));
            MessagingCenter.Unsubscribe<object, ITask>(this, nameof(PendingTaskFailedToBeSubmittedToCloud));
            MessagingCenter.Unsubscribe<object, ITask>(this, nameof(PendingTripTaskCompleted));
        }

        /// <summary>
        /// Builds one row from a task. Orders is the list loaded for the trip's tasks and may be
        /// null.
        /// </summary>
        private TaskItemViewModel ToTaskItemViewModel(ITask task, List<WpOrder> orders) {
            // Falls back to the numeric order id when the order has no document number. The caller
            // checks only that the list is non-empty, so null is returned when the delivery task's
            // order is not in it.
            string GetDocumentNumber(List<WpOrder> orders, int? orderId) {
                var order = orders.FirstOrDefault(x => x.Id == orderId);

                var documentNumber = order?.DocumentNumber;
                if (!documentNumber.IsNullOrEmpty()) { return documentNumber; }

                return order?.Id.ToString();
            }

            var isCompleted = _taskManager.IsCompleted(task);
            // A completed task is never also shown as pending upload.
            var isPendingUpload = _taskManager.IsPendingUpload(task) && !isCompleted;
            var taskItemViewModel = new TaskItemViewModel {
                CanPerform = _taskManager.CanPerformTask(task),
                IsPendingUpload = isPendingUpload,
                IsCompleted = isCompleted,
                Name = task.TaskLabel,
                Task = task,
            };

            // Only trip v2 delivery rows with a non-empty order list get a status and document
            // number. Every other row leaves both null.
            if (taskItemViewModel.Task is DeliveryTask deliveryTask) {
                var orderId = deliveryTask.OrderId;

                taskItemViewModel.DeliveryOrderStatus = taskItemViewModel.IsTripV2DeliveryTask && !orders.IsNullOrEmpty() ? orders.FirstOrDefault(x => x.Id == orderId)?.GetStatus(Settings.SettingsPortal) : null;
                taskItemViewModel.DeliveryDocumentNumber = taskItemViewModel.IsTripV2DeliveryTask && !orders.IsNullOrEmpty() ? GetDocumentNumber(orders, orderId) : null;
            }

            return taskItemViewModel;
        }

        /// <summary>
        /// A new Command is created on each read; it receives the tap event from the Syncfusion
        /// list view.
        /// </summary>
        public ICommand PerformTaskCommand => new Command<ItemTappedEventArgs>(PerformTask);

        private void PerformTask(ItemTappedEventArgs item) {
            // If the tapped item is not a TaskItemViewModel, the cast gives null and the tap is
            // ignored.
            PerformTask(item.ItemData as TaskItemViewModel);
        }

        private void PerformTask(TaskItemViewModel item) {
            if (item == null)
                return;

            RunInBackground(async () => {
                // A row that cannot be performed ignores the tap without any message.
                if (item.CanPerform) {
                    await EnsureSingleNavigationAsync(async () => {
                        var result = await _taskManager.PerformAsync(item.Task);
                        if (result.IsSuccessful) {
                            // After success the row is shown as awaiting upload until a later
                            // UpdateItems replaces it. A check_out task also stops accepting taps.
                            item.IsPendingUpload = true;

                            if (item.Task.TaskType == "check_out") {
                                item.CanPerform = false;
                            }

                            Dialog.ShowToast(_taskManager.GetSuccessfulMessage(item.Task));
                        } else if (result.IsFailedDueToInternet) {
                            // A failure caused by lack of internet also marks the row as pending
                            // upload, then tells the user why it failed.
                            item.IsPendingUpload = true;

                            await Dialog.AlertAsync(AppResource.TaskFailedDueToInternetMessage, AppResource.NoInternet);
                        } else if (result.Exception is UserCanceledException) {
                            // do nothing
                        } else {
                            // A user cancellation passes silently; any other failure shows the
                            // exception message.
                            await Dialog.AlertAsync(result.Exception.Message);
                        }
                    });
                }
            });
        }

        public override async Task ReloadAsync() {
            var isJourneyPlanVersion2Enable = Settings.CloudSettings.SettingsJourneyPlan.Version2;
            var fetchingLimit = Settings.CloudSettings.Site.Trip.TripFetchingLimit;

            // The trip is looked up only when trips are enabled and none is set yet. The cached
            // trip is tried first; otherwise up to fetchingLimit trips are fetched and cached, and
            // the one with the parameter's TripId is taken. A null TripId uses 0 for the cached
            // lookup and matches no fetched trip, so Trip stays null.
            if (Settings.CloudSettings?.Site?.Trip?.Enabled == true && Trip == null) {
                var trip = _tripRepository.GetTripOfflineFirst(CurrentSupplier, InitialParameter.TripId.GetValueOrDefault()) ??
                           (await _tripRepository.FetchAndCacheTripsAsync(CurrentSupplier, Session.CurrentUser.Id, fetchingLimit))
                           .FirstOrDefault(trip => trip.Id == InitialParameter.TripId);

                Trip = trip;
            }

            // Shows cached tasks before the network calls below, so the list is not empty while
            // they run.
            UpdateItems();

            // There are three paths. With version 2 and trips, history is fetched from the visit
            // date. With version 2 and no trips, the session users are refreshed and history is
            // fetched against the journey plan. Otherwise history is fetched per customer.
            if (isJourneyPlanVersion2Enable) {
                if (Settings.CloudSettings?.Site?.Trip?.Enabled == true) {
                    await _taskRepository.FetchAndCacheTaskHistoryAsync(CurrentSupplier, Session.CurrentUser.Id, SelectedUser.User.Id, InitialParameter.IsUserToVisit, fromTimestamp: InitialParameter.VisitDate);
                } else {
                    // Passes the session's current user as the first user and the selected user as
                    // the customer; each is refetched and written back to the session.
                    await UpdateSelectedCustomerAndUserAsync(CurrentSupplier, Session.CurrentUser, SelectedUser.User);

                    var journeyPlan = isJourneyPlanVersion2Enable ? _journeyPlanRepository.GetJourneyPlan(CurrentSupplier, InitialParameter.User, InitialParameter.JourneyPlanId, InitialParameter.VisitDate) : new LvJourneyPlan();

                    await _taskRepository.FetchAndCacheTaskHistoryBasedOnCustomerForLvJourneyPlanAsync(CurrentSupplier, Session.CurrentUser.Id, SelectedUser.User.Id,
                        date: InitialParameter.VisitDate, isUserToVisit: InitialParameter.IsUserToVisit, journeyPlan: journeyPlan, journeyPlanId: InitialParameter.JourneyPlanId);
                }
            } else {
                await _taskRepository.FetchAndCacheTaskHistoryBasedOnCustomerAsync(CurrentSupplier, Session.CurrentUser.Id, SelectedUser.User.Id,
                    InitialParameter.VisitDate, InitialParameter.IsUserToVisit);
            }

            // Runs on every path, so the representative's incomplete delivery tasks are cached for
            // the visit date whatever the settings.
            await _taskRepository.FetchAndCacheRepresentativeIncompleteDeliveryTaskAsync(CurrentSupplier, Session.CurrentUser.Id, InitialParameter.VisitDate);

            // Rebuilds the list again from the freshly cached data.
            UpdateItems();
        }

        private void UpdateItems() {
            // The parameter's user is the visited customer, while the session user is the one
            // doing the visit.
            var selectedCustomer = InitialParameter.User;

            var tasks = _taskManager.GetTasks(InitialParameter.VisitDate, selectedCustomer, Session.CurrentUser, InitialParameter.JourneyPlanId, Trip);

            // A trip task without an order id adds 0 to the list. With no trip, or no trip tasks,
            // tripOrders stays null and delivery rows get no status.
            var tripversion2OrderIds = Trip?.Tasks?.Select(x => x.TaskData.OrderId.GetValueOrDefault()).ToList();
            var tripOrders = !tripversion2OrderIds.IsNullOrEmpty() ? _orderRepository.GetOrders(Session.Supplier, tripversion2OrderIds).ToList() : null;

            var taskItemViewModels = tasks.IsNullOrEmpty() ? new ObservableCollection<TaskItemViewModel>() : tasks.Select(task => ToTaskItemViewModel(task, tripOrders)).ToObservableCollection();

            // Example: the old rows are [check_in done, take_order, check_out] and the new rows
            // have the same types and names. Row 0 is kept and rows 1 and 2 are replaced. If a
            // fourth row appears, the whole list is swapped.
            try {
                // When the new list has a different length or orders tasks differently, the whole
                // new list is swapped in. Otherwise only rows not yet completed are replaced, by
                // position, so a completed row keeps its view model.
                if (Items.Count != taskItemViewModels.Count || Items.Where((x, i) => x.Task.TaskType != taskItemViewModels[i].Task.TaskType || x.Name != taskItemViewModels[i].Name).Any()) {
                    Items = taskItemViewModels;
                    return;
                }
                for (int i = 0; i < Items.Count; i++) { if (!Items[i].IsCompleted) { Items[i] = taskItemViewModels[i]; } }
            } catch (Exception) {
                Items = taskItemViewModels;
            }
        }

        /// <summary>
        /// Each non-null user is refetched by id and stored in the session. When a fetch returns
        /// null, the session keeps its existing value.
        /// </summary>
        private async Task UpdateSelectedCustomerAndUserAsync(Supplier supplier, WpUser selectedUser, WpUser selectedCustomer) {
            if (selectedUser != null) {
                var updatedUser = await _userRepository.FetchAndCacheUserAsync(supplier, selectedUser.Id);

                if (updatedUser != null) {
                    Session.SetCurrentUser(updatedUser);
                }
            }

            if (selectedCustomer != null) {
                var updatedUser = await _userRepository.FetchAndCacheUserAsync(supplier, selectedCustomer.Id);

                if (updatedUser != null) {
                    Session.SetSelectedCustomer(updatedUser);
                }
            }
        }

        private void HandleDocumentSubmissionEvents(WpOrder order) {
            // Today is taken as the UTC date. An order whose CreatedAt date equals
            // DateTime.MinValue counts as today, and orders from any other day are ignored.
            var localToday = UtcNow.Date;
            var isOrderDateToday = (order.CreatedAt.Date == MinValue ? true : order.CreatedAt.Date == localToday);
            if (!isOrderDateToday) {
                return;
            }

            // Each flag reflects the rows present when the message arrives, so an order can be
            // tied only to a task type already listed.
            var isSalesReturnTaskExist = Items.Any(i => i.Task.TaskType == "return");
            var isInvoiceTaskExist = Items.Any(i => i.Task.TaskType == "invoice");
            var isCollectPaymentTaskExist = Items.Any(i => i.Task.TaskType == "collect_payment");
            var isTakeOrderTaskExist = Items.Any(i => i.Task.TaskType == "take_order");

            // The checks run in a fixed order and the first match wins: stock count, return,
            // invoice, collect payment, then take order. For example, an invoice order with no
            // invoice row but a take_order row falls through to take_order, where it is not marked
            // for cloud insertion.
            if (order.HasStockCountEventId) {
                UpsertPendingTakeCountTakeOrderTask(order.Id, order.StockCountEventId);
                return;
            }

            if (isSalesReturnTaskExist) {
                var isDocumentTypeSalesReturn = order.DocumentTypeSlug == "credit_note";
                // An order counts as a sales return either by its credit_note document type or by
                // the configured initial sales-return status.
                var isStatusSalesReturn = order.StatusSlug == Settings.CloudSettings.Ordering.GetSalesReturnInitialOrderStatus();
                if (isDocumentTypeSalesReturn || isStatusSalesReturn) {
                    UpsertPendingDocumentRelatedTask(order.Id, "return", true);
                    return;
                }
            }

            if (isInvoiceTaskExist && order.DocumentTypeSlug == "invoice") {
                UpsertPendingDocumentRelatedTask(order.Id, "invoice", true);
                return;
            }

            // Payment is recognised only by these two status slugs.
            var isPayment = order.StatusSlug == "payment" || order.StatusSlug == "payment-to-appro";
            if (isCollectPaymentTaskExist && isPayment) {
                UpsertPendingDocumentRelatedTask(order.Id, "collect_payment", true);
                return;
            }

            if (isTakeOrderTaskExist) {
                UpsertPendingDocumentRelatedTask(order.Id);
            }
        }

        /// <summary>
        /// Does nothing when no take_count_take_order row is listed. Otherwise it hands that task,
        /// the order id, the stock count event id and the visit details to the repository.
        /// </summary>
        private void UpsertPendingTakeCountTakeOrderTask(int? orderId, int? stockCountEventId) {
            var takeOrderTaskViewModel = Items.FirstOrDefault(i => i.Task.TaskType == "take_count_take_order");

            if (takeOrderTaskViewModel != null) {
                var selectedCustomer = InitialParameter.User;
                var visitDate = InitialParameter.VisitDate;
                var isUserToVisit = InitialParameter.IsUserToVisit;

                _taskRepository.UpsertPendingTakeCountTakeOrderTask(takeOrderTaskViewModel.Task, selectedCustomer,
                                                                    CurrentSupplier, orderId, stockCountEventId, visitDate, isUserToVisit);
            }
        }

        /// <summary>
        /// Uses the first row of the given type and does nothing if there is none. Return, invoice
        /// and collect payment callers pass true for the cloud flag, while the take_order call uses
        /// the default false.
        /// </summary>
        private void UpsertPendingDocumentRelatedTask(int? orderId, string taskType = "take_order", bool toInsertPendingTaskToCloud = false) {
            var taskViewModel = Items.FirstOrDefault(i => i.Task.TaskType == taskType);

            if (taskViewModel != null) {
                var selectedCustomer = InitialParameter.User;
                var visitDate = InitialParameter.VisitDate;
                var isUserToVisit = InitialParameter.IsUserToVisit;

                _taskRepository.UpsertPendingDocumentRelatedTask(taskViewModel.Task, CurrentSupplier, selectedCustomer,
                                                                 orderId, visitDate, isUserToVisit, toInsertPendingTaskToCloud);
            }
        }

        /// <summary>
        /// Each time the page appears, the list is rebuilt from local data only and no fetch is
        /// made.
        /// </summary>
        public override void ViewAppeared() {
            base.ViewAppeared();

            UpdateItems();
        }
    }
}
