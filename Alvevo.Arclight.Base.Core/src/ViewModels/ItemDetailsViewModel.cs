/*
 * Drives the product details screen: it loads one product from the navigation parameter into
 * bindable state, prices it, and turns the user's choices into cart lines. Initialize sets the
 * modes, images, default attribute option and unit conversions. It then runs
 * InitializeForDefaultMode, whose background part builds bundle or composite components, applies
 * edit-mode values and subscribes the change handlers. After that setup, changing the selected
 * option or Quantity feeds back through UpdateItemInformation, which reprices through the line
 * item price executor and refreshes barcode, stock, branch inventory and reward points.
 * AddToCartAsync validates licences, quantities and stock before AddItemToCartAsync posts the
 * regular and free-of-charge lines, while GetCartLineItemUpdate rebuilds an edited line with its
 * original identity fields.
 */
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
using Acr.UserDialogs;
using MvvmCross.Navigation;
using Plugin.Media;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MoreLinq;
using System.Timers;
using Timer = System.Timers.Timer;
using Alvevo.Arclight.Base.Core.Utils;
using DynamicData;
using Humanizer;
using Microsoft.AppCenter.Analytics;
using System.Windows.Input;
using Force.DeepCloner;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Enumerable = System.Linq.Enumerable;
using System.Runtime.CompilerServices;
using System.Reactive;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using System.Linq.Expressions;
using MvvmCross.Commands;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class ItemDetailsViewModel : BasePriceViewModelWithResult<ItemDetailsParameter, CartLineItemUpdate>, ILineItemViewModel,
        IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Typing window for the quantity field in milliseconds; together with TypingCheckingLeeway
        /// it adds up to the 460 ms delay the Quantity change handler waits before deciding whether
        /// to reprice.
        /// </summary>
        private const int TypingInterval = 450; //ms
        /// <summary>
        /// Extra milliseconds added to TypingInterval so the delayed check runs just after the
        /// typing window has closed (450 + 10 = 460).
        /// </summary>
        private const int TypingCheckingLeeway = 10;
        
        private ObservableCollection<WpImage> _images = new ObservableCollection<WpImage>();
        private ObservableCollection<WpVariation> _allowedVariations = new ObservableCollection<WpVariation>();
        private ObservableCollection<ProductVariationInventoryItemViewModel> _productVariationInventoryItems = new ObservableCollection<ProductVariationInventoryItemViewModel>();
        /// <summary>
        /// Injected services are stored once by the constructor and only read afterwards; each
        /// price, stock, cart and licence calculation in this view model is delegated to one of
        /// them.
        /// </summary>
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
        /// <summary>
        /// Starts as an empty list so the derived discount properties have a list to read before
        /// edit mode assigns the line item's own discounts.
        /// </summary>
        private IList<Discount> _discounts = new List<Discount>();
        /// <summary>
        /// Kept in step with Images by Initialize, which clears it and refills it from GetPhotos;
        /// it is a plain list, so adding to it raises no change notification.
        /// </summary>
        public List<Photo> Photos { get; } = new List<Photo>();
        private bool _shouldShowSalesReturnPrices;
        private PopupType _currentBottomPopup;
        /// <summary>
        /// Restarted on every Quantity change by the handler in SubscribePropertiesOnChanged, just
        /// before that handler schedules its delayed repricing check.
        /// </summary>
        private Stopwatch quantityTypingStopWatch = new Stopwatch();

        private bool _isLicenseRequired;
        private bool _isDirectPurchase;
        private ObservableCollection<UomConversionItem> _uomItems = new ObservableCollection<UomConversionItem>();
        private ProductLicenseModel _productLicense;
        private bool _isRemoveLicenseEnabled;
        private ProductLicenseTypeModel _productLicenseInfo;
        private IList<ProductLicenseTypeModel> _productLicenseTypes = new List<ProductLicenseTypeModel>();
        private WpPointConfiguration _pointConfiguration;

        /// <summary>
        /// Only stores dependencies; all screen state is built later in Initialize, once
        /// InitialParameter is available.
        /// </summary>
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

        /// <summary>
        /// Set from the cart service in InitializeForDefaultMode; the setter also raises
        /// IsProductBaseUnitPriceVisible and ShouldShowCompositePrice because both read this flag
        /// and would otherwise stay stale.
        /// </summary>
        public bool ShouldShowSalesReturnPrices
        {
            get => _shouldShowSalesReturnPrices;
            protected set
            {
                if (_shouldShowSalesReturnPrices == value)
                    return;

                _shouldShowSalesReturnPrices = value;
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => ShouldShowCompositePrice);

                RaisePropertyChanged(() => ShouldShowSalesReturnPrices);
            }
        }

        /// <summary>
        /// Selects which bottom popup the view shows; the volume pricing methods set it before
        /// turning IsPopupVisible on, so the popup opens with the right content.
        /// </summary>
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
        /// Depends on Mode, which is why the Mode setter raises Title; in edit mode the product
        /// name gets the localized Edit prefix.
        /// </summary>
        public override string Title => IsEditMode
            ? AppResource.Edit + " " + Product.ProductDisplayName
            : Product.ProductDisplayName;

        /// <summary>
        /// Builds a new wrapper around the session's selected customer on every read, so it
        /// reflects the session without caching; the SelectedUserChanged message raises it to
        /// refresh bindings.
        /// </summary>
        public SelectedUserItemViewModel SelectedUser
        {
            get
            {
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
        
        /// <summary>
        /// Set only by ViewAppeared; the option-change handler resets the price and specification
        /// details only while this is true, so assigning the default option during setup does not
        /// reset anything.
        /// </summary>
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
        /// Falls back to "MainCart" when the parameter carries no cart name; GetBranchId,
        /// IsRedeemMode and ToCartItem all compare against this value.
        /// </summary>
        public string CartName => InitialParameter?.CartName ?? "MainCart";
        public string CurrencySymbol => Settings.CurrencySymbol;

        /// <summary>
        /// IsEditMode, Title and CanChangeQuantity are computed from Mode, so the setter raises
        /// them along with Mode itself.
        /// </summary>
        public Mode Mode
        {
            get { return _mode; }
            set
            {
                if(_mode == value)
                    return;

                _mode = value;
                RaisePropertyChanged(() => IsEditMode);
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => CanChangeQuantity);
                RaisePropertyChanged(() => Mode);
            }
        }
        private Mode _mode;

        /// <summary>
        /// Separate from Mode; InitializeForSalesReturnMode, AddToCartAsync and
        /// GetCartLineItemUpdate branch on it to choose the sales return behaviour.
        /// </summary>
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
        /// Matches "RewardsCart" with a case-sensitive comparison, while GetBranchId compares the
        /// same name ignoring case.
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
        /// Reads InitialParameter without a null check, so it and every property derived from the
        /// product need the parameter to be set first.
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
                if (Equals(Images, value))
                    return;

                _images = value;
                RaisePropertyChanged(() => Images);
            }
        }

        /// <summary>
        /// The default discount is derived from regular versus unit price, so every
        /// discount-related property is raised when either price changes.
        /// </summary>
        public decimal ProductRegularPrice
        {
            get { return _productRegularPrice; }
            set
            {
                if (_productRegularPrice == value)
                    return;

                _productRegularPrice = value;
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);

                RaisePropertyChanged(() => ProductRegularPrice);
            }
        }
        private decimal _productRegularPrice;

        /// <summary>
        /// Besides the discount properties, raises ShareTextCommand so bindings refetch the share
        /// command after a price change.
        /// </summary>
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
        /// Needs all four conditions; for example a variation with ConversionRate 12 shows the base
        /// unit price when the settings allow it, while a rate of 1, or no selected variation (null
        /// compared with 1 is false), hides it.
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
        /// Recomputed on each read from the product, the visible attribute name and the selected
        /// option, so every access calls the product integrity service rather than reading a cached
        /// value.
        /// </summary>
        public WpVariation SelectedVariation =>
            _productIntegrity.GetSelectedVariation(Product, VisibleAttributeOptionName,
                SelectedVisibleAttributeOption);
        
        /// <summary>
        /// Replacing the inventory list changes whether branch information and the details section
        /// should appear, so those visibility properties are raised with it.
        /// </summary>
        public ObservableCollection<ProductVariationInventoryItemViewModel> ProductVariationInventoryItems
        {
            get { return _productVariationInventoryItems; }
            set
            {
                if (Equals(_productVariationInventoryItems,value))
                    return;

                _productVariationInventoryItems = value;

                RaisePropertyChanged(() => IsBranchesInfoVisible);
                RaisePropertyChanged(() => VisibleHeaderCount);
                RaisePropertyChanged(() => IsProductInformationDetailsVisible);
                RaisePropertyChanged(() => ProductVariationInventoryItems);
            }
        }

        /// <summary>
        /// Equality here is by reference, so assigning a different list with the same contents
        /// still raises the discount percentage, text and flag.
        /// </summary>
        public IList<Discount> Discounts
        {
            get { return _discounts; }
            set
            {
                if (Equals(_discounts, value))
                    return;

                _discounts = value;

                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => IsProductDiscounted);
                
                RaisePropertyChanged(() => Discounts);
            }
        }

        /// <summary>
        /// Combines the explicit discounts with the default and composite percentages through the
        /// product integrity service; the result drives IsProductDiscounted and DiscountText.
        /// </summary>
        public decimal ProductDiscountPercentage => _productIntegrity.GetProductDiscountPercentage(
            Discounts, DefaultDiscountPercentage, CompositeDiscountPercentage);

        /// <summary>
        /// Derived from ProductRegularPrice and ProductUnitPrice only, which is why both price
        /// setters raise it.
        /// </summary>
        public decimal DefaultDiscountPercentage => _productIntegrity.CalculateDefaultDiscountPercentage(
                        ProductRegularPrice, ProductUnitPrice);

        public string DiscountText => _productIntegrity.GetDiscountListText(CurrencySymbol, Discounts,
            ProductDiscountPercentage, CompositeDiscountPercentage);

        /// <summary>
        /// A positive discount is shown only when the user may view prices; otherwise the discount
        /// stays hidden whatever its value.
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
        /// Whitespace-only barcodes count as missing, so a normalized barcode of spaces hides the
        /// barcode row.
        /// </summary>
        public bool HasBarcode => !String.IsNullOrWhiteSpace(Barcode);

        /// <summary>
        /// Null when no variation is selected; HasSalesRemainingDays also needs the trade agreement
        /// setting, which counts as false when any part of the settings chain is null.
        /// </summary>
        public decimal? SalesRemainingDays => SelectedVariation?.GetSalesRemainingDays();
        public bool IsShowPriceEndsInDaysVisible=>Settings.CloudSettings?.Site?.TradeAgreement?.ShowPriceEndsInDays ?? false;
        public bool HasSalesRemainingDays => SalesRemainingDays != null && IsShowPriceEndsInDaysVisible;

        public DateTime? DateOnSaleFrom
        {
            get { return _dateOnSaleFrom; }
            set
            {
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
        
        /// <summary>
        /// Raises the command properties too, so bindings refetch the add, update and volume
        /// pricing commands whose availability depends on quantity; the change handlers registered
        /// in SubscribePropertiesOnChanged and InitializeForSalesReturnMode react to this same
        /// property.
        /// </summary>
        public decimal Quantity
        {
            get { return _quantity; }
            set
            {
                if (_quantity == value)
                    return;

                _quantity = value;
                RaisePropertyChanged(() => ShowAllVolumePricingDetailsCommand);
                RaisePropertyChanged(() => CanAddToCart);
                RaisePropertyChanged(() => AddToCartCommand);
                RaisePropertyChanged(() => UpdateItemCommand);

                RaisePropertyChanged(() => Quantity);
            }
        }
        private decimal _quantity;

        /// <summary>
        /// Reads Product.Attachments directly, so it is true even before the background setup has
        /// filled AdditionalAttachments.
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

        /// <summary>
        /// Raises IsAttributeOptionEnabled and CanChangeUom because both depend on the option list
        /// that Initialize assigns from the first visible attribute.
        /// </summary>
        public IList<string> VisibleAttributeOptions
        {
            get { return _visibleAttributeOptions; }
            set
            {
                if (Equals(_visibleAttributeOptions, value))
                    return;

                _visibleAttributeOptions = value;

                RaisePropertyChanged(() => IsAttributeOptionEnabled);
                RaisePropertyChanged(() => CanChangeUom);
                
                RaisePropertyChanged(() => VisibleAttributeOptions);
            }
        }
        private IList<string> _visibleAttributeOptions;

        /// <summary>
        /// Passes the current IsProductLicenseWarningVisible value along with the licence type, so
        /// the colour follows both the licence and the warning state.
        /// </summary>
        private Color GetProductLicenseWarningColor(ProductLicenseTypeModel selectedProductGroupMatchModel)
        {
            return _productIntegrity.GetProductLicenseWarningColor(selectedProductGroupMatchModel,
                IsProductLicenseWarningVisible);
        }


        /// <summary>
        /// Hides the loading dialog once the view is about to show, so a loader raised before
        /// navigation does not stay over the details screen.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            Dialog.HideLoading();
        }


        /// <summary>
        ///     [Must NOT Be Async]:
        ///     This is called after the view is shown in the screen.
        ///     Use this to show toasts and other things that could potentially cause the view to flicker.
        ///     - This is just similar to VM ViewAppearedAsync however does not time out.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Setting this flag lets the option-change handler reset the price and refresh
            // specification details for later user selections.
            IsViewAppeared = true;
        }


        /// <summary>
        /// This is called after the ViewModel is created.
        /// Since Navigation is also initialized at this point, you can call Navigate() here.
        /// </summary>
        public override async Task Initialize()
        {
            // The order of steps matters: the point configuration must exist before composite
            // preselection builds catalog items with it, and the modes must be set before the
            // mode-specific initializers read them. Any exception is passed to HandleException,
            // and the progress bar is hidden afterwards in every case.
            try
            {
                PointConfiguration = Session.CurrentPointConfiguration;

                // Falls back to GetPointCongurationFromApi only when the session has no point
                // configuration.
                if(PointConfiguration == null)
                {
                    PointConfiguration = GetPointCongurationFromApi();
                }

                SubscribeToEvents();
                Mode = InitialParameter.Mode;
                SalesReturnMode = InitialParameter.SalesReturnMode;

                // Photos is rebuilt from the same images, and IsImagesVisible is false when the
                // product has no images.
                Images = Product.AllImages.ToObservableCollection();

                Photos.Clear();
                Photos.AddRange(GetPhotos(Images));

                IsImagesVisible = Images.Count > 0;

                // New lines start at quantity 1; edit mode later overwrites this with the quantity
                // of the line being edited.
                Quantity = 1;

                var visibleAttribute = _productIntegrity.GetFirstVisibleProductAttribute(Product, false);

                // When the product has no visible attribute, the option name, options and unit
                // conversion lists keep their previous values and no option is selected.
                if (visibleAttribute != null)
                {
                    VisibleAttributeOptionName = visibleAttribute.Name;
                    VisibleAttributeOptions = visibleAttribute.Options;

                    SelectedVisibleAttributeOption = _productIntegrity.GetDefaultAttributeOption(Product, visibleAttribute);
                    // The free-of-charge option starts at the same default as the regular option
                    // but is kept apart, so the free line can use a different unit of measure.
                    FocSelectedVisibleAttributeOption =
                        _productIntegrity.GetDefaultAttributeOption(Product, visibleAttribute);

                    UomConversionItems = _productIntegrity
                        .GetUomConversionItemsOfProduct(Product, VisibleAttributeOptions, VisibleAttributeOptionName,
                            SelectedVisibleAttributeOption).ToObservableCollection();

                    FocUomConversionItems = _productIntegrity
                        .GetUomConversionItemsOfProduct(Product, VisibleAttributeOptions, VisibleAttributeOptionName,
                            FocSelectedVisibleAttributeOption).ToObservableCollection();
                }

                // InitializeForDefaultMode sets ShouldShowSalesReturnPrices before starting its
                // background work, so InitializeForSalesReturnMode reads the updated flag.
                InitializeForDefaultMode();

                InitializeForSalesReturnMode(SalesReturnMode);


                // Licences are loaded before the expiry date is read for the selected customer and
                // product.
                await InitializeAvailableProductLicensesAsync(false);
                GetProductLicenseExpiryDate(Session.SelectedCustomer, Product);
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            IsProgressBarVisible = false;
        }


        /// <summary>
        /// Only the three sales return modes change the screen; any other mode returns early,
        /// leaving the footer and quantity as the default mode set them.
        /// </summary>
        private void InitializeForSalesReturnMode(Mode salesReturnMode)
        {
            ShowProductPrice = ShouldShowSalesReturnPrices;

            switch (salesReturnMode)
            {
                case Mode.SalesReturn:
                    IsPriceAvailable = false;
                    IsUomQtyAvailable = true;
                    break;

                // In this mode, changing the option resets the price, refreshes purchase limits
                // and reprices the return line, and a quantity change reprices it as well; rewards
                // are switched off.
                case Mode.SalesReturnNoneWithPrice:
                    IsPriceAvailable = true;
                    IsUomQtyAvailable = true;
                    IsRewardAvailable = false;
                    this.OnChanged(() => SelectedVisibleAttributeOption,
                        () =>
                        {
                            _lineItemPriceExecutor.ResetPrice(this);
                            UpdatePurchaseLimitValue();
                            UpdateItemInformationSalesReturn();
                        }, true);
                    this.OnChanged(() => Quantity, UpdateItemInformationSalesReturn, false);
                    break;

                // Document-bound returns hide price, quantity and the update button, because the
                // line comes from a selected document.
                case Mode.SalesReturnDocumentBinding:
                    IsPriceAvailable = false;
                    IsUomQtyAvailable = false;
                    IsUpdateButtonVisible = false;
                    break;

                default:
                    return;
            }

            IsFooterVisible = true;
            RaisePropertyChanged(() => IsProductDescriptionVisible);
            RaisePropertyChanged(() => IsProductInformationDetailsVisible);

            // Editing a return line restores its stored quantity after the mode flags are applied.
            if (IsEditMode)
            {
                Quantity = InitialParameter.CartLineItem.Quantity;
            }
        }


        /// <summary>
        /// Runs its flag setup synchronously and the heavier price, tax, component and edit-mode
        /// setup in the background, where any exception goes to HandleException.
        /// </summary>
        private void InitializeForDefaultMode()
        {
            var mode = InitialParameter.SalesReturnMode;

            IsUomQtyAvailable = true;
            // An existing cart line decides the bundle and individual pricing flags; for a new
            // line the product's own flags are used, and a new line is never a bundle child.
            IsBundleChild = InitialParameter?.CartLineItem != null
                ? InitialParameter.CartLineItem.IsBundleChild
                : false;
            IsBundleParent = InitialParameter?.CartLineItem != null
                ? InitialParameter.CartLineItem.IsBundleParent
                : InitialParameter.Product.IsBundle;

            IsPricedIndividually = InitialParameter?.CartLineItem != null
                ? InitialParameter.CartLineItem.IsPricedIndividually
                : InitialParameter.Product.IsPricedIndividually;

            // Must be set before IsRewardAvailable, which needs price visibility, the loyalty
            // setting and this flag all to be true.
            ShouldShowSalesReturnPrices = _cart.IsSalesReturnPriceAvailable(mode);

            IsRewardAvailable = CanViewPrice && Settings.CloudSettings.Engagement.EnableLoyalty && ShouldShowSalesReturnPrices;

            // An existing line keeps its own trade agreement validation model; otherwise the one
            // passed in the parameter is used, and price approval details are annotated right
            // after.
            TradeAgreementValidationModel = InitialParameter?.CartLineItem != null
                ? InitialParameter.CartLineItem.TradeAgreementValidationModel
                : InitialParameter.TradeAgreementValidationModel;

            AnnotatePriceApprovalDetails();

            RunInBackground(() =>
               {
                   try
                   {
                       // A bundle child that is not priced individually hides both its price and
                       // its footer, so the line cannot be priced or added on its own.
                       var shouldHideNonIndividuallyPricedBundleChild = IsBundleChild && !IsPricedIndividually;

                       IsPriceAvailable = !shouldHideNonIndividuallyPricedBundleChild;
                       IsFocVisible = EnableFocLineItem;
                       IsWholesaleProduct = Product.IsWholesale;
                       RaisePropertyChanged(() => IsWholesaleProduct);
                       IsPartOfMixedSkuGroup = Product.IsPartOfMixedSkuGroup;

                       // For a tax-exempt customer the product's tax class is cleared on the
                       // shared product object before the rate and name lookup, so both are looked
                       // up for the empty class.
                       Product.TaxClass = (Session.SelectedCustomer?.IsTaxExempted ?? false)
                           ? string.Empty
                           : Product.TaxClass;
                       TaxRate = _tax.GetTaxRate(Product.TaxClass);
                       TaxName = _tax.GetTaxName(Product.TaxClass);
                       ShouldDisplayPriceInclusiveOfTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;

                       IsFooterVisible = !shouldHideNonIndividuallyPricedBundleChild;

                       if (!Product.Attachments.IsNullOrEmpty())
                           AdditionalAttachments = Product.Attachments
                               .Select(a => ToAttachmentDocumentItemViewModels(a))
                               .ToObservableCollection();

                       // Components are built before the edit-mode values are applied, and both
                       // happen before SubscribePropertiesOnChanged, so setting the option and
                       // quantity here does not trigger the repricing handlers registered there.
                       InitializePackageProduct();

                       InitializeForEditMode();
                       InitializeEditedProductItemDetail();

                       UpdateNextTierVolumePricingText(Product, SelectedVariation);

                       // && binds tighter than ||: a non-composite product, or a composite not
                       // priced individually, always qualifies; a composite priced individually
                       // shows its price only once some component meets all its requirements.
                       var canShowSellPrice =
                           CompositeComponentItems.Any(i => i.IsComponentMeetAllRequirements)
                           || Product.IsComposite && !Product.IsPricedIndividually
                           || !Product.IsComposite;

                       ShowProductPrice = canShowSellPrice && ShouldShowSalesReturnPrices;

                       SubscribePropertiesOnChanged();

                       RaisePropertyChanged(() => SelectedVolumePricingTiersDetailsItem);

                       RaisePropertyChanged(() => IsProductInformationDetailsVisible);
                   }
                   catch (Exception e)
                   {
                       HandleException(e, true);
                   }
               });
        }


        /// <summary>
        /// Copies the edited line back into the screen; the unit price comes from the price history
        /// service while the regular price comes from the line item itself.
        /// </summary>
        private void InitializeForEditMode()
        {
            if (!IsEditMode)
                return;

            var lineItem = InitialParameter.CartLineItem;

            IsPriceEdited = lineItem.IsPriceEdited;
            SelectedVisibleAttributeOption = lineItem.ProductSelectedAttributeOption;
            Quantity = lineItem.Quantity;
            Discounts = GetDiscounts(lineItem.Discounts, true);
            ProductUnitPrice = _productPriceHistoryService.GetMostPriorProductPrice(Product, false);
            ProductRegularPrice = lineItem.ProductRegularPrice;
            // Free-of-charge input is hidden while editing, so an edit changes only the regular
            // line.
            IsFocVisible = false;

            // A fixed component price replaces both parent tax-inclusive prices, so regular and
            // unit price are equal and no discount is derived from them.
            if (lineItem.IsCompositeComponentFixedPriceProvided)
            {
                var price = lineItem.CompositeComponentFixedPrice.GetValueOrDefault();
                ParentProductTaxInclusiveRegularPrice = price;
                ParentProductTaxInclusiveUnitPrice = price;
            }
        }


        /// <summary>
        /// Registers the handlers that reprice after setup. A change of option updates purchase
        /// limits and item information at once, while a change of quantity is debounced so typing a
        /// multi-digit number does not reprice after each key.
        /// </summary>
        private void SubscribePropertiesOnChanged()
        {
            try
            {
                this.OnChanged(() => SelectedVisibleAttributeOption,
                    () =>
                    {
                        try
                        {
                            if (IsViewAppeared)
                            {
                                _lineItemPriceExecutor.ResetPrice(this);

                                UpdateSpecificationDetails();
                            }

                            UpdatePurchaseLimitValue();
                            UpdateItemInformation();
                        }
                        catch (Exception e)
                        {
                            HandleException(e);
                        }
                    }, true);

                // Each change restarts the stopwatch and waits 460 ms on a pool thread;
                // UpdateItemInformation then runs in the background only if
                // IsRapidlyTypingQuantity is false at that moment.
                this.OnChanged(() => Quantity, () =>
                {
                    try
                    {
                        quantityTypingStopWatch.Restart();

                        Task.Run(async () =>
                        {
                            await Task.Delay(460);

                            if (!IsRapidlyTypingQuantity)
                                RunInBackground(UpdateItemInformation);
                        });
                    }
                    catch (Exception e)
                    {
                        HandleException(e);
                    }
                }, false);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }


        /// <summary>
        /// A price edited by the user is left untouched; otherwise a composite is repriced with
        /// both its regular and free components, and a package child is not repriced here. The
        /// barcode is refreshed whenever a variation is selected.
        /// </summary>
        private void UpdateItemInformationSalesReturn()
        {
            if (!IsPriceEdited)
            {
                if (Product.IsComposite)
                {

                    var cartLineItems = new List<CompositeComponentItemViewModel>(CompositeComponentItems);
                    cartLineItems.AddRange(new List<CompositeComponentItemViewModel>(FreeCompositeComponentItems));
                    _lineItemPriceExecutor.UpdateProductPrice(this,
                        new CompositeComponentsParameter(CartName) { ParentCompositeComponentOptions = cartLineItems });
                }
                else if (!IsPackageChild)
                    _lineItemPriceExecutor.UpdateProductPrice(this, false, null, null, false, false);
            }

            if (SelectedVariation != null)
                UpdateProductBarcode();
        }


        /// <summary>
        /// Wraps one product document for the attachment list; each wrapper gets the PDF executor
        /// so it can open PDF files itself.
        /// </summary>
        private AttachmentDocumentItemViewModel ToAttachmentDocumentItemViewModels(WpDocument document)
        {
            return new AttachmentDocumentItemViewModel(_pdfExecutor)
            {
                IsPdfFile = document.IsPdfFile,
                DocumentUrl = document.Url
            };
        }


        /// <summary>
        /// The image title stacks the supplier name, the currency symbol with the current unit
        /// price, the product name and the SKU, so a shared image carries the price shown at the
        /// time.
        /// </summary>
        public async void NavigateToImageViewIOSAsync(WpImage image)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter>(new ViewImageAttachmentParameter { ImageUrlAttachment = image.Url, ImageTitle = $"[{Session.Supplier.Name}]\n\n{CurrencySymbol}{ProductUnitPrice}\n{Product.Name}\n{Product.Sku}", EnableImageSharing = true });
            });
        }


        /// <summary>
        /// A rewards cart (matched ignoring case) uses the selected customer's branch; if there is
        /// no customer, or for any other cart, the cart's from-branch is used when it has one, and
        /// its to-branch otherwise.
        /// </summary>
        private int GetBranchId()
        {
            var key = CartName;

            if (key.Equals("RewardsCart", StringComparison.OrdinalIgnoreCase))
            {
                var customer = Session?.SelectedCustomer;
                if (customer != null) return customer.BranchId;
            }

            if (!_cart.HasFromBranch(key)) return _cart.GetCartToBranchId(key);

            return _cart.GetCartFromBranchId(key);
        }


        private void UpdateProductBarcode()
        {
            Barcode = BarcodeUtil.Normalize(SelectedVariation?.Barcode);
        }


        /// <summary>
        /// A customer change reprices the item in the background, and the order-placed message
        /// closes this screen; UnsubscribeFromEvents removes the same two subscriptions by name.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            MessagingCenter.Subscribe<object, WpUser>(this, "SelectedUserChanged",
                (sender, newUser) => RunInBackground(() =>
                {
                    RaisePropertyChanged(() => SelectedUser);
                    UpdateItemInformation();
                }));

            MessagingCenter.Subscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder",
                async sender => { await Navigation.Close(this); });
        }


        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object, WpUser>(this, "SelectedUserChanged");
            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder");
        }


        /// <summary>
        /// IsTradeAgreementV2Enabled decides which purchase limit calculation runs; only one of
        /// them runs per call.
        /// </summary>
        private void UpdatePurchaseLimitValue()
        {
            if (IsTradeAgreementV2Enabled)
            {
                UpdatePurchaseLimitValueV2();
                return;
            }

            UpdatePurchaseLimitValueV1();
        }


        /// <summary>
        /// Runs in the background and does nothing for products without purchase limits; otherwise
        /// it refreshes the product's limits in the repository before picking the applied rule,
        /// using variation id 0 when no variation is selected.
        /// </summary>
        private void UpdatePurchaseLimitValueV1()
        {
            RunInBackground(() =>
            {
                if (!Product.HasPurchaseLimits)
                    return;

                _productRepository.UpdateProductsPurchaseLimit(Session.Supplier, new List<WpProduct> { Product });
                AppliedPurchaseLimitRule =
                    _tradeAgreement.GetAppliedPurchaseLimitRule(Product, SelectedVariation?.Id ?? 0);

                CalculateCurrentPurchaseValue();

                RaisePropertyChanged(() => HasPurchaseLimitRule);
                RaisePropertyChanged(() => CurrentPurchasedValue);
                RaisePropertyChanged(() => PurchaseLimitProgress);
            });
        }

        #region ParentCode

        #region --Help View Methods --

        /// <summary>
        /// Chooses the version from the TradeAgreement.IsEnabled setting, read with null checks,
        /// rather than from IsTradeAgreementV2Enabled, which the purchase limit update uses.
        /// </summary>
        private void ShowAllVolumePricingDetails()
        {
            if (Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true)
            {
                ShowAllVolumePricingDetailsV2();
            }
            else
            {
                ShowAllVolumePricingDetailsV1();
            }
        }


        /// <summary>
        /// Refreshes the trade agreement dependent data first, so the popup shows the current
        /// volume pricing groups.
        /// </summary>
        private void ShowAllVolumePricingDetailsV2()
        {
            GetTradeAgreementDependentVariableModel();
            SelectedVolumePricingTiersDetailsItemForPopup = VolumePricingGroupItems;
            RaisePropertyChanged(() => SelectedVolumePricingTiersDetailsItemForPopup);
            CurrentBottomPopup = PopupType.VolumePricingTiersDetails;
            IsPopupVisible = true;
        }


        /// <summary>
        /// A product in a mixed SKU group shows only the first mixed group's tiers; other products
        /// show their own volume pricing groups.
        /// </summary>
        private void ShowAllVolumePricingDetailsV1()
        {
            SelectedVolumePricingTiersDetailsItemForPopup = IsPartOfMixedSkuGroup
                ? MixedSkuVolumePricingGroupItems.FirstOrDefault()
                : VolumePricingGroupItems;
            RaisePropertyChanged(() => SelectedVolumePricingTiersDetailsItemForPopup);
            CurrentBottomPopup = PopupType.VolumePricingTiersDetails;
            IsPopupVisible = true;
        }


        /// <summary>
        /// Used for a single tapped mixed SKU item, so the popup opens on that item instead of the
        /// product's full list.
        /// </summary>
        private void ShowMixedSkuVolumePricingDetails(VolumePricingTiersDetailsItemViewModel item)
        {
            if (Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true)
            {
                ShowMixedSkuVolumePricingDetailsV2(item);
            }
            else
            {
                ShowMixedSkuVolumePricingDetailsV1(item);
            }
        }


        /// <summary>
        /// Turns on the view-more-deals link for the tapped item before showing it in the volume
        /// pricing popup.
        /// </summary>
        private void ShowMixedSkuVolumePricingDetailsV2(VolumePricingTiersDetailsItemViewModel item)
        {
            item.IsViewMoreDealsVisible = true;
            SelectedVolumePricingTiersDetailsItemForPopup = item;
            RaisePropertyChanged(() => SelectedVolumePricingTiersDetailsItemForPopup);
            CurrentBottomPopup = PopupType.VolumePricingTiersDetails;
            IsPopupVisible = true;
        }


        private void ShowMixedSkuVolumePricingDetailsV1(VolumePricingTiersDetailsItemViewModel item)
        {
            item.IsViewMoreDealsVisible = true;
            SelectedVolumePricingTiersDetailsItemForPopup = item;
            RaisePropertyChanged(() => SelectedVolumePricingTiersDetailsItemForPopup);
            CurrentBottomPopup = PopupType.VolumePricingTiersDetails;
            IsPopupVisible = true;
        }

        #endregion
        #region -- Composite Product --

        /// <summary>
        /// Constructs the lower composite component item.
        /// </summary>
        /// <returns>The lower composite component item.</returns>
        /// <param name="component">Component.</param>
        /// <param name="branchId">Branch identifier.</param>
        private CompositeComponentItemViewModel GetSelectCompositeViewModel(WpCompositeComponent component, int branchId, int freeFlexiComponentsCount = 0)
        {
            // Requirements are computed after preselection, so a component that was preselected is
            // checked against its preselected product.
            CompositeComponentItemViewModel compositeComponentItemViewModel = new CompositeComponentItemViewModel(component);

            PreselectComponentProduct(compositeComponentItemViewModel, branchId);

            compositeComponentItemViewModel.CompositeComponentRequirements = _productIntegrity.GetRequirementsOfCompositeComponents(component, compositeComponentItemViewModel.SelectedComponentProducts, null);
            return compositeComponentItemViewModel;
        }


        /// <summary>
        /// Preselect component ( PreselectCompositeComponentProduct must be set in Woocommerce. This feature is supported by Arclight)
        /// </summary>
        /// <param name="compositeComponentItemViewModel"></param>
        private void PreselectComponentProduct(CompositeComponentItemViewModel compositeComponentItemViewModel, int branchId)
        {
            // Preselects only when the component offers exactly one product and the minimum
            // quantity is above zero; for a free component of a flexi composite the minimum is the
            // product's SecondRatio (null counts as 0), otherwise the component's MinimumQuantity,
            // where null fails the check.
            var component = compositeComponentItemViewModel.CompositeComponent;

            bool hasOnlyOneComponent = component.Products.Count() == 1;
            var dynamicMinimumQuantityExists = IsCompositeFlexi && component.IsComponentFree()
                ? Product.SecondRatio.GetValueOrDefault()
                : component.MinimumQuantity;

            var hasMinimumVisibleQuantitySelectable = dynamicMinimumQuantityExists > 0;

            if (!hasOnlyOneComponent || !hasMinimumVisibleQuantitySelectable)
            {
                return;
            }

            var wpCompositeComponentProduct = component.Products.First();
            var discountPercentage = component.DiscountPercentage;
            var fixedPrice = component.FixedPrice;
            var discountAmount = component.DiscountAmount;
            var wpProduct = wpCompositeComponentProduct;
            var discountOnRegularPrice = component.DiscountOnRegularPrice;
            var settingsService = Settings;
            var productCurrencySymbol = CurrencySymbol;
            var branchId1 = branchId;
            var user = SelectedUser.User;
            // The catalog line is created with the minimum quantity the check above passed.
            var minimumQuantity = dynamicMinimumQuantityExists.Value;
            // The catalog item is created without a parent selection view model and takes the
            // component's discount, fixed price and discount amount, so it prices the product the
            // way the component does.
            var catalogItemViewModel = new CatalogItemViewModel((SelectCompositeComponentsViewModel)null, discountPercentage, fixedPrice, discountAmount, wpProduct, discountOnRegularPrice, settingsService, productCurrencySymbol, branchId1, user, minimumQuantity, _productIntegrity, _lineItemPriceExecutor, _cartIntegrity, _tax, _rewardService, _productManager, CanViewPrice, CartName, PointConfiguration);
            compositeComponentItemViewModel.SelectedComponentProducts = new List<CatalogItemViewModel> { catalogItemViewModel };
        }


        /// <summary>
        /// Updates the composite item with free products.
        /// </summary>
        /// <param name="selectedComponentProducts">Selected component products.</param>
        private void UpdateCompositeItemWithFreeProducts(IList<CatalogItemViewModel> selectedComponentProducts, CompositeComponentItemViewModel compositeComponentItem)
        {
            // A null selection leaves the component's current products in place and skips the
            // price visibility update.
            if (selectedComponentProducts == null)
            {
                return;
            }

            compositeComponentItem.SelectedComponentProducts = selectedComponentProducts;
            CheckAndAnnotateIfComponentsAreEnabled();

            var allComponentsAreMatched = CompositeComponentItems.Any(i => i.IsComponentMeetAllRequirements);

            ShowProductPrice = allComponentsAreMatched && ShouldShowSalesReturnPrices;
        }


        /// <summary>
        /// A component with a purchase-with-purchase minimum is enabled only when the other
        /// components' selections reach that minimum. For example, with a minimum of 50 and other
        /// selections of 2 × 20 and 1 × 15, the total is 55 and the component is enabled.
        /// </summary>
        private void CheckAndAnnotateIfComponentsAreEnabled()
        {
           
            // Iterates over a snapshot for the totals, so every component is measured against the
            // same set of selections.
            var tempCompositeComponentItems = CompositeComponentItems.ToList();

            foreach (var componentItemViewModel in CompositeComponentItems)
            {
                if (!componentItemViewModel.CompositeComponent.HasPurchaseWithPurchaseMinimumOrder)
                {
                    componentItemViewModel.IsComponentEnabled = true;
                }
                else
                {
                    var orderMinimum = componentItemViewModel.CompositeComponent.PurchaseWithPurchaseCompositeMinimumOrder;
                    var selectedComponents = tempCompositeComponentItems.Where(i =>
                        i.CompositeComponent != componentItemViewModel.CompositeComponent && !i.SelectedComponentProducts.IsNullOrEmpty());

                    var result = selectedComponents?.SelectMany(s => s.SelectedComponentProducts).Sum(p => p.ProductUnitPrice * p.Quantity) >= orderMinimum;

                    componentItemViewModel.IsComponentEnabled = result;

                    // The requirement list is rebuilt with the minimum-order requirement moved to
                    // the end and its eligibility set from the result.
                    var requirements = componentItemViewModel.CompositeComponentRequirements.Where(i =>
                        i.RequirementType != "PWPMinimumOrderRequirementType").ToList();
                    var fromOtherComponents = componentItemViewModel.CompositeComponentRequirements.FirstOrDefault(i =>
                        i.RequirementType == "PWPMinimumOrderRequirementType");
                    if (fromOtherComponents != null)
                    {
                        fromOtherComponents.IsEligible = result;
                    }
                    

                    componentItemViewModel.CompositeComponentRequirements = requirements;
                    componentItemViewModel.CompositeComponentRequirements.Add(fromOtherComponents);

                    componentItemViewModel.RaisePropertyChanged(() => componentItemViewModel.CompositeComponentRequirements);
                    componentItemViewModel.RaisePropertyChanged(() => componentItemViewModel.IsComponentEligible);
                    componentItemViewModel.RaisePropertyChanged(() => componentItemViewModel.IsComponentMeetAllRequirements);
                }

            }

            // Enabling or disabling components can change whether the product may be added, so
            // CanAddToCart is raised once after the loop.
            RaisePropertyChanged(() => CanAddToCart);
        }


        private void UpdateProductStockQuantity()
        {
            var branchId = GetBranchId();

            // Without a selected customer no stock view model is built, and the stock row is
            // cleared.
            if (Session?.SelectedCustomer == null)
            {
                ProductStockQuantityItemViewModel = null;
                return;
            }

            // && binds tighter than ?:, so only an invoice cart used by a van sales rep takes the
            // overwrite setting; in every other case the value is null and the product's or
            // variation's own backorder setting applies.
            var isBackorderOverwritable =
                _cart.GetCartDocumentType(CartName) == "Invoice" &&
                Session.CurrentUser.IsVanSalesRep
                    ? Settings.CloudSettings.SettingsCatalog.VanSalesBackordersAllowedOverwrite
                    : null;


            var sharedBranchIds = Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering ??
                                  new List<int>();

            // Variable products read stock for the selected variation and pass fixed flags for
            // managed stock and in-stock; simple products pass their own flags, and when stock is
            // not managed a zero stock model is used.
            if (Product.IsVariable)
            {
                ProductStockQuantityModel =
                    _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(SelectedVariation, branchId,
                        sharedBranchIds);
                ProductStockQuantity = ProductStockQuantityModel.StockQuantity;

                ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(ProductStockQuantityModel,
                    isBackorderOverwritable ?? SelectedVariation?.BackordersAllowed ?? false, true, false,
                    isBackorderOverwritable.HasValue, Session, Settings);
            }
            else
            {
                ProductStockQuantityModel = Product.ManageStock
                    ? _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(Product, branchId,
                        sharedBranchIds)
                    : new StockQuantityModel(0, 0, 0);
                ProductStockQuantity = ProductStockQuantityModel.StockQuantity;

                ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(ProductStockQuantityModel,
                    isBackorderOverwritable ?? Product.BackordersAllowed, Product.ManageStock, Product.InStock,
                    isBackorderOverwritable.HasValue, Session, Settings);
            }
        }

        #endregion
        #endregion
        #region T_CreateDocument



        /// <summary>
        /// Returns at once when CanAddToCart is false; otherwise the add runs in the background so
        /// the command does not block the UI thread.
        /// </summary>
        private void AddToCart()
        {
            if (!CanAddToCart) return;

            RunInBackground(async () =>
            {
                await AddItemToCartAsync();
            });
        }


        private async Task AddItemToCartAsync()
        {
            // Regular and free-of-charge quantities become separate cart lines. A purchase limit
            // check that returns AddToCartCancelled stops the method, so cancelling the regular
            // line also skips the free line.
            if (Quantity != 0)
            {
                if (HasPurchaseLimitRule)
                {
                    var isSFQuantity =
                        await CheckAndHandleItemPurchaseStatusAsync(isFoc: false);
                    if (isSFQuantity == LineItemStatus.AddToCartCancelled)
                    {
                        return;
                    }
                }

                var cartLineItem = ToCartItem();

                // Add to rich mix sku calculation group list.
                if (IsSelectedVariationPartOfMixedGroup)
                {
                    // Called with the current Quantity, which is why it runs before Quantity is
                    // reset.
                    _tradeAgreement.GetDynamicTradeAgreementPrice(Product, SelectedVariation, Quantity);
                    cartLineItem.IsPartOfMixedSkuGroup = IsSelectedVariationPartOfMixedGroup;
                }

                // Resetting to 0 fires the Quantity change handler, so the screen reprices for the
                // empty quantity after the line is built.
                Quantity = 0;

                // The cart and the ItemAddedToCart message get a deep copy, so they do not share
                // nested objects with the line built here.
                var clonedCartLineItem = cartLineItem.DeepClone();
                _cart.AddToCart(clonedCartLineItem, CartName);
                CalculateCurrentPurchaseValue();
                MessagingCenter.Send((object)this, "ItemAddedToCart",
                    clonedCartLineItem);
                await RaisePropertyChanged(() => CurrentPurchasedValue);
            }

            if (FocQuantity != 0)
            {
                if (HasPurchaseLimitResetRemainingDays)
                {
                    var isSFQuantity =
                        await CheckAndHandleItemPurchaseStatusAsync(isFoc: true);
                    if (isSFQuantity == LineItemStatus.AddToCartCancelled)
                    {
                        return;
                    }
                }

                // The free line starts as a normal cart item and is then turned free of charge
                // with FocQuantity and the free attribute option.
                var cartLineItem = ToCartItem();
                _cartIntegrity.MakeFreeOfCharge(cartLineItem, FocQuantity, FocSelectedVisibleAttributeOption);
                FocQuantity = 0;

                _cart.AddToCart(cartLineItem, CartName);
                CalculateCurrentPurchaseValue();
                MessagingCenter.Send((object)this, "ItemAddedToCart", cartLineItem);
            }
        }


        public CartLineItem ToCartItem()
        {
            // A cart named "SalesReturn" marks the line as a return; bundles and composites use
            // their own builders, and other products are built from the visible attribute and
            // selected option.
            var isSalesReturn = CartName == "SalesReturn";
            var controller = (ILineItemViewModel)this;
            var user = Session.SelectedCustomer;
            if (Product.IsBundle)
            {
                return _productManager.ToBundleCartItem(_productIntegrity, _tax, controller, user, isSalesReturn, Discounts);
            }
            if (Product.IsComposite)
            {
                var items = new List<CompositeComponentItemViewModel>(CompositeComponentItems);
                // Free components join the line only for flexi composites, and the price history
                // is recorded for the components sent to the cart.
                if (IsCompositeFlexi)
                {
                    items.AddRange(new List<CompositeComponentItemViewModel>(FreeCompositeComponentItems));
                }

                _productPriceHistoryService.AddProductPriceHistory(items);

                return _productManager.ToCompositeCartItem(_tax, controller, user, items, isSalesReturn, 0,
                    string.Empty, Discounts);
            }

            var attribute = new WpProductAttribute
            {
                Name = VisibleAttributeOptionName,
                Options = VisibleAttributeOptions
            };

            return _productManager.ToCartItem(_tax, controller, user, attribute,
                SelectedVisibleAttributeOption, Discounts, RedeemPoints, SalesReturnMode);
        }


        /// <summary>
        /// Get the updated item.
        /// </summary>
        /// <returns>The cart line item update.</returns>
        private CartLineItemUpdate GetCartLineItemUpdate()
        {
            var oldCartLineItem = InitialParameter.CartLineItem;
            var newCartLineItem = ToCartItem();

            // Document-bound returns keep the original line as it was, so the edit screen cannot
            // alter a line taken from a document.
            if (SalesReturnMode == Mode.SalesReturnDocumentBinding)
            {
                return new CartLineItemUpdate(oldCartLineItem);
            }

            // The rebuilt line takes over the old line's id and its bundle, composite and package
            // fields, so the cart replaces it in place and keeps it attached to its parent.
            newCartLineItem.Id = oldCartLineItem.Id;
            newCartLineItem.IsBundleParent = oldCartLineItem.IsBundleParent;
            newCartLineItem.IsBundleChild = oldCartLineItem.IsBundleChild;
            newCartLineItem.IsCompositeParent = oldCartLineItem.IsCompositeParent;
            newCartLineItem.IsCompositeChild = oldCartLineItem.IsCompositeChild;
            newCartLineItem.IsPricedIndividually = oldCartLineItem.IsPricedIndividually;
            newCartLineItem.PackageParentId = oldCartLineItem.PackageParentId;
            newCartLineItem.CompositeComponentSuggestedQuantity = oldCartLineItem.CompositeComponentSuggestedQuantity;
            newCartLineItem.CompositeComponentDiscountPercentage = oldCartLineItem.CompositeComponentDiscountPercentage;
            newCartLineItem.BundleComponentSuggestedQuantity = oldCartLineItem.BundleComponentSuggestedQuantity;

            var cartLineItemUpdate = new CartLineItemUpdate
            {
                CartLineItem = newCartLineItem
            };

            return cartLineItemUpdate;
        }

        #region Methods
        private async Task SelectCompositeComponentsAsync(CompositeComponentItemViewModel compositeComponentItem)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var compositeComponent = compositeComponentItem.CompositeComponent;
                var freeComponentCount = FreeCompositeComponentItems.Count();

                // FlexiComboDealMinQuantity splits SecondRatio across the free components: with
                // SecondRatio 6 and 3 free components each needs 2, and Math.Max keeps the divisor
                // at least 1. Non-free flexi components use FirstRatio, and non-flexi composites
                // use 0.
                var result = await Navigation.Navigate<SelectCompositeComponentsViewModel, CompositeComponentsParameter, CompositeComponentsParameter>(
                    new CompositeComponentsParameter(CartName)
                    {
                        CompositeComponent = compositeComponent,
                        CompositeComponentRequirements = compositeComponentItem.CompositeComponentRequirements,
                        SelectedComponentProducts = compositeComponentItem.SelectedComponentProducts,
                        DiscountPercentage = compositeComponent.DiscountPercentage.GetValueOrDefault(),
                        SelectedUser = SelectedUser.User,
                        BranchId = GetBranchId(),
                        IsFlexiComponent = IsCompositeFlexi,
                        FlexiComboDealMinQuantity = IsCompositeFlexi
                            ? compositeComponent.IsComponentFree()
                                ? Product.SecondRatio.GetValueOrDefault() / Math.Max(1, freeComponentCount)
                                : Product.FirstRatio.GetValueOrDefault()
                            : 0
                    });

                // A null result leaves the component's selection and requirements unchanged;
                // otherwise component availability and price visibility are recomputed from the
                // new selection.
                if (result != null)
                {
                    compositeComponentItem.CompositeComponentRequirements = result.CompositeComponentRequirements;
                    compositeComponentItem.SelectedComponentProducts = result.SelectedComponentProducts;
                    CheckAndAnnotateIfComponentsAreEnabled();

                    var anyComponentMeetsRequirements = CompositeComponentItems.Any(i => i.IsComponentMeetAllRequirements);
                    ShowProductPrice = anyComponentMeetsRequirements && ShouldShowSalesReturnPrices;
                }
            });
        }
        #endregion
        #endregion

        /// <summary>
        /// Bundles get read-only item view models; composites get component view models whose
        /// selection changes trigger UpdateItemInformation. Flexi composites keep free components
        /// in a separate list and return before the initial repricing that non-flexi composites get
        /// here.
        /// </summary>
        private void InitializePackageProduct()
        {
            if (!Product.IsBundleOrComposite)
                return;

            if (Product.IsBundle)
            {
                BundleProductItems = Product.BundleProductDetails.BundleProducts.Select(bp => new
                    BundleProductDetailsItemViewModel(bp, _productIntegrity, Session, Settings)).ToObservableCollection();
            }
            else if (Product.IsComposite)
            {
                int branchId = GetBranchId();
                CompositeComponentItems = IsCompositeFlexi
                    ? Product.CompositeProductDetails.CompositeComponents.Where(c => !c.IsComponentFree())
                        .Select(c => GetSelectCompositeViewModel(c,
                            branchId)).ToObservableCollection()
                    : Product.CompositeProductDetails.CompositeComponents.Select(c =>
                            GetSelectCompositeViewModel(c, branchId))
                        .ToObservableCollection();

                CheckAndAnnotateIfComponentsAreEnabled();

                if (IsCompositeFlexi)
                {
                    var freeCompositeComponentsCount =
                        Product.CompositeProductDetails.CompositeComponents.Where(c => c.IsComponentFree()).Count();
                    FreeCompositeComponentItems = Product.CompositeProductDetails.CompositeComponents.Where(c => c.IsComponentFree())
                        .Select(c => GetSelectCompositeViewModel(c, branchId, freeCompositeComponentsCount))
                        .ToObservableCollection();

                    foreach (var item in CompositeComponentItems)
                    {
                        this.OnChanged(() => item.SelectedComponentProducts,
                            () => UpdateItemInformation(), true);
                    }
                    return;
                }

                foreach (var item in CompositeComponentItems)
                {
                    this.OnChanged(() => item.SelectedComponentProducts,
                        () => UpdateItemInformation(), true);
                }

                UpdateItemInformation();
            }
        }


        private void UpdateItemInformation()
        {
            // A composite whose price was not edited has its components rebuilt from the product
            // on each call, so the selections go back to the preselection, and is repriced with
            // the free components included; package children are not repriced.
            if (Product.IsComposite && !IsPriceEdited)
            {
                int branchId = GetBranchId();
                CompositeComponentItems = IsCompositeFlexi
                    ? Product.CompositeProductDetails.CompositeComponents.Where(c => !c.IsComponentFree()).Select(c =>
                    {
                        CompositeComponentItemViewModel compositeComponentItemViewModel = GetSelectCompositeViewModel(c, branchId);
                        _ = compositeComponentItemViewModel.IsComponentMeetAllRequirements; // GetSelectCompositeViewModel already evaluates the requirements in this version
                        return compositeComponentItemViewModel;
                    }).ToObservableCollection()
                    : Product.CompositeProductDetails.CompositeComponents.Select(c =>
                    {
                        CompositeComponentItemViewModel compositeComponentItemViewModel = GetSelectCompositeViewModel(c, branchId);
                        _ = compositeComponentItemViewModel.IsComponentMeetAllRequirements; // GetSelectCompositeViewModel already evaluates the requirements in this version
                        return compositeComponentItemViewModel;
                    }).ToObservableCollection();

                var cartLineItems = new List<CompositeComponentItemViewModel>(CompositeComponentItems);
                cartLineItems.AddRange(new List<CompositeComponentItemViewModel>(FreeCompositeComponentItems));
                _lineItemPriceExecutor.UpdateProductPrice(this,
                    new CompositeComponentsParameter(CartName) { ParentCompositeComponentOptions = cartLineItems });
            }
            else if(!IsPackageChild)
                _lineItemPriceExecutor.UpdateProductPrice(this);

            if (SelectedVariation != null)
            {
                UpdateProductBarcode();

                // Branch inventory is grouped on a pool thread and assigned when ready, while the
                // stock quantity is updated right away, with or without a selected variation.
                var branches = _branchRepository.GetBranches(Session.Supplier, false);
                var allProductInventoriesForVariation = _productIntegrity.GetAllProductInventoriesForVariation(Product,
            SelectedVariation.Id);
                Task.Run(() => { ProductVariationInventoryItems = CalculateForProductInventoryItemViewModel(allProductInventoriesForVariation, branches).ToObservableCollection(); });
                UpdateProductStockQuantity();
            }
            else
                UpdateProductStockQuantity();

            // Reward points are recalculated only when rewards were enabled during setup.
            if (IsRewardAvailable)
                CalculateRewardPoints();
        }




        /// <summary>
        /// Without permission to see exact quantities, only rows and branches with positive stock
        /// appear. For example, one branch's rows batch A 5, batch A -2 and no batch 3 give a total
        /// of 6, with batches A 3 and "" 3, the last of them flagged.
        /// </summary>
        private IList<ProductVariationInventoryItemViewModel> CalculateForProductInventoryItemViewModel(IList<WpProductInventory> allProductInventoriesForVariation, IList<WpBranch> branches)
        {
            var canViewExactStockQuantities = CanViewExactStockQuantities;
            var result = new List<ProductVariationInventoryItemViewModel>();
            var groupedByBranchInventories = allProductInventoriesForVariation
                .Where(i => canViewExactStockQuantities || (i.StockQuantity > 0))
                .GroupBy(item => item.BranchId);

            foreach (var item in groupedByBranchInventories)
            {
                // A branch id missing from the branch list gives a null branch name rather than
                // dropping the row.
                var branchName = branches.FirstOrDefault(i => i.Id == item.Key)?.Name;
                var stockQuantity = item.Sum(i => i.StockQuantity);

                var stockByBatches = new List<InventoryBatchItemViewModel>();

                var batchIdInventories =
                    item.GroupBy(i => i.BatchNumber ?? string.Empty);

                foreach (var inventories in batchIdInventories)
                {
                    var batchStockQuantity = inventories.Sum(i => i.StockQuantity);

                    if (batchStockQuantity > 0)
                    {
                        var batchItems = new InventoryBatchItemViewModel(inventories.Key, batchStockQuantity);
                        stockByBatches.Add(batchItems);
                    }
                }

                if (stockByBatches is not null && stockByBatches.Any())
                {
                    stockByBatches.Last().IsLastItem = true;
                }

                if (stockQuantity > 0 || canViewExactStockQuantities)
                {
                    result.Add(new ProductVariationInventoryItemViewModel(branchName, stockQuantity,
                        stockByBatches));
                }

            }

            // With exact-quantity permission, each branch with no inventory rows is added with
            // zero stock, so all branches are listed.
            if (canViewExactStockQuantities)
            {
                foreach (var missingBranch in branches.Where(i => !groupedByBranchInventories.Select(i => i.Key).Contains(i.Id)))
                {
                    var stockByBatches = new List<InventoryBatchItemViewModel>();
                    var branch =
                        new ProductVariationInventoryItemViewModel(missingBranch.Name, 0, stockByBatches);
                    result.Add(branch);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks run in order and each blocking one returns early: document-bound returns open
        /// document selection; plain returns are added without stock checks; bulk variation input
        /// opens the wholesale view; then licence, quantity rules and stock are checked before the
        /// item is added and the screen closes.
        /// </summary>
        private async Task AddToCartAsync()
        {
            if (SalesReturnMode == Mode.SalesReturnDocumentBinding)
            {
                await EnsureSingleNavigationAsync(SelectSalesReturnDocument);
                return;
            }

            if (SalesReturnMode == Mode.SalesReturn || SalesReturnMode == Mode.SalesReturnNoneWithPrice)
            {
                var cartItem = ToCartItem();
                _cart.AddToCart(cartItem, CartName);
                MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", cartItem);
                Quantity = 0;
                return;
            }

            if (Product.BulkVariationInput?.IsEnabled == true)
            {
                ShowWholesaleProductDetails(Product);
                return;
            }

            IEnumerable<CartLineItem> componentCartItems = null;
            if (Product.IsComposite)
            {
                var allComponentItems = new List<CompositeComponentItemViewModel>(CompositeComponentItems);
                allComponentItems.AddRange(new List<CompositeComponentItemViewModel>(FreeCompositeComponentItems));
                _productPriceHistoryService.AddProductPriceHistory(allComponentItems);

                // Only components that have a selection and meet all requirements add their
                // products to the quantity check.
                componentCartItems = allComponentItems
                    .Where(x => x.SelectedComponentProducts != null && x.SelectedComponentProducts.Any() && x.IsComponentMeetAllRequirements)
                    .SelectMany(x => x.SelectedComponentProducts)
                    .Select(y => y.ToCartItem(false));
            }

            // A blocked, expired licence stops the add; the user may open the licence editor for
            // renewal, but the item is not added either way.
            if (Settings.CloudSettings.Product.EnableProductLicense
                && IsProductLicenseExpiryDateVisible
                && IsProductLicenseExpired
                && Session.SelectedCustomer != null
                && IsProductLicenseBlocked)
            {
                var renew = await Dialog.ConfirmAsync(AppResource.UnableToAddThisProductIntoCart, AppResource.ProductLicenseExpired, AppResource.Renew, AppResource.Close);
                if (renew)
                {
                    var parameter = new ProductLicenseParameter
                    {
                        IsEditMode = true,
                        SelectedUser = Session.SelectedCustomer,
                        ProductLicense = SelectedProductLicense
                    };
                    await Navigation.Navigate<ProductLicenseViewModel, ProductLicenseParameter, ProductLicenseModel>(parameter);
                }
                return;
            }

            // The quantity rules see the regular and free quantities together, for example 5 + 2 =
            // 7 when free-of-charge lines are enabled.
            var quantity = Quantity;
            if (EnableFocLineItem)
            {
                quantity += FocQuantity;
            }

            var quantityMetas = _productIntegrity.GetProductQuantityMetas(Product, quantity, SelectedVariation, GetBranchId(), componentCartItems);

            bool? backordersAllowedOverwrite = null;
            if (_cart.GetCartDocumentType(CartName) == "Invoice" && Session.CurrentUser.IsVanSalesRep)
            {
                backordersAllowedOverwrite = Settings.CloudSettings.SettingsCatalog.VanSalesBackordersAllowedOverwrite;
            }

            var invalidQuantityMetas = _productIntegrity.GetInvalidProductQuantityMetas(quantityMetas, backordersAllowedOverwrite);
            if (invalidQuantityMetas.Any())
            {
                var message = _productIntegrity.GetErrorTextForInvalidItems(invalidQuantityMetas);
                RunInForeground(async () => await Dialog.AlertAsync(message), false);
                return;
            }

            if (!ProductStockQuantityItemViewModel.CanAddToCart)
            {
                var errorMessage = $"{AppResource.NotEnoughStocksFor} {Product.Name}.";
                RunInForeground(async () => await Dialog.AlertAsync(errorMessage), false);
                return;
            }

            // After adding, the purchased value is raised for the limit progress bar and the
            // screen closes.
            await AddItemToCartAsync();
            await RaisePropertyChanged(() => CurrentPurchasedValue);
            await Navigation.Close(this);
        }
    }
}
