/*
 * Holds the state of one stock-in or stock-out cart and exposes it as bindable properties: source
 * and destination branches, an optional guided order that pre-fills lines, the selected line and
 * its edit values, search and filter results, and visibility flags. Most flags are computed on
 * each read from this state and from `Settings.CloudSettings`. Every setter returns early when the
 * value is unchanged, then raises notifications for the computed properties and commands that
 * depend on it so the view reads them again. Guided mode switches many of these at once, including
 * confirm rules, swipe, quantity editing and catch weight. Changing `ToBranch` also recalculates
 * and validates item stock quantities.
 */
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class
        StockOperationCartViewModel : BaseInventoryCartViewModel<StockOperationCartParameter,
            InventoryOrderLineItemViewModel>, IEditInventoryOrderLineItemViewModelParent
    {
        /// <summary>
        /// Services injected through the constructor that this class keeps itself; the base class
        /// receives the integrity, transaction, cart and order-integrity services.
        /// </summary>
        protected readonly IProductRepository _productRepository;
        protected readonly IOrderRepository _orderRepository;
        protected readonly ICheckoutAddonService _checkoutAddonService;
        protected readonly IWorkflowService _workflowService;
        protected readonly IExternalBarcodeScannerSubscriber _externalBarcodeScanner;
        protected readonly IExternalBarcodeScannerHandlerService _externalBarcodeScannerService;

        /// <summary>
        /// Backing fields for the notifying properties below; each is changed only through its
        /// property setter so that notifications fire.
        /// </summary>
        private bool _isGuidedMode;
        private int _headerButtonsSelectedIndex;
        private bool _isExternalBarcodeScanning;
        private bool _toScrollToItemIndex;
        private int _scrollToItemIndex;
        private WpOrder _guidedModeOrder;
        private string _orderCreatedByEmail;
        private DateTime _orderCreatedAt;
        private string _orderDocumentType;
        private string _orderDocumentStatusSlug;
        private string _orderDocumentNumber;
        private WpBranch _toBranch;
        private ObservableCollection<InventoryOrderLineItemViewModel> _filteredItems = new ObservableCollection<InventoryOrderLineItemViewModel>();
        private string _remarks;
        private IEnumerable<int> _selectedDocumentsIds;
        private InventoryOrderLineItemViewModel _selectedItem;
        private ObservableCollection<FilterOptionItemViewModel> _selectedProductVariations = new ObservableCollection<FilterOptionItemViewModel>();
        private decimal _selectedItemQuantity;
        private decimal _selectedItemCatchWeight;
        private bool _isBusy;
        private bool _isDocumentFieldVisible;
        /// <summary>
        /// The document-field toggle button and the locations section start visible, while the
        /// document field itself starts hidden.
        /// </summary>
        private bool _isDocumentFieldToggleButtonVisible = true;
        private bool _isLocationsSectionVisible = true;
        private bool _isSearching;
        private bool _isFiltering;
        private bool _isScanning;
        private ObservableCollection<BaseFilter> _globalOptions = new ObservableCollection<BaseFilter>();
        private EditInventoryLineItemMode _editLineItemMode;
        private string _editLineItemText;
        private decimal _editLineItemValue;
        private ObservableCollection<BatchItem> _selectedBatches = new ObservableCollection<BatchItem>();
        private string barcodeScannerLock = "lockScanner";

        /// <summary>
        /// Passes four services to the base constructor in the order integrity, transaction, cart,
        /// orderIntegrity, which differs from this constructor's parameter order, and stores the
        /// rest in readonly fields.
        /// </summary>
        public StockOperationCartViewModel(ICheckoutAddonService checkoutAddonService,
            ITransactionManager transaction, ICartService cart, IProductIntegrityService integrity,
            IProductRepository product, IOrderRepository orderRepository, IOrderIntegrityService orderIntegrity,
            IWorkflowService workflowService, IExternalBarcodeScannerSubscriber externalBarcodeScanner,
            IExternalBarcodeScannerHandlerService externalBarcodeScannerService) : base(integrity, transaction,
            cart, orderIntegrity)
        {
            _checkoutAddonService = checkoutAddonService;
            _productRepository = product;
            _orderRepository = orderRepository;
            _workflowService = workflowService;
            _externalBarcodeScanner = externalBarcodeScanner;
            _externalBarcodeScannerService = externalBarcodeScannerService;
        }

        /// <summary>
        /// Whether guided order is shown in catalog with pre-filled items and quantities.
        /// </summary>
        public bool IsGuidedMode
        {
            get => _isGuidedMode;
            // Private, so only this class can switch guided mode; every property whose value reads
            // IsGuidedMode is notified here, and IsGuidedMode itself is raised last.
            private set
            {
                if (_isGuidedMode == value)
                    return;

                _isGuidedMode = value;
                RaisePropertyChanged(nameof(CanConfirm));
                RaisePropertyChanged(nameof(AllowItemSwipe)); // Disable (swipe to delete) quantity editing and deletion
                RaisePropertyChanged(nameof(IsCatchWeightVisible));
                RaisePropertyChanged(nameof(IsSegmentedControlVisible));
                RaisePropertyChanged(nameof(IsSerialNumberFieldVisible));
                RaisePropertyChanged(nameof(ShouldForceScanning));
                RaisePropertyChanged(nameof(CanModifyQuantity));
                // Command properties are raised too so bound controls fetch them again after the
                // mode changes.
                RaisePropertyChanged(nameof(IncreaseQuantityCommand));
                RaisePropertyChanged(nameof(DecreaseQuantityCommand));
                RaisePropertyChanged(nameof(IsFilterButtonVisible));
                RaisePropertyChanged(nameof(CanChangeOrderStatus));
                RaisePropertyChanged(nameof(GoToCatalogCommand));
                RaisePropertyChanged(nameof(IsGuidedMode));
            }
        }
        /// <summary>
        /// Any operation that is not stock-in gets the Out title, including delivery and van
        /// stock-out.
        /// </summary>
        public override string Title =>
            IsStockInOperation
                ? AppResource.In
                : AppResource.Out;

        public string PageTitle
        {
            get
            {
                // Delivery stock-out shares the plain stock-out title, and any unlisted mode falls
                // back to the stock-in title.
                return InitialParameter.Mode switch
                {
                    InventoryMode.StockIn => AppResource.StockIn,
                    InventoryMode.VanStockIn => AppResource.VanStockIn,
                    InventoryMode.StockOut => AppResource.StockOut,
                    InventoryMode.DeliveryStockOut => AppResource.StockOut,
                    InventoryMode.VanStockOut => AppResource.VanStockOut,
                    _ => AppResource.StockIn
                };
            }
        }
        public bool AllItemsQuantitiesEqualsGuidedModeOrderQuantities => GuidedModeOrder.LineItems.All(item => GetItemQuantity(item) == Items.First(i => i.TemporaryItemId == item.LineItemId.ToString()).Quantity);
        public override bool CanConfirm
        {
            get
            {
                // Overfulfillment blocks confirming only when the setting forbids it and a guided
                // order is loaded; because && short-circuits, CheckItemsWhetherOverfulfilled runs
                // only in that case.
                var hasHoldsOverfulfillment = !Settings.CloudSettings.SettingsStock.EnableStockInOverfulfillment && IsGuidedMode && CheckItemsWhetherOverfulfilled();

                // Stock-in needs at least one non-zero line and a destination branch; a source
                // branch is needed only when this is not an issue/receive operation, since `A ||
                // (!A && B)` reduces to `A || B`.
                if (IsStockInOperation)
                {
                    return HasItems
                        && Items.Any(i => i.Quantity != 0)
                        && ToBranch != null
                        && (IsStockIssueReceiveOperation || (!IsStockIssueReceiveOperation && FromBranch != null))
                        && !hasHoldsOverfulfillment
                        && !HasError
                        && !IsBusy;
                }

                // Guided stock-out without partial picking is stricter: every line must match the
                // guided order quantity exactly, not merely be non-zero.
                if (IsStockOutOperation && IsGuidedMode && !IsPartialPickingSettingEnabled)
                {
                    return HasItems
                        && AllItemsQuantitiesEqualsGuidedModeOrderQuantities
                        && IsFromBranchValid()
                        && (IsStockIssueReceiveOperation || (!IsStockIssueReceiveOperation && ToBranch != null))
                        && !HasError
                        && !hasHoldsOverfulfillment
                        && !IsBusy;
                }

                // Covers non-guided stock-out and guided stock-out with partial picking; e.g. with
                // partial picking on, picking 2 of 5 ordered units is enough because only a
                // non-zero quantity is required.
                return HasItems
                    && Items.Any(i => i.Quantity != 0)
                    && IsFromBranchValid()
                    && (IsStockIssueReceiveOperation || (!IsStockIssueReceiveOperation && ToBranch != null))
                    && !HasError
                    && !hasHoldsOverfulfillment
                    && !IsBusy;
            }
        }

        /// <summary>
        /// The source branch is optional only for guided stock-out; in every other case it must be
        /// set.
        /// </summary>
        private bool IsFromBranchValid()
        {
            // Skip requirement for from branch if order to be fulfilled is a guided order
            if (IsStockOutOperation && IsGuidedMode)
            {
                return true;
            }

            return FromBranch != null;
        }

        /// <summary>
        /// A null Items collection counts as no error.
        /// </summary>
        public bool HasError => Items?.Any(item => item.HasError) ?? false;

        public int HeaderButtonsSelectedIndex
        {
            get => _headerButtonsSelectedIndex;
            set
            {
                if (_headerButtonsSelectedIndex == value)
                    return;

                _headerButtonsSelectedIndex = value;
                RaisePropertyChanged(nameof(HeaderButtonsSelectedIndex));
            }
        }
        /// <summary>
        /// Returns the shared list from ConstantValues, not a copy owned by this view model.
        /// </summary>
        public ObservableCollection<string> SegmentOptions => ConstantValues.StockOperationTabHeaderList;
        public string ConfirmButtomText => IsStockInOperation ? AppResource.ConfirmStockIn : AppResource.ConfirmStockOut;
        public bool IsExternalBarcodeScanning
        {
            get => _isExternalBarcodeScanning;
            set
            {
                if (_isExternalBarcodeScanning == value)
                    return;

                _isExternalBarcodeScanning = value;
                RaisePropertyChanged(nameof(IsExternalBarcodeScanning));
            }
        }

        /// <summary>
        /// The scroll flag and index are separate notifying properties; because both setters skip
        /// equal values, assigning the same index or flag value again raises nothing.
        /// </summary>
        public bool ToScrollToItemIndex
        {
            get => _toScrollToItemIndex;
            set
            {
                if (_toScrollToItemIndex == value)
                    return;

                _toScrollToItemIndex = value;
                RaisePropertyChanged(nameof(ToScrollToItemIndex));
            }
        }

        public int ScrollToItemIndex
        {
            get => _scrollToItemIndex;
            set
            {
                if (_scrollToItemIndex == value)
                    return;

                _scrollToItemIndex = value;
                RaisePropertyChanged(nameof(ScrollToItemIndex));
            }
        }
        public bool HasSearchText => !string.IsNullOrEmpty(SearchText);
        /// <summary>
        /// Private, so the guided order is set only inside this class; the display name, creator,
        /// filter and confirm properties all read it and are notified on change.
        /// </summary>
        private WpOrder GuidedModeOrder
        {
            get => _guidedModeOrder;
            set
            {
                if (Equals(_guidedModeOrder, value))
                    return;

                _guidedModeOrder = value;

                RaisePropertyChanged(nameof(AllItemsQuantitiesEqualsGuidedModeOrderQuantities));
                RaisePropertyChanged(nameof(CanConfirm));
                RaisePropertyChanged(nameof(OrderCreatedBy));
                RaisePropertyChanged(nameof(DocumentName));
                RaisePropertyChanged(nameof(IsFilterButtonVisible));
                RaisePropertyChanged(nameof(CanChangeOrderStatus));
                RaisePropertyChanged(nameof(GuidedModeOrder));
            }
        }
        /// <summary>
        /// Decimal sum of all line quantities, so fractional quantities add as they are, e.g. 2 +
        /// 1.5 gives 3.5.
        /// </summary>
        public decimal OrderItemsCount => Items.Sum(x => x.Quantity);
        /// <summary>
        /// Cuts CreatedBy at its first '(' and keeps the text before it, trailing space included,
        /// e.g. "Picker (ops)" becomes "Picker ". A null order or null CreatedBy yields null.
        /// </summary>
        public string OrderCreatedBy => GuidedModeOrder?.CreatedBy?.Contains('(') == true
            ? GuidedModeOrder?.CreatedBy.Remove(GuidedModeOrder.CreatedBy.IndexOf('('))
            : GuidedModeOrder?.CreatedBy;
        public string OrderCreatedByEmail
        {
            get => _orderCreatedByEmail;
            set
            {
                if (string.Equals(_orderCreatedByEmail, value))
                    return;

                _orderCreatedByEmail = value;
                RaisePropertyChanged(nameof(OrderCreatedByEmail));
            }
        }
        public DateTime OrderCreatedAt
        {
            get => _orderCreatedAt;
            set
            {
                // DateTime.Equals compares ticks only, so two values with the same ticks but
                // different Kind count as equal and raise nothing.
                if (DateTime.Equals(_orderCreatedAt, value))
                    return;

                _orderCreatedAt = value;
                RaisePropertyChanged(nameof(OrderCreatedAt));
            }
        }
        /// <summary>
        /// Not stored: each read returns the current local time.
        /// </summary>
        public DateTime OrderUpdatedAt => DateTime.Now;
        public string OrderDocumentType
        {
            get => _orderDocumentType;
            set
            {
                if (string.Equals(_orderDocumentType, value))
                    return;

                _orderDocumentType = value;
                RaisePropertyChanged(nameof(OrderDocumentType));
            }
        }
        public string OrderDocumentStatusSlug
        {
            get => _orderDocumentStatusSlug;
            set
            {
                if (string.Equals(_orderDocumentStatusSlug, value))
                    return;

                _orderDocumentStatusSlug = value;
                RaisePropertyChanged(nameof(OrderDocumentStatusSlug));
            }
        }
        public string OrderDocumentNumber
        {
            get => _orderDocumentNumber;
            // Private setter; DocumentName is raised as well because it shows this number whenever
            // a guided order is loaded.
            private set
            {
                if (string.Equals(_orderDocumentNumber, value))
                    return;

                _orderDocumentNumber = value;

                RaisePropertyChanged(nameof(DocumentName));
                RaisePropertyChanged(nameof(OrderDocumentNumber));
            }
        }
        /// <summary>
        /// Source location is editable for all stock-out, and for stock-in only when it is not an
        /// issue/receive operation; IsToLocationEnabled mirrors this for the destination.
        /// </summary>
        public bool IsFromLocationEnabled => (!IsStockIssueReceiveOperation && IsStockInOperation) || IsStockOutOperation;
        public bool IsToLocationEnabled => (!IsStockIssueReceiveOperation && IsStockOutOperation) || IsStockInOperation;
        public bool IsFromBranchSelected => FromBranch != null;
        public bool IsToBranchSelected => ToBranch != null;
        /// <summary>
        /// After notifying, it calls UpdateItemsStockQuantity and then ValidateStockQuantities, so
        /// validation runs after the items are updated for the new branch.
        /// </summary>
        public override WpBranch ToBranch
        {
            get => _toBranch;
            set
            {
                if (Equals(_toBranch, value))
                    return;

                _toBranch = value;

                RaisePropertyChanged(nameof(CanConfirm));
                RaisePropertyChanged(nameof(IsToBranchSelected));
                RaisePropertyChanged(nameof(ToggleStockIssueReceiveCommand));
                RaisePropertyChanged(nameof(ToBranch));
                UpdateItemsStockQuantity();
                ValidateStockQuantities();
            }
        }

        /// <summary>
        /// Fixed cart keys per mode; delivery stock-out takes its name from the start parameter,
        /// and an unlisted mode falls back to the localized stock-in text.
        /// </summary>
        protected override string CartName => InitialParameter.Mode switch
        {
            InventoryMode.StockIn => "StockIn",
            InventoryMode.VanStockIn => "VanStockIn",
            InventoryMode.StockOut => "StockOut",
            InventoryMode.VanStockOut => "VanStockOut",
            InventoryMode.DeliveryStockOut => InitialParameter.CartName,
            _ => AppResource.StockIn
        };
        /// <summary>
        /// Compares collection references, so only assigning a different collection notifies
        /// HasFilteredItems; adding to or removing from the current collection does not raise it.
        /// </summary>
        public ObservableCollection<InventoryOrderLineItemViewModel> FilteredItems
        {
            get => _filteredItems;
            set
            {
                if (Equals(FilteredItems, value))
                    return;

                _filteredItems = value;
                RaisePropertyChanged(nameof(HasFilteredItems));
                RaisePropertyChanged(nameof(FilteredItems));
            }
        }
        public bool HasFilteredItems => FilteredItems.Any();
        public bool AllowItemSwipe => !IsGuidedMode;
        public bool HasInitialDocument => InitialParameter?.Order != null;
        public string Remarks
        {
            get => _remarks;
            set
            {
                if (string.Equals(_remarks, value))
                    return;

                _remarks = value;
                RaisePropertyChanged(nameof(Remarks));
            }
        }

        /// <summary>
        /// With no search text this returns the Items collection itself; otherwise it builds a new
        /// collection of lines whose name or SKU contains the text case-insensitively, e.g. "ab"
        /// matches SKU "XAB-1".
        /// </summary>
        public ObservableCollection<InventoryOrderLineItemViewModel> SearchedItems
        {
            get
            {
                if (!HasSearchText)
                    return Items;

                var searchText = SearchText;
                return Items
                    .Where(item => item.ProductName.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                                   item.ProductSku.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                    .ToObservableCollection();
            }
        }
        /// <summary>
        /// Shows the document number only while a guided order is loaded; otherwise it shows the
        /// localized select prompt.
        /// </summary>
        public string DocumentName => GuidedModeOrder != null ? OrderDocumentNumber : AppResource.PleaseSelect;
        public string CatchWeightUom => Settings.CloudSettings.SettingsStock.CatchWeightUom;
        /// <summary>
        /// Catch weight is shown only in guided mode and only when a catch-weight unit is
        /// configured.
        /// </summary>
        public bool IsCatchWeightVisible => IsGuidedMode && !string.IsNullOrEmpty(CatchWeightUom);
        public IEnumerable<int> SelectedDocumentsIds
        {
            get => _selectedDocumentsIds;
            set
            {
                if (Equals(SelectedDocumentsIds, value))
                    return;

                _selectedDocumentsIds = value;
                RaisePropertyChanged(nameof(SelectedDocumentsIds));
            }
        }
        /// <summary>
        /// Many detail properties and commands read the selected line, so all of them are raised
        /// when it changes.
        /// </summary>
        public InventoryOrderLineItemViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                    return;

                _selectedItem = value;
                RaisePropertyChanged(nameof(SelectProductVariationCommand));
                RaisePropertyChanged(nameof(ConfirmInventoryOrderLineItemCommand));
                RaisePropertyChanged(nameof(IsComplexItem));
                RaisePropertyChanged(nameof(IsBatchModeEnabled));
                RaisePropertyChanged(nameof(IsGuidedModeProduct));
                RaisePropertyChanged(nameof(OriginalGuidedModeProductQuantity));
                RaisePropertyChanged(nameof(ProductRemarks));
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        public ObservableCollection<FilterOptionItemViewModel> SelectedProductVariations
        {
            get => _selectedProductVariations;
            set
            {
                if (Equals(SelectedProductVariations, value))
                    return;

                _selectedProductVariations = value;
                RaisePropertyChanged(nameof(SelectProductVariationCommand));
                RaisePropertyChanged(nameof(SelectedProductVariations));
            }
        }

        public decimal SelectedItemQuantity
        {
            get => _selectedItemQuantity;
            set
            {
                // Equals(object, object) compares the boxed decimals by value, so 1.0m and 1.00m
                // count as equal and raise nothing.
                if (Equals(_selectedItemQuantity, value))
                    return;

                _selectedItemQuantity = value;
                RaisePropertyChanged(nameof(IncreaseQuantityCommand));
                RaisePropertyChanged(nameof(DecreaseQuantityCommand));
                RaisePropertyChanged(nameof(ConfirmInventoryOrderLineItemCommand));
                RaisePropertyChanged(nameof(SelectedItemQuantity));
            }
        }

        public decimal SelectedItemCatchWeight
        {
            get => _selectedItemCatchWeight;
            set
            {
                if (Equals(_selectedItemCatchWeight, value))
                    return;

                _selectedItemCatchWeight = value;
                RaisePropertyChanged(nameof(IncreaseWeightQuantityCommand));
                RaisePropertyChanged(nameof(DecreaseWeightQuantityCommand));
                RaisePropertyChanged(nameof(SelectedItemCatchWeight));
            }
        }

        public bool IsSupplierLogoNotificationVisible => !AppConfiguration.IsRep;
        /// <summary>
        /// CanConfirm requires !IsBusy, so it is raised whenever the busy state flips.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(nameof(CanConfirm));
                RaisePropertyChanged(nameof(IsBusy));
            }
        }
        public bool IsSegmentedControlVisible => IsGuidedMode;
        public bool IsDocumentFieldVisible
        {
            get => _isDocumentFieldVisible;
            set
            {
                if (_isDocumentFieldVisible == value)
                    return;

                _isDocumentFieldVisible = value;
                RaisePropertyChanged(nameof(ToggleStockIssueReceiveCommand));
                RaisePropertyChanged(nameof(ToggleDocumentFieldCommand));
                RaisePropertyChanged(nameof(IsDocumentFieldVisible));
            }
        }

        public bool IsDocumentFieldToggleButtonVisible
        {
            get => _isDocumentFieldToggleButtonVisible;
            set
            {
                if (_isDocumentFieldToggleButtonVisible == value)
                    return;

                _isDocumentFieldToggleButtonVisible = value;
                RaisePropertyChanged(nameof(IsDocumentFieldToggleButtonVisible));
            }
        }

        public bool IsBatchFieldVisible => Settings.CloudSettings.SettingsStock.EnableBatching;

        /// <summary>
        /// Reduces to (not guided, or a single document selected) and serial numbers enabled and
        /// batching off, so the serial-number and batch fields are never shown together.
        /// </summary>
        public override bool IsSerialNumberFieldVisible
        {
            get
            {
                return (!IsGuidedMode || (IsGuidedMode && IsSingleDocumentSelected))
                    && Settings.CloudSettings.SettingsStock.EnableSerialNumber && !IsBatchFieldVisible;
            }
        }
        /// <summary>
        /// These settings flags are read from Settings on each access, so a settings change takes
        /// effect on the next read.
        /// </summary>
        private bool IsPartialPickingSettingEnabled => Settings.CloudSettings.SettingsStock.EnablePickingPartially;
        private bool ShouldUpdateStatusToCompletedPickUpSetting => Settings.CloudSettings.SettingsStock.UpdateOrderStatusCompletedPickupAfterPacking;
        public bool RackScanningEnabled => Settings.CloudSettings.SettingsStock.UseRackScanning;
        public bool ShouldForceScanning => IsGuidedMode && Settings.CloudSettings.SettingsStock.ForceScanningDuringPickup;

        /// <summary>
        /// Tracing the expression: outside guided mode it is true; in guided mode without forced
        /// scanning it is true; in guided mode with forced scanning it equals RackScanningEnabled.
        /// </summary>
        public override bool CanModifyQuantity => IsGuidedMode && (!IsGuidedMode || ShouldForceScanning) ? IsGuidedMode && ShouldForceScanning && RackScanningEnabled : true;

        /// <summary>
        /// Also raises the location toggle command so bound controls fetch it again after the
        /// section shows or hides.
        /// </summary>
        public bool IsLocationsSectionVisible
        {
            get => _isLocationsSectionVisible;
            set
            {
                if (_isLocationsSectionVisible == value)
                    return;

                _isLocationsSectionVisible = value;
                RaisePropertyChanged(nameof(ToggleLocationVisibilityCommand));
                RaisePropertyChanged(nameof(IsLocationsSectionVisible));
            }
        }
        /// <summary>
        /// Reads the ordering setting for document transfers on each access, like the stock
        /// settings above.
        /// </summary>
        private bool IsDocumentTransferSettingEnabled => Settings.CloudSettings.Ordering.EnableDocumentTransfers;
    }
}
