/*
 * Holds one raw-material line under a finished-good item in a stock-assembly cart, and works out
 * its location, batch, stock and error text for binding. It can be built from a catalog selection,
 * an order line item, a stored RawMaterialCartLineItem (through CreateRawMaterialItemModels) or a
 * bill-of-material entry with its candidate locations. Each public constructor chains to the
 * private base constructor first, which resolves services and sets the defaults. Location and
 * LocationBatch are kept on the backing RawMaterialCartLineItem, so an instance without one cannot
 * hold them. A change to Quantity rebuilds the parent's RawMaterialErrors map and refreshes the
 * sibling items, because each item's error text reads that map. Location editing goes through
 * static Current* slots: EditRawMaterialLocation fills them and SaveMeta copies values into them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using MvvmCross;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class RawMaterialItemViewModel : BaseItemViewModel, IRawMaterialItemViewModel
    {
        /// <summary>
        /// Services are resolved from the MvvmCross container in the base constructor, not
        /// injected, so they must be registered before any instance is built.
        /// </summary>
        private readonly IProductRepository _productRepository;
        private readonly IProductIntegrityService _productIntegrityService;
        private readonly IAppConfigurationService _appConfiguration;
        private readonly ISessionService _session;
        private readonly IBranchRepository _branchRepository;
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Every public constructor runs this first. ItemId is a fresh Guid for each instance; it
        /// is the key in the parent's RawMaterialErrors and the identity used to leave this item
        /// out of its siblings. Supplier starts as the session supplier, and the order-line
        /// constructor may replace it. The last call hooks OnChangingQuantity to Quantity through
        /// the OnChanged extension.
        /// </summary>
        private RawMaterialItemViewModel(IFinishGoodItemViewModel finishGoodParent, bool canEditRawMaterial,
            bool isGuidedByBom)
        {
            _productRepository = Mvx.IoCProvider.Resolve<IProductRepository>();
            _productIntegrityService = Mvx.IoCProvider.Resolve<IProductIntegrityService>();
            _appConfiguration = Mvx.IoCProvider.Resolve<IAppConfigurationService>();
            _session = Mvx.IoCProvider.Resolve<ISessionService>();
            _branchRepository = Mvx.IoCProvider.Resolve<IBranchRepository>();
            _settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();

            CanEditRawMaterial = canEditRawMaterial;
            IsGuidedByBom = isGuidedByBom;
            FinishGoodParent = finishGoodParent;
            ItemId = Guid.NewGuid();
            Supplier = _session.Supplier;
            this.OnChanged(this, () => Quantity, OnChangingQuantity, false);
        }

        /// <summary>
        /// The line item comes from the catalog selection, so Location and LocationBatch read from
        /// and write to that same shared RawMaterialCartLineItem. Uom is the selection's chosen
        /// visible attribute option.
        /// </summary>
        public RawMaterialItemViewModel(IFinishGoodItemViewModel finishGoodParent, CatalogProductSelectionItemViewModel source, bool canEditRawMaterial, bool isGuidedByBom) : this(finishGoodParent, canEditRawMaterial, isGuidedByBom)
        {
            CatalogProductSelectionItemSource = source;
            RawMaterialCartLineItemSource = source.RawMaterialCartLineItem;
            Product = source.Product;
            ImageUrl = source.ImageUrl;
            ProductId = Product?.Id ?? 0;
            ProductName = source.DisplayName;
            ProductSku = source.ProductSku;
            Quantity = source.Quantity;
            Uom = source.SelectedVisibleAttributeOption;
        }

        /// <summary>
        /// Builds a read-mostly view of an existing order line. No RawMaterialCartLineItemSource is
        /// set, so Location stays null. MetaText uses the stored location code and batch number
        /// instead. Any exception is logged and swallowed, which leaves the properties not yet
        /// assigned at their defaults.
        /// </summary>
        public RawMaterialItemViewModel(IFinishGoodItemViewModel finishGoodParent, Supplier supplier, WpLineItem source, WpProduct finishGoodProduct, decimal finishGoodQuantity, bool canEditRawMaterial, bool isGuidedByBom) : this(finishGoodParent, canEditRawMaterial, isGuidedByBom)
        {
            try
            {
                OrderLineItemSource = source;
                Supplier = supplier;
                var sku = source.Sku;
                var rawMaterialProductId = source.ProductId;
                // Product is looked up locally by SKU and may be null, in which case ImageUrl and
                // ProductName fall back to empty strings and ProductId to 0.
                Product = GetProductBySku(sku);
                ImageUrl = Product?.GetSmallThumbnailImageUrl() ?? "";
                ProductId = Product?.Id ?? 0;
                ProductName = Product?.Name ?? "";
                ProductSku = sku;
                var quantity = source.Quantity;
                Quantity = quantity;
                // AvailableStock is set equal to the ordered quantity. For example, a quantity of
                // 3 gives 3 − 3 = 0, which is not below zero, so a loaded order line never shows
                // an insufficient-stock error.
                AvailableStock = quantity;
                Uom = source.GetUom();
                IsGuidedByBom = isGuidedByBom;
                if (IsGuidedByBom && finishGoodProduct != null)
                {
                    FinishGoodQuantity = finishGoodQuantity;
                    // The BOM entry is matched on the line item's own ProductId, not on the id of
                    // the product found by SKU. If nothing matches, BillOfMaterialQuantity stays 0
                    // and GuidedQuantity is 0.
                    var billOfMaterial = finishGoodProduct.GetBillOfMaterials().FirstOrDefault(i =>
                        i.ProductId == rawMaterialProductId);
                    if (billOfMaterial != null)
                    {
                        BillOfMaterialQuantity = billOfMaterial.Quantity;
                    }
                }

                // TryParse yields 0 on failure, so the > 0 check skips the branch lookup both for
                // non-numeric values and for non-positive ids.
                int.TryParse(source.GetFromLocation(), out var fromLocationId);
                if (fromLocationId > 0)
                {
                    var fromLocation = _branchRepository.GetBranch(Supplier, fromLocationId);
                    if (fromLocation != null)
                    {
                        OrderLineItemLocationCode = fromLocation.Code ?? "";
                    }
                }

                OrderLineItemBatchNumber = source.GetBatchNumber();
            }
            catch (Exception e)
            {
                DebugUtils.PrintDebugInfo(e);
            }
        }

        /// <summary>
        /// Used only by CreateRawMaterialItemModels. finishGood is dereferenced in the constructor
        /// initializer to read IsGuidedStockItemAssembly, so it must not be null.
        /// </summary>
        private RawMaterialItemViewModel(RawMaterialCartLineItem source, IFinishGoodItemViewModel finishGood, bool canEditRawMaterial) : this(finishGood, canEditRawMaterial, finishGood.IsGuidedStockItemAssembly)
        {
            RawMaterialCartLineItemSource = source;
            Product = source.Product;
            AvailableStock = source.AvailableStock;
            BillOfMaterialQuantity = source.BillOfMaterialQuantity;
            FinishGoodQuantity = source.FinishGoodQuantity;
            ImageUrl = source.ImageUrl;
            ProductId = Product?.Id ?? 0;
            ProductSku = source.ProductSku;
            ProductName = source.ProductName;
            Quantity = source.Quantity;
            Uom = source.Uom;
            LocationId = source.LocationId;
            LocationBatch = source.LocationBatch;
            BatchId = source.BatchId;
            // When the cart item has no location, one is looked up by LocationId. Assigning it
            // goes through the Location setter, which writes the result back into the cart item.
            Location = source.Location ?? GetBranchById(LocationId);
        }

        /// <summary>
        /// Builds a line from a bill-of-material entry. The order of steps matters.
        /// BillOfMaterialSource and LocationList must be set before the location code is derived.
        /// The cart line item must exist before Location is assigned, because the Location setter
        /// drops the value while RawMaterialCartLineItemSource is null. Quantity is not set here
        /// and starts at 0. Exceptions are logged and swallowed.
        /// </summary>
        public RawMaterialItemViewModel(IFinishGoodItemViewModel finishGoodParent, WpBillOfMaterial source, bool canEdit, decimal finishGoodQuantity, IList<LocationBatchItemViewModel> locationList, bool isGuided) :
            this(finishGoodParent, canEdit, isGuided)
        {
            try
            {
                BillOfMaterialSource = source;
                var sku = source.Sku;
                ProductId = source.ProductId;
                ProductSku = sku;
                Uom = source.Uom;

                // A null list is stored as empty. The original argument is still what reaches
                // GetAvailableStock, but only with an empty location code, which returns zero
                // before the list is touched.
                LocationList = locationList ?? new List<LocationBatchItemViewModel>();
                BillOfMaterialQuantity = source.Quantity;
                FinishGoodQuantity = finishGoodQuantity;
                LocationCode = GetBillOfMaterialLocationCodeFromLocationList();
                IRawMaterialMeta bomLocation = null;

                if (!string.IsNullOrEmpty(LocationCode))
                {
                    // The branch found by code supplies LocationId now. It is kept in bomLocation
                    // and applied to Location only after the cart line item has been created.
                    var r = _branchRepository.GetBranchByLocationCode(Supplier, LocationCode);
                    if (r != null)
                    {
                        bomLocation = r;
                        LocationId = r.Id;
                    }
                }

                // When the product is found, its repository id, SKU and display name replace the
                // values taken from the BOM entry.
                var p = GetProductBySku(sku);
                Product = p;

                if (p != null)
                {
                    ProductId = p.Id;
                    ProductSku = p.Sku;
                    ProductName = p.ProductDisplayName;
                    var inventory = p.GetBaseVariation()?.Inventory?.ToList() ?? new List<WpProductInventory>();
                    // Stock comes from the base variation's inventory; a missing variation or
                    // inventory gives an empty list and therefore zero stock.
                    AvailableStock = GetAvailableStock(LocationCode, inventory, locationList);
                }

                // The cart line item is built from this instance, so every field it copies must
                // already be assigned above.
                RawMaterialCartLineItemSource = new RawMaterialCartLineItem(this);
                if (bomLocation != null)
                {
                    Location = bomLocation;
                }

            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);
            }
        }

        /// <summary>
        /// Maps a location code to a branch id through locationList (ignoring case), then finds the
        /// inventory row with that BranchId. For example, code "a1" matches a list entry "A1" with
        /// Id 7, and an inventory row for BranchId 7 with physical stock 12 returns 12. An empty
        /// code, empty inventory, empty list or any failed match returns zero.
        /// </summary>
        private static decimal GetAvailableStock(string locationCode, List<WpProductInventory> inventory,
            IList<LocationBatchItemViewModel> locationList)
        {
            if (string.IsNullOrEmpty(locationCode) || !inventory.Any() || !locationList.Any())
            {
                return decimal.Zero;
            }

            var location = locationList.FirstOrDefault(i => i.Code.Equals(locationCode, StringComparison.OrdinalIgnoreCase));
            if (location == null)
            {
                return decimal.Zero;
            }

            var branchId = location.Id;
            var inventoryItem = inventory.FirstOrDefault(i => i.BranchId == branchId);
            if (inventoryItem == null)
            {
                return decimal.Zero;
            }

            return inventoryItem.PhysicalStockQuantity;
        }

        /// <summary>
        /// Returns the BOM's FromLocationCode only if some LocationList entry has that code,
        /// ignoring case; otherwise it returns empty. The returned text keeps the BOM's spelling,
        /// not the list's.
        /// </summary>
        private string GetBillOfMaterialLocationCodeFromLocationList()
        {
            var source = BillOfMaterialSource.FromLocationCode ?? "";
            var isInList = LocationList.Any(i =>
                source.Equals(i.Code, StringComparison.OrdinalIgnoreCase));
            if (!isInList)
            {
                return string.Empty;
            }

            return source;
        }

        #region Properties

        /// <summary>
        /// Set once in the base constructor and never changed, so it can serve as a stable
        /// dictionary key in the parent's error map.
        /// </summary>
        internal Guid ItemId { get; }

        /// <summary>
        /// The error properties depend on this flag, because only guided items consult the parent's
        /// RawMaterialErrors. They are raised whenever it changes.
        /// </summary>
        public bool IsGuidedByBom
        {
            get => _isGuidedByBom;
            set
            {
                if (_isGuidedByBom == value)
                {
                    return;
                }
                _isGuidedByBom = value;
                RaisePropertyChanged(() => ErrorMessageTitle);
                RaisePropertyChanged(() => IsError);
                RaisePropertyChanged(() => ErrorMessageText);
                RaisePropertyChanged(() => IsGuidedByBom);
            }
        }

        public string RequiredQuantityTextPerOneFinishGood => InventoryCartService.GetRequiredQuantityTextPerOneFinishGood(this);

        /// <summary>
        /// May be null; GetFinishGoodParent then falls back to the static
        /// FinishGoodItemViewModel.CurrentFinishGoodItem.
        /// </summary>
        private IFinishGoodItemViewModel FinishGoodParent { get; }

        public bool IsNotEnoughStock { get => true; }

        /// <summary>
        /// These static slots are shared by every instance. EditRawMaterialLocation writes them and
        /// SaveMeta reads them, so only one location edit can be in progress at a time.
        /// </summary>
        internal static RawMaterialItemViewModel CurrentRawMaterialItemViewModel { get; set; }

        internal static RawMaterialCartLineItem CurrentRawMaterialCartLineItem { get; set; }

        public int ProductId { get; }

        public string ProductSku { get; }

        public WpProduct Product { get; }

        public string ProductName { get; }

        /// <summary>
        /// Returns empty when batching is on and no batch is chosen, which hides the stock line
        /// through IsStockInformationVisible. Otherwise it shows the in-stock text for positive
        /// stock and the out-of-stock text for zero or less.
        /// </summary>
        public string StockInformationText
        {
            get
            {
                if (LocationBatch == null && IsBatchingEnabled)
                {
                    return string.Empty;
                }

                var availableStock = AvailableStock;
                if (availableStock > decimal.Zero)
                {
                    return StockQuantityItemViewModel.GetInStockText(availableStock);
                }

                return AppResource.OutOfStock;
            }
        }

        /// <summary>
        /// Lines loaded from an order never show stock information, whatever the text.
        /// </summary>
        public bool IsStockInformationVisible => !string.IsNullOrEmpty(StockInformationText) && OrderLineItemSource == null;

        public bool IsOutOfStock => AvailableStock <= decimal.Zero;

        /// <summary>
        /// Besides raising its own dependents, a change here reaches OnChangingQuantity through the
        /// OnChanged hook in the base constructor, which updates the parent and the siblings.
        /// </summary>
        public decimal Quantity
        {
            get => _quantity;
            set
            {
                if (decimal.Equals(_quantity, value))
                {
                    return;
                }

                _quantity = value;
                RaisePropertyChanged(() => IsInsufficientStocks);
                RaisePropertyChanged(() => ErrorMessageTitle);
                RaisePropertyChanged(() => IsError);
                RaisePropertyChanged(() => ErrorMessageText);
                RaisePropertyChanged(() => Quantity);
            }
        }

        public string LocationCode { get; }

        /// <summary>
        /// Uses an ordinal comparison. UomCodeList and MetaText are raised because both read Uom,
        /// and the batch lookup in MetaText depends on it.
        /// </summary>
        public string Uom
        {
            get => _uom;
            set
            {
                if (string.Equals(_uom, value, StringComparison.Ordinal))
                {
                    return;
                }

                _uom = value;
                RaisePropertyChanged(() => UomCodeList);
                RaisePropertyChanged(() => MetaText);
                RaisePropertyChanged(() => Uom);
            }
        }

        public bool IsUomEnabled => false;

        internal IList<LocationBatchItemViewModel> LocationList { get; }

        public bool IsError => !string.IsNullOrEmpty(ErrorMessageTitle);

        public Command DeleteRawMaterialCommand => new Command(async () => await DeleteRawMaterialAsync());
        
        private bool IsLocationEmpty => Location == null;

        /// <summary>
        /// For example, stock 5 and quantity 8 give 5 − 8 = −3 &lt; 0 with quantity &gt; 0, so this
        /// is true. A quantity of 0 is never insufficient, even when stock is negative.
        /// </summary>
        private bool IsInsufficientStocks => AvailableStock - Quantity < decimal.Zero && Quantity > decimal.Zero;

        /// <summary>
        /// Checks in a fixed order: missing location, invalid quantity, then insufficient stock;
        /// the first failure names the error. For guided items, the location and quantity errors
        /// are suppressed when the parent's error map holds any entry with empty text. The stock
        /// error is never suppressed. Items that cannot be edited never report errors.
        /// ErrorMessageText follows the same branches and must stay in step, since IsError looks
        /// only at this title.
        /// </summary>
        public string ErrorMessageTitle
        {
            get
            {
                if (!CanEditRawMaterial)
                {
                    return string.Empty;
                }

                var isParentError = false;
                if (IsGuidedByBom)
                {
                    var finishGoodParent = GetFinishGoodParent();
                    if (finishGoodParent != null)
                    {
                        isParentError = finishGoodParent.RawMaterialErrors.Any(i => string.IsNullOrEmpty(i.Value));
                    }
                }

                if (IsLocationEmpty)
                {
                    if (isParentError)
                    {
                        return string.Empty;
                    }
                    return AppResource.Location;
                }

                if (!ValidateRawMaterialQuantity())
                {
                    if (isParentError)
                    {
                        return string.Empty;
                    }
                    return AppResource.Quantity;
                }

                if (IsInsufficientStocks)
                {
                    return AppResource.Stock;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The rule itself lives in FinishGoodItemViewModel and is given this item together with
        /// whichever parent GetFinishGoodParent resolves.
        /// </summary>
        private bool ValidateRawMaterialQuantity()
        {
            var finishGood = GetFinishGoodParent();
            return FinishGoodItemViewModel.ValidateRawMaterialQuantity(this, finishGood);
        }

        private IFinishGoodItemViewModel GetFinishGoodParent()
        {
            return FinishGoodParent ?? FinishGoodItemViewModel.CurrentFinishGoodItem;
        }

        /// <summary>
        /// Stock feeds the stock text, its visibility, the out-of-stock flag, the
        /// insufficient-stock check and every error property, so all of these are raised on change.
        /// </summary>
        public decimal AvailableStock
        {
            get => _availableStock;
            set
            {
                if (decimal.Equals(_availableStock, value))
                {
                    return;
                }

                _availableStock = value;
                RaisePropertyChanged(() => StockInformationText);
                RaisePropertyChanged(() => IsStockInformationVisible);
                RaisePropertyChanged(() => IsOutOfStock);
                RaisePropertyChanged(() => IsInsufficientStocks);
                RaisePropertyChanged(() => ErrorMessageTitle);
                RaisePropertyChanged(() => IsError);
                RaisePropertyChanged(() => ErrorMessageText);
                RaisePropertyChanged(() => AvailableStockText);
                RaisePropertyChanged(() => AvailableStock);
            }
        }

        /// <summary>
        /// Raises GuidedQuantity and its string form, which multiply this value by
        /// FinishGoodQuantity.
        /// </summary>
        public decimal BillOfMaterialQuantity
        {
            get => _billOfMaterialQuantity;
            set
            {
                if (decimal.Equals(_billOfMaterialQuantity, value))
                {
                    return;
                }

                _billOfMaterialQuantity = value;
                RaisePropertyChanged(() => GuidedQuantity);
                RaisePropertyChanged(() => GuidedQuantityString);
                RaisePropertyChanged(() => BillOfMaterialQuantity);
            }
        }

        public decimal FinishGoodQuantity
        {
            get => _finishGoodQuantity;
            set
            {
                if (decimal.Equals(_finishGoodQuantity, value))
                {
                    return;
                }

                _finishGoodQuantity = value;
                RaisePropertyChanged(() => GuidedQuantity);
                RaisePropertyChanged(() => GuidedQuantityString);
                RaisePropertyChanged(() => FinishGoodQuantity);
            }
        }

        /// <summary>
        /// The required raw-material amount for the whole run. For example, a BOM quantity of 0.25
        /// per finished good × 8 finished goods = 2.
        /// </summary>
        public decimal GuidedQuantity => BillOfMaterialQuantity * FinishGoodQuantity;

        /// <summary>
        /// Shows up to four decimals and drops trailing zeros, so 2.50 shows as "2.5" and 2 shows
        /// as "2".
        /// </summary>
        public string GuidedQuantityString => GuidedQuantity.ToString("0.####");

        public string AvailableStockText => AvailableStock.ToString(AppResource.PriceDisplayFormat);

        /// <summary>
        /// Parallel to ErrorMessageTitle, giving the full sentence for each branch that the title
        /// names in a single word. This text is also what the parent's RawMaterialErrors map stores
        /// for each sibling.
        /// </summary>
        public string ErrorMessageText
        {
            get
            {
                if (!CanEditRawMaterial)
                {
                    return string.Empty;
                }

                var isParentError = false;
                if (IsGuidedByBom)
                {
                    var finishGoodParent = GetFinishGoodParent();
                    if (finishGoodParent != null)
                    {
                        isParentError = finishGoodParent.RawMaterialErrors.Any(i => string.IsNullOrEmpty(i.Value));
                    }
                }

                if (IsLocationEmpty)
                {
                    if (isParentError)
                    {
                        return string.Empty;
                    }
                    return AppResource.PleaseSelectLocation;
                }

                if (!ValidateRawMaterialQuantity())
                {
                    if (isParentError)
                    {
                        return string.Empty;
                    }
                    return AppResource.PleaseInputValidQuantity;
                }

                if (IsInsufficientStocks)
                {
                    return AppResource.InsufficientStocks;
                }

                return string.Empty;
            }
        }

        public string ImageUrl { get; }

        public WpLineItem OrderLineItemSource { get; }

        public Supplier Supplier { get; }

        protected RawMaterialCartLineItem RawMaterialCartLineItemSource { get; }

        protected CatalogProductSelectionItemViewModel CatalogProductSelectionItemSource { get; }

        public bool CanEditRawMaterial { get; }
        
        public bool IsUomVisible => _appConfiguration.IsUomVisible;

        public ObservableCollection<UomConversionItem> UomConversionItems => Product.GetUomConversionItems();

        public Command EditLocationCommand => new Command(EditRawMaterialLocation);

        /// <summary>
        /// An order-line item offers only its current Uom. Other items offer the product's list, or
        /// an empty list when there is no product.
        /// </summary>
        public ObservableCollection<string> UomCodeList
        {
            get
            {
                if (OrderLineItemSource != null)
                {
                    return new ObservableCollection<string>{ Uom };
                }

                return Product?.UomCodeList ?? new ObservableCollection<string>();
            }
        }

        public Command SelectAttributeOptionPopupCommand => new Command(SelectAttributeOptionPopup);
        
        /// <summary>
        /// Stored on the backing cart line item. Without one, the setter discards the value but
        /// still raises the notifications, and the getter keeps returning null.
        /// </summary>
        public IRawMaterialMeta Location
        {
            get => RawMaterialCartLineItemSource?.Location;
            set
            {
                if (Equals(Location, value))
                {
                    return;
                }

                if (RawMaterialCartLineItemSource != null)
                {
                    RawMaterialCartLineItemSource.Location = value;
                }

                RaisePropertyChanged(() => IsLocationEmpty);
                RaisePropertyChanged(() => ErrorMessageTitle);
                RaisePropertyChanged(() => IsError);
                RaisePropertyChanged(() => ErrorMessageText);
                RaisePropertyChanged(() => MetaText);
                RaisePropertyChanged(() => Location);
            }
        }

        protected string OrderLineItemBatchNumber { get; }

        /// <summary>
        /// Backed by the cart line item in the same way as Location. The stock text is raised
        /// because it is hidden while batching is on and no batch is chosen.
        /// </summary>
        public IRawMaterialMeta LocationBatch
        {
            get => RawMaterialCartLineItemSource?.LocationBatch;
            set
            {
                if (Equals(LocationBatch, value))
                {
                    return;
                }

                if (RawMaterialCartLineItemSource != null)
                {
                    RawMaterialCartLineItemSource.LocationBatch = value;
                }

                RaisePropertyChanged(() => StockInformationText);
                RaisePropertyChanged(() => IsStockInformationVisible);
                RaisePropertyChanged(() => MetaText);
                RaisePropertyChanged(() => LocationBatch);
            }
        }
        
        /// <summary>
        /// Order-line items show their stored location code and batch number. Other items use
        /// LocationId, falling back to the cart item's id. They fill a missing Location by branch
        /// lookup, which writes into the cart item through the setter, so reading this property can
        /// change state. They then take the chosen batch or ask the integrity service for one
        /// matching the product, Uom, location and BatchId. If there is neither code, or an
        /// exception occurs, the result is the select-location prompt.
        /// </summary>
        public string MetaText
        {
            get
            {
                try
                {
                    if (OrderLineItemSource != null)
                    {
                        return GetMetaText(OrderLineItemLocationCode, OrderLineItemBatchNumber);
                    }

                    var rawMaterialCartLineItemSource = RawMaterialCartLineItemSource;
                    var locationId = LocationId;
                    if (locationId <= 0 && rawMaterialCartLineItemSource != null)
                    {
                        locationId = rawMaterialCartLineItemSource.LocationId;
                    }

                    var product = Product;
                    Location ??= GetBranchById(locationId);
                    var batch = LocationBatch ?? _productIntegrityService.GetProductBatch(product, Uom, Location, BatchId);

                    var locationCode = Location?.Code ?? "";
                    var batchCode = batch?.Code ?? "";
                    if (string.IsNullOrEmpty(locationCode) && string.IsNullOrEmpty(batchCode))
                    {
                        return AppResource.SelectLocation;
                    }
                    return GetMetaText(locationCode, batchCode);
                }
                catch (Exception e)
                {
                    PrintingService.PrintDebugInfo(e);
                    return AppResource.SelectLocation;
                }
            }
        }

        /// <summary>
        /// Any repository exception is logged and turned into null, so callers treat a failed
        /// lookup the same as a missing branch.
        /// </summary>
        private WpBranch GetBranchById(int locationId)
        {
            try
            {
                return _branchRepository.GetBranch(Supplier, locationId);
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);
                return null;
            }
        }

        /// <summary>
        /// With batching on, location "A1" and batch "B7" give "A1 &gt; B7". Trim only removes the
        /// outer spaces, so an empty batch gives "A1 &gt;". With batching off, only the location
        /// code is shown.
        /// </summary>
        private string GetMetaText(string locationCode, string batchCode)
        {
            if (IsBatchingEnabled)
                return (locationCode + " > " + batchCode).Trim();
            else
                return locationCode ?? "";
        }

        /// <summary>
        /// MetaText is raised because the batch lookup uses BatchId when no batch object is chosen.
        /// </summary>
        public int BatchId
        {
            get => _batchId;
            set
            {
                if (_batchId == value)
                {
                    return;
                }

                _batchId = value;
                RaisePropertyChanged(() => MetaText);
                RaisePropertyChanged(() => BatchId);
            }
        }

        /// <summary>
        /// MetaText is raised because it resolves the location from this id when Location is null.
        /// </summary>
        public int LocationId
        {
            get => _locationId;
            set
            {
                if (_locationId == value)
                {
                    return;
                }

                _locationId = value;
                RaisePropertyChanged(() => MetaText);
                RaisePropertyChanged(() => LocationId);
            }
        }

        #endregion

        public WpBillOfMaterial BillOfMaterialSource { get; }

        protected string OrderLineItemLocationCode { get; }
        /// <summary>
        /// False whenever the cloud settings or their stock section are missing; it is true only
        /// when the flag is explicitly true.
        /// </summary>
        private bool IsBatchingEnabled
        {
            get
            {
                return _settingsService.CloudSettings?.SettingsStock?.EnableBatching == true;
            }
        }

        private decimal _availableStock;

        private decimal _quantity;

        private string _uom;

        private bool _isGuidedByBom;

        private decimal _billOfMaterialQuantity;

        private decimal _finishGoodQuantity;

        private int _locationId;

        private int _batchId;

        /// <summary>
        /// Looks the product up by SKU or variation SKU for the current Supplier. Exceptions are
        /// logged and null is returned, so constructors keep going with a null Product.
        /// </summary>
        private WpProduct GetProductBySku(string sku)
        {
            try
            {
                return _productRepository.GetProductBySkuOrVariationSku(Supplier, sku, true);
            }
            catch (Exception e)
            {
                DebugUtils.PrintDebugInfo(e);
                return null;
            }
        }

        private void SelectAttributeOptionPopup(object obj)
        {
        }

        /// <summary>
        /// Does nothing for items that cannot be edited. The item and its cart line item are stored
        /// in the static slots before the editor opens, so SaveMeta can find them later. The edit
        /// goes to the static CurrentFinishGoodItem, not to FinishGoodParent.
        /// </summary>
        private void EditRawMaterialLocation(object obj)
        {
            try
            {
                if (!CanEditRawMaterial) return;
                CurrentRawMaterialItemViewModel = this;
                CurrentRawMaterialCartLineItem = RawMaterialCartLineItemSource;
                FinishGoodItemViewModel.CurrentFinishGoodItem.EditLocationOfRawMaterial(this);
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);
            }
        }

        /// <summary>
        /// A null or empty source gives an empty list. Otherwise it creates one view model per cart
        /// line item, in source order, all sharing the same parent and edit flag.
        /// </summary>
        internal static List<RawMaterialItemViewModel> CreateRawMaterialItemModels(List<RawMaterialCartLineItem> source, IFinishGoodItemViewModel finishGood, bool canEditRawMaterial)
        {
            var result = new List<RawMaterialItemViewModel>();
            if (source == null)
            {
                source = new List<RawMaterialCartLineItem>();
            }

            if (source.Count <= 0)
            {
                return result;
            }

            result = source.Select(i => new RawMaterialItemViewModel(i, finishGood, canEditRawMaterial)).ToList();
            return result;
        }

        /// <summary>
        /// Changes no state and only raises every derived display property, so bindings re-read the
        /// current values. It always returns true; SaveMetaInRawMaterial passes that result on.
        /// </summary>
        public bool UpdateUi()
        {
            RaisePropertyChanged(() => AvailableStock);
            RaisePropertyChanged(() => AvailableStockText);
            RaisePropertyChanged(() => ErrorMessageText);
            RaisePropertyChanged(() => ErrorMessageTitle);
            RaisePropertyChanged(() => IsError);
            RaisePropertyChanged(() => IsOutOfStock);
            RaisePropertyChanged(() => IsStockInformationVisible);
            RaisePropertyChanged(() => GuidedQuantity);
            RaisePropertyChanged(() => MetaText);
            RaisePropertyChanged(() => StockInformationText);
            return true;
        }

        /// <summary>
        /// Copies this instance's location, batch, ids and stock into whatever
        /// EditRawMaterialLocation last stored in the static slots. An empty slot is skipped. It
        /// always returns true, whether or not anything was updated.
        /// </summary>
        public bool SaveMeta()
        {
            var currentRawMaterialItemViewModel = CurrentRawMaterialItemViewModel;
            var currentRawMaterialCartLineItem = CurrentRawMaterialCartLineItem;
            SaveMetaInRawMaterial(currentRawMaterialItemViewModel, Location, LocationBatch, LocationId, BatchId, AvailableStock);
            SaveMetaInRawMaterial(currentRawMaterialCartLineItem, Location, LocationBatch, LocationId, BatchId, AvailableStock);
            return true;
        }

        /// <summary>
        /// Returns false for a null target. Otherwise it assigns each value through the interface
        /// setters and then forces a UI refresh, returning UpdateUi's result.
        /// </summary>
        private static bool SaveMetaInRawMaterial(IRawMaterialItemViewModel updated, IRawMaterialMeta location, IRawMaterialMeta batch, int locationId, int batchId, decimal availableStock)

        {
            if (updated == null)
            {
                return false;
            }

            updated.Location = location;
            updated.LocationBatch = batch;
            updated.LocationId = locationId;
            updated.BatchId = batchId;
            updated.AvailableStock = availableStock;

            var result = updated.UpdateUi();

            return result;
        }

        /// <summary>
        /// The validation result is not used here; the error state is recomputed when the error
        /// properties are read. The parent's map is rebuilt before the UI is refreshed, because the
        /// siblings' error text reads that map.
        /// </summary>
        private void OnChangingQuantity()
        {
            ValidateRawMaterialQuantity();
            UpdateErrorMessagesOnParent();
            UpdateUiOnSiblings();
            UpdateUi();
        }

        private void UpdateUiOnSiblings()
        {
            var rawMaterialItemViewModels = GetSiblingRawMaterials();
            foreach (var raw in rawMaterialItemViewModels)
            {
                raw.UpdateUi();
            }
        }

        /// <summary>
        /// Clears the parent's error map and refills it with each sibling's ErrorMessageText, keyed
        /// by ItemId; this item itself is not added. Each sibling's text is read while the map is
        /// being refilled, so it sees only the entries already added. Returns false when no parent
        /// can be resolved.
        /// </summary>
        private bool UpdateErrorMessagesOnParent()
        {
            var finishGoodParent = GetFinishGoodParent();
            if (finishGoodParent == null)
            {
                return false;
            }

            finishGoodParent.RawMaterialErrors.Clear();
            var rawMaterialItemViewModels = GetSiblingRawMaterials();
            foreach (var raw in rawMaterialItemViewModels)
            {
                finishGoodParent.RawMaterialErrors[raw.ItemId] = raw.ErrorMessageText;
            }
            return true;
        }

        /// <summary>
        /// Siblings are the parent's raw-material items other than this one, compared by ItemId. A
        /// null collection gives an empty list.
        /// </summary>
        private List<RawMaterialItemViewModel> GetSiblingRawMaterials()
        {
            return (GetFinishGoodParent().RawMaterialItems ?? new ObservableCollection<RawMaterialItemViewModel>())
                .Where(i => i.ItemId != ItemId).ToList();
        }

        /// <summary>
        /// Deletion is delegated to the parent, which owns the collection. It returns false when no
        /// parent can be resolved.
        /// </summary>
        private async Task<bool> DeleteRawMaterialAsync()
        {
            var finishGoodParent = GetFinishGoodParent();
            if (finishGoodParent == null)
            {
                return false;
            }

            return await finishGoodParent.DeleteRawMaterialAsync(this);
        }
    }
}
