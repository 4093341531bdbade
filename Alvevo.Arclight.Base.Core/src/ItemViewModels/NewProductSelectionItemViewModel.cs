/*
 * Wraps one catalog entry as a bindable list item for a product-selection screen. The entry is
 * either a category or a product, and any other type throws. For a product, the constructor copies
 * the display, SKU and tax data and picks the first visible attribute and its first option. It
 * then subscribes to price-edit messages for that product id and registers a handler on
 * SelectedVisibleAttributeOption, which refreshes image, price, next-tier text and stock through
 * the integrity service and the line-item price executor. SelectedVariation is recomputed on every
 * read from Product and the two attribute-option strings, so the setters of those inputs raise
 * notifications for every property derived from it. The add-to-cart and select commands forward
 * this item to the parent view model, and ToCartItem turns the current selection into a cart line.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using MvvmCross.Forms.Commands;
using Xamarin.Forms;

#endregion

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// Serves both category rows and product rows; CatalogItemType, set once during construction,
    /// records which. Product-only fields such as Product, CurrencySymbol and FromBranchId stay
    /// unset for categories.
    /// </summary>
    public class NewProductSelectionItemViewModel : BasePriceItemViewModel, ILineItemViewModel, ICatalogItemViewModel, IPriceEditorConsumer
    {
        /// <summary>
        /// Values stored in CatalogItemType and compared against by IsCategory and IsProduct.
        /// </summary>
        public const string TypeCategory = "Category";
        public const string TypeProduct = "Product";
        #region Fields

        /// <summary>
        /// Source of the selected variation, the default discount, branch stock figures, the first
        /// visible attribute and the next-tier pricing text.
        /// </summary>
        private readonly IProductIntegrityService _productIntegrity;
        /// <summary>
        /// Applies prices to this item, both when the option changes and when a price-edit message
        /// arrives, and opens the unit price editor request.
        /// </summary>
        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        private readonly ITaxService _tax;
        private readonly ISessionService _sessionService;

        #endregion

        /// <summary>
        /// Parent and the service references are stored before the type switch because the product
        /// path uses them at once: PopulateProductInformation calls _tax, and the option handler
        /// calls _lineItemPriceExecutor and _productIntegrity.
        /// </summary>
        public NewProductSelectionItemViewModel(NewProductSelectionViewModel parent, ICatalogItem catalogItem, ISettingsService settings,
            string currencySymbol, int fromBranchId, WpUser selectedUser, IProductIntegrityService productIntegrity,
            ILineItemPriceExecutor lineItemPriceExecutor, ITaxService tax, ISessionService sessionService, ICartService cartService) : base(settings)
        {
            // Assigned through the property, so AddToCartCommand and SelectItemCommand
            // notifications are raised here as well.
            Parent = parent;
            _selectedUser = selectedUser;
            _sessionService = sessionService;
            _settingsService = settings;
            _productIntegrity = productIntegrity;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            _tax = tax;
            _cartService = cartService;

            // Copied once from the parent; later changes on the parent do not reach this item.
            CanSelectBatches = parent.CanSelectBatches;

            // A category takes only the category path, so CurrencySymbol and FromBranchId keep
            // their default values for it.
            var item = catalogItem as WpCategory;
            if (item != null)
            {
                var category = item;
                PopulateCategoryInformation(category);
            }
            else if (catalogItem is WpProduct)
            {
                CurrencySymbol = currencySymbol;
                FromBranchId = fromBranchId;
                var product = catalogItem as WpProduct;
                // The message name embeds product.Id, so only edits to lines of the same product
                // reach this item.
                SubscribeToPriceChanges(product);
                // Sets CatalogItemType, Product and the initial attribute option; these
                // assignments run before the handler below is registered, so they do not pass
                // through it at this point.
                PopulateProductInformation(product);
                // When a variation matches the chosen option, everything that depends on it is
                // refreshed. Otherwise only stock and price are refreshed, because
                // UpdateProductImage and UpdateNextTierVolumePricingText dereference
                // SelectedVariation and would throw on null.
                this.OnChanged(this, () => SelectedVisibleAttributeOption, () => {
                    if (SelectedVariation != null)
                    {
                        UpdateItemInformation();
                    } else
                    {
                        UpdateProductStockQuantity();
                        _lineItemPriceExecutor.UpdateProductPrice(this);
                    }
                }, true);
            }
            else
            {
                // Fails construction for any catalog item that is neither a category nor a
                // product, including a null catalogItem, since both type tests are false for null.
                throw new InvalidOperationException("Item type not supported.");
            }
        }

        /// <summary>
        /// Listens on a message name built from the product id, e.g. product 42 listens on
        /// LineItemPriceEditedPrefix42. Each message's ILineItemViewModel payload is passed to
        /// UpdateLineItemPrices together with this item.
        /// </summary>
        private void SubscribeToPriceChanges(WpProduct product)
        {
            MessagingCenter.Subscribe<object, ILineItemViewModel>(this,
                $"LineItemPriceEditedPrefix{product.Id}", (sender, lineItemViewModel) => {
                    _lineItemPriceExecutor.UpdateLineItemPrices(this, lineItemViewModel);
                });
        }
        #region Properties

        /// <summary>
        /// Raising AddToCartCommand and SelectItemCommand makes bindings fetch fresh Command
        /// instances. These are built on each read and call into Parent when run.
        /// </summary>
        public NewProductSelectionViewModel Parent
        {
            get { return _parent; }
            set {
                if (Equals(_parent, value)) { return; }
                _parent = value;
                RaisePropertyChanged(() => AddToCartCommand);
                RaisePropertyChanged(() => SelectItemCommand);
                RaisePropertyChanged(() => Parent);
            }
        }

        public SelectCompositeComponentsViewModel CompositeViewModelParent
        {
            get { return _compositeViewModelParent; }
            set {
                if (Equals(_compositeViewModelParent, value)) { return; }
                _compositeViewModelParent = value;
                RaisePropertyChanged(() => CompositeViewModelParent);
            }
        }

        /// <summary>
        /// A new Command is built on every read and passes this item to the parent's command. Its
        /// can-execute is CanAddToCart, which reads Product without a null check, so it relies on
        /// this being a product item.
        /// </summary>
        public ICommand AddToCartCommand => new Command(() => {
            Parent.AddToCartCommand.Execute(this);
        }, () => CanAddToCart);

        public ICommand SelectItemCommand => new Command(() => {
            Parent.SelectItemCommand.Execute(this);
        });

        /// <summary>
        /// Looks up the document type for the parent's cart name before awaiting the editor
        /// request. Its can-execute is IsEditUnitPriceVisible, which is constant false, so bound
        /// controls see the command as disabled.
        /// </summary>
        public ICommand EditUnitPriceCommand => new Command(async () => {
            await _lineItemPriceExecutor.EditPriceRequestAsync(this, Parent.CartName,
                _cartService.GetCartDocumentType(Parent.CartName));
        }, () => IsEditUnitPriceVisible);
        public bool IsEditUnitPriceVisible
            => false;

        public bool IsGalleryView
        {
            get { return _isGalleryView; }
            set {
                if (_isGalleryView == value) { return; }
                _isGalleryView = value;
                RaisePropertyChanged(() => IsGalleryView);
            }
        }

        /// <summary>
        /// True only for variable products; Product must be set for this to evaluate.
        /// </summary>
        public bool CanAddToCart => Product.IsVariable;

        public string CatalogItemType
        {
            get { return _catalogItemType; }
            set {
                // The setter raises IsCategory and IsProduct because both are computed from this
                // string.
                if (string.Equals(_catalogItemType, value, StringComparison.Ordinal)) { return; }
                _catalogItemType = value;
                RaisePropertyChanged(() => IsCategory);
                RaisePropertyChanged(() => IsProduct);
                RaisePropertyChanged(() => CatalogItemType);
            }
        }

        public WpCategory Category
        {
            get { return _category; }
            set {
                if (Equals(_category, value)) { return; }
                _category = value;
                RaisePropertyChanged(() => Category);
            }
        }

        public string CategoryDisplayName
        {
            get { return _categoryDisplayName; }
            set {
                if (string.Equals(_categoryDisplayName, value, StringComparison.Ordinal)) { return; }
                _categoryDisplayName = value;
                RaisePropertyChanged(() => CategoryDisplayName);
            }
        }

        public bool CanSelectBatches
        {
            get { return _canSelectBatches; }
            set {
                if (_canSelectBatches == value) { return; }
                _canSelectBatches = value;
                RaisePropertyChanged(() => CanSelectBatches);
            }
        }

        public string BatchNumber
        {
            get { return _batchNumber; }
            set {
                if (string.Equals(_batchNumber, value, StringComparison.Ordinal)) { return; }
                _batchNumber = value;
                RaisePropertyChanged(() => HasBatchNumber);
                RaisePropertyChanged(() => BatchNumber);
            }
        }

        /// <summary>
        /// An empty string counts as no batch number, the same as null.
        /// </summary>
        public bool HasBatchNumber => !string.IsNullOrEmpty(BatchNumber);

        /// <summary>
        /// Setting Product notifies CanAddToCart, SelectedVariation and the properties computed
        /// from SelectedVariation, since none of them caches its value.
        /// </summary>
        public WpProduct Product
        {
            get { return _product; }
            set {
                if (Equals(_product, value)) { return; }
                _product = value;
                RaisePropertyChanged(() => CanAddToCart);
                RaisePropertyChanged(() => AddToCartCommand);
                RaisePropertyChanged(() => SelectedVariation);
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => SalesRemainingDays);
                RaisePropertyChanged(() => HasSalesRemainingDays);
                RaisePropertyChanged(() => Product);
            }
        }

        /// <summary>
        /// Not cached: each read calls the integrity service with Product,
        /// VisibleAttributeOptionName and SelectedVisibleAttributeOption. That is why the setters
        /// of those three raise SelectedVariation and its dependents.
        /// </summary>
        public WpVariation SelectedVariation => _productIntegrity.GetSelectedVariation(Product,
            VisibleAttributeOptionName, SelectedVisibleAttributeOption);

        public string ImageUrl
        {
            get { return _imageUrl; }
            set {
                if (string.Equals(_imageUrl, value, StringComparison.Ordinal)) { return; }
                _imageUrl = value;
                RaisePropertyChanged(() => IsImageVisible);
                RaisePropertyChanged(() => ImageUrl);
            }
        }

        /// <summary>
        /// A whitespace-only URL counts as no image.
        /// </summary>
        public bool IsImageVisible => !string.IsNullOrWhiteSpace(ImageUrl);

        public string ProductDisplayName
        {
            get { return _productDisplayName; }
            set {
                if (string.Equals(_productDisplayName, value, StringComparison.Ordinal)) { return; }
                _productDisplayName = value;
                RaisePropertyChanged(() => ProductDisplayName);
            }
        }

        public string ProductSku
        {
            get { return _productSku; }
            set {
                if (string.Equals(_productSku, value, StringComparison.Ordinal)) { return; }
                _productSku = value;
                RaisePropertyChanged(() => ProductSku);
            }
        }

        /// <summary>
        /// The setter raises the discount properties because DefaultDiscountPercentage is computed
        /// from this value and ProductUnitPrice.
        /// </summary>
        public decimal ProductRegularPrice
        {
            get { return _productRegularPrice; }
            set {
                if (decimal.Equals(_productRegularPrice, value)) { return; }
                _productRegularPrice = value;
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => ProductRegularPrice);
            }
        }

        /// <summary>
        /// Same dependency as ProductRegularPrice: a unit price change alters the default discount,
        /// the effective discount and the discounted flag.
        /// </summary>
        public decimal ProductUnitPrice
        {
            get { return _productUnitPrice; }
            set {
                if (decimal.Equals(_productUnitPrice, value)) { return; }
                _productUnitPrice = value;
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => ProductUnitPrice);
            }
        }

        public decimal ProductBaseUnitPrice
        {
            get { return _productBaseUnitPrice; }
            set {
                if (decimal.Equals(_productBaseUnitPrice, value)) { return; }
                _productBaseUnitPrice = value;
                RaisePropertyChanged(() => ProductBaseUnitPrice);
            }
        }

        /// <summary>
        /// Needs price visibility, the catalog setting, a selected variation and a conversion rate
        /// above one. For example, a variation with ConversionRate 12 shows the base unit price,
        /// while one with ConversionRate 1 does not.
        /// </summary>
        public bool IsProductBaseUnitPriceVisible => CanViewPrice && Settings.CloudSettings.SettingsCatalog.ShowBaseUnitPrice
                                                                  && SelectedVariation != null && SelectedVariation.ConversionRate > decimal.One;

        /// <summary>
        /// A composite discount, when set, overrides the default. CompositeDiscountPercentage 5
        /// gives 5 whatever the prices are, and null falls back to the value the service computes
        /// from the regular and unit prices.
        /// </summary>
        public decimal ProductDiscountPercentage
        {
            get
            {
                if (!CompositeDiscountPercentage.HasValue)
                {
                    return DefaultDiscountPercentage;
                }

                return CompositeDiscountPercentage ?? 0;
            }
        }

        public decimal DefaultDiscountPercentage =>
            _productIntegrity.CalculateDefaultDiscountPercentage(ProductRegularPrice, ProductUnitPrice);

        public decimal? CompositeDiscountPercentage
        {
            get { return _compositeDiscountPercentage; }
            set {
                // Compares nullable values, so going from null to null does nothing, while going
                // from null to 0 counts as a change and raises notifications.
                if (CompositeDiscountPercentage == value) { return; }
                _compositeDiscountPercentage = value;
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => CompositeDiscountPercentage);
            }
        }

        /// <summary>
        /// False whenever prices are hidden. Otherwise it is true for a positive effective
        /// discount, taken from the composite value when present and else from
        /// ProductDiscountPercentage, which then equals the default.
        /// </summary>
        public bool IsProductDiscounted
        {
            get {
                if (!CanViewPrice) { return false; }
                if (!CompositeDiscountPercentage.HasValue) { return ProductDiscountPercentage > 0.0M; }
                return CompositeDiscountPercentage > 0.0M;
            }
        }

        /// <summary>
        /// Null when no variation is selected.
        /// </summary>
        public decimal? SalesRemainingDays
            => SelectedVariation?.GetSalesRemainingDays();

        /// <summary>
        /// Any missing link in the settings chain yields false.
        /// </summary>
        public bool IsShowPriceEndsInDaysVisible =>
            Settings.CloudSettings?.Site?.TradeAgreement?.ShowPriceEndsInDays ?? false;

        /// <summary>
        /// Both must hold: a remaining-days value exists and the trade-agreement setting allows
        /// showing it.
        /// </summary>
        public bool HasSalesRemainingDays
            => SalesRemainingDays != null && IsShowPriceEndsInDaysVisible;

        public string ProductNextTierVolumePricingText
        {
            get { return _productNextTierVolumePricingText; }
            set {
                if (string.Equals(_productNextTierVolumePricingText, value, StringComparison.Ordinal)) { return; }
                _productNextTierVolumePricingText = value;
                RaisePropertyChanged(() => IsProductNextTierVolumePricingTextVisible);
                RaisePropertyChanged(() => ProductNextTierVolumePricingText);
            }
        }

        /// <summary>
        /// An edited price hides the next-tier hint even when text exists, which is why the
        /// IsPriceEdited setter raises this property.
        /// </summary>
        public bool IsProductNextTierVolumePricingTextVisible =>
            !string.IsNullOrEmpty(ProductNextTierVolumePricingText) && !IsPriceEdited;

        /// <summary>
        /// Mirrors StockQuantity of ProductStockQuantityModel after each stock refresh.
        /// </summary>
        public decimal ProductStockQuantity
        {
            get { return _productStockQuantity; }
            set {
                if (decimal.Equals(_productStockQuantity, value)) { return; }
                _productStockQuantity = value;
                RaisePropertyChanged(() => ProductStockQuantity);
            }
        }

        public StockQuantityModel ProductStockQuantityModel
        {
            get { return _productStockQuantityModel; }
            set {
                if (Equals(_productStockQuantityModel, value)) { return; }
                _productStockQuantityModel = value;
                RaisePropertyChanged(() => ProductStockQuantityModel);
            }
        }

        public StockQuantityItemViewModel ProductStockQuantityItemViewModel
        {
            get { return _productStockQuantityItemViewModel; }
            set {
                if (Equals(_productStockQuantityItemViewModel, value)) { return; }
                _productStockQuantityItemViewModel = value;
                RaisePropertyChanged(() => ProductStockQuantityItemViewModel);
            }
        }

        public bool ProductIsBackorderAllowed
        {
            get { return _productIsBackorderAllowed; }
            set {
                if (_productIsBackorderAllowed == value) { return; }
                _productIsBackorderAllowed = value;
                RaisePropertyChanged(() => ProductIsBackorderAllowed);
            }
        }

        /// <summary>
        /// Compared by reference, so assigning a new list with the same options still raises
        /// notifications.
        /// </summary>
        public IList<AttributeOptionItemViewModel> VisibleAttributeOptions
        {
            get { return _visibleAttributeOptions; }
            set {
                if (Equals(VisibleAttributeOptions, value)) { return; }
                _visibleAttributeOptions = value;
                RaisePropertyChanged(() => IsAttributeOptionEnabled);
                RaisePropertyChanged(() => VisibleAttributeOptions);
            }
        }

        /// <summary>
        /// Changing the attribute name changes which variation matches, so every variation-derived
        /// property is raised along with IsAttributeOptionVisible.
        /// </summary>
        public string VisibleAttributeOptionName
        {
            get { return _visibleAttributeOptionName; }
            set {
                if (string.Equals(_visibleAttributeOptionName, value, StringComparison.Ordinal)) { return; }
                _visibleAttributeOptionName = value;
                RaisePropertyChanged(() => SelectedVariation);
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => SalesRemainingDays);
                RaisePropertyChanged(() => HasSalesRemainingDays);
                RaisePropertyChanged(() => IsAttributeOptionVisible);
                RaisePropertyChanged(() => VisibleAttributeOptionName);
            }
        }

        /// <summary>
        /// The constructor registers its refresh handler on this property. The setter itself only
        /// raises the variation-derived notifications, and the handler does the price, image and
        /// stock work.
        /// </summary>
        public string SelectedVisibleAttributeOption
        {
            get { return _selectedVisibleAttributeOption; }
            set {
                if (string.Equals(_selectedVisibleAttributeOption, value, StringComparison.Ordinal)) { return; }
                _selectedVisibleAttributeOption = value;
                RaisePropertyChanged(() => SelectedVariation);
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => SalesRemainingDays);
                RaisePropertyChanged(() => HasSalesRemainingDays);
                RaisePropertyChanged(() => SelectedVisibleAttributeOption);
            }
        }

        public bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(VisibleAttributeOptionName);

        /// <summary>
        /// The option picker is enabled only with two or more options; a single option, or none
        /// loaded, leaves it disabled.
        /// </summary>
        public bool IsAttributeOptionEnabled => VisibleAttributeOptions != null && VisibleAttributeOptions.Count > 1;

        /// <summary>
        /// Changing quantity does not refresh ProductNextTierVolumePricingText. That text reflects
        /// the quantity at the last variation refresh.
        /// </summary>
        public decimal Quantity
        {
            get { return _quantity; }
            set {
                if (decimal.Equals(_quantity, value)) { return; }
                _quantity = value;
                RaisePropertyChanged(() => Quantity);
            }
        }
        public decimal ProductVolume
        {
            get { return _productVolume; }
            set {
                if (decimal.Equals(_productVolume, value)) { return; }
                _productVolume = value;
                RaisePropertyChanged(() => ProductVolume);
            }
        }
        public decimal ProductWeight
        {
            get { return _productWeight; }
            set {
                if (decimal.Equals(_productWeight, value)) { return; }
                _productWeight = value;
                RaisePropertyChanged(() => ProductWeight);
            }
        }
        /// <summary>
        /// Set to 0 when the first visible attribute is loaded; no code in this class keeps it in
        /// step with SelectedVisibleAttributeOption afterwards.
        /// </summary>
        public int SelectedVisibleAttributeOptionIndex
        {
            get { return _selectedVisibleAttributeOptionIndex; }
            set {
                if (_selectedVisibleAttributeOptionIndex == value) { return; }
                _selectedVisibleAttributeOptionIndex = value;
                RaisePropertyChanged(() => SelectedVisibleAttributeOptionIndex);
            }
        }

        public string CurrencySymbol
        {
            get { return _currencySymbol; }
            set {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal)) { return; }
                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        public bool IsCategory => CatalogItemType == TypeCategory;

        public bool IsProduct => CatalogItemType == TypeProduct;

        public bool IsPriceEdited
        {
            get { return _isPriceEdited; }
            set {
                if (_isPriceEdited == value) { return; }
                _isPriceEdited = value;
                RaisePropertyChanged(() => IsProductNextTierVolumePricingTextVisible);
                RaisePropertyChanged(() => IsPriceEdited);
            }
        }

        public bool IsPriceChangedDisabled
        {
            get { return _isPriceChangedDisabled; }
            set {
                if (_isPriceChangedDisabled == value) { return; }
                _isPriceChangedDisabled = value;
                RaisePropertyChanged(() => IsPriceChangedDisabled);
            }
        }

        public decimal FocQuantity
        {
            get { return _focQuantity; }
            set {
                if (decimal.Equals(_focQuantity, value)) { return; }
                _focQuantity = value;
                RaisePropertyChanged(() => FocQuantity);
            }
        }

        public IList<Discount> Discounts
        {
            get { return _discounts; }
            set {
                if (Equals(Discounts, value)) { return; }
                _discounts = value;
                RaisePropertyChanged(() => Discounts);
            }
        }

        /// <summary>
        /// Used by the stock lookup. Changing it does not rerun that lookup, which happens only
        /// from the option-change handler.
        /// </summary>
        public int FromBranchId
        {
            get { return _fromBranchId; }
            set {
                if (_fromBranchId == value) { return; }
                _fromBranchId = value;
                RaisePropertyChanged(() => FromBranchId);
            }
        }

        public LineItemStatus Status
        {
            get { return _status; }
            set {
                if (_status == value) { return; }
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        public bool IsPriceApprovalNeeded
        {
            get { return _isPriceApprovalNeeded; }
            set {
                if (_isPriceApprovalNeeded == value) { return; }
                _isPriceApprovalNeeded = value;
                RaisePropertyChanged(() => IsPriceApprovalNeeded);
            }
        }

        public bool IsPurchaseLimitApprovalNeeded
        {
            get { return _isPurchaseLimitApprovalNeeded; }
            set {
                if (_isPurchaseLimitApprovalNeeded == value) { return; }
                _isPurchaseLimitApprovalNeeded = value;
                RaisePropertyChanged(() => IsPurchaseLimitApprovalNeeded);
            }
        }

        public string TaxClass
        {
            get { return _taxClass; }
            set {
                if (string.Equals(_taxClass, value, StringComparison.Ordinal)) { return; }
                _taxClass = value;
                RaisePropertyChanged(() => TaxClass);
            }
        }

        public decimal TaxRate
        {
            get { return _taxRate; }
            set {
                if (decimal.Equals(_taxRate, value)) { return; }
                _taxRate = value;
                RaisePropertyChanged(() => TaxRate);
            }
        }

        public bool IsPartOfMixedSkuGroup
        {
            get { return _isPartOfMixedSkuGroup; }
            set {
                if (_isPartOfMixedSkuGroup == value) { return; }
                _isPartOfMixedSkuGroup = value;
                RaisePropertyChanged(() => IsPartOfMixedSkuGroup);
            }
        }

        /// <summary>
        /// Constant false for this selection item.
        /// </summary>
        public bool IsEditMode => false;

        public TradeAgreementValidationModel TradeAgreementValidationModel
        {
            get { return _tradeAgreementValidationModel; }
            set {
                if (Equals(_tradeAgreementValidationModel, value)) { return; }
                _tradeAgreementValidationModel = value;
                RaisePropertyChanged(() => TradeAgreementValidationModel);
            }
        }

        /// <summary>
        /// Needs SelectedVariation and VisibleAttributeOptions to be non-null, since both are
        /// dereferenced.
        /// </summary>
        public CartLineItem ToCartItem(bool isFocItem = false) => new CartLineItem
        {
            Quantity = Quantity,
            ProductId = SelectedVariation.Id,
            BatchNumber = BatchNumber,
            ProductAttributeOptions = VisibleAttributeOptions.Select(option => option.AttributeName).ToList(),
            ProductAttributeOptionName = VisibleAttributeOptionName,
            ProductSelectedAttributeOption = SelectedVisibleAttributeOption,
            ImageUrl = ImageUrl,
            ProductDisplayName = ProductDisplayName,
            ProductSku = ProductSku,
            Product = Product,
            UserId = _selectedUser?.Id,
            IsPriceEdited = IsPriceEdited,
            IsBundleParent = false,
            IsBundleChild = false,
            Discounts = Discounts,
            ProductUnitPrice = ProductUnitPrice
        };

        #endregion

        #region Methods

        /// <summary>
        /// Full refresh for a matched variation. It is reached only past the null check in the
        /// constructor's handler, because two of its steps dereference SelectedVariation, which
        /// each step re-queries through the service.
        /// </summary>
        private void UpdateItemInformation()
        {
            UpdateProductImage();
            _lineItemPriceExecutor.UpdateProductPrice(this);
            UpdateNextTierVolumePricingText();
            UpdateProductStockQuantity();
        }

        /// <summary>
        /// Without a selected user, only the stock view model is cleared. ProductStockQuantityModel
        /// and ProductStockQuantity keep their previous values in that case, and also when no
        /// variation is selected.
        /// </summary>
        private void UpdateProductStockQuantity()
        {
            if (_selectedUser == null)
            {
                ProductStockQuantityItemViewModel = null;
                return;
            }

            // Variable products and composite children keep stock per variation, so a selected
            // variation is required. The view model gets the variation's backorder flag and fixed
            // true/false arguments.
            if (Product.IsVariable || Product.IsCompositeChild)
            {
                if (SelectedVariation == null)
                {
                    ProductStockQuantityItemViewModel = null;
                    return;
                }
                ProductStockQuantityModel =
                    _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(SelectedVariation,
                        FromBranchId, Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering);
                ProductStockQuantity = ProductStockQuantityModel.StockQuantity;
                ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(ProductStockQuantityModel,
                    SelectedVariation.BackordersAllowed, true, false, false, _sessionService, _settingsService);
            }
            else
            {
                // Simple products are queried only when they manage stock; otherwise an all-zero
                // model is used. The product's ManageStock and InStock flags go to the view model
                // in place of the fixed flags.
                ProductStockQuantityModel =
                    Product.ManageStock
                        ? _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(Product,
                            FromBranchId, Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering)
                        : new StockQuantityModel(0, 0, 0);
                ProductStockQuantity = ProductStockQuantityModel.StockQuantity;
                ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(ProductStockQuantityModel,
                    Product.BackordersAllowed, Product.ManageStock, Product.InStock, false, _sessionService, _settingsService);
            }
        }


        /// <summary>
        /// Prefers the variation's thumbnail and falls back to the product's when the variation URL
        /// is null or empty. SelectedVariation must be non-null here.
        /// </summary>
        private void UpdateProductImage()
        {
            var selectedVariationImageUrl = SelectedVariation.GetSmallThumbnailImageUrl();
            if (!string.IsNullOrEmpty(selectedVariationImageUrl))
            {
                ImageUrl = selectedVariationImageUrl;
            }
            else
            {
                ImageUrl = Product.GetSmallThumbnailImageUrl();
            }
        }

        /// <summary>
        /// Uses the current Quantity and the selected variation's id, so it throws when no
        /// variation is selected.
        /// </summary>
        private void UpdateNextTierVolumePricingText() => ProductNextTierVolumePricingText =
            _productIntegrity.GetNextTierVolumePricingText(Product, SelectedVariation.Id, Quantity);

        /// <summary>
        /// Only the first visible attribute is offered. If there is none, the option fields stay
        /// null, IsAttributeOptionVisible is false, and ToCartItem cannot build its option list.
        /// </summary>
        private void UpdateVisibleAttributeOption(WpProduct product)
        {
            var firstVisibleAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product, false);
            if (firstVisibleAttribute != null)
            {
                VisibleAttributeOptionName = firstVisibleAttribute.Name;
                // The first option becomes the default selection. The option view models flag each
                // option whose IndexOf is 0: for options S, M, L only S is flagged, but a repeated
                // S later in the list would also be flagged, because IndexOf returns the first
                // match.
                SelectedVisibleAttributeOption = firstVisibleAttribute.Options.FirstOrDefault();
                SelectedVisibleAttributeOptionIndex = 0;
                VisibleAttributeOptions = firstVisibleAttribute.Options
                    .Select(option => new AttributeOptionItemViewModel(option,
                        firstVisibleAttribute.Options.IndexOf(option) == 0)).ToList();
            }
        }

        /// <summary>
        /// Only category fields are filled; Product stays null for this item.
        /// </summary>
        private void PopulateCategoryInformation(WpCategory category)
        {
            CatalogItemType = TypeCategory;
            Category = category;
            CategoryDisplayName = category.CategoryDisplayName;
            ImageUrl = category.GetSmallThumbnailImageUrl();
        }

        /// <summary>
        /// CatalogItemType is set before Product. TaxRate comes from the tax service for the
        /// product's tax class, and the attribute setup runs last with the product passed in.
        /// </summary>
        private void PopulateProductInformation(WpProduct product)
        {
            CatalogItemType = TypeProduct;
            Product = product;
            ProductDisplayName = product.ProductDisplayName;
            ImageUrl = product.GetSmallThumbnailImageUrl();
            ProductSku = product.Sku;
            TaxClass = product.TaxClass;
            TaxRate = _tax.GetTaxRate(product.TaxClass);
            UpdateVisibleAttributeOption(product);
        }
        #endregion
        /// <summary>
        /// Backing fields for the notifying properties. Each setter compares the new value with its
        /// field and raises nothing when the value is unchanged.
        /// </summary>
        private NewProductSelectionViewModel _parent;
        private SelectCompositeComponentsViewModel _compositeViewModelParent;
        private bool _isGalleryView;
        private string _catalogItemType;
        private WpCategory _category;
        private string _categoryDisplayName;
        private bool _canSelectBatches;
        private string _batchNumber;
        private WpProduct _product;
        private string _imageUrl;
        private string _productDisplayName;
        private string _productSku;
        private decimal _productRegularPrice;
        private decimal _productUnitPrice;
        private decimal _productBaseUnitPrice;
        private decimal? _compositeDiscountPercentage;
        private string _productNextTierVolumePricingText;
        private decimal _productStockQuantity;
        private StockQuantityModel _productStockQuantityModel;
        private StockQuantityItemViewModel _productStockQuantityItemViewModel;
        private bool _productIsBackorderAllowed;
        private IList<AttributeOptionItemViewModel> _visibleAttributeOptions;
        private string _visibleAttributeOptionName;
        private string _selectedVisibleAttributeOption;
        private decimal _quantity;
        private decimal _productVolume;
        private decimal _productWeight;
        private int _selectedVisibleAttributeOptionIndex;
        private string _currencySymbol;
        private bool _isPriceEdited;
        private bool _isPriceChangedDisabled;
        private decimal _focQuantity;
        private IList<Discount> _discounts;
        private int _fromBranchId;
        private LineItemStatus _status;
        private bool _isPriceApprovalNeeded;
        private bool _isPurchaseLimitApprovalNeeded;
        private string _taxClass;
        private decimal _taxRate;
        private bool _isPartOfMixedSkuGroup;
        private TradeAgreementValidationModel _tradeAgreementValidationModel;
        private PriceApprovalType _priceApprovalType;
        private PriceApprovalStatusModel _priceApprovalStatus;
        private string _remark;
        private string _serialNumber;
        /// <summary>
        /// Null when no user is selected. The stock display is then cleared, and cart lines carry a
        /// null UserId.
        /// </summary>
        private readonly WpUser _selectedUser;
        private readonly ISettingsService _settingsService;
        private readonly ICartService _cartService;

        /// <summary>
        /// This property and the three after it store a value and raise only their own
        /// notification; none of them feeds a derived property.
        /// </summary>
        public PriceApprovalType PriceApprovalType
        {
            get { return _priceApprovalType; }
            set
            {
                if (_priceApprovalType == value) { return; }
                _priceApprovalType = value;
                RaisePropertyChanged(() => PriceApprovalType);
            }
        }

        public PriceApprovalStatusModel PriceApprovalStatus
        {
            get { return _priceApprovalStatus; }
            set
            {
                if (Equals(_priceApprovalStatus, value)) { return; }
                _priceApprovalStatus = value;
                RaisePropertyChanged(() => PriceApprovalStatus);
            }
        }
        /// <summary>
        /// Ordinal comparison, so a change in letter case counts as a new value and raises a
        /// notification.
        /// </summary>
        public String Remark
        {
            get { return _remark; }
            set
            {
                if (string.Equals(_remark, value, StringComparison.Ordinal)) { return; }
                _remark = value;
                RaisePropertyChanged(() => Remark);
            }
        }
        public String SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal)) { return; }
                _serialNumber = value;
                RaisePropertyChanged(() => SerialNumber);
            }
        }
    }
}
