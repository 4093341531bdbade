/*
 * Presents one catalog entry, either a category or a product, as a bindable row on a stock count
 * screen, and turns a product row into a stock count cart line. The constructor branches on the
 * runtime type of the item. Product rows load display data, tax rate and the first visible
 * attribute through the injected services, and listen on MessagingCenter for price edits to the
 * same product id. Two option selections coexist. The string SelectedVisibleAttributeOption
 * resolves SelectedVariation, which drives barcode, image, price, tier text and stock. The index
 * changed by SelectAttributeOptionCommand resolves StockCountSelectedVariation. Setters raise
 * change notifications for each derived property that reads them, and row commands forward to the
 * parent view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// Holds both category and product state in one type, and CatalogItemType tells which half is
    /// populated. Product-only members such as CanAddToCart, ProductBasePrice and ToCartItem read
    /// Product or SelectedVariation without null checks, so they only work on product rows.
    /// </summary>
    public class StockCountCatalogItemViewModel : BaseItemViewModel, ILineItemViewModel, ICatalogItemViewModel
    {
        // ReSharper disable once MemberCanBePrivate.Global
        public const string TypeCategory = "Category";

        // ReSharper disable once MemberCanBePrivate.Global
        public const string TypeProduct = "Product";

        /// <summary>
        /// Read only for two catalog flags: ShowBaseUnitPrice and
        /// ShareBranchIdsInventoryDuringOrdering.
        /// </summary>
        private readonly ISettingsService _settings;

        /// <summary>
        /// Resolves variations, base prices, discount percentages, stock figures and tier text for
        /// this row. Most computed properties call into it again on every read rather than caching
        /// a result.
        /// </summary>
        private readonly IProductIntegrityService _productIntegrity;
        /// <summary>
        /// Applies price updates to this row, both when the selected option changes and when a
        /// price-edit message arrives.
        /// </summary>
        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        private readonly ITaxService _tax;

        /// <summary>
        /// May be null. In that case no stock is shown and the cart item's UserId is null.
        /// </summary>
        private readonly WpUser _selectedUser;
        private StockCountCatalogViewModel _parent;

        private SelectCompositeComponentsViewModel _compositeViewModelParent;

        private bool _isGalleryView;
        private string _catalogItemType;
        private WpCategory _category;
        private string _categoryDisplayName;
        private bool _canSelectBatches;

        private string _lineItemRemark;
        private string _batchNumber;
        private string _barcode;
        private string _variationShelf;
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
        private StockQuantityItemViewModel _productStockQuantityItemViewModel;

        private bool _productIsBackorderAllowed;

        private IList<AttributeOptionItemViewModel> _visibleAttributeOptions;
        private string _visibleAttributeOptionName;
        private string _selectedVisibleAttributeOption;

        private decimal _quantity;
        private decimal _productVolume;
        private decimal _productWeight;

        private decimal _stockCountQuantity;
        private decimal _stockCountDamagedQuantity;
        private int _stockCountSelectedVisibleAttributeOptionIndex;

        private string _currencySymbol;

        private bool _isPriceEdited;
        private decimal _focQuantity;
        private IList<Discount> _discounts;
        private int _fromBranchId;
        private LineItemStatus _status;
        private bool _isPriceApprovalNeeded;
        private bool _isPurchaseLimitApprovalNeeded;
        private string _taxClass;
        private decimal _taxRate;
        private decimal _currentPrice;
        private ObservableCollection<PhotoAttachmentItemViewModel> _damagedItemPhotos = new ObservableCollection<PhotoAttachmentItemViewModel>();
        private ObservableCollection<BatchItemViewModel> _batches = new ObservableCollection<BatchItemViewModel>();
        private bool _isPartOfMixedSkuGroup;

        private StockCountCatalogItemViewModel()
        {
        }

        // ReSharper disable once TooManyDependencies
        // ReSharper disable once TooManyArguments
        public StockCountCatalogItemViewModel(
            StockCountCatalogViewModel parent,
            ICatalogItem catalogItem,
            ISettingsService settings,
            string currencySymbol,
            int fromBranchId,
            WpUser selectedUser,
            IProductIntegrityService productIntegrity,
            ILineItemPriceExecutor lineItemPriceExecutor,
            ITaxService tax)
        {
            // Set through the property so that bindings on AddToCartCommand and SelectItemCommand
            // are notified. The next line reads parent.CanSelectBatches, so parent must not be
            // null.
            Parent = parent;
            _selectedUser = selectedUser;
            _settings = settings;
            _productIntegrity = productIntegrity;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            _tax = tax;
            CanSelectBatches = parent.CanSelectBatches;

            // Dispatches on the runtime type of catalogItem, and anything that is neither category
            // nor product throws at the end. The category path skips currency, branch, price
            // subscription and attribute setup, so those members keep their defaults on category
            // rows.
            if (catalogItem is WpCategory)
            {
                var category = catalogItem as WpCategory;
                PopulateCategoryInformation(category);
            }
            else if (catalogItem is WpProduct)
            {
                // Currency and branch are stored for later use. Nothing in this constructor calls
                // UpdateProductStockQuantity directly; stock lookups read FromBranchId when the
                // refresh handler below runs.
                CurrencySymbol = currencySymbol;
                FromBranchId = fromBranchId;
                var product = catalogItem as WpProduct;
                // Subscribing before populating means price-edit messages for this product id
                // reach the row from construction onward.
                SubscribeToPriceChanges(product);
                // Loads display fields, tax rate and the first visible attribute option. That
                // option decides SelectedVariation, which the two following lines read.
                PopulateProductInformation(product);
                UpdateProductBarcodeAndVariatonShelf();
                // SelectedVariation.Id is read without a null check, so the product's first
                // visible option must resolve to a variation. CurrentPrice is taken once here and
                // later copied into the cart item.
                CurrentPrice = _productIntegrity.GetBasePrice(Product, SelectedVariation.Id);

                // Registered after PopulateProductInformation has set the initial option. When a
                // matching variation exists, UpdateItemInformation refreshes barcode, shelf,
                // image, price, tier text and stock. Otherwise only stock and price are refreshed,
                // because the image and tier text helpers dereference SelectedVariation.
                this.OnChanged(this, () => SelectedVisibleAttributeOption, () =>
                {
                    if (SelectedVariation != null)
                    {
                        UpdateItemInformation();
                    }
                    else
                    {
                        UpdateProductStockQuantity();
                        _lineItemPriceExecutor.UpdateProductPrice(this);
                    }
                });
            }
            else
            {
                throw new InvalidOperationException("Item type not supported.");
            }
        }

        private void SubscribeToPriceChanges(WpProduct product)
        {
            // The message name is this prefix followed by the product id, so only price edits for
            // the same product reach this row. The handler passes this row and the edited line
            // item to UpdateLineItemPrices.
            MessagingCenter.Subscribe<object, ILineItemViewModel>(this, $"LineItemPriceEditedPrefix{product.Id}",
                                                                  (
                                                                      sender,
                                                                      lineItemViewModel) =>
                                                                  {
                                                                      _lineItemPriceExecutor.UpdateLineItemPrices(this, lineItemViewModel);
                                                                  });
        }

        #region Properties

        /// <summary>
        /// The commands below delegate to Parent, so changing it raises both command properties.
        /// Bindings then fetch new command instances that act on the new parent.
        /// </summary>
        public StockCountCatalogViewModel Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                if (Equals(_parent, value))
                {
                    return;
                }

                _parent = value;
                RaisePropertyChanged(() => AddToCartCommand);
                RaisePropertyChanged(() => SelectItemCommand);
                RaisePropertyChanged(() => Parent);
            }
        }

        public SelectCompositeComponentsViewModel CompositeViewModelParent
        {
            get
            {
                return _compositeViewModelParent;
            }
            set
            {
                if (Equals(_compositeViewModelParent, value))
                {
                    return;
                }

                _compositeViewModelParent = value;
                RaisePropertyChanged(() => CompositeViewModelParent);
            }
        }

        /// <summary>
        /// A new Command is created on every read, so raising this property is how the view gets
        /// one with a fresh CanExecute. CanAddToCart is true only for variable products.
        /// </summary>
        public ICommand AddToCartCommand =>
            new Command(() =>
            {
                Parent.AddToCartCommand
                      .Execute(this);
            }, () => CanAddToCart);

        /// <summary>
        /// Forwards this row to the parent's SelectItemCommand. It has no CanExecute predicate, so
        /// it is always enabled.
        /// </summary>
        public ICommand SelectItemCommand =>
            new Command(() =>
            {
                Parent.SelectItemCommand
                      .Execute(this);
            });

        public ICommand EditUnitPriceCommand =>
            new Command(async () =>
            {
                await _lineItemPriceExecutor.EditPriceRequestAsync(this, null, null);
            }, () => IsEditUnitPriceVisible);

        /// <summary>
        /// Constant false, so EditUnitPriceCommand reports that it cannot execute on stock count
        /// rows.
        /// </summary>
        public bool IsEditUnitPriceVisible => false;

        public bool IsGalleryView
        {
            get
            {
                return _isGalleryView;
            }
            set
            {
                if (_isGalleryView == value)
                {
                    return;
                }

                _isGalleryView = value;
                RaisePropertyChanged(() => IsGalleryView);
            }
        }

        /// <summary>
        /// Reads Product without a null check, so it only has meaning on product rows.
        /// </summary>
        public bool CanAddToCart => Product.IsVariable;

        /// <summary>
        /// IsCategory and IsProduct compare this string with the two constants, so the setter
        /// notifies both of them.
        /// </summary>
        public string CatalogItemType
        {
            get
            {
                return _catalogItemType;
            }
            set
            {
                if (string.Equals(_catalogItemType, value))
                {
                    return;
                }

                _catalogItemType = value;
                RaisePropertyChanged(() => IsCategory);
                RaisePropertyChanged(() => IsProduct);
                RaisePropertyChanged(() => CatalogItemType);
            }
        }

        public WpCategory Category
        {
            get
            {
                return _category;
            }
            set
            {
                if (Equals(_category, value))
                {
                    return;
                }

                _category = value;
                RaisePropertyChanged(() => Category);
            }
        }

        public string CategoryDisplayName
        {
            get
            {
                return _categoryDisplayName;
            }
            set
            {
                if (string.Equals(_categoryDisplayName, value))
                {
                    return;
                }

                _categoryDisplayName = value;
                RaisePropertyChanged(() => CategoryDisplayName);
            }
        }

        /// <summary>
        /// Copied once from the parent in the constructor. This class does not pass later changes
        /// on the parent through to the row.
        /// </summary>
        public bool CanSelectBatches
        {
            get
            {
                return _canSelectBatches;
            }
            set
            {
                if (_canSelectBatches == value)
                {
                    return;
                }

                _canSelectBatches = value;
                RaisePropertyChanged(() => CanSelectBatches);
            }
        }

        public string LineItemRemark
        {
            get
            {
                return _lineItemRemark;
            }
            set
            {
                if (string.Equals(_lineItemRemark, value))
                {
                    return;
                }

                _lineItemRemark = value;
                RaisePropertyChanged(() => LineItemRemark);
            }
        }

        /// <summary>
        /// HasBatchNumber is derived from this value, so it is notified in the same setter.
        /// </summary>
        public string BatchNumber
        {
            get
            {
                return _batchNumber;
            }
            set
            {
                if (string.Equals(_batchNumber, value))
                {
                    return;
                }

                _batchNumber = value;
                RaisePropertyChanged(() => HasBatchNumber);
                RaisePropertyChanged(() => BatchNumber);
            }
        }

        public bool HasBatchNumber => !string.IsNullOrEmpty(BatchNumber);

        /// <summary>
        /// Within this class it is filled only from the selected variation's barcode after
        /// BarcodeUtil normalization. HasBarcode is notified alongside it.
        /// </summary>
        public string Barcode
        {
            get
            {
                return _barcode;
            }
            set
            {
                if (string.Equals(_barcode, value))
                {
                    return;
                }

                _barcode = value;
                RaisePropertyChanged(() => HasBarcode);
                RaisePropertyChanged(() => Barcode);
            }
        }

        public bool HasBarcode => !string.IsNullOrEmpty(Barcode);

        public string VariationShelf
        {
            get
            {
                return _variationShelf;
            }
            set
            {
                if (string.Equals(_variationShelf, value))
                {
                    return;
                }

                _variationShelf = value;
                RaisePropertyChanged(() => HasVariationShelf);
                RaisePropertyChanged(() => VariationShelf);
            }
        }

        public bool HasVariationShelf => !string.IsNullOrEmpty(VariationShelf);

        /// <summary>
        /// Many computed members read Product, so replacing it raises each of them. The setter does
        /// not rerun UpdateItemInformation, so stored values such as Barcode, ImageUrl and stock
        /// keep their old values until the next option change.
        /// </summary>
        public WpProduct Product
        {
            get
            {
                return _product;
            }
            set
            {
                if (Equals(_product, value))
                {
                    return;
                }

                _product = value;
                RaisePropertyChanged(() => CanAddToCart);
                RaisePropertyChanged(() => AddToCartCommand);
                RaisePropertyChanged(() => SelectedVariation);
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => ProductBasePrice);
                RaisePropertyChanged(() => SalesRemainingDays);
                RaisePropertyChanged(() => HasSalesRemainingDays);
                RaisePropertyChanged(() => StockCountSelectedVariation);
                RaisePropertyChanged(() => Product);
            }
        }

        /// <summary>
        /// Recomputed on every read from Product, the visible attribute name and the string option.
        /// It is null when no variation matches, and the constructor's handler uses that to choose
        /// its refresh path.
        /// </summary>
        public WpVariation SelectedVariation => _productIntegrity.GetSelectedVariation(
            Product,
            VisibleAttributeOptionName,
            SelectedVisibleAttributeOption);

        /// <summary>
        /// Same lookup as SelectedVariation, but keyed by the option at
        /// StockCountSelectedVisibleAttributeOptionIndex, which SelectAttributeOption changes. The
        /// two can point at different variations, and ToCartItem records both ids.
        /// </summary>
        public WpVariation StockCountSelectedVariation => _productIntegrity.GetSelectedVariation(
            Product,
            VisibleAttributeOptionName,
            StockCountSelectedVisibleAttributeOption);

        public string ImageUrl
        {
            get
            {
                return _imageUrl;
            }
            set
            {
                if (string.Equals(_imageUrl, value))
                {
                    return;
                }

                _imageUrl = value;
                RaisePropertyChanged(() => IsImageVisible);
                RaisePropertyChanged(() => ImageUrl);
            }
        }

        public bool IsImageVisible => !string.IsNullOrWhiteSpace(ImageUrl);

        public string ProductDisplayName
        {
            get
            {
                return _productDisplayName;
            }
            set
            {
                if (string.Equals(_productDisplayName, value))
                {
                    return;
                }

                _productDisplayName = value;
                RaisePropertyChanged(() => ProductDisplayName);
            }
        }

        public string ProductSku
        {
            get
            {
                return _productSku;
            }
            set
            {
                if (string.Equals(_productSku, value))
                {
                    return;
                }

                _productSku = value;
                RaisePropertyChanged(() => ProductSku);
            }
        }

        public decimal ProductRegularPrice
        {
            get
            {
                return _productRegularPrice;
            }
            set
            {
                if (Equals(_productRegularPrice, value))
                {
                    return;
                }

                _productRegularPrice = value;
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => ProductRegularPrice);
            }
        }

        public decimal ProductUnitPrice
        {
            get
            {
                return _productUnitPrice;
            }
            set
            {
                if (Equals(_productUnitPrice, value))
                {
                    return;
                }

                _productUnitPrice = value;
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => ProductUnitPrice);
            }
        }

        public decimal ProductBaseUnitPrice
        {
            get
            {
                return _productBaseUnitPrice;
            }
            set
            {
                if (Equals(_productBaseUnitPrice, value))
                {
                    return;
                }

                _productBaseUnitPrice = value;
                RaisePropertyChanged(() => ProductBaseUnitPrice);
            }
        }

        /// <summary>
        /// Example: with ShowBaseUnitPrice on and a selected variation whose ConversionRate is 12,
        /// this is true. A rate of 1, or no matching variation, hides it.
        /// </summary>
        public bool IsProductBaseUnitPriceVisible =>
            _settings.CloudSettings.SettingsCatalog.ShowBaseUnitPrice
         && SelectedVariation != null
         && SelectedVariation.ConversionRate > 1;

        /// <summary>
        /// Recomputed on each read. It dereferences SelectedVariation, so reading it throws when no
        /// variation matches.
        /// </summary>
        public decimal ProductBasePrice => _productIntegrity.GetBasePrice(Product, SelectedVariation.Id);

        /// <summary>
        /// A composite discount overrides the default whenever it is non-null, including zero. A
        /// composite value of 0 yields 0 even when DefaultDiscountPercentage is positive.
        /// </summary>
        public decimal ProductDiscountPercentage => CompositeDiscountPercentage ?? DefaultDiscountPercentage;

        /// <summary>
        /// Recomputed from the two stored prices on each read, which is why both price setters
        /// raise this property.
        /// </summary>
        public decimal DefaultDiscountPercentage =>
            _productIntegrity.CalculateDefaultDiscountPercentage(ProductRegularPrice, ProductUnitPrice);

        /// <summary>
        /// Null means there is no composite override, and DefaultDiscountPercentage then applies. A
        /// change here raises both derived discount properties.
        /// </summary>
        public decimal? CompositeDiscountPercentage
        {
            get
            {
                return _compositeDiscountPercentage;
            }
            set
            {
                if (Equals(CompositeDiscountPercentage, value))
                {
                    return;
                }

                _compositeDiscountPercentage = value;
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => CompositeDiscountPercentage);
            }
        }

        /// <summary>
        /// Whenever a composite percentage is set, it alone decides. A composite value of 0
        /// therefore reports the item as not discounted, even when the regular and unit prices
        /// differ.
        /// </summary>
        public bool IsProductDiscounted => CompositeDiscountPercentage.HasValue
            ? CompositeDiscountPercentage > 0
            : ProductDiscountPercentage > 0;

        /// <summary>
        /// Null when no variation matches, which makes HasSalesRemainingDays false.
        /// </summary>
        public decimal? SalesRemainingDays => SelectedVariation?.GetSalesRemainingDays();

        public bool HasSalesRemainingDays => SalesRemainingDays.HasValue;

        public string ProductNextTierVolumePricingText
        {
            get
            {
                return _productNextTierVolumePricingText;
            }
            set
            {
                if (string.Equals(_productNextTierVolumePricingText, value))
                {
                    return;
                }

                _productNextTierVolumePricingText = value;
                RaisePropertyChanged(() => IsProductNextTierVolumePricingTextVisible);
                RaisePropertyChanged(() => ProductNextTierVolumePricingText);
            }
        }

        /// <summary>
        /// The tier text is hidden once the price has been edited, even when text exists. This is
        /// why IsPriceEdited's setter raises this property.
        /// </summary>
        public bool IsProductNextTierVolumePricingTextVisible =>
            !string.IsNullOrEmpty(ProductNextTierVolumePricingText) && !IsPriceEdited;

        public decimal ProductStockQuantity
        {
            get
            {
                return _productStockQuantity;
            }
            set
            {
                if (Equals(_productStockQuantity, value))
                {
                    return;
                }

                _productStockQuantity = value;
                RaisePropertyChanged(() => ProductStockQuantity);
            }
        }

        /// <summary>
        /// Null when there is no selected user. For variable and composite-child products it is
        /// also null when no variation matches. Views should read null as no stock information.
        /// </summary>
        public StockQuantityItemViewModel ProductStockQuantityItemViewModel
        {
            get
            {
                return _productStockQuantityItemViewModel;
            }
            set
            {
                if (Equals(_productStockQuantityItemViewModel, value))
                {
                    return;
                }

                _productStockQuantityItemViewModel = value;
                RaisePropertyChanged(() => ProductStockQuantityItemViewModel);
            }
        }

        public bool ProductIsBackorderAllowed
        {
            get
            {
                return _productIsBackorderAllowed;
            }
            set
            {
                if (_productIsBackorderAllowed == value)
                {
                    return;
                }

                _productIsBackorderAllowed = value;
                RaisePropertyChanged(() => ProductIsBackorderAllowed);
            }
        }

        /// <summary>
        /// StockCountSelectedVisibleAttributeOption indexes into this list and
        /// IsAttributeOptionEnabled counts it, so the setter raises both, along with the stock
        /// count variation. The list stays null for products without a visible attribute.
        /// </summary>
        public IList<AttributeOptionItemViewModel> VisibleAttributeOptions
        {
            get
            {
                return _visibleAttributeOptions;
            }
            set
            {
                if (Equals(VisibleAttributeOptions, value))
                {
                    return;
                }

                _visibleAttributeOptions = value;
                RaisePropertyChanged(() => IsAttributeOptionEnabled);
                RaisePropertyChanged(() => StockCountSelectedVisibleAttributeOption);
                RaisePropertyChanged(() => StockCountSelectedVariation);
                RaisePropertyChanged(() => SelectAttributeOptionCommand);
                RaisePropertyChanged(() => VisibleAttributeOptions);
            }
        }

        /// <summary>
        /// Part of the key for both variation lookups, so both lookups and their dependents are
        /// notified. IsAttributeOptionVisible also hides the picker when this value is blank.
        /// </summary>
        public string VisibleAttributeOptionName
        {
            get
            {
                return _visibleAttributeOptionName;
            }
            set
            {
                if (string.Equals(_visibleAttributeOptionName, value))
                {
                    return;
                }

                _visibleAttributeOptionName = value;
                RaisePropertyChanged(() => SelectedVariation);
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => ProductBasePrice);
                RaisePropertyChanged(() => SalesRemainingDays);
                RaisePropertyChanged(() => HasSalesRemainingDays);
                RaisePropertyChanged(() => StockCountSelectedVariation);
                RaisePropertyChanged(() => IsAttributeOptionVisible);
                RaisePropertyChanged(() => VisibleAttributeOptionName);
            }
        }

        /// <summary>
        /// Notifying SelectedVariation here lets bindings and the constructor's OnChanged handler
        /// react. This setter does not touch the stock count index.
        /// </summary>
        public string SelectedVisibleAttributeOption
        {
            get
            {
                return _selectedVisibleAttributeOption;
            }
            set
            {
                if (string.Equals(_selectedVisibleAttributeOption, value))
                {
                    return;
                }

                _selectedVisibleAttributeOption = value;
                RaisePropertyChanged(() => SelectedVariation);
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => ProductBasePrice);
                RaisePropertyChanged(() => SalesRemainingDays);
                RaisePropertyChanged(() => HasSalesRemainingDays);
                RaisePropertyChanged(() => SelectedVisibleAttributeOption);
            }
        }

        public bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(VisibleAttributeOptionName);
        /// <summary>
        /// Example: two or more options enable the picker, while a single option or none leaves it
        /// disabled.
        /// </summary>
        public bool IsAttributeOptionEnabled => VisibleAttributeOptions != null && VisibleAttributeOptions.Count > 1;

        /// <summary>
        /// Changing the quantity does not refresh the next-tier pricing text. That text is
        /// recomputed only in UpdateItemInformation.
        /// </summary>
        public decimal Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                if (Equals(_quantity, value))
                {
                    return;
                }

                _quantity = value;
                RaisePropertyChanged(() => Quantity);
            }
        }

        public decimal ProductVolume
        {
            get
            {
                return _productVolume;
            }
            set
            {
                if (Equals(_productVolume, value))
                {
                    return;
                }

                _productVolume = value;
                RaisePropertyChanged(() => ProductVolume);
            }
        }

        public decimal ProductWeight
        {
            get
            {
                return _productWeight;
            }
            set
            {
                if (Equals(_productWeight, value))
                {
                    return;
                }

                _productWeight = value;
                RaisePropertyChanged(() => ProductWeight);
            }
        }

        /// <summary>
        /// Copied as is into the cart item by ToCartItem. No other member of this class reads it.
        /// </summary>
        public decimal StockCountQuantity
        {
            get
            {
                return _stockCountQuantity;
            }
            set
            {
                if (Equals(_stockCountQuantity, value))
                {
                    return;
                }

                _stockCountQuantity = value;
                RaisePropertyChanged(() => StockCountQuantity);
            }
        }

        public decimal StockCountDamagedQuantity
        {
            get
            {
                return _stockCountDamagedQuantity;
            }
            set
            {
                if (Equals(_stockCountDamagedQuantity, value))
                {
                    return;
                }

                _stockCountDamagedQuantity = value;
                RaisePropertyChanged(() => StockCountDamagedQuantity);
            }
        }

        /// <summary>
        /// Null when the option list is null. Otherwise the index must fall inside the list, or the
        /// indexer throws. Example: with three options and index 2, this is the AttributeName of
        /// the third option.
        /// </summary>
        public string StockCountSelectedVisibleAttributeOption => VisibleAttributeOptions?[StockCountSelectedVisibleAttributeOptionIndex].AttributeName;

        /// <summary>
        /// The backing field starts at 0, so assigning 0 during construction returns early and
        /// raises no notifications.
        /// </summary>
        public int StockCountSelectedVisibleAttributeOptionIndex
        {
            get
            {
                return _stockCountSelectedVisibleAttributeOptionIndex;
            }
            set
            {
                if (_stockCountSelectedVisibleAttributeOptionIndex == value)
                {
                    return;
                }

                _stockCountSelectedVisibleAttributeOptionIndex = value;
                RaisePropertyChanged(() => StockCountSelectedVisibleAttributeOption);
                RaisePropertyChanged(() => StockCountSelectedVariation);
                RaisePropertyChanged(() => StockCountSelectedVisibleAttributeOptionIndex);
            }
        }

        public string CurrencySymbol
        {
            get
            {
                return _currencySymbol;
            }
            set
            {
                if (string.Equals(_currencySymbol, value))
                {
                    return;
                }

                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        /// <summary>
        /// String comparison against the constants. A row whose type was never set is neither a
        /// category nor a product.
        /// </summary>
        public bool IsCategory => CatalogItemType == TypeCategory;

        public bool IsProduct => CatalogItemType == TypeProduct;

        public bool IsPriceEdited
        {
            get
            {
                return _isPriceEdited;
            }
            set
            {
                if (_isPriceEdited == value)
                {
                    return;
                }

                _isPriceEdited = value;
                RaisePropertyChanged(() => IsProductNextTierVolumePricingTextVisible);
                RaisePropertyChanged(() => IsPriceEdited);
            }
        }

        public decimal FocQuantity
        {
            get
            {
                return _focQuantity;
            }
            set
            {
                if (Equals(_focQuantity, value))
                {
                    return;
                }

                _focQuantity = value;
                RaisePropertyChanged(() => FocQuantity);
            }
        }

        /// <summary>
        /// The same list instance is assigned to the cart item by ToCartItem. This class never
        /// fills it.
        /// </summary>
        public IList<Discount> Discounts
        {
            get
            {
                return _discounts;
            }
            set
            {
                if (Equals(Discounts, value))
                {
                    return;
                }

                _discounts = value;
                RaisePropertyChanged(() => Discounts);
            }
        }

        public int FromBranchId
        {
            get
            {
                return _fromBranchId;
            }
            set
            {
                if (_fromBranchId == value)
                {
                    return;
                }

                _fromBranchId = value;
                RaisePropertyChanged(() => FromBranchId);
            }
        }

        public LineItemStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        public bool IsPriceApprovalNeeded
        {
            get
            {
                return _isPriceApprovalNeeded;
            }
            set
            {
                if (_isPriceApprovalNeeded == value)
                {
                    return;
                }

                _isPriceApprovalNeeded = value;
                RaisePropertyChanged(() => IsPriceApprovalNeeded);
            }
        }

        public bool IsPurchaseLimitApprovalNeeded
        {
            get
            {
                return _isPurchaseLimitApprovalNeeded;
            }
            set
            {
                if (_isPurchaseLimitApprovalNeeded == value)
                {
                    return;
                }

                _isPurchaseLimitApprovalNeeded = value;
                RaisePropertyChanged(() => IsPurchaseLimitApprovalNeeded);
            }
        }

        public string TaxClass
        {
            get
            {
                return _taxClass;
            }
            set
            {
                if (string.Equals(_taxClass, value))
                {
                    return;
                }

                _taxClass = value;
                RaisePropertyChanged(() => TaxClass);
            }
        }

        /// <summary>
        /// Set once from ITaxService for the product's tax class in PopulateProductInformation.
        /// Setting TaxClass later does not recompute it.
        /// </summary>
        public decimal TaxRate
        {
            get
            {
                return _taxRate;
            }
            set
            {
                if (Equals(_taxRate, value))
                {
                    return;
                }

                _taxRate = value;
                RaisePropertyChanged(() => TaxRate);
            }
        }

        /// <summary>
        /// Set in the constructor from the base price of the initial variation. It is not
        /// recomputed when the option changes, and ToCartItem sends it as
        /// StockCountItemCurrentPrice.
        /// </summary>
        public decimal CurrentPrice
        {
            get
            {
                return _currentPrice;
            }
            set
            {
                if (Equals(_currentPrice, value))
                {
                    return;
                }

                _currentPrice = value;
                RaisePropertyChanged(() => CurrentPrice);
            }
        }

        /// <summary>
        /// Starts as an empty collection, so HasDamagedItemPhotos has a list to read unless null is
        /// assigned. Only replacing the collection raises HasDamagedItemPhotos; adding photos in
        /// place does not.
        /// </summary>
        public ObservableCollection<PhotoAttachmentItemViewModel> DamagedItemPhotos
        {
            get
            {
                return _damagedItemPhotos;
            }
            set
            {
                if (Equals(DamagedItemPhotos, value))
                {
                    return;
                }

                _damagedItemPhotos = value;
                RaisePropertyChanged(() => HasDamagedItemPhotos);
                RaisePropertyChanged(() => DamagedItemPhotos);
            }
        }

        public bool HasDamagedItemPhotos => DamagedItemPhotos.Any();

        /// <summary>
        /// As with the photos, only assigning a new collection notifies HasBatches and
        /// BatchesFieldText; changes made in place do not.
        /// </summary>
        public ObservableCollection<BatchItemViewModel> Batches
        {
            get
            {
                return _batches;
            }
            set
            {
                if (Equals(Batches, value))
                {
                    return;
                }

                _batches = value;
                RaisePropertyChanged(() => HasBatches);
                RaisePropertyChanged(() => BatchesFieldText);
                RaisePropertyChanged(() => Batches);
            }
        }

        public bool HasBatches => Batches.Any();

        /// <summary>
        /// Example: no batches gives the Multiple resource text followed by +0, and three batches
        /// give +3. Exactly one batch shows its own BatchNumber, and the list is indexed only in
        /// that case.
        /// </summary>
        public string BatchesFieldText => Batches.Count != 1 ? $"{AppResource.Multiple} +{Batches.Count}" : Batches[0].BatchNumber;

        public bool IsPartOfMixedSkuGroup
        {
            get
            {
                return _isPartOfMixedSkuGroup;
            }
            set
            {
                if (_isPartOfMixedSkuGroup == value)
                {
                    return;
                }

                _isPartOfMixedSkuGroup = value;
                RaisePropertyChanged(() => IsPartOfMixedSkuGroup);
            }
        }

        #endregion Properties

        /// <summary>
        /// Requires SelectedVariation, StockCountSelectedVariation and VisibleAttributeOptions to
        /// be non-null, since each is dereferenced. ProductId comes from the string-selected
        /// variation and StockCountProductId from the index-selected one. Damaged photos are
        /// converted one by one with ToDamagedStockCountItemPhoto, and both bundle flags are fixed
        /// at false.
        /// </summary>
        public CartLineItem ToCartItem(bool isFocItem = false)
            => new StockCountCartItem
            {
                Quantity = Quantity,
                ProductId = SelectedVariation.Id,
                Remark = LineItemRemark,
                BatchNumber = BatchNumber,
                Barcode = Barcode,
                VariationShelf = VariationShelf,
                ProductAttributeOptionName = VisibleAttributeOptionName,
                ProductSelectedAttributeOption = SelectedVisibleAttributeOption,
                ImageUrl = ImageUrl,
                ProductDisplayName = ProductDisplayName,
                ProductSku = ProductSku,
                Product = Product,
                StockCountProductId = StockCountSelectedVariation.Id,
                StockCountQuantity = StockCountQuantity,
                StockCountSelectedAttributeOption = StockCountSelectedVisibleAttributeOption,
                StockCountDamagedQuantity = StockCountDamagedQuantity,
                UserId = _selectedUser?.Id,
                IsPriceEdited = IsPriceEdited,
                IsBundleParent = false,
                IsBundleChild = false,
                Discounts = Discounts,
                StockCountItemCurrentPrice = CurrentPrice,
                DamagedItemPhotos = DamagedItemPhotos.Select(i => PhotoAttachmentItemViewModel.ToDamagedStockCountItemPhoto(i)).ToList(),
                ProductAttributeOptions = VisibleAttributeOptions.Select(x => x.AttributeName).ToList(),
            };

        /// <summary>
        /// Called only when SelectedVariation is non-null, because UpdateProductImage and
        /// UpdateNextTierVolumePricingText dereference it.
        /// </summary>
        private void UpdateItemInformation()
        {
            UpdateProductBarcodeAndVariatonShelf();
            UpdateProductImage();
            _lineItemPriceExecutor.UpdateProductPrice(this);
            UpdateNextTierVolumePricingText();
            UpdateProductStockQuantity();
        }

        private void UpdateProductBarcodeAndVariatonShelf()
        {
            // The null-conditional access means a missing variation clears the shelf value, and
            // BarcodeUtil.Normalize then receives null.
            Barcode = BarcodeUtil.Normalize(SelectedVariation?.Barcode);
            VariationShelf = SelectedVariation?.VariationShelf;
        }

        private void UpdateProductStockQuantity()
        {
            // Without a selected user no stock is shown at all, whatever the product type.
            if (_selectedUser == null)
            {
                ProductStockQuantityItemViewModel = null;
                return;
            }

            // Variable and composite-child products keep stock per variation, so the lookup uses
            // SelectedVariation. Other products use the product record itself.
            if (Product.IsVariable || Product.IsCompositeChild)
            {
                // No variation matches the selected option, so there is no stock to show for it.
                if (SelectedVariation == null)
                {
                    ProductStockQuantityItemViewModel = null;
                    return;
                }

                // The branch id and the share-inventory catalog setting are passed through so the
                // integrity service can resolve which stock figure applies.
                ProductStockQuantity = _productIntegrity.GetStockQuantityBasedOnBranchId(
                    SelectedVariation,
                    FromBranchId,
                    _settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering);

                // The last two arguments are fixed at true and false here. The simple-product
                // branch passes Product.ManageStock and Product.InStock in the same positions.
                ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(
                    ProductStockQuantity,
                    SelectedVariation.BackordersAllowed,
                    true, false);
            }
            else
            {
                // Products that do not manage stock report 0 without calling the integrity
                // service.
                ProductStockQuantity = Product.ManageStock
                    ? _productIntegrity.GetStockQuantityBasedOnBranchId(
                        Product,
                        FromBranchId,
                        _settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering)
                    : 0;

                ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(
                    ProductStockQuantity,
                    Product.BackordersAllowed,
                    Product.ManageStock,
                    Product.InStock);
            }
        }

        private void UpdateProductImage()
        {
            // Prefers the variation thumbnail and falls back to the product thumbnail when the
            // variation has none.
            var smallThumbnailImageUrl = SelectedVariation.GetSmallThumbnailImageUrl();
            if (!string.IsNullOrEmpty(smallThumbnailImageUrl))
            {
                ImageUrl = smallThumbnailImageUrl;
            }
            else
            {
                ImageUrl = Product.GetSmallThumbnailImageUrl();
            }
        }

        private void UpdateNextTierVolumePricingText()
        {
            // Uses the current Quantity, so the text reflects whatever quantity was set at the
            // last option change.
            ProductNextTierVolumePricingText = _productIntegrity.GetNextTierVolumePricingText(
                Product,
                SelectedVariation.Id,
                Quantity);
        }

        private void UpdateVisibleAttributeOption(WpProduct product)
        {
            // Only the first visible attribute is used. A product without one leaves the option
            // name, options and string selection null.
            var visibleProductAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product, false);
            if (visibleProductAttribute != null)
            {
                VisibleAttributeOptionName = visibleProductAttribute.Name;
                // The string selection and the index selection both start at the first option, so
                // SelectedVariation and StockCountSelectedVariation begin equal.
                SelectedVisibleAttributeOption = visibleProductAttribute.Options.FirstOrDefault();
                StockCountSelectedVisibleAttributeOptionIndex = 0;

                // The list is assigned after the index, and this setter raises
                // StockCountSelectedVisibleAttributeOption, which reads the list. The first option
                // is marked selected through IndexOf. Because IndexOf returns the first match, a
                // repeated copy of the first option string would also be marked selected.
                VisibleAttributeOptions = visibleProductAttribute.Options.Select(
                    x => new AttributeOptionItemViewModel(
                             x,
                             visibleProductAttribute.Options.IndexOf(x) == 0)
                ).ToList();
            }
        }

        /// <summary>
        /// Category rows get display fields only, and Product stays null.
        /// </summary>
        private void PopulateCategoryInformation(WpCategory category)
        {
            CatalogItemType = TypeCategory;
            Category = category;
            CategoryDisplayName = category.CategoryDisplayName;
            ImageUrl = category.GetSmallThumbnailImageUrl();
        }

        private void PopulateProductInformation(WpProduct product)
        {
            CatalogItemType = TypeProduct;
            Product = product;
            ProductDisplayName = product.ProductDisplayName;
            ImageUrl = product.GetSmallThumbnailImageUrl();
            ProductSku = product.Sku;
            TaxClass = product.TaxClass;
            // The tax rate is looked up once here from the product's tax class.
            TaxRate = _tax.GetTaxRate(product.TaxClass);
            UpdateVisibleAttributeOption(product);
        }

        /// <summary>
        /// A new Command is created on each read, and it hands the tapped option to
        /// SelectAttributeOption.
        /// </summary>
        public ICommand SelectAttributeOptionCommand =>
            new Command<AttributeOptionItemViewModel>(SelectAttributeOption);

        /// <summary>
        /// Marks only the tapped option as selected and moves the stock count index to it.
        /// SelectedVisibleAttributeOption is left unchanged, so SelectedVariation, price and stock
        /// display keep following the string selection. If the option is not in the list, every
        /// option is deselected and the index stays where it was.
        /// </summary>
        private void SelectAttributeOption(AttributeOptionItemViewModel selectedOption)
        {
            foreach (var vao in VisibleAttributeOptions)
            {
                if (vao == selectedOption)
                {
                    vao.IsSelected = true;
                    StockCountSelectedVisibleAttributeOptionIndex = VisibleAttributeOptions.IndexOf(vao);
                }
                else
                {
                    vao.IsSelected = false;
                }
            }
        }
        // Line item members a stock count row has no use for: it never edits prices, remarks or serial numbers.
        public bool IsEditMode => false;
        public bool IsPriceChangedDisabled { get; set; }
        public TradeAgreementValidationModel TradeAgreementValidationModel { get; set; }
        public PriceApprovalType PriceApprovalType { get; set; }
        public PriceApprovalStatusModel PriceApprovalStatus { get; set; }
        public string Remark { get; set; }
        public string SerialNumber { get; set; }
    }
}
