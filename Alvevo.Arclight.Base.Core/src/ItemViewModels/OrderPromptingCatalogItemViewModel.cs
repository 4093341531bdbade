/*
 * Represents one row of an order-prompting catalog list, which is either a category or a product.
 * For a product, the constructor fills the display fields. It then picks the first visible
 * attribute and its default option, builds the history rows, and registers change handlers. After
 * that, changing the selected option, the stock-count option or the quantity refreshes the image,
 * price, tier text, stock figures and history. That work goes through the product-integrity and
 * line-item-price services. Two option selections run side by side: one drives the ordering
 * variation, the other drives the counted variation used for stock counts. ToCartItem turns the
 * current state into a stock-count cart line.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// One instance wraps a single catalog entry. The constructor decides whether it behaves as a
    /// category row or a product row, and that choice never changes afterwards.
    /// </summary>
    public class OrderPromptingCatalogItemViewModel : BasePriceItemViewModel, ILineItemViewModel, ICatalogItemViewModel, IPriceEditorConsumer
    {
        /// <summary>
        /// Backing list for OrderPromptHistoryCatalogItems. It starts as an empty collection, so
        /// bindings see a list before any history is built. UpdateOrderPromptHistory replaces the
        /// whole collection rather than adding to it.
        /// </summary>
        private ObservableCollection<OrderPromptHistoryCatalogItem> _orderPromptHistoryCatalogItem = new ObservableCollection<OrderPromptHistoryCatalogItem>();
        /// <summary>
        /// The two values CatalogItemType can take. IsCategory and IsProduct compare against them
        /// with ordinal string equality.
        /// </summary>
        public const string TypeCategory = "Category";
        public const string TypeProduct = "Product";

        private readonly WpCloudSettings _cloudSettings;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        private readonly ITaxService _tax;
        private readonly ISessionService _sessionService;
        private readonly ISettingsService _settingsService;
        private readonly ICartService _cartService;
        /// <summary>
        /// The user the item is shown for. When null, UpdateProductStockQuantity clears the stock
        /// view model and does nothing else, and ToCartItem sends a null UserId.
        /// </summary>
        private readonly WpUser _selectedUser;

        /// <summary>
        /// The constructor accepts only WpCategory or WpProduct; any other ICatalogItem throws
        /// InvalidOperationException. Histories, currency, branch and the price subscription are
        /// used only on the product path.
        /// </summary>
        public OrderPromptingCatalogItemViewModel(
            OrderPromptingCatalogViewModel parent,
            ICatalogItem catalogItem,
            WpCloudSettings cloudSettings
            , string currencySymbol
            , int branchId
            , WpUser selectedUser
            , bool canEditPrice
            , bool canViewPriceHistory
            , IList<WpOrderPromptHistory> orderPromptHistories
            , bool isStockCountQuantityPopulated
            , IProductIntegrityService productIntegrity
            , ILineItemPriceExecutor lineItemPriceExecutor
            , ITaxService tax
            , ISettingsService settingsService
            , ISessionService sessionService
            , ICartService cartService) : base(settingsService)
        {
            Parent = parent;
            _selectedUser = selectedUser;
            _cloudSettings = cloudSettings;
            _productIntegrity = productIntegrity;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            _tax = tax;
            _sessionService = sessionService;
            _settingsService = settingsService;
            _cartService = cartService;

            // Price visibility starts from the parent's setting, or true when there is no parent,
            // and is then forced off for direct B2C. For example, a parent allowing prices with
            // IsDirectB2C true gives false, so CanEditPrice is false whatever canEditPrice was.
            var canViewPrice = Parent == null ? true : Parent.CanViewPrice;
            canViewPrice = !IsDirectB2C && canViewPrice;
            CanEditPrice = canEditPrice && canViewPrice;
            IsStockCountQuantityPopulated = isStockCountQuantityPopulated;
            // This reads the base-class CanViewPrice property, not the local value combined above.
            // The edit button shows when that holds and the caller grants either edit or
            // price-history rights.
            IsEditUnitPriceVisible = CanViewPrice && (canEditPrice || canViewPriceHistory);

            // Populate catalog item information.
            if (catalogItem is WpCategory)
            {
                var category = (catalogItem as WpCategory);
                PopulateCategoryInformation(category);
            }
            else if (catalogItem is WpProduct)
            {
                // Currency and branch are set only for products. Category rows keep BranchId at 0
                // and a null currency symbol.
                CurrencySymbol = currencySymbol;
                BranchId = branchId;

                var product = (catalogItem as WpProduct);
                // The subscription is keyed by product id. Every row built from the same product
                // reacts when any line item of that product has its price edited.
                SubscribeToPriceChanges(product);
                // The histories must be assigned before PopulateProductInformation, because that
                // method ends with UpdateOrderPromptHistory. With no histories set, no history
                // rows would be built.
                OrderPromptHistories = orderPromptHistories;
                PopulateProductInformation(product);

                // Changing the ordering option triggers a full refresh when it maps to a
                // variation. Otherwise only stock and price are recomputed, because
                // UpdateItemInformation dereferences SelectedVariation for the image and tier
                // text.
                this.OnChanged(this, () => SelectedVisibleAttributeOption, () =>
                {
                    if (SelectedVariation != null)
                    {
                        UpdateItemInformation();
                    }
                    else
                    {
                        // With no matching variation, a variable or composite-child product gets
                        // its stock view cleared. A simple product reads stock from the product
                        // itself.
                        UpdateProductStockQuantity();
                        _lineItemPriceExecutor.UpdateProductPrice(this);
                    }
                }, true);

                // This mirrors the handler above for the stock-count option. The true flag makes
                // the stock step read branch stock from StockCountSelectedVariation instead of
                // SelectedVariation. Image, price and tier text still come from the ordering
                // selection.
                this.OnChanged(this, () => StockCountSelectedVisibleAttributeOption, () =>
                {
                    if (StockCountSelectedVariation != null)
                    {
                        UpdateItemInformation(true);
                    }
                    else
                    {
                        UpdateProductStockQuantity(true);
                        _lineItemPriceExecutor.UpdateProductPrice(this);
                    }
                }, true);

                // A quantity change matters only once a variation is selected. The price is
                // recomputed unless the user has edited it, so a manual price survives quantity
                // changes. The next-tier text is refreshed either way, since it depends on the
                // quantity.
                this.OnChanged(this, () => Quantity, () =>
                {
                    if (SelectedVariation != null)
                    {
                        if (!IsPriceEdited)
                        {
                            _lineItemPriceExecutor.UpdateProductPrice(this);
                        }
                        UpdateNextTierVolumePricingText();
                    }
                }, false);
            }
            else
            {
                throw new InvalidOperationException("Item type not supported.");
            }
        }

        /// <summary>
        /// The message name is the literal prefix followed by the product id; for product 42 it is
        /// "LineItemPriceEditedPrefix42". The sender is accepted as any object. The edited line
        /// item is handed to the price executor together with this row so that it can update this
        /// row's prices.
        /// </summary>
        private void SubscribeToPriceChanges(WpProduct product)
        {
            MessagingCenter.Subscribe<object, ILineItemViewModel>(this, $"LineItemPriceEditedPrefix{product.Id}", (sender, lineItemViewModel) =>
            {
                _lineItemPriceExecutor.UpdateLineItemPrices(this, lineItemViewModel);
            });
        }

        // Catalog
        private OrderPromptingCatalogViewModel _parent;
        /// <summary>
        /// The setter raises AddToCartCommand and SelectItemCommand as well, because both commands
        /// forward to Parent.
        /// </summary>
        public OrderPromptingCatalogViewModel Parent
        {
            get { return _parent; }
            set
            {
                if (Equals(_parent, value)) return;
                _parent = value;
                RaisePropertyChanged(() => AddToCartCommand);
                RaisePropertyChanged(() => SelectItemCommand);
                RaisePropertyChanged(() => Parent);
            }
        }

        SelectCompositeComponentsViewModel _compositeViewModelParent;
        public SelectCompositeComponentsViewModel CompositeViewModelParent
        {
            get { return _compositeViewModelParent; }
            set
            {
                if (Equals(_compositeViewModelParent, value)) return;
                _compositeViewModelParent = value;
                RaisePropertyChanged(() => CompositeViewModelParent);
            }
        }

        /// <summary>
        /// A new Command is built on every read. canExecute evaluates CanAddToCart at call time, so
        /// it follows the current Product. Execution passes this row to the parent's command.
        /// </summary>
        public ICommand AddToCartCommand => new Command(
                            execute: () =>
                            {
                                Parent.AddToCartCommand.Execute(this);
                            },
                            canExecute: () => CanAddToCart);

        /// <summary>
        /// Forwards this row to the parent's select command; no canExecute is given, so the command
        /// is always enabled.
        /// </summary>
        public ICommand SelectItemCommand => new Command(
                                execute: () =>
                                {
                                    Parent.SelectItemCommand.Execute(this);
                                });

        /// <summary>
        /// Looks up the document type for the parent's cart name through the cart service. It then
        /// asks the price executor to run the price edit for this row, and is enabled only when the
        /// edit button is visible.
        /// </summary>
        public ICommand EditUnitPriceCommand => new Command(
                            execute: async () =>
                            {
                                await _lineItemPriceExecutor.EditPriceRequestAsync(this, Parent.CartName, _cartService.GetCartDocumentType(Parent.CartName));
                            }, canExecute: () => IsEditUnitPriceVisible);

        /// <summary>
        /// Computed once in the constructor and never raised, so it cannot change during the row's
        /// lifetime.
        /// </summary>
        public bool IsEditUnitPriceVisible { get; }

        // Gallery
        private bool _isGalleryView;
        public bool IsGalleryView
        {
            get { return _isGalleryView; }
            set
            {
                if (_isGalleryView == value) return;
                _isGalleryView = value;
                RaisePropertyChanged(() => IsGalleryView);
            }
        }

        // Add To Cart
        public bool CanAddToCart => Product.IsVariable;

        // Catalog Item
        private string _catalogItemType;
        /// <summary>
        /// The setter also raises IsCategory and IsProduct, because both are derived from this
        /// string.
        /// </summary>
        public string CatalogItemType
        {
            get { return _catalogItemType; }
            set
            {
                if (string.Equals(_catalogItemType, value, StringComparison.Ordinal)) return;
                _catalogItemType = value;
                RaisePropertyChanged(() => IsCategory);
                RaisePropertyChanged(() => IsProduct);
                RaisePropertyChanged(() => CatalogItemType);
            }
        }

        // Category
        private WpCategory _category;
        public WpCategory Category
        {
            get { return _category; }
            set
            {
                if (Equals(_category, value)) return;
                _category = value;
                RaisePropertyChanged(() => Category);
            }
        }

        private string _categoryDisplayName;
        public string CategoryDisplayName
        {
            get { return _categoryDisplayName; }
            set
            {
                if (string.Equals(_categoryDisplayName, value, StringComparison.Ordinal)) return;
                _categoryDisplayName = value;
                RaisePropertyChanged(() => CategoryDisplayName);
            }
        }

        // Product
        private WpProduct _product;
        /// <summary>
        /// Setting the product raises every property that reads Product. That includes both
        /// variation lookups, which are recomputed on each read.
        /// </summary>
        public WpProduct Product
        {
            get { return _product; }
            set
            {
                if (Equals(_product, value)) return;
                _product = value;
                RaisePropertyChanged(() => CanAddToCart);
                RaisePropertyChanged(() => AddToCartCommand);
                RaisePropertyChanged(() => SelectedVariation);
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => SalesRemainingDays);
                RaisePropertyChanged(() => HasSalesRemainingDays);
                RaisePropertyChanged(() => StockCountSelectedVariation);
                RaisePropertyChanged(() => Product);
            }
        }

        /// <summary>
        /// Resolved on every read from the product, the visible attribute name and the ordering
        /// option; nothing is cached. The handlers above treat a null result as no variation
        /// matching the option.
        /// </summary>
        public WpVariation SelectedVariation => _productIntegrity.GetSelectedVariation(Product, VisibleAttributeOptionName, SelectedVisibleAttributeOption);
        /// <summary>
        /// Uses the same attribute name as SelectedVariation but the stock-count option, so the two
        /// can point at different variations of the same product.
        /// </summary>
        public WpVariation StockCountSelectedVariation => _productIntegrity.GetSelectedVariation(Product, VisibleAttributeOptionName, StockCountSelectedVisibleAttributeOption);


        /// <summary>
        /// The equality check compares list references. Assigning a new list does not rebuild
        /// OrderPromptHistoryCatalogItems; UpdateOrderPromptHistory does that.
        /// </summary>
        public IList<WpOrderPromptHistory> OrderPromptHistories
        {
            get { return _orderPromptHistories; }
            set
            {
                if (Equals(OrderPromptHistories, value)) return;
                _orderPromptHistories = value;
                RaisePropertyChanged(() => OrderPromptHistories);
            }
        }

        public ObservableCollection<OrderPromptHistoryCatalogItem> OrderPromptHistoryCatalogItems
        {
            get { return _orderPromptHistoryCatalogItem; }
            set
            {
                if (Equals(OrderPromptHistoryCatalogItems, value)) return;
                _orderPromptHistoryCatalogItem = value;
                RaisePropertyChanged(() => OrderPromptHistoryCatalogItems);
            }
        }

        private string _imageUrl;
        /// <summary>
        /// The setter also raises IsImageVisible, which depends on this value.
        /// </summary>
        public string ImageUrl
        {
            get { return _imageUrl; }
            set
            {
                if (string.Equals(_imageUrl, value, StringComparison.Ordinal)) return;
                _imageUrl = value;
                RaisePropertyChanged(() => IsImageVisible);
                RaisePropertyChanged(() => ImageUrl);
            }
        }

        /// <summary>
        /// A null, empty or whitespace-only URL hides the image.
        /// </summary>
        public bool IsImageVisible => !string.IsNullOrWhiteSpace(ImageUrl);

        private string _productDisplayName;
        public string ProductDisplayName
        {
            get { return _productDisplayName; }
            set
            {
                if (string.Equals(_productDisplayName, value, StringComparison.Ordinal)) return;
                _productDisplayName = value;
                RaisePropertyChanged(() => ProductDisplayName);
            }
        }

        private string _productSku;
        public string ProductSku
        {
            get { return _productSku; }
            set
            {
                if (string.Equals(_productSku, value, StringComparison.Ordinal)) return;
                _productSku = value;
                RaisePropertyChanged(() => ProductSku);
            }
        }

        private decimal _productRegularPrice;
        /// <summary>
        /// The regular and unit prices feed DefaultDiscountPercentage, so both setters raise the
        /// three discount properties.
        /// </summary>
        public decimal ProductRegularPrice
        {
            get { return _productRegularPrice; }
            set
            {
                if (Equals(_productRegularPrice, value)) return;
                _productRegularPrice = value;
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => ProductRegularPrice);
            }
        }

        private decimal _productUnitPrice;
        public decimal ProductUnitPrice
        {
            get { return _productUnitPrice; }
            set
            {
                if (Equals(_productUnitPrice, value)) return;
                _productUnitPrice = value;
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => ProductUnitPrice);
            }
        }

        private decimal _productBaseUnitPrice;
        public decimal ProductBaseUnitPrice
        {
            get { return _productBaseUnitPrice; }
            set
            {
                if (Equals(_productBaseUnitPrice, value)) return;
                _productBaseUnitPrice = value;
                RaisePropertyChanged(() => ProductBaseUnitPrice);
            }
        }

        /// <summary>
        /// Shown only when prices are visible, the catalog setting is on, a variation is selected
        /// and its conversion rate is above 1. For example, a rate of 12 shows the base unit price,
        /// while a rate of 1 hides it.
        /// </summary>
        public bool IsProductBaseUnitPriceVisible => CanViewPrice && _cloudSettings.SettingsCatalog.ShowBaseUnitPrice && (SelectedVariation != null) && SelectedVariation.ConversionRate > 1;

        /// <summary>
        /// A composite discount, when set, overrides the default. A composite value of 0 gives 0
        /// even if regular and unit prices would give 15.
        /// </summary>
        public decimal ProductDiscountPercentage => CompositeDiscountPercentage ?? DefaultDiscountPercentage;

        /// <summary>
        /// Derived by the service from the regular and unit prices, and recomputed on each read.
        /// </summary>
        public decimal DefaultDiscountPercentage => _productIntegrity.CalculateDefaultDiscountPercentage(ProductRegularPrice, ProductUnitPrice);

        private decimal? _compositeDiscountPercentage;
        public decimal? CompositeDiscountPercentage
        {
            get { return _compositeDiscountPercentage; }
            set
            {
                // The setter raises ProductDiscountPercentage and IsProductDiscounted, because a
                // non-null value replaces the default discount in both.
                if (Equals(CompositeDiscountPercentage, value)) return;
                _compositeDiscountPercentage = value;
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => CompositeDiscountPercentage);
            }
        }

        /// <summary>
        /// When no composite discount is set, ProductDiscountPercentage equals the default
        /// discount, so the check compares that value with zero. Otherwise only the composite value
        /// decides. Both cases return false when prices are hidden.
        /// </summary>
        public bool IsProductDiscounted => CanViewPrice && ((CompositeDiscountPercentage == null) ? ProductDiscountPercentage > 0 : CompositeDiscountPercentage > 0);

        /// <summary>
        /// Null when no variation is selected, which also makes HasSalesRemainingDays false.
        /// </summary>
        public decimal? SalesRemainingDays => SelectedVariation?.GetSalesRemainingDays();
        /// <summary>
        /// Each link of the settings chain is null-checked. Any missing link gives false rather
        /// than throwing.
        /// </summary>
        public bool IsShowPriceEndsInDaysVisible => Settings.CloudSettings?.Site?.TradeAgreement?.ShowPriceEndsInDays == true;
        public bool HasSalesRemainingDays => SalesRemainingDays.HasValue && IsShowPriceEndsInDaysVisible;

        private string _productNextTierVolumePricingText;
        public string ProductNextTierVolumePricingText
        {
            get { return _productNextTierVolumePricingText; }
            set
            {
                if (string.Equals(_productNextTierVolumePricingText, value, StringComparison.Ordinal)) return;
                _productNextTierVolumePricingText = value;
                RaisePropertyChanged(() => IsProductNextTierVolumePricingTextVisible);
                RaisePropertyChanged(() => ProductNextTierVolumePricingText);
            }
        }

        /// <summary>
        /// The text hides once the price has been edited manually, even if text exists. The
        /// IsPriceEdited setter raises this property for that reason.
        /// </summary>
        public bool IsProductNextTierVolumePricingTextVisible => !string.IsNullOrEmpty(ProductNextTierVolumePricingText) && !IsPriceEdited;

        private decimal _productStockQuantity;
        /// <summary>
        /// Written by UpdateProductStockQuantity. For a simple product that does not manage stock,
        /// it is set to 0.
        /// </summary>
        public decimal ProductStockQuantity
        {
            get { return _productStockQuantity; }
            set
            {
                if (Equals(_productStockQuantity, value)) return;
                _productStockQuantity = value;
                RaisePropertyChanged(() => ProductStockQuantity);
            }
        }

        private StockQuantityItemViewModel _productStockQuantityItemViewModel;
        /// <summary>
        /// Null when no user is selected, or when a variable or composite-child product has no
        /// variation for the chosen option.
        /// </summary>
        public StockQuantityItemViewModel ProductStockQuantityItemViewModel
        {
            get { return _productStockQuantityItemViewModel; }
            set
            {
                if (Equals(_productStockQuantityItemViewModel, value)) return;
                _productStockQuantityItemViewModel = value;
                RaisePropertyChanged(() => ProductStockQuantityItemViewModel);
            }
        }

        private bool _productIsBackorderAllowed;
        public bool ProductIsBackorderAllowed
        {
            get { return _productIsBackorderAllowed; }
            set
            {
                if (_productIsBackorderAllowed == value) return;
                _productIsBackorderAllowed = value;
                RaisePropertyChanged(() => ProductIsBackorderAllowed);
            }
        }

        // Product Attributes
        private IList<string> _visibleAttributeOptions;
        /// <summary>
        /// Setting the list raises IsAttributeOptionEnabled. A list with one option, or none,
        /// leaves the picker disabled.
        /// </summary>
        public IList<string> VisibleAttributeOptions
        {
            get { return _visibleAttributeOptions; }
            set
            {
                if (Equals(VisibleAttributeOptions, value)) return;
                _visibleAttributeOptions = value;
                RaisePropertyChanged(() => IsAttributeOptionEnabled);
                RaisePropertyChanged(() => VisibleAttributeOptions);
            }
        }

        private string _visibleAttributeOptionName;
        /// <summary>
        /// Both variation lookups use this name, so the setter raises SelectedVariation and
        /// StockCountSelectedVariation together with their dependents.
        /// </summary>
        public string VisibleAttributeOptionName
        {
            get { return _visibleAttributeOptionName; }
            set
            {
                if (string.Equals(_visibleAttributeOptionName, value, StringComparison.Ordinal)) return;
                _visibleAttributeOptionName = value;
                RaisePropertyChanged(() => SelectedVariation);
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => SalesRemainingDays);
                RaisePropertyChanged(() => HasSalesRemainingDays);
                RaisePropertyChanged(() => StockCountSelectedVariation);
                RaisePropertyChanged(() => IsAttributeOptionVisible);
                RaisePropertyChanged(() => VisibleAttributeOptionName);
            }
        }

        private string _selectedVisibleAttributeOption;
        /// <summary>
        /// Changing this value fires the constructor's handler, which refreshes the image, price,
        /// stock and history for the new variation.
        /// </summary>
        public string SelectedVisibleAttributeOption
        {
            get { return _selectedVisibleAttributeOption; }
            set
            {
                if (string.Equals(_selectedVisibleAttributeOption, value, StringComparison.Ordinal)) return;
                _selectedVisibleAttributeOption = value;
                RaisePropertyChanged(() => SelectedVariation);
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => SalesRemainingDays);
                RaisePropertyChanged(() => HasSalesRemainingDays);
                RaisePropertyChanged(() => SelectedVisibleAttributeOption);
            }
        }

        public bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(VisibleAttributeOptionName);
        public bool IsAttributeOptionEnabled => VisibleAttributeOptions != null && VisibleAttributeOptions.Count > 1;

        /// <summary>
        /// Backing field for OrderPromptHistories.
        /// </summary>
        private IList<WpOrderPromptHistory> _orderPromptHistories;

        private decimal _quantity;
        /// <summary>
        /// Negative input is stored as 0; for example, -3 becomes 0. The equality check runs on the
        /// raw value before clamping. A change fires the constructor's Quantity handler.
        /// </summary>
        public decimal Quantity
        {
            get { return _quantity; }
            set
            {
                if (Equals(_quantity, value)) return;
                _quantity = value >= 0 ? value : 0;
                RaisePropertyChanged(() => Quantity);
                RaisePropertyChanged(() => Quantity);
            }
        }

        private decimal _productVolume;
        public decimal ProductVolume
        {
            get { return _productVolume; }
            set
            {
                if (Equals(_productVolume, value)) return;
                _productVolume = value;
                RaisePropertyChanged(() => ProductVolume);
            }
        }

        private decimal _productWeight;
        public decimal ProductWeight
        {
            get { return _productWeight; }
            set
            {
                if (Equals(_productWeight, value)) return;
                _productWeight = value;
                RaisePropertyChanged(() => ProductWeight);
            }
        }

        private bool _isStockCountQuantityPopulated;
        public bool IsStockCountQuantityPopulated
        {
            get { return _isStockCountQuantityPopulated; }
            set
            {
                if (_isStockCountQuantityPopulated == value) return;
                _isStockCountQuantityPopulated = value;
                RaisePropertyChanged(() => IsStockCountQuantityPopulated);
            }
        }

        private decimal _stockCountQuantity;
        /// <summary>
        /// Clamped at 0 like Quantity. When prefilled counts are on, UpdateProductStockQuantity
        /// overwrites it with the counted variation's branch stock.
        /// </summary>
        public decimal StockCountQuantity
        {
            get { return _stockCountQuantity; }
            set
            {
                if (Equals(_stockCountQuantity, value)) return;
                _stockCountQuantity = value >= 0 ? value : 0;
                RaisePropertyChanged(() => StockCountQuantity);
                RaisePropertyChanged(() => StockCountQuantity);
            }
        }

        private string _stockCountSelectedVisibleAttributeOption;
        /// <summary>
        /// Only the stock-count variation depends on this value. The constructor's handler reacts
        /// to the change with the stock-count flag set.
        /// </summary>
        public string StockCountSelectedVisibleAttributeOption
        {
            get { return _stockCountSelectedVisibleAttributeOption; }
            set
            {
                if (string.Equals(_stockCountSelectedVisibleAttributeOption, value, StringComparison.Ordinal)) return;
                _stockCountSelectedVisibleAttributeOption = value;
                RaisePropertyChanged(() => StockCountSelectedVariation);
                RaisePropertyChanged(() => StockCountSelectedVisibleAttributeOption);
            }
        }
        private string _currencySymbol;
        public string CurrencySymbol
        {
            get { return _currencySymbol; }
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal)) return;
                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        public bool IsCategory => CatalogItemType == TypeCategory;
        public bool IsProduct => CatalogItemType == TypeProduct;

        private bool _isPriceEdited = false;
        /// <summary>
        /// Read by the Quantity handler to skip repricing. Its setter also raises the tier-text
        /// visibility, which hides while this is true.
        /// </summary>
        public bool IsPriceEdited
        {
            get { return _isPriceEdited; }
            set
            {
                if (_isPriceEdited == value) return;
                _isPriceEdited = value;
                RaisePropertyChanged(() => IsProductNextTierVolumePricingTextVisible);
                RaisePropertyChanged(() => IsPriceEdited);
            }
        }

        private bool _isPriceChangedDisabled = false;
        public bool IsPriceChangedDisabled
        {
            get { return _isPriceChangedDisabled; }
            set
            {
                if (_isPriceChangedDisabled == value) return;
                _isPriceChangedDisabled = value;
                RaisePropertyChanged(() => IsPriceChangedDisabled);
            }
        }

        private decimal _focQuantity;
        public decimal FocQuantity
        {
            get { return _focQuantity; }
            set
            {
                if (Equals(_focQuantity, value)) return;
                _focQuantity = value;
                RaisePropertyChanged(() => FocQuantity);
            }
        }

        private IList<Discount> _discounts;
        /// <summary>
        /// ToCartItem passes this same list instance to the cart line.
        /// </summary>
        public IList<Discount> Discounts
        {
            get { return _discounts; }
            set
            {
                if (Equals(Discounts, value)) return;
                _discounts = value;
                RaisePropertyChanged(() => Discounts);
            }
        }

        /// <summary>
        /// Passed to every branch stock lookup. It stays 0 unless the constructor takes the product
        /// path.
        /// </summary>
        private int _branchId = 0;
        public int BranchId
        {
            get { return _branchId; }
            set
            {
                if (_branchId == value) return;
                _branchId = value;
                RaisePropertyChanged(() => BranchId);
            }
        }

        /// <summary>
        /// New rows start in the Queue status, which ToCartItem copies into the cart line.
        /// </summary>
        private LineItemStatus _status = LineItemStatus.Queue;
        public LineItemStatus Status
        {
            get { return _status; }
            set
            {
                if (_status == value) return;
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        /// <summary>
        /// Fixed at construction from the caller's edit right combined with price visibility.
        /// </summary>
        public bool CanEditPrice { get; }

        private bool _isPriceApprovalNeeded = false;
        public bool IsPriceApprovalNeeded
        {
            get { return _isPriceApprovalNeeded; }
            set
            {
                if (_isPriceApprovalNeeded == value) return;
                _isPriceApprovalNeeded = value;
                RaisePropertyChanged(() => IsPriceApprovalNeeded);
            }
        }

        private bool _isPurchaseLimitApprovalNeeded = false;
        public bool IsPurchaseLimitApprovalNeeded
        {
            get { return _isPurchaseLimitApprovalNeeded; }
            set
            {
                if (_isPurchaseLimitApprovalNeeded == value) return;
                _isPurchaseLimitApprovalNeeded = value;
                RaisePropertyChanged(() => IsPurchaseLimitApprovalNeeded);
            }
        }

        private string _taxClass;
        /// <summary>
        /// Tax class and rate are set once in PopulateProductInformation, the rate being looked up
        /// by the tax service from the class.
        /// </summary>
        public string TaxClass
        {
            get { return _taxClass; }
            set
            {
                if (string.Equals(_taxClass, value, StringComparison.Ordinal)) return;
                _taxClass = value;
                RaisePropertyChanged(() => TaxClass);
            }
        }

        private decimal _taxRate;
        public decimal TaxRate
        {
            get { return _taxRate; }
            set
            {
                if (Equals(_taxRate, value)) return;
                _taxRate = value;
                RaisePropertyChanged(() => TaxRate);
            }
        }

        private bool _isPartOfMixedSkuGroup = false;
        public bool IsPartOfMixedSkuGroup
        {
            get { return _isPartOfMixedSkuGroup; }
            set
            {
                if (_isPartOfMixedSkuGroup == value) return;
                _isPartOfMixedSkuGroup = value;
                RaisePropertyChanged(() => IsPartOfMixedSkuGroup);
            }
        }

        public bool IsEditMode => false;

        private TradeAgreementValidationModel _tradeAgreementValidationModel;
        public TradeAgreementValidationModel TradeAgreementValidationModel
        {
            get { return _tradeAgreementValidationModel; }
            set
            {
                if (Equals(_tradeAgreementValidationModel, value)) return;
                _tradeAgreementValidationModel = value;
                RaisePropertyChanged(() => TradeAgreementValidationModel);
            }
        }

        /// <summary>
        /// Both SelectedVariation and StockCountSelectedVariation must be non-null, because their
        /// Ids are read here. The line carries the ordering and stock-count selections side by
        /// side, the user id or null, and fixed false bundle flags.
        /// </summary>
        public CartLineItem ToCartItem(bool isFocItem = false)
        {
            return new StockCountCartItem
            {
                Quantity = Quantity,
                ProductId = SelectedVariation.Id,
                ProductUnitPrice = ProductUnitPrice,
                ProductRegularPrice = ProductRegularPrice,
                ProductAttributeOptions = VisibleAttributeOptions,
                ProductAttributeOptionName = VisibleAttributeOptionName,
                ProductSelectedAttributeOption = SelectedVisibleAttributeOption,
                ImageUrl = ImageUrl,
                ProductDisplayName = ProductDisplayName,
                ProductSku = ProductSku,
                Product = Product,
                StockCountProductId = StockCountSelectedVariation.Id,
                StockCountQuantity = StockCountQuantity,
                StockCountSelectedAttributeOption = StockCountSelectedVisibleAttributeOption,
                UserId = _selectedUser?.Id,
                IsPriceEdited = IsPriceEdited,
                IsBundleParent = false,
                IsBundleChild = false,
                Discounts = Discounts,
                Status = Status,
                IsStockCountQuantityPopulated = IsStockCountQuantityPopulated
            };
        }

        /// <summary>
        /// Runs the refresh steps in a fixed order: image, price, tier text, stock, then history.
        /// It requires a selected variation, since the image and tier-text steps dereference it.
        /// The flag affects only the stock step.
        /// </summary>
        private void UpdateItemInformation(bool isStockCountVariationChanged = false)
        {
            UpdateProductImage();
            _lineItemPriceExecutor.UpdateProductPrice(this);
            UpdateNextTierVolumePricingText();
            UpdateProductStockQuantity(isStockCountVariationChanged);
            UpdateOrderPromptHistory();
        }

        /// <summary>
        /// Without a selected user, the stock view model is cleared and no quantities are touched.
        /// Variable and composite-child products read stock per variation; other products read it
        /// from the product itself.
        /// </summary>
        private void UpdateProductStockQuantity(bool isStockCountVariationChanged = false)
        {
            if (_selectedUser == null)
            {
                ProductStockQuantityItemViewModel = null;
                return;
            }

            // Get product stock quantity.
            if (Product.IsVariable || Product.IsCompositeChild)
            {
                // No variation matches the selected option, so there is no stock to show for it.
                if (SelectedVariation == null)
                {
                    ProductStockQuantityItemViewModel = null;
                    return;
                }

                // The flag chooses which variation's branch stock becomes ProductStockQuantity.
                // The shared-inventory catalog setting is passed to the service with the branch
                // id.
                var variantStockQuantity = isStockCountVariationChanged == true ? _productIntegrity.GetStockQuantityBasedOnBranchId(StockCountSelectedVariation, BranchId, _cloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering) : _productIntegrity.GetStockQuantityBasedOnBranchId(SelectedVariation, BranchId, _cloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering);
                ProductStockQuantity = variantStockQuantity;

                // For variations, manageStock is fixed to true and inStock to false. The backorder
                // flag comes from the ordering variation in both flag cases.
                ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(ProductStockQuantity, SelectedVariation.BackordersAllowed, manageStock: true, inStock: false, backorderAllowedValueIsOverwritten: false, _sessionService, _settingsService);
                // When counts are prefilled, the counted quantity starts at the branch stock of
                // the counted variation.
                if (IsStockCountQuantityPopulated)
                {
                    StockCountQuantity = _productIntegrity.GetStockQuantityBasedOnBranchId(StockCountSelectedVariation, BranchId, _cloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering);

                    return;
                }
            }
            else
            {
                // A product that does not manage stock shows 0. Its own backorder, manage-stock
                // and in-stock flags pass straight into the view model.
                var productStockQuantity = Product.ManageStock ? _productIntegrity.GetStockQuantityBasedOnBranchId(Product, BranchId, _cloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering) : 0;
                ProductStockQuantity = productStockQuantity;
                ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(ProductStockQuantity, Product.BackordersAllowed, Product.ManageStock, Product.InStock, false, _sessionService, _settingsService);
            }
        }

        /// <summary>
        /// Prefers the variation's thumbnail and falls back to the product's when the variation's
        /// URL is null or empty.
        /// </summary>
        private void UpdateProductImage()
        {
            var imageUrl = SelectedVariation.GetSmallThumbnailImageUrl();
            if (!string.IsNullOrEmpty(imageUrl))
            {
                ImageUrl = imageUrl;
            }
            else
            {
                ImageUrl = Product.GetSmallThumbnailImageUrl();
            }
        }

        /// <summary>
        /// The service builds the text from the product, the ordering variation id and the current
        /// quantity. A quantity change therefore needs this call again.
        /// </summary>
        private void UpdateNextTierVolumePricingText()
        {
            ProductNextTierVolumePricingText = _productIntegrity.GetNextTierVolumePricingText(Product, SelectedVariation.Id, Quantity);
        }

        /// <summary>
        /// Takes the first visible attribute and initialises both the ordering and stock-count
        /// options to its default, so both start on the same variation. These assignments run
        /// before the constructor registers its handlers. If the product has no visible attribute,
        /// the name, options and selections stay unset.
        /// </summary>
        private void UpdateVisibleAttributeOption(WpProduct product)
        {
            var productAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product, false);
            if (productAttribute != null)
            {
                VisibleAttributeOptionName = productAttribute.Name;
                VisibleAttributeOptions = productAttribute.Options;
                SelectedVisibleAttributeOption = _productIntegrity.GetDefaultAttributeOption(product, productAttribute);
                StockCountSelectedVisibleAttributeOption = _productIntegrity.GetDefaultAttributeOption(product, productAttribute);
            }
        }

        /// <summary>
        /// Sets the type first, so IsCategory is true, then copies the category's name and
        /// thumbnail. No prices, stock or attributes are filled for categories.
        /// </summary>
        private void PopulateCategoryInformation(WpCategory category)
        {
            CatalogItemType = TypeCategory;

            Category = category;
            CategoryDisplayName = category.CategoryDisplayName;

            ImageUrl = category.GetSmallThumbnailImageUrl();
        }

        /// <summary>
        /// Sets the type and Product before anything that reads Product. The attribute options must
        /// be chosen before the history step, so SelectedVariation resolves to the default option's
        /// variation.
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

            UpdateOrderPromptHistory();
        }

        /// <summary>
        /// With null or empty histories, the existing collection is left as it is. The ids are
        /// captured once, so SelectedVariation is resolved a single time rather than once per
        /// history entry.
        /// </summary>
        private void UpdateOrderPromptHistory()
        {
            if (OrderPromptHistories != null && OrderPromptHistories.Any())
            {
                decimal? productId = Product?.Id;
                decimal? variationId = SelectedVariation?.Id;

                var stockEventOrderPromptHistory = OrderPromptHistories.Select(s =>
                    ToOrderPromptHistoryCatalogItemViewModel(s, productId, variationId));

                OrderPromptHistoryCatalogItems = stockEventOrderPromptHistory.ToObservableCollection();
            }
        }

        private OrderPromptHistoryCatalogItem ToOrderPromptHistoryCatalogItemViewModel(WpOrderPromptHistory orderPromptHistory, decimal? productId, decimal? variationId)
        {
            var created = orderPromptHistory.GetEventDate();
            decimal stockEventQuantity = 0;
            decimal netOutValue = 0;
            if (productId != null && variationId != null)
            {
                var stockQuantity = orderPromptHistory.StockCountEventItems.Where(i => i.ParentProductId == productId && i.ProductId == variationId);
                if (stockQuantity.Any())
                {
                    stockEventQuantity = stockQuantity.Sum(i => i.Quantity);
                }

                foreach (var stockEventOrderItems in orderPromptHistory.StockEventOrderItems)
                {
                    var netout = stockEventOrderItems.LineItems.Where(i => i.ProductId == productId);
                    if (netout.Any())
                    {
                        netOutValue += netout.Sum(i => i.Quantity);
                    }
                }
            }

            // A null product id is stored as 0 in the row.
            return new OrderPromptHistoryCatalogItem(productId ?? 0, stockEventQuantity, netOutValue, created);
        }

        private PriceApprovalType _priceApprovalType;
        public PriceApprovalType PriceApprovalType
        {
            get { return _priceApprovalType; }
            set
            {
                if (_priceApprovalType == value) return;
                _priceApprovalType = value;
                RaisePropertyChanged(() => PriceApprovalType);
            }
        }

        private PriceApprovalStatusModel _priceApprovalStatus;
        public PriceApprovalStatusModel PriceApprovalStatus
        {
            get { return _priceApprovalStatus; }
            set
            {
                if (Equals(_priceApprovalStatus, value)) return;
                _priceApprovalStatus = value;
                RaisePropertyChanged(() => PriceApprovalStatus);
            }
        }

        private string _batchNumber;
        public string BatchNumber
        {
            get { return _batchNumber; }
            set
            {
                if (string.Equals(_batchNumber, value, StringComparison.Ordinal)) return;
                _batchNumber = value;
                RaisePropertyChanged(() => BatchNumber);
            }
        }

        private string _remark;
        public string Remark
        {
            get { return _remark; }
            set
            {
                if (string.Equals(_remark, value, StringComparison.Ordinal)) return;
                _remark = value;
                RaisePropertyChanged(() => Remark);
            }
        }

        private string _serialNumber;
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal)) return;
                _serialNumber = value;
                RaisePropertyChanged(() => SerialNumber);
            }
        }
    }
}
