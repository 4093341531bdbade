/*
 * Shows the details of an inventory order: its line items, source and destination branches, update
 * and packing dates, and remark. For stock item assembly orders it also offers a finished-good
 * popup and a confirm step that places the order through the transaction manager. Initialize fills
 * the header fields on a background thread from the order in InitialParameter, and
 * InitializeBranches picks which branch labels to show. Typing in SearchText fires FilterLineItems
 * through the hook set in the constructor, which stores hits in MatchedItems; FilteredItems
 * returns either all Items or those hits. Popup visibility follows SelectedPopupType, and
 * UpdateUIBasedOnPropertiesChanged re-raises the computed flags the view binds to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AngleSharp.Text;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using FFImageLoading;
using FFImageLoading.Work;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Order = Alvevo.Arclight.Base.Core.Models.WordPress.WpOrder;
using OrderResult = Alvevo.Arclight.Base.Core.Models.Alvevo.TransactionResult<Alvevo.Arclight.Base.Core.Models.WordPress.WpOrder>;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class InventoryOrderDetailsViewModel : OrderViewModel, IFinishGoodContainer, IBaseViewModel
    {
        #region Commands

        /// <summary>
        /// Each read of this property builds a new Command; running it starts the assembly
        /// confirmation flow, and the flow's bool result is dropped.
        /// </summary>
        public Command ConfirmStockItemAssemblyCommand => new Command(async () => await PlaceStockItemAssemblyViaApiAsync());

        public Command ShowCustomerDetailCommand => new Command(ShowCustomerDetailPopup);

        #endregion

        #region Public Properties

        public ObservableCollection<MediaAttachmentItemViewModel> MediaAttachmentItems { get; } = new ObservableCollection<MediaAttachmentItemViewModel>();

        /// <summary>
        /// The footer follows the place-order footer rule below, which adds the confirm-manufacture
        /// button to the reasons the base class already checks.
        /// </summary>
        public override bool IsFooterVisible => IsPlaceOrderFooterVisible;

        public override bool IsEpodEnabled => false;


        public bool HasSelectedUser => SelectedUser?.User != null;

        public override bool IsPlaceOrderFooterVisible =>
            IsPlaceThisOrderAgainVisible ||
            IsEditOrderAgainVisible ||
            IsConfirmManufactureButtonVisible ||
            IsRestoreDraftOrderVisible ||
            base.IsPlaceOrderFooterVisible;

        /// <summary>
        /// Re-evaluated on every read from the order held in InitialParameter; when no parameter is
        /// set, the null-conditional passes null to the extension method.
        /// </summary>
        public bool IsStockItemAssemblyOrder => (InitialParameter?.Order).IsStockItemAssembly();
        /// <summary>
        /// A null or empty SearchText shows the full Items list. Any other text shows MatchedItems,
        /// which keeps whatever the last non-blank search stored, because FilterLineItems returns
        /// early for text that trims to empty.
        /// </summary>
        public ObservableCollection<LineItemViewModel> FilteredItems => string.IsNullOrEmpty(SearchText) ? Items : MatchedItems;
        public Command ClearSearchCommand => new Command(ClearSearchText);
        public bool IsClearSearchButtonVisible => !string.IsNullOrEmpty(SearchText);

        private int _selectedHeaderTabIndex;

        public int SelectedHeaderTabIndex
        {
            get => _selectedHeaderTabIndex;
            set
            {
                // Returns early on an unchanged value so bindings are not notified again; the
                // other setters below follow the same guard.
                if (_selectedHeaderTabIndex == value) return;
                _selectedHeaderTabIndex = value;
                RaisePropertyChanged(nameof(SelectedHeaderTabIndex));
            }
        }

        public bool IsAttachmentTabVisible => IsStockItemAssemblyOrder;
        /// <summary>
        /// Assembly orders hide order notes; all other orders defer to the base rule.
        /// </summary>
        public override bool IsOrderNotesVisible => IsStockItemAssemblyOrder ? false : base.IsOrderNotesVisible;

        /// <summary>
        /// Shown only for assembly orders whose OrderId is zero or negative.
        /// </summary>
        public bool IsConfirmManufactureButtonVisible => OrderId <= 0 && IsStockItemAssemblyOrder;

        public string ToBranchName
        {
            get => _toBranchName;
            private set
            {
                // Compared ordinally, so a change in case alone counts as a new value and raises a
                // notification.
                if (string.Equals(_toBranchName, value, StringComparison.Ordinal)) return;
                _toBranchName = value;
                RaisePropertyChanged(nameof(ToBranchName));
            }
        }

        public string FromBranchName
        {
            get => _fromBranchName;
            private set
            {
                if (string.Equals(_fromBranchName, value, StringComparison.Ordinal)) return;
                _fromBranchName = value;
                RaisePropertyChanged(nameof(FromBranchName));
            }
        }

        public bool HasToBranch
        {
            get => _hasToBranch;
            private set
            {
                if (_hasToBranch == value) return;
                _hasToBranch = value;
                RaisePropertyChanged(nameof(HasToBranch));
            }
        }

        public bool HasFromBranch
        {
            get => _hasFromBranch;
            private set
            {
                if (_hasFromBranch == value) return;
                _hasFromBranch = value;
                RaisePropertyChanged(nameof(HasFromBranch));
            }
        }

        public bool HasUpdatedAt => !string.IsNullOrEmpty(UpdatedAt);

        public string UpdatedAt
        {
            get => _updatedAt;
            set
            {
                if (string.Equals(_updatedAt, value, StringComparison.Ordinal)) return;
                _updatedAt = value;
                // HasUpdatedAt is derived from UpdatedAt, so it is raised here too. The setter has
                // no other way to tell bindings it changed.
                RaisePropertyChanged(nameof(HasUpdatedAt));
                RaisePropertyChanged(nameof(UpdatedAt));
            }
        }

        public string OrderRemark
        {
            get => _orderRemark;
            set
            {
                if (string.Equals(_orderRemark, value, StringComparison.Ordinal)) return;
                _orderRemark = value;
                RaisePropertyChanged(nameof(HasOrderRemark));
                RaisePropertyChanged(nameof(OrderRemark));
            }
        }

        public bool HasOrderRemark => !OrderRemark.IsNullOrEmpty();

        public string DocumentTypeName
        {
            get => _documentTypeName;
            set
            {
                if (string.Equals(_documentTypeName, value, StringComparison.Ordinal)) return;
                _documentTypeName = value;
                RaisePropertyChanged(nameof(DocumentTypeName));
            }
        }

        public System.Windows.Input.ICommand ViewSerialNumbersCommand =>
            new Command<LineItemViewModel>(ViewSerialNumbers);

        public System.Windows.Input.ICommand OpenCatalogCommand => new Command(async () => await OpenCatalogAsync());

        /// <summary>
        /// The header tabs are the shared stock-operation tab list from the base class, not a list
        /// built here.
        /// </summary>
        public ObservableCollection<string> HeaderTabList => StockOperationTabHeaderList;

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal)) return;
                _searchText = value;
                // FilteredItems and the clear button depend on whether the text is empty, so both
                // are raised here. The constructor's change hook then runs FilterLineItems.
                RaisePropertyChanged(nameof(FilteredItems));
                RaisePropertyChanged(nameof(IsClearSearchButtonVisible));
                RaisePropertyChanged(nameof(SearchText));
            }
        }

        private ObservableCollection<LineItemViewModel> MatchedItems
        {
            get => _matchedItems;
            set
            {
                // Equals compares the collections by reference, so assigning a new collection with
                // the same items still raises notifications.
                if (Equals(MatchedItems, value)) return;
                _matchedItems = value;
                RaisePropertyChanged(nameof(FilteredItems));
                RaisePropertyChanged(nameof(MatchedItems));
            }
        }

        private PopupType SelectedPopupType
        {
            get => _selectedPopupType;
            set
            {
                if (_selectedPopupType == value) return;
                _selectedPopupType = value;
                // Both popup flags derive from this value, so both are raised whenever it changes.
                // One turns on and the other turns off.
                RaisePropertyChanged(nameof(IsStockItemAssemblyPopupVisible));
                RaisePropertyChanged(nameof(IsCustomerDetailPopupVisible));
                RaisePropertyChanged(nameof(SelectedPopupType));
            }
        }

        public bool IsStockItemAssemblyPopupVisible => SelectedPopupType == PopupType.StockItemAssemblyDetails;

        public IFinishGoodItemViewModel SelectedFinishGoodItem
        {
            get => _selectedFinishGoodItem;
            private set
            {
                if (Equals(_selectedFinishGoodItem, value)) return;
                _selectedFinishGoodItem = value;
                RaisePropertyChanged(nameof(SelectedFinishGoodItem));
            }
        }

        /// <summary>
        /// Finished goods shown from this page are read-only.
        /// </summary>
        public bool CanEditFinishGood => false;

        public bool IsCustomerDetailPopupVisible => SelectedPopupType == PopupType.CustomerDetails;

        public InventoryOrderDetailsViewModel(
            ICheckoutAddonService checkoutAddonService,
            IProductIntegrityService productIntegrity,
            IProductRepository productRepository,
            IBranchRepository branchRepository,
            ITransactionManager transaction,
            ICartService cart,
            IPrintingService printing,
            IPaymentMethodFactory paymentMethodFactory,
            IOrderRepository orderRepository,
            IBrowser browser,
            IPhoneDialer phoneDialer,
            IUserRepository userRepository,
            IPdfExecutor pdfExecutor,
            IRewardService reward,
            IInvoicePaymentService invoicePayment,
            IFeeService feeService,
            IOrderIntegrityService orderIntegrity,
            IImageService image,
            IPdfGenerationService pdfGeneration,
            IDeviceService deviceService,
            ITaxService taxService,
            IRestoreToCartService restoreToCartService,
            ICreditApprovalService creditApprovalService,
            ICooldownService cooldownService,
            ITripService tripService) : base(checkoutAddonService, productIntegrity, productRepository, branchRepository, transaction, cart, printing, paymentMethodFactory, orderRepository, browser, phoneDialer, userRepository,
            pdfExecutor, reward, invoicePayment, feeService,
            orderIntegrity, image, pdfGeneration, deviceService, taxService, restoreToCartService, creditApprovalService, cooldownService, tripService)
        {
            // Registers the hook that runs FilterLineItems each time SearchText changes.
            this.OnChanged(this, () => SearchText, () => FilterLineItems(), false);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// We can't place stock item assembly order through Arclight, so we need to hit the api endpoint to mark it complete 
        /// </summary>
        /// <returns></returns>
        private async Task<bool> PlaceStockItemAssemblyViaApiAsync()
        {
            // Returns false when already busy, when the user declines, when the connectivity probe
            // fails, or when an exception is caught. Otherwise it returns the outcome of
            // HandleTransactionResultAsync. Once the loading bar is shown, every path hides it
            // again.
            try
            {
                if (IsBusy)
                    return false;

                var isConfirmed = await Dialog.ConfirmStockItemAssemblyAsync();
                if (!isConfirmed)
                    return false;

                ShowLoadingBar(true);
                // Checked only after the user confirms. An offline device therefore sees the
                // confirm dialog before the no-internet message.
                var hasInternet = await TryToConnectInternetAsync();

                if (!hasInternet)
                {
                    ShowLoadingBar(false);
                    return false;
                }

                var order = InitialParameter.Order;

                // The order taken straight from InitialParameter is submitted, not a copy rebuilt
                // from the line items.
                OrderResult orderResult = await _transaction.PlaceOrderAsync(order, true, false, null);

                ShowLoadingBar(false);
                // The loading bar is hidden before result handling, so success or failure prompts
                // appear without the busy state behind them.
                return await HandleTransactionResultAsync(orderResult, shouldPromptSuccessful: true);
            }
            catch (Exception ex)
            {
                ShowLoadingBar(false);
                await HandleExceptionAsync(ex);
                return false;
            }
        }

        /// <summary>
        /// Sets IsBusy and re-raises the bound flags so the view picks up the change at once. It
        /// always returns true.
        /// </summary>
        private bool ShowLoadingBar(bool value)
        {
            IsBusy = value;
            UpdateUIBasedOnPropertiesChanged();
            return true;
        }

        private async Task<bool> TryToConnectInternetAsync()
        {
            try
            {
                // Counts as online when fetching the cloud settings for the current supplier
                // returns a non-null value. A thrown exception is logged, shows the no-internet
                // message and yields false; a null result yields false with no message.
                return await FetchService.GetCloudSettings(CurrentSupplier) != null;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                Dialog.ShowNoInternetMessage();
                return false;
            }
        }

        private void FilterLineItems()
        {
            RunInBackground(async () =>
            {
                try
                {
                    // The search word is trimmed first. Text such as three spaces counts as blank:
                    // the method clears IsBusy and returns without touching MatchedItems.
                    var searchWord = (SearchText ?? string.Empty).Trim();
                    if (string.IsNullOrEmpty(searchWord))
                    {
                        IsBusy = false;
                        UpdateUIBasedOnPropertiesChanged();
                        return;
                    }

                    // With Items whose SKUs are XAB-1 and CD-2, the word "ab" keeps only the
                    // first, because the match ignores case.
                    MatchedItems = GetMatchedItems(Items, searchWord);
                    UpdateUIBasedOnPropertiesChanged();
                }
                catch (Exception ex)
                {
                    await HandleExceptionAsync(ex);
                }

                // Reached after a search succeeds or after an exception is handled, so IsBusy is
                // cleared in both cases.
                IsBusy = false;
            });
        }

        /// <summary>
        /// An item matches when its SKU, or its trimmed display name, contains the trimmed search
        /// text ignoring case. A null SKU or name counts as empty, and the original item order is
        /// kept. For example, "  bolt " becomes "bolt" and matches the display name "Hex Bolt ".
        /// </summary>
        private static ObservableCollection<LineItemViewModel> GetMatchedItems(ObservableCollection<LineItemViewModel> items, string searchText)
        {
            searchText = (searchText ?? string.Empty).Trim();
            return items
                .Where(i => (i.ProductSku ?? string.Empty).Contains(searchText, StringComparison.OrdinalIgnoreCase)
                            || (i.ProductDisplayName ?? string.Empty).Trim().Contains(searchText, StringComparison.OrdinalIgnoreCase))
                .ToObservableCollection();
        }


        private Task OpenCatalogAsync()
        {
            // Wrapped so a repeated tap cannot stack navigations. The product selection page opens
            // with this view model's CartName.
            return EnsureSingleNavigationAsync(async () =>
            {
                var parameter = new CatalogParameter()
                {
                    CartName = CartName
                };

                await Navigation.OpenProductSelectionPageAsync(parameter);
            });
        }

        /// <summary>
        /// This must be run off main thread so it can't use events,
        /// it should only uses anything that can be read from the Model
        /// </summary>
        /// <returns></returns>
        public override Task Initialize()
        {
            // Runs off the main thread, so these setters raise their notifications from the
            // background. The header values come only from the order model.
            RunInBackground(() =>
                {
                    var order = InitialParameter.Order;
                    DocumentTypeName = order.DocumentTypeSlug;

                    OrderRemark = _checkoutAddonService.GetRemarkCheckoutAddOnValue(order);

                    var _ = order.UpdatedAt;
                    // Formatted as two-digit day, two-digit month and four-digit year, separated
                    // by slashes.
                    UpdatedAt = order.UpdatedAt.ToString("dd/MM/yyyy");

                    // A missing packing time leaves PackedAt empty, which turns HasPackedAt false.
                    PackedAt = order.PackedAt.HasValue ? order.PackedAt.Value.ToString("dd/MM/yyyy") : string.Empty;
                    PackedByName = order.PackedByName;
                    InitializeBranches(order);
                }
            );

            // Returns the base initialization without waiting for the background work above.
            // Header fields may fill in after this task completes.
            return base.Initialize();
        }

        /// <summary>
        /// Sets the popup type first so the visibility flags switch. It then builds the
        /// finished-good item from the order with this view model as parent, and blocks on the
        /// popup task before refreshing bindings.
        /// </summary>
        private void ShowStockAssemblyOrderDetailPopup()
        {
            SelectedPopupType = PopupType.StockItemAssemblyDetails;
            SelectedFinishGoodItem = new FinishGoodItemViewModel(InitialParameter.Order, parent: this);
            ShowFinishGoodPopupAsync(SelectedFinishGoodItem, ConstantValues.IndexOfManufactureOverviewTab).Wait();
            UpdateUIBasedOnPropertiesChanged();
        }

        /// <summary>
        /// Handles three cases by status slug. Receive statuses hide the From branch and label To
        /// with the customer's company name. Issue statuses hide the To branch and label From with
        /// that name. Any other status looks both branch ids up in the supplier's full branch list.
        /// </summary>
        public void InitializeBranches(Order order)
        {
            var supplierName = order.User?.GetCompanyName() ?? string.Empty;
            var statusSlug = order.StatusSlug ?? string.Empty;

            if (WpOrderStatuses.StockReceiveStatusSlugs.Contains(statusSlug, StringComparison.Ordinal))
            {
                HasFromBranch = false;
                ToBranchName = supplierName;
                return;
            }

            if (WpOrderStatuses.StockIssueStatusSlugs.Contains(statusSlug, StringComparison.Ordinal))
            {
                HasToBranch = false;
                FromBranchName = supplierName;
                return;
            }

            // IMPORTANT NOTE: we ignore the setting "ShowOnlyRemoteBranches" here to make sure that we identify
            // the branch correctly
            var branchList = _branchRepository.GetBranches(CurrentSupplier);
            var selectedToBranch = branchList.FirstOrDefault(i => i.Id == order.ToBranchId);
            var selectedFromBranch = branchList.FirstOrDefault(i => i.Id == order.FromBranchId);

            var selectCompany = selectedToBranch?.Name;
            var sourceCompany = selectedFromBranch?.Name;

            // The From branch shows only for non-assembly orders whose FromBranchId is non-default
            // and matches a known branch. For example, a FromBranchId of 0 stays hidden even if a
            // branch with Id 0 exists.
            HasFromBranch = !IsStockItemAssemblyOrder &&
                            sourceCompany != null &&
                            order.FromBranchId != default;

            // The To branch follows the same rule without the assembly check. An id with no
            // matching branch leaves the label null and the flag false.
            HasToBranch = selectCompany != null && order.ToBranchId != default;
            ToBranchName = selectCompany;
            FromBranchName = sourceCompany;
        }

        /// <summary>
        /// Wraps a line item as a single batch holding its whole quantity. An item with Quantity 5
        /// and batch number B becomes one batch B with Count 5.
        /// </summary>
        private BatchesSerialNumberProductItemViewModel ToBatchesSerialNumberProductItemViewModel(LineItemViewModel item)
        {
            var batches = new List<BatchItem>
            {
                new BatchItem()
                {
                    BatchNumber = item.BatchNumber,
                    Count = item.Quantity
                }
            };

            var product = new BatchesSerialNumberProductItemViewModel
            {
                ProductName = item.ProductDisplayName,
                Batches = batches,
                ImageUrl = item.ImageUrl,
                IsGuidedStockOperationItem = false,
                OriginalGuidedStockOperationQuantity = 0,
                ProductSku = item.ProductSku,
                Remark = item.Remark,
                SelectedAttributeOption = item.ProductSelectedAttributeOption,
                Quantity = item.Quantity,
                HasImage = item.IsImageVisible,
                Barcode = item.SelectedVariation?.Barcode,
                VariationShelf = item.SelectedVariation?.VariationShelf,
                SerialNumbers = item.SerialNumbers
            };

            return product;
        }


        /// <summary>
        /// Opens the serial number page only when the item has serial numbers; otherwise it does
        /// nothing. It runs in the background so the tap returns at once.
        /// </summary>
        public void ViewSerialNumbers(LineItemViewModel item)
        {
            RunInBackground(async () =>
            {
                if (!item.SerialNumbers.IsNullOrEmpty())
                {
                    var parameters = new NewSerialNumberParameter
                    {
                        // We don't have a viewmodel for this complex serial numbers so temporarily create one for this
                        Product = ToBatchesSerialNumberProductItemViewModel(item),
                        SerialNumbers = item.SerialNumbers
                    };
                    await Navigation.Navigate<NewSerialNumberViewModel, NewSerialNumberParameter, NewSerialNumberResult>(parameters);
                }
            });
        }

        /// <summary>
        /// Setting an empty string fires the setter's notifications and the change hook.
        /// FilterLineItems then takes its blank-text path and clears IsBusy.
        /// </summary>
        private void ClearSearchText()
        {
            RunInBackground(async () =>
            {
                SearchText = string.Empty;
                UpdateUIBasedOnPropertiesChanged();
                await RaisePropertyChanged(() => SearchText);
            });
        }

        #endregion

        #region IFinishGoodContainer implementation

        /// <summary>
        /// Resetting the type to None turns both popup visibility flags false along with
        /// IsPopupVisible. It always returns true.
        /// </summary>
        public bool ClosePopup()
        {
            IsPopupVisible = false;
            SelectedPopupType = PopupType.None;
            UpdateUIBasedOnPropertiesChanged();
            return true;
        }

        /// <summary>
        /// Only marks the popup visible and reports success. The caller sets SelectedFinishGoodItem
        /// and SelectedPopupType before this runs.
        /// </summary>
        public async Task<bool> ShowFinishGoodPopupAsync(IFinishGoodItemViewModel edited, int finishGoodTabIndex)
        {
            IsPopupVisible = true;
            return true;
        }

        public Task<RawMaterialItemViewModel> SelectRawMaterialAsync(IFinishGoodItemViewModel caller)
        {
            return null;
        }

        #endregion

        #region IBaseViewModel implementation

        /// <summary>
        /// Re-raises computed properties that have no setter of their own, so bindings re-read them
        /// after a state change.
        /// </summary>
        public void UpdateUIBasedOnPropertiesChanged()
        {
            RaisePropertyChanged(() => FilteredItems);

            RaisePropertyChanged(() => IsBusy);
            RaisePropertyChanged(() => IsClearSearchButtonVisible);
            RaisePropertyChanged(() => IsCustomerDetailPopupVisible);
            RaisePropertyChanged(() => IsPopupVisible);
            RaisePropertyChanged(() => IsStockItemAssemblyOrder);
            RaisePropertyChanged(() => IsStockItemAssemblyPopupVisible);
        }

        public Cart GetCartFromLocalDataBase()
        {
            return null;
        }

        public bool SaveCartToLocalDataBase(Cart updated)
        {
            return true;
        }

        public bool EditLocation(IRawMaterialItemViewModel updated)
        {
            return true;
        }

        public bool DisplayRawMaterialListInCurrentPage(ObservableCollection<LocationBatchItemViewModel> rawMaterialLocationList)
        {
            return true;
        }

        public bool DisplayBatchListInCurrentPage(ObservableCollection<LocationBatchItemViewModel> rawMaterialBatchList)
        {
            return true;
        }

        public bool SaveRawMaterialLocationAndBatchOnCurrentPage(IRawMaterialMeta selectedRawMaterialLocation, IRawMaterialMeta selectedRawMaterialBatch)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// An assembly order shows one line: the finished good that OrderIntegrityService derives
        /// from the order. All other orders use the base line items.
        /// </summary>
        protected override IList<Models.WordPress.WpLineItem> GetOrderLineItems(Order order)
        {
            if (IsStockItemAssemblyOrder)
            {
                return new List<Models.WordPress.WpLineItem>
                {
                    OrderIntegrityService.GetFinishGoodOrderLineItem(order),
                };
            }
            else
            {
                return base.GetOrderLineItems(order);
            }
        }

        /// <summary>
        /// Tapping any line of an assembly order opens the finished-good popup, whichever line was
        /// tapped.
        /// </summary>
        protected override void OnSelectingItem(LineItemViewModel item)
        {
            if (IsStockItemAssemblyOrder)
            {
                ShowStockAssemblyOrderDetailPopup();
                return;
            }

            // Else, No Popup is shown
        }

        /// <summary>
        /// Sets the type before ShowPopup so the customer-details flag is already true when the
        /// popup appears.
        /// </summary>
        private void ShowCustomerDetailPopup()
        {
            SelectedPopupType = PopupType.CustomerDetails;
            ShowPopup();
            UpdateUIBasedOnPropertiesChanged();
        }

        /// <summary>
        /// Result handling goes to the static current ManufactureViewModel. That instance must be
        /// set when this runs, or the call throws.
        /// </summary>
        public Task<bool> HandleTransactionResultAsync(OrderResult result, bool shouldPromptSuccessful)
        {
            return ManufactureViewModel.CurrentManufactureViewModel.HandleTransactionResultAsync(result,
                shouldPromptSuccessful);
        }

        #region Events

        /// <summary>
        /// When the "ShouldCloseViewsAfterPlacingOrder" message arrives from any sender, this view
        /// closes itself. The base subscriptions are added after this one.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            MessagingCenter.Subscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder", async (sender) =>
            {
                await Navigation.Close(this);
            });

            base.SubscribeToEvents();
        }

        #endregion

        #region Properties

        private ObservableCollection<LineItemViewModel> _matchedItems;

        private PopupType _selectedPopupType;

        #endregion

        #region Stock Section

        private string _updatedAt;

        private string _toBranchName;

        private string _fromBranchName;

        /// <summary>
        /// Both branch flags start true, so the branch rows show until InitializeBranches decides
        /// otherwise.
        /// </summary>
        private bool _hasToBranch = true;

        private bool _hasFromBranch = true;

        private string _orderRemark;

        private IFinishGoodItemViewModel _selectedFinishGoodItem;

        private string _documentTypeName;

        #endregion

        #region Search

        public string PackedAt
        {
            get => _packedAt;
            set
            {
                if (string.Equals(_packedAt, value, StringComparison.Ordinal)) return;
                _packedAt = value;
                // HasPackedAt is derived from PackedAt, so this setter raises it alongside the
                // value.
                RaisePropertyChanged(nameof(HasPackedAt));
                RaisePropertyChanged(nameof(PackedAt));
            }
        }
        public bool HasPackedAt => !string.IsNullOrEmpty(PackedAt);

        public string PackedByName
        {
            get => _packedByName;
            set
            {
                if (string.Equals(_packedByName, value, StringComparison.Ordinal)) return;
                _packedByName = value;
                // HasPackedByName is derived from PackedByName, so this setter raises it alongside
                // the value.
                RaisePropertyChanged(nameof(HasPackedByName));
                RaisePropertyChanged(nameof(PackedByName));
            }
        }
        public bool HasPackedByName => !string.IsNullOrEmpty(PackedByName);
        private string _packedAt;
        private string _packedByName;

        /// <summary>
        /// Backing field for SearchText. It stays null until the user types, which FilteredItems
        /// treats the same as empty.
        /// </summary>
        private string _searchText;

        #endregion
    }
}
