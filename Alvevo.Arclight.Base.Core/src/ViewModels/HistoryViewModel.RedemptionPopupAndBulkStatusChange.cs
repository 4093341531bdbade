/*
 * Reloads the history list and drives two features on top of it: a popup that shows a redeemed
 * coupon, and a bulk status change for orders picked in multi-select mode. ReloadAsync first adds
 * pending and draft orders from the local database to _sourceCache. It then loads, in background
 * delegates, the rows for the selected document view: stock count events, tasks, trip documents or
 * orders. After that it refreshes the select-all state and recomputes the current selection.
 * ShowRedemptionPopupAsync copies a coupon into the notifying popup properties. RaiseCheckBoxEvent
 * collects the checked orders, validates them and lists the statuses they can move to;
 * CanChangeStatus then gates both the details popup and ChangeStatusAsync.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services.HistoryStrategy;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using DynamicData;
using Humanizer;
using MvvmCross;
using MvvmCross.Commands;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class HistoryViewModel : BasePriceViewModelWithResult<HistoryParameter, OrdersResult>
    {
        /// <summary>
        /// The body itself awaits nothing: every load runs inside delegates handed to
        /// RunInBackground, so whether _sourceCache is filled when the returned task completes
        /// depends on how RunInBackground runs them. Each source is merged with AddOrUpdate, so
        /// rows from the different loads end up side by side in the cache.
        /// </summary>
        public async override Task ReloadAsync()
        {
            // Local pending and draft orders go into the cache first, through their own background
            // delegate, so unsent work can appear before the remote fetches below come back.
            GetPendingOrdersFromLocalDatabase();

            // E.g.: Add additional data that we need to fetch before loading the data
            // this will be executed within the background, so it wouldn't block the UI
            RunInBackground(() => { _historyStrategy.AdditionalLoadAsync(this); });

            RunInBackground(async () =>
            {
                // For direct accounts, the ageing summary and the ageing detail are fetched in
                // parallel, and both must finish before the view-specific load starts.
                if (IsDirect)
                {
                    await Task.WhenAll(new List<Task>
                    {
                        Task.Run(async () => await FetchDirectCustomerAgeingFromCloudAsync()),
                        Task.Run(async () => await FetchDirectCustomerAgeingDetailAsync()),
                    });
                }

                if (SelectedDocumentView.Code == "stock_count")
                {
                    var events = await _stockCountRepository.FetchAndCacheStockCountEventsAsync(CurrentSupplier);
                    if (HasSelectedCustomer)
                    {
                        // Events without a Branch are dropped. The rest are kept only when their
                        // branch belongs to the customer being queried.
                        var filteredEvents = events.Where(x => x.Branch != null && x.Branch.CustomerId == UserToQuery.Id);

                        _sourceCache.AddOrUpdate(filteredEvents);
                    }
                    else
                    {
                        // With no customer selected, events are limited to the branches the
                        // current user may see for this supplier.
                        var visibleBranchIds = _branchRepository.GetUserVisibleBranches(CurrentSupplier, Session.CurrentUser).Select(b => b.Id);

                        //if branches are empty, do not query
                        if (visibleBranchIds.IsNullOrEmpty()) return;

                        // Reached only when the user has at least one visible branch. The early
                        // return above also skips the select-all and checkbox refresh at the end
                        // of this delegate, so the selection is left as it was.
                        var orders = events.Where(x => x.Branch != null && visibleBranchIds.Contains(x.Branch.Id));

                        _sourceCache.AddOrUpdate(orders);
                    }
                }
                else if (IsTaskRelatedDocumentView)
                {
                    await Task.Delay(100);
                    _sourceCache.AddOrUpdate(await FetchAndCacheLatestTasksByRepresentativeIdAsync(CurrentSupplier));
                }
                else if (IsTripRelatedDocumentView)
                {
                    _sourceCache.AddOrUpdate(await FetchAndCacheAndGetTripDocumentsByRepresentativeIdAsync(CurrentSupplier));
                }
                else
                {
                    // A null result from GetOrdersAsync becomes an empty list, so the merge below
                    // always has a list to work on.
                    var localOrders = await GetOrdersAsync();
                    var orders = localOrders ?? new List<WpOrder>();
                    try
                    {
                        // Fetched orders replace local orders that have the same Id. For example,
                        // local ids {1,2,3} plus fetched ids {3,4} give {1,2,4} from the local
                        // list followed by the fetched 3 and 4.
                        var latestOrders = await _historyStrategy.FetchAndCacheAsync(this, CurrentSupplier, DateTime.Now, SelectedDocumentStatuses, FetchMoreQuantityLimit);
                        var fetchedOrderIds = latestOrders.Select(o => o.Id);

                        orders = orders.Where(o => !fetchedOrderIds.Contains(o.Id)).ToList();
                        orders.AddRange(latestOrders);
                    }
                    finally
                    {
                        // Because this runs in finally, a failing fetch still pushes the local
                        // orders into the cache. The exception then leaves the delegate, so
                        // UpdateUiForSelectAllDocumentSelection and RaiseCheckBoxEvent are not
                        // reached.
                        _sourceCache.AddOrUpdate(orders);
                    }
                }

                // Runs only after the cache has been updated, so the select-all state and the
                // checked-order validation are based on the newly loaded rows.
                UpdateUiForSelectAllDocumentSelection();

                RaiseCheckBoxEvent();
            });
        }

        private void GetPendingOrdersFromLocalDatabase()
        {
            RunInBackground(() =>
            {
                // When no customer is selected, userId is null and the repository is queried
                // without a user filter value.
                var userId = UserToQuery?.Id;
                var orders = _orderRepository.GetPendingAndDraftOrders(CurrentSupplier, userId, "");
                _sourceCache.AddOrUpdate(orders);
            });
        }

        /// <summary>
        /// A new Command is built on every read. Raising a change for a command property therefore
        /// hands the binding a fresh instance.
        /// </summary>
        public ICommand SelectItemCommand => new Command<ItemTappedEventArgs>(async item => await SelectItemAsync(item));

        private bool _isRedemptionCouponPopupVisible;
        public bool IsRedemptionCouponPopupVisible
        {
            get => _isRedemptionCouponPopupVisible;
            // The setter is private, so only this class opens or closes the coupon popup. The
            // popup background depends on this flag, so its visibility is raised alongside.
            private set
            {
                if (_isRedemptionCouponPopupVisible == value) return;
                _isRedemptionCouponPopupVisible = value;

                RaisePropertyChanged(() => IsPopupBackgroundVisible);
                RaisePropertyChanged(() => IsRedemptionCouponPopupVisible);
            }
        }

        private DateTime _redemptionDate;
        internal DateTime RedemptionDate
        {
            get => _redemptionDate;
            set
            {
                if (_redemptionDate == value) return;
                _redemptionDate = value;
                // RedemptionDateText is derived from this date, so both names are raised whenever
                // the date changes.
                RaisePropertyChanged(() => RedemptionDateText);
                RaisePropertyChanged(() => RedemptionDate);
            }
        }

        private string _couponCode;
        /// <summary>
        /// This and the other coupon text properties compare values ordinally and raise only on a
        /// real change. Re-showing the same coupon therefore notifies nothing on its own, which is
        /// why UpdateUiAsync raises these properties again.
        /// </summary>
        public string CouponCode
        {
            get => _couponCode;
            private set
            {
                if (string.Equals(_couponCode, value, StringComparison.Ordinal)) return;
                _couponCode = value;
                RaisePropertyChanged(() => CouponCode);
            }
        }

        private string _couponName;
        public string CouponName
        {
            get => _couponName;
            private set
            {
                if (string.Equals(_couponName, value, StringComparison.Ordinal)) return;
                _couponName = value;
                RaisePropertyChanged(() => CouponName);
            }
        }

        private string _dateRangeText;
        public string DateRangeText
        {
            get => _dateRangeText;
            private set
            {
                if (string.Equals(_dateRangeText, value, StringComparison.Ordinal)) return;
                _dateRangeText = value;
                RaisePropertyChanged(() => DateRangeText);
            }
        }

        private string _tileImageUrl;
        public string TileImageUrl
        {
            get => _tileImageUrl;
            private set
            {
                if (string.Equals(_tileImageUrl, value, StringComparison.Ordinal)) return;
                _tileImageUrl = value;
                RaisePropertyChanged(() => TileImageUrl);
            }
        }

        private string _discountText;
        public string DiscountText
        {
            get => _discountText;
            private set
            {
                if (string.Equals(_discountText, value, StringComparison.Ordinal)) return;
                _discountText = value;
                RaisePropertyChanged(() => DiscountText);
            }
        }

        private string _couponStatus;
        public string CouponStatus
        {
            get => _couponStatus;
            private set
            {
                if (string.Equals(_couponStatus, value, StringComparison.Ordinal)) return;
                _couponStatus = value;
                RaisePropertyChanged(() => CouponStatus);
            }
        }

        private string _minimumSpendingText;
        public string MinimumSpendingText
        {
            get => _minimumSpendingText;
            private set
            {
                if (string.Equals(_minimumSpendingText, value, StringComparison.Ordinal)) return;
                _minimumSpendingText = value;
                RaisePropertyChanged(() => MinimumSpendingText);
            }
        }

        /// <summary>
        /// Recomputed on every read from RedemptionDate. A date that was never set formats as
        /// DateTime.MinValue.
        /// </summary>
        public string RedemptionDateText => RedemptionDate.ToString(AppResource.CouponDateFormat);

        /// <summary>
        /// A null coupon returns false without touching the popup. Otherwise the popup flag and
        /// every field are set, and the result of UpdateUiAsync, which is true, is returned.
        /// </summary>
        internal async Task<bool> ShowRedemptionPopupAsync(ConsumerRedeemedCouponItem coupon)
        {
            if (coupon == null) return false;

            var currency = Settings.CurrencySymbol ?? string.Empty;
            // The currency symbol is written onto the caller's coupon object itself, before any of
            // its text properties are read below.
            coupon.Currency = currency;

            IsRedemptionCouponPopupVisible = true;
            RedemptionDate = coupon.UsedAt;
            CouponCode = coupon.Code;
            CouponName = coupon.Name;
            DateRangeText = coupon.DateRangeText;
            TileImageUrl = coupon.TileImageUrl;
            DiscountText = coupon.DiscountText;
            CouponStatus = coupon.Status;
            MinimumSpendingText = coupon.MinimumSpendingText;

            return await UpdateUiAsync();
        }

        /// <summary>
        /// Re-raises the popup properties even when their values did not change, so bindings
        /// refresh when the same coupon is shown twice. Always returns true.
        /// </summary>
        private async Task<bool> UpdateUiAsync()
        {
            await RaisePropertyChanged(() => IsRedemptionCouponPopupVisible); // This is for if we need to toggle on / off the popup
            await RaisePropertyChanged(() => RedemptionDate);
            await RaisePropertyChanged(() => CouponCode);
            await RaisePropertyChanged(() => CouponName);
            await RaisePropertyChanged(() => DateRangeText);
            await RaisePropertyChanged(() => TileImageUrl);
            await RaisePropertyChanged(() => DiscountText);
            await RaisePropertyChanged(() => CouponStatus);
            await RaisePropertyChanged(() => RedemptionDateText);
            await RaisePropertyChanged(() => IsRedemptionCouponPopupVisible); // This is for if we need to toggle on / off the popup
            await RaisePropertyChanged(() => IsPopupBackgroundVisible);
            return true;
        }

        /// <summary>
        /// EnsureSingleNavigationAsync wraps the tap handling. Taps on rows that are not
        /// HistoryItemViewModel are ignored. The strategy decides what a tap does, and the popup
        /// flag is raised afterwards so the view re-reads it once the strategy has finished.
        /// </summary>
        private async Task SelectItemAsync(ItemTappedEventArgs item) => await EnsureSingleNavigationAsync(async () =>
        {
            if (item.ItemData is not HistoryItemViewModel historyItemViewModel) return;

            await _historyStrategy.SelectItemAsync(this, historyItemViewModel);
            await RaisePropertyChanged(() => IsRedemptionCouponPopupVisible); // This is for if we need to toggle on / off the popup
        });

        private bool _isMenuButtonVisible;
        public bool IsMenuButtonVisible
        {
            get => _isMenuButtonVisible;
            set
            {
                if (_isMenuButtonVisible == value) return;

                _isMenuButtonVisible = value;
                RaisePropertyChanged(() => IsMenuButtonVisible);
            }
        }

        private bool _isMultiSelectToggleEnabled;
        public bool IsMultiSelectToggleEnabled
        {
            get => _isMultiSelectToggleEnabled;
            set
            {
                if (_isMultiSelectToggleEnabled == value) return;

                _isMultiSelectToggleEnabled = value;
                // The visibility of the multi-select controls and the toggle command both depend
                // on this flag, so they are raised together with it.
                RaisePropertyChanged(() => IsMultiSelectVisible);
                RaisePropertyChanged(() => ToggleMultiSelectCommand);
                RaisePropertyChanged(() => IsMultiSelectToggleEnabled);
            }
        }

        /// <summary>
        /// Both conditions must hold. For example, a view group code of "Sales_Documents" qualifies
        /// because the match is case-insensitive, while "tasks" never shows multi-select.
        /// </summary>
        public bool IsMultiSelectVisible => IsMultiSelectToggleEnabled &&
            SelectedDocumentViewGroup.Code.Contains("documents", StringComparison.OrdinalIgnoreCase);

        private bool _isSelectedAll;
        public bool IsSelectedAll
        {
            get => _isSelectedAll;
            // Only stores the value and notifies. SelectAllIsChecked is what applies it to the
            // rows.
            set
            {
                if (_isSelectedAll == value) return;

                _isSelectedAll = value;
                RaisePropertyChanged(() => ToggleMultiSelectCommand);
                RaisePropertyChanged(() => IsSelectedAll);
            }
        }

        private bool _multipleStatusesInSelectedOrders;
        public bool MultipleStatusesInSelectedOrders
        {
            get => _multipleStatusesInSelectedOrders;
            set
            {
                if (_multipleStatusesInSelectedOrders == value) return;
                _multipleStatusesInSelectedOrders = value;
                RaisePropertyChanged(() => MultipleStatusesInSelectedOrders);
            }
        }

        /// <summary>
        /// Any message in ChangeStatusErrorMessages counts as a failed validation.
        /// </summary>
        public bool IsValidationFailing => ChangeStatusErrorMessages.Any();
        /// <summary>
        /// Computed on each read, not cached. The setters of SelectedOrders and
        /// ChangeStatusErrorMessages raise it; changes to IsBusy are not raised from this file.
        /// </summary>
        public bool CanChangeStatus
        {
            get
            {
                //Stop command from triggered if API is executing something else
                if (IsBusy) return false;

                //If no orders selected or validation fails, it cannot proceed    
                if (!SelectedOrders.Any() || IsValidationFailing) return false;

                return true;
            }
        }

        private ObservableCollection<string> _changeStatusErrorMessages;
        /// <summary>
        /// Dependent properties are raised only when a new collection is assigned. Adding to or
        /// removing from the existing instance does not refresh IsValidationFailing,
        /// CanChangeStatus or DisplayErrorItemsString.
        /// </summary>
        public ObservableCollection<string> ChangeStatusErrorMessages
        {
            get => _changeStatusErrorMessages;
            set
            {
                if (Equals(ChangeStatusErrorMessages, value)) return;

                _changeStatusErrorMessages = value;
                RaisePropertyChanged(() => IsValidationFailing);
                RaisePropertyChanged(() => CanChangeStatus);
                RaisePropertyChanged(() => ToggleBulkStatusChangeDetailsCommand);
                RaisePropertyChanged(() => DisplayErrorItemsString);
                RaisePropertyChanged(() => ChangeStatusErrorMessages);
            }
        }

        private ObservableCollection<string> _displaySelectedOrderStatuses;
        public ObservableCollection<string> DisplaySelectedOrderStatuses
        {
            get => _displaySelectedOrderStatuses;
            set
            {
                if (Equals(DisplaySelectedOrderStatuses, value)) return;
                _displaySelectedOrderStatuses = value;
                RaisePropertyChanged(() => DisplaySelectedOrderStatuses);
            }
        }

        private List<WpOrder> _selectedOrders;
        /// <summary>
        /// Equality here is by reference, so assigning a new list, as RaiseCheckBoxEvent does, is
        /// what refreshes CanChangeStatus and the selected count.
        /// </summary>
        public List<WpOrder> SelectedOrders
        {
            get => _selectedOrders;
            set
            {
                if (Equals(SelectedOrders, value)) return;

                _selectedOrders = value;
                RaisePropertyChanged(() => CanChangeStatus);
                RaisePropertyChanged(() => ToggleBulkStatusChangeDetailsCommand);
                RaisePropertyChanged(() => DisplayIsSelectedCount);
                RaisePropertyChanged(() => SelectedOrders);
            }
        }

        private WpDocumentBulkModel _documentBulkStatusChange;
        public WpDocumentBulkModel DocumentBulkStatusChange
        {
            get => _documentBulkStatusChange;
            set
            {
                if (Equals(_documentBulkStatusChange, value)) return;

                _documentBulkStatusChange = value;
                RaisePropertyChanged(() => DocumentBulkStatusChange);
            }
        }

        private IList<string> _currentErrorMessages;
        public IList<string> CurrentErrorMessages
        {
            get => _currentErrorMessages;
            set
            {
                if (Equals(CurrentErrorMessages, value)) return;

                _currentErrorMessages = value;
                RaisePropertyChanged(() => CurrentErrorMessages);
            }
        }

        private List<string> _blankStatusNameList;
        public List<string> BlankStatusNameList
        {
            get => _blankStatusNameList;
            set
            {
                if (Equals(BlankStatusNameList, value)) return;
                _blankStatusNameList = value;
                RaisePropertyChanged(() => BlankStatusNameList);
            }
        }

        private string _selectedOrdersOriginalStatusSlug;
        public string SelectedOrdersOriginalStatusSlug
        {
            get => _selectedOrdersOriginalStatusSlug;
            set
            {
                if (string.Equals(_selectedOrdersOriginalStatusSlug, value, StringComparison.Ordinal)) return;

                _selectedOrdersOriginalStatusSlug = value;
                RaisePropertyChanged(() => SelectedOrdersOriginalStatusSlug);
            }
        }

        private string _selectedNewStatusSlug;
        public string SelectedNewStatusSlug
        {
            get => _selectedNewStatusSlug;
            set
            {
                if (string.Equals(_selectedNewStatusSlug, value, StringComparison.Ordinal)) return;
                _selectedNewStatusSlug = value;
                RaisePropertyChanged(() => SelectedNewStatusSlug);
            }
        }

        private string _selectedNewStatus;
        public string SelectedNewStatus
        {
            get => _selectedNewStatus;
            set
            {
                if (string.Equals(_selectedNewStatus, value, StringComparison.Ordinal)) return;
                _selectedNewStatus = value;
                RaisePropertyChanged(() => SelectedNewStatus);
            }
        }

        private string _popupSelectedStatus;
        public string PopupSelectedStatus
        {
            get => _popupSelectedStatus;
            set
            {
                if (string.Equals(_popupSelectedStatus, value, StringComparison.Ordinal)) return;
                _popupSelectedStatus = value;
                RaisePropertyChanged(() => PopupSelectedStatus);
            }
        }

        /// <summary>
        /// Humanizer pluralises by count. For example, 1 error gives " (1 item)" and 3 errors give
        /// " (3 items)".
        /// </summary>
        public string DisplayErrorItemsString => " (" + "item".ToQuantity(ChangeStatusErrorMessages.Count) + ")";

        /// <summary>
        /// With 4 orders checked, this is the localised "change status" text followed by " (4)".
        /// </summary>
        public string DisplayIsSelectedCount => AppResource.ChangeStatus + $" ({SelectedOrders.Count})";

        /// <summary>
        /// The command parameter is the display name of the chosen status, and it is turned into a
        /// string in ChangeStatusAsync.
        /// </summary>
        public ICommand ChangeStatusCommand => new Command(async param => await ChangeStatusAsync(param));

        public ICommand ToggleMultiSelectCommand => new Command(() => ToggleMultiSelect());

        public ICommand ToggleErrorDetailsCommand => new Command(() => ToggleErrorDetailsPopup());

        public ICommand ToggleBulkStatusChangeDetailsCommand => new Command(() => ToggleBulkStatusChangeDetailsPopup());

        /// <summary>
        /// Flips multi-select mode and mirrors it into the strategy's bulk flag. It then resets
        /// select-all and applies that reset through the strategy, so switching modes starts with
        /// nothing selected. Finally it re-filters the list and hides the menu.
        /// </summary>
        private void ToggleMultiSelect()
        {
            IsMultiSelectToggleEnabled = !IsMultiSelectToggleEnabled;

            (_historyStrategy as BaseHistoryStrategy).IsBulkStatusChange = IsMultiSelectToggleEnabled;

            IsSelectedAll = false; //whenever toggle bulk selection, reset selected all to false

            _historyStrategy.SetSelectAllItems(this, IsSelectedAll);

            ApplyFilters();

            IsMenuVisible = false;
        }

        /// <summary>
        /// The popup type is set before visibility is flipped. If another bottom popup is already
        /// open, one call switches the type to ErrorDetails and closes the popup.
        /// </summary>
        private void ToggleErrorDetailsPopup()
        {
            CurrentBottomPopup = PopupType.ErrorDetails;
            IsPopupVisible = !IsPopupVisible;
        }

        private void ToggleBulkStatusChangeDetailsPopup()
        {
            // Ignored while busy, with no orders checked, or while validation messages exist.
            if (!CanChangeStatus) return;

            CurrentBottomPopup = PopupType.BulkStatusChangeDetails;
            IsPopupVisible = !IsPopupVisible;
        }

        /// <summary>
        /// Does nothing outside multi-select mode. The null-conditional chain falls back to an
        /// empty list, so SelectedOrders is never null after this runs in that mode.
        /// </summary>
        private void RaiseCheckBoxEvent()
        {
            if (IsMultiSelectToggleEnabled)
            {
                SelectedOrders =
                    ItemsRx?
                        .OfType<HistoryOrderItemViewModel>()?
                        .Where(x => x.IsSelected)?
                        .Select(x => x.Order)?
                        .ToList() ?? new List<WpOrder>();

                if (SelectedOrders.Any())
                {
                    //Get statuses user can change to based on the selected order's current status
                    var possibleStatusesFromSelectedDocuments = GetPossibleStatusesToChangeTo(SelectedOrders, false);

                    //Validation to ensure that the consumer doesn't select orders from different status
                    ValidateSelectedOrders(possibleStatusesFromSelectedDocuments);

                    //If validation passes, get the next possible statuses for the selected orders ONLY
                    if (ChangeStatusErrorMessages.Count == 0)
                    {
                        var isFromFilterQuery = true;
                        // The second query passes true for the filter flag and produces the
                        // statuses offered for the checked orders. When validation fails,
                        // DisplaySelectedOrderStatuses keeps its previous contents.
                        var possibleStatusesFromSelectedDocumentsAfterFilter = GetPossibleStatusesToChangeTo(SelectedOrders, isFromFilterQuery);

                        DisplaySelectedOrderStatuses = possibleStatusesFromSelectedDocumentsAfterFilter.ToObservableCollection();
                    }
                }
                else
                {
                    // An empty selection clears the validation errors and closes any open bottom
                    // popup.
                    ClearValidatorErrorMessage();
                    IsPopupVisible = false;
                }

                // Runs for both a populated and an empty selection, after SelectedOrders and the
                // validation state are up to date.
                UpdateBulkStatusChangeUi();
            }
        }

        /// <summary>
        /// Order matters: the strategy marks the rows first, ApplyFilters rebuilds the visible
        /// list, and only then does RaiseCheckBoxEvent read the checked rows from ItemsRx.
        /// </summary>
        private void SelectAllIsChecked()
        {
            if (IsMultiSelectToggleEnabled)
            {
                _historyStrategy.SetSelectAllItems(this, IsSelectedAll);
                ApplyFilters();
                RaiseCheckBoxEvent();
            }
        }

        private async Task ChangeStatusAsync(object param)
        {
            // The command is created without a CanExecute, so this guard is what blocks a status
            // change while busy, with no orders checked, or while validation fails.
            if (!CanChangeStatus) return;

            SelectedNewStatus = param?.ToString();
            // The chosen display name is matched to a portal custom status by exact string
            // equality, and the first match supplies the slug.
            SelectedNewStatusSlug = Settings.SettingsPortal.CustomOrderStatuses
                .FirstOrDefault(status => status.Name == SelectedNewStatus)
                .Slug;

            await ConfirmChangeStatusMessageAsync();

            // Runs after the confirmation step finishes, so the bulk status change UI reflects
            // whatever that step did.
            UpdateBulkStatusChangeUi();
        }
    }
}
