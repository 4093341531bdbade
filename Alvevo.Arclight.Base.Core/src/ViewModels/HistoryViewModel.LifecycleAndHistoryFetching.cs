/*
 * Sets up the history screen and loads the documents it lists. Initialize sets menu visibility and
 * subscribes to events in the background. ViewAppearing picks and initializes a history strategy,
 * or requests API data when no user is given. ViewAppeared builds the reactive commands and reads
 * pending orders from the local database on first appearance. Task, trip and stock count data come
 * from repositories and services, land in the shared _sourceCache, and keep their paging state on
 * SelectedDocumentView (LoadMoreOffset, FetchMoreStartingDate), while FilterFunction decides which
 * cached items the selected document view shows.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Models.Alvevo;
using Models.Laravel;
using Refit;
using Repositories;
using Services.HistoryStrategy;
using Parameters;
using Results;
using ItemViewModels;
using ItemViewModels.HistoryItemViewModels;
using DynamicData;
using System.Threading.Tasks;
using Models.WordPress;
using Models.WordPress.Tasks;
using Newtonsoft.Json;
using System;
using global::Humanizer;
using Services.Tasks;
using J2N.Collections.Generic.Extensions;
using WpUser = Models.WordPress.WpUser;
using Enums;
using MvvmCross;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Models.WordPress.StockCount;
using Services;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;

public partial class HistoryViewModel : BasePriceViewModelWithResult<HistoryParameter, OrdersResult>
{
    /// <summary>
    /// Returns an empty list when there is no price approval filter or its checkbox is off;
    /// otherwise the Code of each selected option, with null SelectionOptions treated as none.
    /// Options A (selected) and B (not selected) give ["A"].
    /// </summary>
    private List<string> SelectedPriceApprovalStatuses
    {
        get
        {
            var selectedStatusCodes = new List<string>();
            var selectedStatus = PriceApprovalStatusFilter;
            if (selectedStatus == null)
            {
                return selectedStatusCodes;
            }

            if (!IsPriceApprovalStatusChecked)
            {
                return selectedStatusCodes;
            }

            selectedStatusCodes = (selectedStatus.SelectionOptions ?? new List<FilterOptionItemViewModel>())
                .Where(x => x.IsSelected)
                .Select(x => x.Code)
                .ToList();
            return selectedStatusCodes;
        }
    }

    /// <summary>
    /// Mutates WpOrder items in place by setting their three status visibility flags, then returns
    /// the same instance; other item types pass through untouched.
    /// </summary>
    private IHistoryData HistoryDataBasedOnStatusFilter(IHistoryData historyDataItem)
    {
        if (historyDataItem is WpOrder wpOrder)
        {
            wpOrder.IsTransferStatusVisible = GetIsTransferStatusVisible(wpOrder);
            wpOrder.IsPackStatusVisible = GetIsPackStatusVisible(wpOrder);
            wpOrder.IsPriceApprovalStatusVisible = GetIsPriceApprovalStatusVisible(wpOrder);
        }

        return historyDataItem;
    }

    /// <summary>
    /// Sums UntransferredQuantity over all line items, so an empty list gives 0 and quantities 2
    /// and 3.5 give 5.5.
    /// </summary>
    private decimal GetUntransferredQuantity(IList<WpLineItem> lineItems)
    {
        var quantity = 0M;

        foreach (var lineItem in lineItems)
        {
            quantity += lineItem.UntransferredQuantity;
        }

        return quantity;
    }

    /// <summary>
    /// The first matching rule wins, so the order matters: a stock operation parameter beats trip
    /// selection, and both beat the app flavour. A rep configuration gets RepHistoryStrategy even
    /// if it is also direct, and DriveHistoryStrategy is the fallback. Each call builds a new
    /// instance through the MvvmCross IoC container.
    /// </summary>
    private IHistoryStrategy SetStrategy()
    {
        if (InitialParameter != null && InitialParameter.IsInventoryStockOperation)
        {
            return Mvx.IoCProvider.IoCConstruct<StockOperationHistoryStrategy>();
        }

        if (InitialParameter != null && InitialParameter.IsTripDocumentSelection)
        {
            return Mvx.IoCProvider.IoCConstruct<TripHistoryStrategy>();
        }

        if (AppConfiguration.IsRep)
        {
            return Mvx.IoCProvider.IoCConstruct<RepHistoryStrategy>();
        }
        
        if (AppConfiguration.IsDirectOrWhiteLabel || IsDirectB2C)
        {
            return Mvx.IoCProvider.IoCConstruct<DirectHistoryStrategy>();
        }

        if (AppConfiguration.IsInventory)
        {
            return Mvx.IoCProvider.IoCConstruct<InventoryHistoryStrategy>();
        }

        return Mvx.IoCProvider.IoCConstruct<DriveHistoryStrategy>();
    }

    public override Task Initialize()
    {
        // The menu button shows only in rep apps where at least one workflow constraint has a
        // target order status and applies to CurrentUser.
        if (Settings.CloudSettings.Ordering.WorkflowConstraints.Where(c => c?.OrderStatuses?.To != null && c.IsFor(CurrentUser)).Any() &&
            AppConfiguration.IsRep)
        {
            IsMenuButtonVisible = true;
        }
        else
        {
            IsMenuButtonVisible = false;
        }

        // Event subscriptions are started through RunInBackground, and Initialize returns a
        // completed task without waiting for them.
        RunInBackground(() =>
        {
            SubscribeToEvents();
        }, false, false);

        return Task.CompletedTask;
    }
        
    public override void ViewAppearing()
    {
        base.ViewAppearing();

        // HasViewAppeared is set only in ViewAppeared, so this setup runs on every appearing until
        // the view has first appeared.
        if (!HasViewAppeared)
        {
            // Without a user in the parameter, only FetchApiRequired runs; lookup lists and the
            // history strategy are not set up on this pass.
            if (InitialParameter?.User == null)
            {
                FetchApiRequired();
                return;
            }

            CurrencySymbol = Settings.CurrencySymbol;
            Representatives = _userRepository.GetRepresentatives(CurrentSupplier);
            Drivers = _userRepository.GetDrivers(CurrentSupplier);
            PaymentMethods = _paymentService.GetPaymentMethods(PaymentMode.Delayed, Session.CurrentUser);

            // The strategy must exist and be initialized with this view model before
            // FilterFunction's predicates call into _historyStrategy.
            _historyStrategy = SetStrategy();
            _historyStrategy.Initialize(this);
            (_historyStrategy as BaseHistoryStrategy).IsBulkStatusChange = false;
        }
    }

    public override void ViewAppeared()
    {
        base.ViewAppeared();

        // The bulk status UI and CurrentUser are refreshed on every appearance; everything after
        // the guard runs only the first time.
        UpdateBulkStatusChangeUi();
        CurrentUser = Session.CurrentUser;

        if (HasViewAppeared)
        {
            return;
        }

        // Set before the one-time setup so later ViewAppeared calls return early and do not
        // rebuild commands or reload pending orders.
        HasViewAppeared = true;
        HasSelectedOrderItems = true;
        InitializeReactiveCommand();
        GetPendingOrdersFromLocalDatabase();
    }

    private bool IsSelectingCustomer()
    {
        return SelectedCustomer?.User != null;
    }

    /// <summary>
    /// Finds the default document code in DocumentCodes, ignoring case, and returns its index. With
    /// codes ["orders", "invoices"] and default "INVOICES" the result is 1. An empty default, an
    /// empty list or no match all give 0, the same as a match on the first entry.
    /// </summary>
    private int GetDefaultDocumentIndex()
    {
        var defaultDocumentCode = DefaultDocumentCode;
        if (string.IsNullOrEmpty(defaultDocumentCode))
        {
            return 0;
        }

        var documents = DocumentCodes;

        if (documents.IsNullOrEmpty())

        {
            return 0;
        }

        for (var i = 0; i < documents.Count; i++)
        {
            if (documents[i].Equals(defaultDocumentCode, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }
        
        return 0;
    }

    /// <summary>
    /// Empty when there is no initial parameter, which makes GetDefaultDocumentIndex fall back to
    /// 0.
    /// </summary>
    private string DefaultDocumentCode => InitialParameter == null
        ? string.Empty : InitialParameter.DefaultDocumentCode;

    public override void ViewDisappeared()
    {
        base.ViewDisappeared();
    }

    /// <summary>
    /// The service call is synchronous, so the loading bar is raised and cleared in the same run
    /// and the result is wrapped in a completed task.
    /// </summary>
    private Task<IList<WpStockCountEvent>> GetStockCountEvents(Supplier supplier)
    {
        ShowLoadingBar = true;

        var stockCountEvents = _stockCountService.GetVisibleStockCountEvents(supplier, UserToQuery, CurrentUser);

        ShowLoadingBar = false;
        return Task.FromResult(stockCountEvents);
    }

    private Task<IList<WpTask>> GetTaskHistory(Supplier supplier)
    {
        ShowLoadingBar = true;

        // Offset paging: the current LoadMoreOffset is passed in and the returned offset is
        // stored, so the next call continues where this one stopped.
        var (newOffset, tasks) = _taskHistoryService.GetTasksMore(SelectedDocumentView.LoadMoreOffset, LoadMoreConsecutiveLoadsThreshold, TaskCountThresholdForUI, CurrentUser.Id, supplier);
        SelectedDocumentView.LoadMoreOffset = newOffset;

        ShowLoadingBar = false;
        return Task.FromResult(tasks);
    }

    private Task<IList<WpTask>> GetTaskHistoryLoadMore(Supplier supplier)
    {
        ShowLoadingBar = true;
        // The anchor defaults to now; when the first displayed item is a task item, the earliest
        // Date among the displayed items is used so the next page starts below what is already
        // shown.
        var timestamp = DateTime.Now;

        if (!ItemsRx.IsNullOrEmpty() && ItemsRx.FirstOrDefault() is HistoryTaskItemViewModel)
        {
            timestamp = ItemsRx.Min(i => ((HistoryTaskItemViewModel)i).Date);
        }

        // Same offset bookkeeping as GetTaskHistory, but paging is anchored on the timestamp.
        var (newOffset, tasks) = _taskHistoryService.GetTasksMoreV2(timestamp, SelectedDocumentView.LoadMoreOffset, LoadMoreConsecutiveLoadsThreshold, TaskCountThresholdForUI, CurrentUser.Id, supplier);
        SelectedDocumentView.LoadMoreOffset = newOffset;

        ShowLoadingBar = false;
        return Task.FromResult(tasks);
    }

    /// <summary>
    /// Unlike GetStockCountEvents, this awaits a fetch that also caches the events before returning
    /// them.
    /// </summary>
    private async Task<IList<WpStockCountEvent>> FetchAndCacheStockCountEventsAsync(Supplier supplier)
    {
        ShowLoadingBar = true;

        var stockCountEvents = await _stockCountService
            .FetchAndCacheVisibleStockCountEventsAsync(supplier, UserToQuery, CurrentUser);

        ShowLoadingBar = false;
        return stockCountEvents;
    }

    /// <summary>
    /// Loads tasks from one week before the view's fetch-more date up to now, and widens to one
    /// month back when the first batch is small. Each batch is added to _sourceCache, and
    /// FetchMoreStartingDate moves back to the earliest date requested.
    /// </summary>
    private async Task FirstTimeLoadActivityAsync()
    {
        ShowLoadingBar = true;
        var shortFetchingStartingDate = SelectedDocumentView.FetchMoreStartingDate.Date;
        var oneWeekBeforeFetchingStartingDate = shortFetchingStartingDate.AddDays(-7);
        var oneMonthBeforeFetchingStartingDate = shortFetchingStartingDate.AddMonths(-1);

        var taskHistory = await _taskRepository.FetchAndCacheTaskHistoryAsync(CurrentSupplier, CurrentUser.Id, null, false, oneWeekBeforeFetchingStartingDate, DateTime.Now);

        _sourceCache.AddOrUpdate(taskHistory);
        SelectedDocumentView.FetchMoreStartingDate = oneWeekBeforeFetchingStartingDate;

        // Fewer than 10 tasks in the week triggers the wider one-month fetch.
        if (taskHistory.Count < 10)
        {
            var taskHistory2 = await _taskRepository.FetchAndCacheTaskHistoryAsync(CurrentSupplier, CurrentUser.Id, null, false, oneMonthBeforeFetchingStartingDate, DateTime.Now);

            _sourceCache.AddOrUpdate(taskHistory2);
            SelectedDocumentView.FetchMoreStartingDate = oneMonthBeforeFetchingStartingDate;
        }

        // The final adjustment is based on the first (one-week) batch only, after any widening.
        SelectedDocumentView.SetFetchMoreStartingDateBasedOnTasks(taskHistory);
        ShowLoadingBar = false;
    }

    private async Task<IList<WpTask>> FetchCacheAndGetTaskHistoryBasedOnRepresentativeIdAsync(Supplier supplier, DateTime? fromTimestamp = null, DateTime? toTimestamp = null)
    {
        // The activity view with filters and no explicit range returns an empty list without
        // fetching.
        if (SelectedDocumentViewGroup?.Code?.Equals("activity") is true &&
            HasFilters && 
            !fromTimestamp.HasValue &&
            !toTimestamp.HasValue)
        {
            return new List<WpTask>();
        }
        
        ShowLoadingBar = true;
        
        // Both bounds must be present for a ranged fetch; with only one the method takes the
        // default path. Ranged results go straight into _sourceCache and the method returns an
        // empty list.
        if (fromTimestamp.HasValue && toTimestamp.HasValue)
        {
            var fromTimestampValue = fromTimestamp.Value;
            var toTimestampValue = toTimestamp.Value;

            await _taskRepository.FetchAndCacheAllTaskHistoryAsync(supplier, CurrentUser.Id, fromTimestampValue,
                canPerformTask: true, toTimestamp: toTimestampValue);
            var filteredTasks =
                _taskHistoryService.GetTasksBasedOnTimestamp(fromTimestampValue, toTimestampValue, CurrentUser.Id, supplier);

            _sourceCache.AddOrUpdate(filteredTasks);
            ShowLoadingBar = false;
            return new List<WpTask>();
        }
        
        // Default path: fetch from the date part of FetchMoreStartingDate, move that date based on
        // all cached tasks, then return a page through GetTaskHistoryLoadMore, which raises the
        // loading bar again.
        await _taskRepository.FetchAndCacheAllTaskHistoryAsync(supplier, CurrentUser.Id,
            SelectedDocumentView.FetchMoreStartingDate.Date, canPerformTask: true);
        var tasks = _taskHistoryService.GetAllTasks(supplier, CurrentUser.Id);
        SelectedDocumentView.SetFetchMoreStartingDateBasedOnTasks(tasks);
        
        ShowLoadingBar = false;
        return await GetTaskHistoryLoadMore(CurrentSupplier);
    }

    /// <summary>
    /// Fetches from the start of today and returns tasks at day offset 0.
    /// </summary>
    private async Task<IList<WpTask>> FetchAndCacheLatestTasksByRepresentativeIdAsync(Supplier supplier)
    {
        ShowLoadingBar = true;

        await _taskRepository.FetchAndCacheAllTaskHistoryAsync(supplier, CurrentUser.Id,
            DateTime.Now.Date, canPerformTask: true);

        ShowLoadingBar = false;
        return _taskHistoryService.GetTasksBasedOnDayOffset(0, CurrentUser.Id, supplier);
    }

    private async Task<IList<WpOrder>> FetchAndCacheAndGetTripDocumentsByRepresentativeIdAsync(Supplier supplier)
    {
        ShowLoadingBar = true;

        // Trips are fetched and cached along with drivers, the documents are annotated, and the
        // fetch-more date then follows the trips.
        var (orders, trips) = await _tripService.FetchAndCacheTripsAndDriversThenAnnotateDocumentsAsync(supplier,
            CurrentUser.Id, TaskCountThresholdForUI);
        
        SelectedDocumentView.SetFetchMoreStartingDateBasedOnTrips(trips);
        
        ShowLoadingBar = false;
        return orders;
    }

    private void FetchAndCacheLatestTripDocumentsByRepresentativeIdAsync(Supplier supplier)
    {
        ShowLoadingBar = true;
        ShowLoadingBar = false;
    }

    /// <summary>
    /// The returned predicate reads SelectedDocumentView, InitialParameter and _historyStrategy
    /// each time it runs, not when it is built. Branches are tried in order: stock count view, task
    /// views, trip views, other orders; any other item is rejected.
    /// </summary>
    private Func<IHistoryData, bool> FilterFunction(List<string> statuses, ObservableCollection<BaseFilter> filters,
        string searchText)
    {
        return historyItem =>
        {
            if (SelectedDocumentView.Code == "stock_count")
            {
                return historyItem is WpStockCountEvent wpStockCountEvent &&
                       _historyStrategy.FilterStockCountPredicate(wpStockCountEvent, searchText);
            }

            if (IsTaskRelatedDocumentView)
            {
                if (historyItem is WpTask wpTask)
                {
                    var representativeMatches = true;
                    // With a user in the parameter, a task matches when either its CustomerUserId
                    // or its LvCustomerUserId equals that user's Id.
                    if (InitialParameter?.User != null)
                    {
                        representativeMatches = wpTask.CustomerUserId == InitialParameter.User.Id ||
                                                wpTask.LvCustomerUserId == InitialParameter.User.Id;
                    }

                    var taskTypeMatchesSelectedDocumentView = FilterByTaskTypeWithSelectedDocumentView(SelectedDocumentView.Code, wpTask);
                    // Only the first filter is checked, and only when it is a DateRangeFilter.
                    // Tasks without a timestamp, or ranges missing either end, are excluded.
                    if (!filters.IsNullOrEmpty() && filters.FirstOrDefault() is DateRangeFilter)
                    {
                        var firstFilter = filters.FirstOrDefault();
                        var dateRangeFilter = firstFilter as DateRangeFilter;
                        var timestamp = wpTask.Timestamp;
                        DateTime? fromDate = dateRangeFilter.StartDate;
                        DateTime? toDate = dateRangeFilter.EndDate;
                        if (!timestamp.HasValue)
                        {
                            return false;
                        }

                        if (!fromDate.HasValue || !toDate.HasValue)
                        {
                            return false;
                        }

                        fromDate = dateRangeFilter.StartDate.Value.Date;
                        // The start is cut to midnight and the end is stretched to 23:59:59 of its
                        // day, so a task at 18:30 on the end date still passes.
                        toDate = dateRangeFilter.EndDate.Value.Date.AddDays(1).AddSeconds(-1);

                        if (timestamp.HasValue && fromDate.HasValue && toDate.HasValue)
                        {
                            if (timestamp < fromDate || timestamp > toDate)
                            {
                                return false;
                            }
                        }
                    }
                    return representativeMatches && taskTypeMatchesSelectedDocumentView;
                }

                return false;
            }
            
            // Trip views show only orders flagged ShouldDocumentAppearInTripDocumentViews that
            // also pass the strategy predicate.
            if (historyItem is WpOrder wpDriverTrip && IsTripRelatedDocumentView)
            {
                var order = historyItem as WpOrder;
                return order.ShouldDocumentAppearInTripDocumentViews && _historyStrategy.FilterPredicate(order, statuses, filters, searchText);
            }
            
            if (historyItem is WpOrder)
            {
                var order = historyItem as WpOrder;
                // The current view code is stamped on the order before FilterPredicate is called.
                order.SelectedHistoryDocumentStatus = SelectedDocumentView?.Code ?? string.Empty;
                var predicateResult = _historyStrategy.FilterPredicate(order, statuses, filters, searchText);

                // Each of the three visibility checks can veto the strategy's result, which is
                // computed first.
                if (!IsOrderBasedOnTransferStatusVisible(order))
                {
                    return false;
                }

                if (!IsOrderBasedOnPackStatusVisible(order))
                {
                    return false;
                }

                if (!IsOrderBasedOnPriceApprovalStatusVisible(order))
                {
                    return false;
                }

                return predicateResult;
            }

            return false;
        };
    }

    /// <summary>
    /// True when the initial parameter carries a FilterFrom value.
    /// </summary>
    private bool ShouldFilterDateParameter()
    {
        return InitialParameter?.FilterFrom != null;
    }
}
