/*
 * Computes and validates bulk order status changes, and drives filtering and searching of the
 * order history list. A status change starts in GetPossibleStatusesToChangeTo, which builds the
 * allowed targets from workflow constraints and stores problems in shared fields.
 * ValidateSelectedOrders reads those fields, so it must run after that method.
 * ConfirmChangeStatusMessageAsync and UpdateOrderStatusAsync then validate every order and send
 * one bulk request in the background. Filter and search paths fetch orders and merge them into
 * _sourceCache with AddOrUpdate, which adds or updates entries but does not remove existing ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.HistoryStrategy;
using Alvevo.Arclight.Base.Core.Services.Validators;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using DynamicData;
using Xamarin.Forms;

// ReSharper disable ExplicitCallerInfoArgument

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class HistoryViewModel : BasePriceViewModelWithResult<HistoryParameter, OrdersResult>
    {
        /// <summary>
        /// Resets MultipleStatusesInSelectedOrders and BlankStatusNameList first, so they describe
        /// only the orders passed in this call. For each order, the allowed targets are the To
        /// slugs of constraints that start from the order's StatusSlug and apply to the current
        /// user. Each slug is mapped to a custom status, slugs with no match are dropped, and the
        /// rest are sorted by Name. The result holds slugs when getStatusName is false and names
        /// when it is true.
        /// </summary>
        private IList<string> GetPossibleStatusesToChangeTo(List<WpOrder> orders, bool getStatusName = false)
        {
            MultipleStatusesInSelectedOrders = false;
            BlankStatusNameList = new List<string>();

            var allStatuses = Settings.SettingsPortal.CustomOrderStatuses;
            // Takes the first selected order's display name and looks it up by Name; an empty list
            // throws at First(), and a name that matches no custom status falls back to the
            // order's own display name.
            SelectedOrdersOriginalStatusSlug = allStatuses.FirstOrDefault(status => status.Name == orders.First().Status)?.Name ?? orders.First().Status;

            var currentUser = CurrentUser;
            var statusesToCheckAgainst = new List<string>();
            var distinctsStatuses = new List<string>();
            foreach (var order in orders)
            {
                var fromStatusSlug = order.StatusSlug;

                // Constraints that are null, or that have a null OrderStatuses or To, are skipped.
                // Distinct removes slugs offered by more than one constraint before the lookup.
                var validStatuses = Settings.CloudSettings.Ordering.WorkflowConstraints
                    .Where(c => c?.OrderStatuses?.To != null && c.IsFrom(fromStatusSlug) && c.IsFor(currentUser))
                    .SelectMany(c => c.OrderStatuses.To)
                    .Distinct()
                    .Select(statusSlug => allStatuses.FirstOrDefault(status => status.Slug == statusSlug))
                    .Where(status => status != null)
                    .OrderBy(status => status.Name)
                    .ToList();

                // Slug mode returns the union of all orders' target slugs in first-seen order, and
                // it is the only mode that can set the mismatch flag.
                if (!getStatusName)
                {
                    statusesToCheckAgainst = validStatuses
                            .Select(status => status.Slug).ToList();

                    // The first order only seeds the set. A later order flags a mismatch when it
                    // offers some slug not seen yet or lacks a slug seen before. For example, if
                    // A offers {x,y} and B offers {x,z}, the flag is set by z.
                    if (distinctsStatuses.Count > 0 && statusesToCheckAgainst.Count > 0)
                    {
                        // Catches a slug seen earlier that this order lacks. For example, if A
                        // offers {x,y} and B offers {x}, the flag is set by y. An order with no
                        // targets skips both checks and never sets the flag.
                        if (distinctsStatuses.Any(seen => !statusesToCheckAgainst.Contains(seen)))
                        {
                            MultipleStatusesInSelectedOrders = true;
                        }

                        // Catches the reverse case: this order offers a slug that no earlier order
                        // offered.
                        foreach (var uniqueStatus in statusesToCheckAgainst)
                        {
                            if (!distinctsStatuses.Contains(uniqueStatus))
                            {
                                MultipleStatusesInSelectedOrders = true;
                            }
                        }
                    }

                    // Merges this order's slugs into the union only after the comparison, so each
                    // order is checked against the orders before it.
                    foreach (var uniqueStatus in statusesToCheckAgainst)
                    {
                        if (!distinctsStatuses.Contains(uniqueStatus))
                        {
                            distinctsStatuses.Add(uniqueStatus);
                        }
                    }
                }
                else
                {
                    // Name mode never sets MultipleStatusesInSelectedOrders. Once any order has
                    // targets, the original status name comes first, followed by the target names.
                    // For example, with original "Processing" and targets {"Completed","Shipped"},
                    // the result is ["Processing","Completed","Shipped"]. A target equal to the
                    // original name is not repeated.
                    statusesToCheckAgainst = validStatuses
                            .Select(status => status.Name).ToList();

                    if (statusesToCheckAgainst.Any())
                    {
                        foreach (var uniqueStatus in statusesToCheckAgainst)
                        {
                            if (!distinctsStatuses.Contains(SelectedOrdersOriginalStatusSlug))
                            {
                                distinctsStatuses.Add(SelectedOrdersOriginalStatusSlug);
                            }

                            if (!distinctsStatuses.Contains(uniqueStatus))
                            {
                                distinctsStatuses.Add(uniqueStatus);
                            }
                        }
                    }
                }

                // Runs in both modes and uses only this order's list, so each order with no
                // allowed target adds its Status display value once.
                if (!statusesToCheckAgainst.Any() && !BlankStatusNameList.Contains(order.Status))
                {
                    BlankStatusNameList.Add(order.Status);
                }
            }

            return distinctsStatuses;
        }

        /// <summary>
        /// Builds error messages from the fields set by the last GetPossibleStatusesToChangeTo
        /// call, plus the draft flag on SelectedOrders. Each message is added through
        /// AddCurrentErrorMessages, so a draft error appears once even when several drafts are
        /// selected.
        /// </summary>
        private void ValidateSelectedOrders(IList<string> statusSlugsList)
        {
            // Both lists are cleared only when ChangeStatusErrorMessages already holds entries.
            if (ChangeStatusErrorMessages.Count > 0)
            {
                ClearValidatorErrorMessage();
            }

            if (BlankStatusNameList.Count > 0)
            {
                foreach (var item in BlankStatusNameList)
                {
                    // The placeholder is filled with the order's Status display value collected in
                    // BlankStatusNameList.
                    var blankStatusMessage = string.Format(AppResource.BlankStatusError, item);
                    AddCurrentErrorMessages(blankStatusMessage);
                }
            }

            foreach (var order in SelectedOrders)
            {
                if (order.IsDraftOrder)
                {
                    AddCurrentErrorMessages(AppResource.BulkStatusDraftOrderError);
                }
            }

            if (MultipleStatusesInSelectedOrders)
            {
                AddCurrentErrorMessages(AppResource.MultipleStatusError);
            }

            // When targets exist and no blank, draft or mixed-status problem was found, everything
            // is cleared.
            if (statusSlugsList.Any() && BlankStatusNameList.Count == 0 && !MultipleStatusesInSelectedOrders
                && !SelectedOrders.Any(order => order.IsDraftOrder))
            {
                ClearValidatorErrorMessage();
            }

            // Copies the collected messages only into an empty displayed collection, and the
            // assignment replaces that collection instance rather than adding to it.
            if (CurrentErrorMessages.Count > 0 && ChangeStatusErrorMessages.Count == 0)
            {
                ChangeStatusErrorMessages = CurrentErrorMessages.ToObservableCollection();
            }
        }

        /// <summary>
        /// Skips a message the list already holds, so repeated checks do not show the same text
        /// twice.
        /// </summary>
        private void AddCurrentErrorMessages(string message)
        {
            if (!CurrentErrorMessages.Contains(message))
            {
                CurrentErrorMessages.Add(message);
            }
        }

        private void ClearValidatorErrorMessage()
        {
            CurrentErrorMessages.Clear();
            ChangeStatusErrorMessages.Clear();
        }

        /// <summary>
        /// Nothing is sent when the user cancels. The question shows SelectedNewStatus, the display
        /// name, while the request later uses SelectedNewStatusSlug.
        /// </summary>
        private async Task ConfirmChangeStatusMessageAsync()
        {
            var confirm = await Dialog.ConfirmAsync(string.Format(AppResource.ChangeStatusToQuestion, SelectedNewStatus),
                AppResource.ChangeStatusTo,
                AppResource.Confirm,
                AppResource.Cancel);

            if (!confirm)
            {
                return;
            }

            await UpdateOrderStatusAsync(SelectedOrders);
        }

        /// <summary>
        /// Every order is validated before any request is built. The first failing order shows its
        /// message and ends the whole batch, so no order is changed. The request carries only order
        /// ids, with StatusKey and StatusType, and SelectedNewStatusSlug as the new value.
        /// </summary>
        private async Task UpdateOrderStatusAsync(List<WpOrder> orders)
        {
            var documentList = new List<WpDocumentBulk>();

            foreach (var order in orders)
            {
                var result = ValidateOrder(order);
                if (result.IsFailed)
                {
                    await Dialog.AlertAsync(result.Message);
                    return;
                }

                var documentBulk = new WpDocumentBulk
                {
                    Id = order.Id
                };

                if (!documentList.Contains(documentBulk))
                {
                    documentList.Add(documentBulk);
                }
            }

            var documentBulkStatus = new WpDocumentBulkModel
            {
                DocumentsBulk = documentList,
                Key = StatusKey,
                Type = StatusType,
                Value = SelectedNewStatusSlug
            };

            // The model is stored in DocumentBulkStatusChange, and the background work reads that
            // property, not a local variable.
            DocumentBulkStatusChange = documentBulkStatus;

            // The request and the local updates run inside RunInBackground and are not awaited
            // here.
            RunInBackground(async () =>
            {
                var result = await _transaction.BulkStatusChangeAsync(DocumentBulkStatusChange);
                if (result)
                {
                    // Updates SelectedOrders, not the orders parameter. The two are the same list
                    // when this method is reached from ConfirmChangeStatusMessageAsync. The new
                    // slug and name are written locally only after the server reports success. On
                    // failure, no local state changes.
                    foreach (var order in SelectedOrders)
                    {
                        order.StatusSlug = SelectedNewStatusSlug;
                        order.Status = SelectedNewStatus;

                    }

                    // Persists the changed orders in the repository, then refreshes the displayed
                    // list through the cache so both stay in step.
                    _orderRepository.UpsertOrders(CurrentSupplier,SelectedOrders);
                    _sourceCache.AddOrUpdate(SelectedOrders);

                    Dialog.Alert(AppResource.OrdersUpdatedSuccessful);
                }
                else
                {
                    Dialog.Alert(AppResource.OrdersUpdatedFailed);
                }
            });
        }

        /// <summary>
        /// Builds a new validator for each order from the current Settings, repository and Session,
        /// so it sees their state at call time.
        /// </summary>
        private ValidatorResult ValidateOrder(WpOrder order)
        {
            var validator = new CheckoutAddonValidator(Settings, _orderRepository, Session);

            return validator.Validate(order);
        }

        /// <summary>
        /// Raises change notifications for derived properties that depend on selection and
        /// validation, so bound views re-read them together.
        /// </summary>
        private void UpdateBulkStatusChangeUi()
        {
            RaisePropertyChanged(() => CanChangeStatus);
            RaisePropertyChanged(() => ChangeStatusErrorMessages);
            RaisePropertyChanged(() => IsValidationFailing);
            RaisePropertyChanged(() => DisplayErrorItemsString);
            RaisePropertyChanged(() => DisplayIsSelectedCount);
        }

        private bool _isFilterApplied;
        public bool IsFilterApplied
        {
            get => _isFilterApplied;
            set
            {
                if (_isFilterApplied == value)
                {
                    return;
                }

                _isFilterApplied = value;
                RaisePropertyChanged(() => IsFilterApplied);
            }
        }

        private bool _isFilterTampered;
        public bool IsFilterTampered
        {
            get => _isFilterTampered;
            set
            {
                if (_isFilterTampered == value)
                {
                    return;
                }

                // Also notifies the two command properties. Their getters create a new Command on
                // every read, so the notification makes bindings fetch a fresh instance.
                _isFilterTampered = value;
                RaisePropertyChanged(() => ToggleMultiSelectCommand);
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => IsFilterTampered);
            }
        }

        private bool _hasFilters;
        public bool HasFilters
        {
            get => _hasFilters;
            set
            {
                if (_hasFilters == value)
                {
                    return;
                }

                _hasFilters = value;
                RaisePropertyChanged(() => HasFilters);
            }
        }

        private ObservableCollection<BaseFilter> _filters = new ObservableCollection<BaseFilter>();
        public ObservableCollection<BaseFilter> Filters
        {
            get => _filters;
            set
            {
                // Equals here compares collection references, so only assigning a different
                // instance raises notifications. Adding or removing filters inside the same
                // collection raises none of them.
                if (Equals(Filters, value))
                {
                    return;
                }

                _filters = value;

                // The named filter lookups and their checked flags are computed from Filters on
                // every read, so each one is re-notified when the collection is replaced.
                RaisePropertyChanged(() => ToggleMultiSelectCommand);
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => TransferStatusFilter);
                RaisePropertyChanged(() => SelectedTransferStatuses);
                RaisePropertyChanged(() => IsTransferStatusChecked);
                RaisePropertyChanged(() => PackStatusFilter);
                RaisePropertyChanged(() => SelectedPackStatuses);
                RaisePropertyChanged(() => IsPackStatusChecked);
                RaisePropertyChanged(() => PriceApprovalStatusFilter);
                RaisePropertyChanged(() => SelectedPriceApprovalStatuses);
                RaisePropertyChanged(() => IsPriceApprovalStatusChecked);
                RaisePropertyChanged(() => Filters);
            }
        }

        public ICommand ShowFilterCommand => new Command(ShowFilter);

        /// <summary>
        /// Shows the shared bottom popup in its filter mode.
        /// </summary>
        void ShowFilter()
        {
            CurrentBottomPopup = PopupType.Filters;
            IsPopupVisible = true;
        }

        public ICommand ApplyFiltersCommand => new Command(() => ApplyFilters());

        /// <summary>
        /// A missing filter reads as unchecked.
        /// </summary>
        bool IsTransferStatusChecked => TransferStatusFilter?.IsChecked ?? false;
        bool IsPackStatusChecked => PackStatusFilter?.IsChecked ?? false;
        bool IsPriceApprovalStatusChecked => PriceApprovalStatusFilter?.IsChecked ?? false;

        /// <summary>
        /// Each lookup scans Filters again on every read and takes the first toggle filter whose
        /// Name matches, ignoring case. A null Name counts as empty and never matches.
        /// </summary>
        ToggleMultiSelectionFilter TransferStatusFilter => Filters.OfType<ToggleMultiSelectionFilter>().ToList().FirstOrDefault(x => "Transfer Status".Equals(x.Name ?? "", StringComparison.OrdinalIgnoreCase));
        ToggleMultiSelectionFilter PackStatusFilter => Filters.OfType<ToggleMultiSelectionFilter>().ToList().FirstOrDefault(x => "Pack Status".Equals(x.Name ?? "", StringComparison.OrdinalIgnoreCase));
        ToggleMultiSelectionFilter PriceApprovalStatusFilter => Filters.OfType<ToggleMultiSelectionFilter>().ToList().FirstOrDefault(x => "Approval Status".Equals(x.Name ?? "", StringComparison.OrdinalIgnoreCase));

        public Command ClosePopupCommand => new Command(async () => await ClosePopupAsync());

        /// <summary>
        /// Hides the coupon popup and returns whatever UpdateUiAsync reports.
        /// </summary>
        private async Task<bool> ClosePopupAsync()
        {
            IsRedemptionCouponPopupVisible = false;
            return await UpdateUiAsync();
        }

        /// <summary>
        /// Closes the popup and then takes one of two paths. The activity group with at least one
        /// filter takes the early branch. Every other view either returns unchanged or refetches
        /// orders, saves the display preference and clears the initial filter parameters.
        /// </summary>
        void ApplyFilters()
        {
            DateTime? localOrderDateTimeMin;
            DateTime? fetchOrderDateTimeMin;
            Int32? userId = UserToQuery?.Id;

            IsPopupVisible = false;

            if (SelectedDocumentViewGroup?.Code?.Equals("activity") == true && !Filters.IsNullOrEmpty())
            {
                var dateFilter = Filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Date Range");
                var startDate = dateFilter?.StartDate;
                var endDate = dateFilter?.EndDate;
                // Loads the first page with the current statuses and search text, then adds the
                // orders matched by the filters. Both results are merged into the cache, and this
                // branch returns without saving display preferences.
                async Task QueryOrders()
                {
                    var result = _historyStrategy.GetOrdersMore(0, LoadMoreConsecutiveLoadsThreshold, OrderCountThresholdForUI,
                        userId, CurrentSupplier, SelectedDocumentStatuses, SearchText);

                    _sourceCache.AddOrUpdate(result.Item2);

                    var orderNumbers = _historyStrategy.GetOrdersBasedOnFilters(CurrentSupplier, userId, Filters, SearchText);

                    _sourceCache.AddOrUpdate(orderNumbers);
                }

                RunInBackground(QueryOrders);

                return;
            }

            var localTransferStatusFilter = TransferStatusFilter;
            // Set when the selected view's code contains sales_order or purchase_order, ignoring
            // case.
            var shouldRun = SelectedDocumentView?.Code.Contains("sales_order", StringComparison.OrdinalIgnoreCase) == true
                            || SelectedDocumentView?.Code.Contains("purchase_order", StringComparison.OrdinalIgnoreCase) == true;

            // Refetching is skipped only when all three hold: the filters are untouched, the view
            // is neither a sales nor a purchase order view, and a transfer status filter exists. A
            // view with no transfer status filter always refetches.
            if (!IsFilterTampered && shouldRun == false && localTransferStatusFilter != null)
            {
                return;
            }

            // The two fetches run as separate background tasks. Both merge into the same cache,
            // and their completion order is not fixed.
            RunInBackground(async () => _sourceCache.AddOrUpdate(await GetOrdersAsync()));

            RunInBackground(async () => _sourceCache.AddOrUpdate(await FetchOrdersAsync()));

            UpdateDisplayFilterPreference();

            InitialParameter?.ClearFilterParameters();
        }
        /// <summary>
        /// Finds the filter named exactly "Display". Only a MultiSelectionFilter of that name is
        /// saved: each option's code and selected state go to _filterService. Any other filter type
        /// is ignored.
        /// </summary>
        void UpdateDisplayFilterPreference()
        {
            var displayFilter = Filters.Where(filter => filter.Name == "Display").FirstOrDefault();
            if (displayFilter == null)
            {
                return;
            }

            var multiSelectionFilter = displayFilter as MultiSelectionFilter;

            if (multiSelectionFilter != null)
            {
                foreach (var option in multiSelectionFilter.SelectionOptions)
                {
                    _filterService.SetLastDisplaySelectedOption(option.Code, option.IsSelected);
                }
            }
        }

        private bool _isSearching;
        public bool IsSearching
        {
            get => _isSearching;
            set
            {
                if (_isSearching == value)
                {
                    return;
                }

                // ScanBarcodeCommand's can-execute reads IsSearching, so notifying it here
                // disables scanning while a search runs.
                _isSearching = value;
                RaisePropertyChanged(() => ScanBarcodeCommand);
                RaisePropertyChanged(() => IsSearching);

            }
        }

        /// <summary>
        /// The search bar is hidden for task-related document views.
        /// </summary>
        public bool IsSearchBarVisible => !IsTaskRelatedDocumentView;

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                // SearchText is the value queries use. Notifying ClearSearchCommand makes bindings
                // fetch a fresh command instance.
                _searchText = value;
                RaisePropertyChanged(() => ClearSearchCommand);
                RaisePropertyChanged(() => SearchText);
            }
        }

        private string _searchTextForUi;
        public string SearchTextForUi
        {
            get => _searchTextForUi;
            set
            {
                if (string.Equals(_searchTextForUi, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Kept separate from SearchText so the text shown in the bar can be set on its
                // own; here only scanning and clearing set it.
                _searchTextForUi = value;
                RaisePropertyChanged(() => SearchTextForUi);
            }
        }

        private bool _hasBarcodeButton;
        public bool HasBarcodeButton
        {
            get => _hasBarcodeButton;
            set
            {
                if (_hasBarcodeButton == value)
                {
                    return;
                }

                _hasBarcodeButton = value;
                RaisePropertyChanged(() => HasBarcodeButton);
            }
        }

        public ICommand ScanBarcodeCommand => new Command(async () => await ScanBarcodeAsync(), () => !IsSearching);

        async Task ScanBarcodeAsync()
        {
            // A cancelled scan or an empty barcode does nothing. Otherwise the code is shown in
            // the bar and searched as typed text.
            var result = await _barcodeScanner.ScanOnceAsync();
            var barcodeString = result.ScannedBarcodeString;
            if (result.IsBarcodeScanned && !string.IsNullOrEmpty(barcodeString))
            {
                SearchTextForUi = barcodeString;
                Search(barcodeString);
            }
        }

        public ICommand SearchCommand => new Command<string>((searchText) => Search(searchText));

        /// <summary>
        /// SearchText is set at once, and the query runs in the background. IsSearching is reset in
        /// finally, so an exception does not leave scanning disabled. Stock count views skip
        /// querying altogether.
        /// </summary>
        void Search(string searchText)
        {
            SearchText = searchText;

            RunInBackground(async () =>
            {
                try
                {
                    IsSearching = true;

                    if ((SelectedDocumentView?.Code ?? "") != "stock_count")
                    {
                        var userId = UserToQuery?.Id;
                        // Loads the first page filtered by the search text, using the same
                        // statuses and user as the filter path.
                        var result = _historyStrategy.GetOrdersMore(0, LoadMoreConsecutiveLoadsThreshold, OrderCountThresholdForUI,
                            userId, CurrentSupplier, SelectedDocumentStatuses, SearchText);

                        _sourceCache.AddOrUpdate(result.Item2);

                        // Non-empty text also looks up an order by document number. Text that
                        // parses as an int is also looked up as an order id. For example, "1042"
                        // triggers both lookups, while "INV-7" triggers only the document number
                        // lookup.
                        if (!string.IsNullOrEmpty(searchText))
                        {
                            var orderByInvoiceNumber = await _historyStrategy.FetchOrderBasedOnDocumentNumber(this, CurrentSupplier, SelectedDocumentStatuses, searchText);
                            _sourceCache.AddOrUpdate(orderByInvoiceNumber);
                            if (int.TryParse(SearchText, out int _))
                            {
                                var orderById = await _historyStrategy.FetchOrderBasedOnOrderId(this, CurrentSupplier, SelectedDocumentStatuses, searchText);
                                _sourceCache.AddOrUpdate(orderById);
                            }
                        }
                    }
                }
                finally
                {
                    IsSearching = false;
                }
            });
        }

        public ICommand ClearSearchCommand => new Command(() => ClearSearch());

        /// <summary>
        /// Clears both text fields, then searches with empty text, so only the first-page query
        /// runs and both lookups are skipped.
        /// </summary>
        void ClearSearch()
        {
            SearchText = string.Empty;
            SearchTextForUi = string.Empty;
            this.Search(SearchText);
        }

        private bool _hasSelectedOrderItems;
        public bool HasSelectedOrderItems
        {
            get => _hasSelectedOrderItems;
            set
            {
                if (_hasSelectedOrderItems == value)
                {
                    return;
                }

                _hasSelectedOrderItems = value;
                RaisePropertyChanged(() => HasSelectedOrderItems);
            }
        }
    }
}
