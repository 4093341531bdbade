using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.ProductPriceHistory;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.Enums;
using Stormlion.PhotoBrowser;
using PriceApprovalType = Alvevo.Arclight.Base.Core.Enums.PriceApprovalType;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class ItemDetailsViewModel : BasePriceViewModelWithResult<ItemDetailsParameter, CartLineItemUpdate>, ILineItemViewModel,
        IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Delay after the last quantity keystroke before the typed value is acted on, so each
        /// intermediate value is not processed while the user is still typing. Changing it alters
        /// how responsive quantity edits feel.
        /// </summary>
        private const int TypingInterval = 450; //ms
        /// <summary>
        /// Small tolerance added when comparing elapsed typing time against TypingInterval, so a
        /// check that fires just short of the interval still counts as finished typing.
        /// </summary>
        private const int TypingCheckingLeeway = 10;
        
        private ObservableCollection<WpImage> _images = new ObservableCollection<WpImage>();
        private ObservableCollection<WpVariation> _allowedVariations = new ObservableCollection<WpVariation>();
        private ObservableCollection<ProductVariationInventoryItemViewModel> _productVariationInventoryItems = new ObservableCollection<ProductVariationInventoryItemViewModel>();
        private readonly ICartService _cart;
        private readonly ISharingService _share;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly IProductRepository _productRepository;
        private readonly IBranchRepository _branchRepository;
        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        private readonly ICartIntegrityService _cartIntegrity;
        private readonly ITaxService _tax;
        private readonly IRewardService _rewardService;
        private readonly IPdfExecutor _pdfExecutor;
        private readonly ITradeAgreementService _tradeAgreement;
        private readonly IProductManagerService _productManager;
        private readonly IProductPriceHistoryService _productPriceHistoryService;
        private readonly ILineItemDiscountService _lineItemDiscountService;
        private readonly ITradeAgreementV2Service _tradeAgreementV2;
        private IList<Discount> _discounts = new List<Discount>();
        public List<Photo> Photos { get; } = new List<Photo>();
        private bool _shouldShowSalesReturnPrices;
        private PopupType _currentBottomPopup;
        /// <summary>
        /// Measures time since the last quantity keystroke; it is compared with TypingInterval plus
        /// TypingCheckingLeeway.
        /// </summary>
        private Stopwatch quantityTypingStopWatch = new Stopwatch();

        private string _visibleAttributeOptionName;
        private string _selectedVisibleAttributeOption;
        private VolumePricingTiersDetailsItemViewModel _cartLineVolumeDiscountDetails = new VolumePricingTiersDetailsItemViewModel();
        private VolumePricingTiersDetailsItemViewModel _cartLineCompositeDiscountDetails = new VolumePricingTiersDetailsItemViewModel();
        private VolumePricingTiersDetailsItemViewModel _quantityVolumeDiscountDetails = new VolumePricingTiersDetailsItemViewModel();
        private VolumePricingTiersDetailsItemViewModel _quantityCompositeDiscountDetails = new VolumePricingTiersDetailsItemViewModel();
        private ObservableCollection<VolumePricingTiersDetailsItemViewModel> _volumePricingTierDetailsItems = new ObservableCollection<VolumePricingTiersDetailsItemViewModel>();
        private bool _isVolumePricingVisible;
        private bool _isWholesaleVisible;
        private WholesaleProductDetailsItemViewModel _wholesaleProductDetails;
        private decimal _wholesalePrice;
        private StockQuantityModel _stockQuantity;
        private StockQuantityItemViewModel _stockQuantityItem;
        private bool _isStockQuantityVisible;
        private decimal _availableStock;
        private string _stockStatus;
        private bool _isQuantityValid;
        private bool _isPriceLoaded;
        private bool _isPersonalizable;
        private bool _canEditQuantity = true;
        private bool _isPointsEnabled;
        private decimal _points;
        private bool _isRewardProduct;
        private decimal _rewardPoints;
        private bool _isPersonalizedProduct;
        private PersonalizedProduct _personalizedProduct;
        private WpProductTradeAgreementItem _productTradeAgreementItem;
        private string _tradeAgreementText;
        private bool _isBundleProduct;
        private ObservableCollection<BundleProductDetailsItemViewModel> _bundleProducts = new ObservableCollection<BundleProductDetailsItemViewModel>();
        private bool _isCompositeProduct;
        private bool _isCompositeExpanded;
        private ObservableCollection<CompositeComponentItemViewModel> _compositeComponents = new ObservableCollection<CompositeComponentItemViewModel>();
        private ObservableCollection<CompositeComponentItemViewModel> _visibleCompositeComponents = new ObservableCollection<CompositeComponentItemViewModel>();
        private decimal? _minQuantity;
        private bool _isPersonalizationVisible;
        private bool _isLicenseRequired;
        private bool _isDirectPurchase;
        private bool _isQuantityHighlighted;
        private string _clickedComponentProductName;
        private decimal _salesMarginPrice;
        private string _productResponse;
        /// <summary>
        /// -1 marks that no composite price range has been calculated yet; a real range is never
        /// negative, so code can tell "unset" apart from a price of zero.
        /// </summary>
        private decimal _maxCompositePrice = -1;
        private decimal _minCompositePrice = -1;
        private bool _showCompositePrice;
        private ObservableCollection<UomConversionItem> _uomItems = new ObservableCollection<UomConversionItem>();
        private ObservableCollection<UomConversionItem> _availableUomItems = new ObservableCollection<UomConversionItem>();
        private UomSelectionPopupParameter _uomSelectionPopupParameter;
        private DateTime? _serviceEndDate;
        private ProductLicenseModel _productLicense;
        private bool _isRemoveLicenseEnabled;
        private ProductLicenseTypeModel _productLicenseInfo;
        private IList<ProductLicenseTypeModel> _productLicenseTypes = new List<ProductLicenseTypeModel>();
        private ObservableCollection<Tuple<string, string>> _lineItemDetails = new ObservableCollection<Tuple<string, string>>();
        private TradeAgreementValidationModel _tradeAgreementValidationInfo;
        private bool _isOverriden;
        private WpPointConfiguration _pointConfiguration;
        private PriceApprovalType _priceApprovalStatus;
        private PriceApprovalStatusModel _priceApprovalStatusModel;
        private string _lineItemUnobtainiumData;
        private string _agentPriceLevel;
        private string _customerPriceLevel;

        public ItemDetailsViewModel(ICartService cart, ISharingService share, IProductIntegrityService productIntegrity,
            IProductRepository productRepository, IBranchRepository branchRepository, ILineItemPriceExecutor lineItemPriceExecutor, 
            ICartIntegrityService cartIntegrity, ITaxService tax, IRewardService rewardService, IPdfExecutor pdfExecutor, 
            ITradeAgreementService tradeAgreement, IProductManagerService productManager, IProductPriceHistoryService productPriceHistoryService, 
            ILineItemDiscountService lineItemDiscountService, ITradeAgreementV2Service tradeAgreementV2)
        {
            _cart = cart;
            _share = share;
            _productIntegrity = productIntegrity;
            _productRepository = productRepository;
            _branchRepository = branchRepository;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            _cartIntegrity = cartIntegrity;
            _tax = tax;
            _rewardService = rewardService;
            _pdfExecutor = pdfExecutor;
            _tradeAgreement = tradeAgreement;
            _productManager = productManager;
            _productPriceHistoryService = productPriceHistoryService;
            _lineItemDiscountService = lineItemDiscountService;
            _tradeAgreementV2 = tradeAgreementV2;
        }

        public bool ShouldShowSalesReturnPrices
        {
            get => _shouldShowSalesReturnPrices;
            protected set
            {
                if (_shouldShowSalesReturnPrices == value)
                    return;

                _shouldShowSalesReturnPrices = value;
                // IsProductBaseUnitPriceVisible and ShouldShowCompositePrice both depend on this
                // flag, so bindings have to be told here or they keep showing stale visibility.
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => ShouldShowCompositePrice);

                // Raised after the dependent properties; the notification for the flag itself
                // comes last, as it does in the other setters.
                RaisePropertyChanged(() => ShouldShowSalesReturnPrices);
            }
        }

        public PopupType CurrentBottomPopup
        {
            get { return _currentBottomPopup; }
            set
            {
                if (_currentBottomPopup == value)
                    return;

                _currentBottomPopup = value;
                RaisePropertyChanged(() => CurrentBottomPopup);
            }
        }

        /// <summary>
        /// In edit mode the title gets the localized "Edit" prefix, for example "Edit Widget"
        /// rather than "Widget". Mode's setter raises Title so the header follows mode changes.
        /// </summary>
        public override string Title => IsEditMode
            ? AppResource.Edit + " " + Product.ProductDisplayName
            : Product.ProductDisplayName;

        public SelectedUserItemViewModel SelectedUser
        {
            get
            {
                // A new item view model is built on every read rather than cached, so it always
                // reflects the session's current customer. It is passed a null customer when there
                // is no session.
                return SelectedUserItemViewModel.FromWpUser(this, Session?.SelectedCustomer);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if(_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }
        
        public bool IsViewAppeared
        {
            get => _isViewAppeared;
            set
            {
                if(_isViewAppeared == value)
                    return;

                _isViewAppeared = value;
                RaisePropertyChanged(() => IsViewAppeared);
            }
        }
        private bool _isBusy;
        private bool _isViewAppeared;

        public bool IsFooterVisible
        {
            get { return _isFooterVisible; }
            set
            {
                if(_isFooterVisible == value)
                    return;

                _isFooterVisible = value;
                RaisePropertyChanged(() => IsFooterVisible);
            }
        }
        private bool _isFooterVisible;

        /// <summary>
        /// Without a parameter or cart name, the main cart is used.
        /// </summary>
        public string CartName => InitialParameter?.CartName ?? "MainCart";
        public string CurrencySymbol => Settings.CurrencySymbol;

        public Mode Mode
        {
            get { return _mode; }
            set
            {
                if(_mode == value)
                    return;

                _mode = value;
                // IsEditMode, Title and CanChangeQuantity are all derived from Mode, so each must
                // be re-raised when Mode changes.
                RaisePropertyChanged(() => IsEditMode);
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => CanChangeQuantity);
                RaisePropertyChanged(() => Mode);
            }
        }
        private Mode _mode;

        public Mode SalesReturnMode
        {
            get => _salesReturnMode;
            set
            {
                if (_salesReturnMode == value)
                    return;

                _salesReturnMode = value;
                RaisePropertyChanged(() => SalesReturnMode);
            }
        }
        private Mode _salesReturnMode;

        public bool IsEditMode => Mode == Mode.Edit;

        /// <summary>
        /// Redeem mode applies to the rewards cart and also to any submission cart. It drives
        /// IsShowingPoints, so points are shown there even outside direct B2C.
        /// </summary>
        public bool IsRedeemMode => InitialParameter?.CartName == "RewardsCart" || IsSubmissionCart;
        public bool IsShowingPoints => IsDirectB2C || IsRedeemMode;

        public LineItemStatus Status
        {
            get => _status;
            set
            {
                if (_status == value)
                    return;

                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }
        private LineItemStatus _status;

        /// <summary>
        /// Throws if InitialParameter is null, so anything that reads Product, such as Title or
        /// SelectedVariation, must wait until the parameter has been supplied.
        /// </summary>
        public WpProduct Product => InitialParameter.Product;

        public string DescriptionHtml
        {
            get { return _descriptionHtml; }
            set
            {
                if (string.Equals(_descriptionHtml, value))
                    return;

                _descriptionHtml = value;
                RaisePropertyChanged(() => DescriptionHtml);
            }
        }
        private string _descriptionHtml;

        public ObservableCollection<WpImage> Images
        {
            get { return _images; }
            private set
            {
                // Equals here compares references, so assigning a different collection with the
                // same items still raises a change. Adding to or removing from the existing
                // collection is reported by the collection itself, not by this setter.
                if (Equals(Images, value))
                    return;

                _images = value;
                RaisePropertyChanged(() => Images);
            }
        }

        public decimal ProductRegularPrice
        {
            get { return _productRegularPrice; }
            set
            {
                if (_productRegularPrice == value)
                    return;

                _productRegularPrice = value;
                // DefaultDiscountPercentage is derived from the regular and unit prices.
                // ProductDiscountPercentage, DiscountText and IsProductDiscounted build on it in a
                // chain, so all of them must be refreshed whenever either price changes.
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);

                RaisePropertyChanged(() => ProductRegularPrice);
            }
        }
        private decimal _productRegularPrice;

        public decimal ProductUnitPrice
        {
            get { return _productUnitPrice; }
            set
            {
                if (_productUnitPrice == value)
                    return;

                _productUnitPrice = value;
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => IsProductDiscounted);
                // The share command is re-raised because the text it shares includes the unit
                // price.
                RaisePropertyChanged(() => ShareTextCommand);
                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);

                RaisePropertyChanged(() => ProductUnitPrice);
            }
        }
        private decimal _productUnitPrice;

        public decimal ProductBaseUnitPrice
        {
            get { return _productBaseUnitPrice; }
            set
            {
                if (_productBaseUnitPrice == value)
                    return;

                _productBaseUnitPrice = value;
                RaisePropertyChanged(() => ProductBaseUnitPrice);
            }
        }
        private decimal _productBaseUnitPrice;

        /// <summary>
        /// Shown only when prices can be viewed, the catalog setting allows it, and the selected
        /// variation's unit holds more than one base unit. For example, a box with ConversionRate
        /// 12 qualifies, but a single piece at 1 does not. A null variation yields false, because
        /// the lifted comparison with null is false.
        /// </summary>
        public bool IsProductBaseUnitPriceVisible =>
            CanViewPrice &&
            Settings.CloudSettings.SettingsCatalog.ShowBaseUnitPrice &&
            SelectedVariation?.ConversionRate > 1 &&
            ShouldShowSalesReturnPrices;

        public ObservableCollection<WpVariation> AllowedVariations
        {
            get { return _allowedVariations; }
            set
            {
                if(Equals(_allowedVariations, value))
                    return;

                _allowedVariations = value;

                RaisePropertyChanged(() => AllowedVariations);
            }
        }

        /// <summary>
        /// Recomputed on every read from the current attribute name and option, with no caching.
        /// Anything bound to it depends on VisibleAttributeOptionName or
        /// SelectedVisibleAttributeOption raising notifications for it.
        /// </summary>
        public WpVariation SelectedVariation =>
            _productIntegrity.GetSelectedVariation(Product, VisibleAttributeOptionName,
                SelectedVisibleAttributeOption);
        
        public ObservableCollection<ProductVariationInventoryItemViewModel> ProductVariationInventoryItems
        {
            get { return _productVariationInventoryItems; }
            set
            {
                if (Equals(_productVariationInventoryItems,value))
                    return;

                _productVariationInventoryItems = value;

                // Whether the branch info and header sections are visible depends on this
                // collection, so they are refreshed when the instance is replaced.
                RaisePropertyChanged(() => IsBranchesInfoVisible);
                RaisePropertyChanged(() => VisibleHeaderCount);
                RaisePropertyChanged(() => IsProductInformationDetailsVisible);
                RaisePropertyChanged(() => ProductVariationInventoryItems);
            }
        }

        public IList<Discount> Discounts
        {
            get { return _discounts; }
            set
            {
                if (Equals(_discounts, value))
                    return;

                _discounts = value;

                // Changing the discount list alters the combined percentage and the text and badge
                // derived from it.
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => IsProductDiscounted);
                
                RaisePropertyChanged(() => Discounts);
            }
        }

        public decimal ProductDiscountPercentage => _productIntegrity.GetProductDiscountPercentage(
            Discounts, DefaultDiscountPercentage, CompositeDiscountPercentage);

        /// <summary>
        /// Derived from the regular price versus the unit price. For example, a regular price of
        /// 100 with a unit price of 80 would give a 20% default discount, assuming the service uses
        /// the usual formula.
        /// </summary>
        public decimal DefaultDiscountPercentage => _productIntegrity.CalculateDefaultDiscountPercentage(
                        ProductRegularPrice, ProductUnitPrice);

        public string DiscountText => _productIntegrity.GetDiscountListText(CurrencySymbol, Discounts,
            ProductDiscountPercentage, CompositeDiscountPercentage);

        /// <summary>
        /// A discount is shown only to users who can view prices, and only when it is strictly
        /// positive.
        /// </summary>
        public bool IsProductDiscounted => CanViewPrice && ProductDiscountPercentage > 0;

        public string Barcode
        {
            get { return _barcode; }
            set
            {
                if(string.Equals(_barcode, value))
                    return;

                _barcode = value;
                RaisePropertyChanged(() => HasBarcode);
                RaisePropertyChanged(() => Barcode);
            }
        }
        private string _barcode;
        /// <summary>
        /// Whitespace-only barcodes count as absent.
        /// </summary>
        public bool HasBarcode => !String.IsNullOrWhiteSpace(Barcode);

        public decimal? SalesRemainingDays => SelectedVariation?.GetSalesRemainingDays();
        public bool IsShowPriceEndsInDaysVisible=>Settings.CloudSettings?.Site?.TradeAgreement?.ShowPriceEndsInDays ?? false;
        /// <summary>
        /// Both conditions must hold: the variation must have a sale end, and the site must enable
        /// the "ends in days" display. A null site or trade agreement configuration counts as
        /// disabled.
        /// </summary>
        public bool HasSalesRemainingDays => SalesRemainingDays != null && IsShowPriceEndsInDaysVisible;

        public DateTime? DateOnSaleFrom
        {
            get { return _dateOnSaleFrom; }
            set
            {
                // Equals on nullable DateTime treats two nulls as equal, so clearing a value that
                // is already null raises nothing.
                if(Equals(DateOnSaleFrom, value))
                    return;

                _dateOnSaleFrom = value;
                RaisePropertyChanged(() => DateOnSaleFrom);
            }
        }
        private DateTime? _dateOnSaleFrom;

        public DateTime? DateOnSaleTo
        {
            get { return _dateOnSaleTo; }
            set
            {
                if(Equals(DateOnSaleTo, value))
                    return;

                _dateOnSaleTo = value;
                RaisePropertyChanged(() => DateOnSaleTo);
            }
        }
        private DateTime? _dateOnSaleTo;
        
        public decimal Quantity
        {
            get { return _quantity; }
            set
            {
                if (_quantity == value)
                    return;

                _quantity = value;
                // The add and update commands, and their CanAddToCart state, depend on the
                // quantity, so their bindings are refreshed to re-evaluate whether they can
                // execute.
                RaisePropertyChanged(() => ShowAllVolumePricingDetailsCommand);
                RaisePropertyChanged(() => CanAddToCart);
                RaisePropertyChanged(() => AddToCartCommand);
                RaisePropertyChanged(() => UpdateItemCommand);

                RaisePropertyChanged(() => Quantity);
            }
        }
        private decimal _quantity;

        /// <summary>
        /// Throws if the product's attachment list cannot be read, for example when Product is
        /// null. A null list or an empty list both mean there are no attachments.
        /// </summary>
        public bool HasAdditionalAttachments => !Product.Attachments.IsNullOrEmpty();

        public ObservableCollection<AttachmentDocumentItemViewModel> AdditionalAttachments
        {
            get { return _additionalAttachments; }
            set
            {
                if(Equals(_additionalAttachments, value))
                    return;

                _additionalAttachments = value;

                RaisePropertyChanged(() => AdditionalAttachments);
            }
        }
        private ObservableCollection<AttachmentDocumentItemViewModel> _additionalAttachments = new ObservableCollection<AttachmentDocumentItemViewModel>();

        public IList<string> VisibleAttributeOptions
        {
            get { return _visibleAttributeOptions; }
            set
            {
                if (Equals(_visibleAttributeOptions, value))
                    return;

                _visibleAttributeOptions = value;

                // Whether the attribute picker and the unit change option are enabled depends on
                // which options are present, so both are refreshed when the option list is
                // replaced.
                RaisePropertyChanged(() => IsAttributeOptionEnabled);
                RaisePropertyChanged(() => CanChangeUom);
                
                RaisePropertyChanged(() => VisibleAttributeOptions);
            }
        }
        private IList<string> _visibleAttributeOptions;
    }
}
