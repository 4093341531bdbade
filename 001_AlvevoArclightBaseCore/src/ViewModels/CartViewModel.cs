using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.ProductPriceHistory;
using Alvevo.Arclight.Base.Core.Services.Validators;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        private bool _isBusy;
        private PopupType _currentBottomPopup;
        private ViewState _viewState;
        private bool _hasViewAppeared;
        private string _sortingMethod;
        private bool _isRebuildRequired;
        private bool _isSalesReturnMode;
        private bool _isSalesReturnDocumentBindingMode;
        private SalesReturnValidationMode _salesReturnValidationMode;
        private bool _isPriceAvailableSalesReturn;
        private bool _flag1;
        private int _count;
        private bool _flag2;
        private bool _flag3;
        private decimal _amount1;
        private string _text1;
        private bool _flag4;
        private decimal _amount2;
        private decimal _amount3;
        private decimal _amount4;
        private decimal _amount5;
        private ObservableCollection<OrderDiscountItemViewModel> _orderDiscounts;
        private bool _flag5;
        private decimal _amount6;
        private decimal _amount7;
        private decimal _amount8;
        private decimal _amount9;
        private string _couponDiscount;
        private bool _flag6;
        private bool _flag7;
        private string _text2;
        private string _text3;
        private bool _flag8;
        private bool _flag9;
        private IDisposable _disposable;
        private bool _flag10;
        private bool _flag11;
        private string _text4;
        private decimal _amount10;
        private WpAddress _deliveryAddress;
        private bool _flag12;
        private DateTime? _date1;
        private bool _flag13;
        private ShippingMethodOption _shippingMethodOption;
        private WpPointConfiguration _pointConfiguration;
        private bool _flag14;
        private CartProgressStatus _cartProgressStatus;
        private IList<WpSmFeeMethod> _feeMethods1;
        private IList<WpSmFeeMethod> _feeMethods2;
        private IList<WpSmFeeMethod> _feeMethods3;
        private IList<WpSmFeeMethod> _feeMethods4;
        private IList<WpSmFeeMethod> _feeMethods5;
        private WpSmFeeMethod _selectedFeeMethod;
        private string _text5;
        private bool _flag15;
        private string _text6;
        private bool _flag16;
        private bool _flag17;
        private IPaymentMethod _paymentMethod;
        private DateTime? _date2;
        private decimal _amount11;
        private decimal _amount12;
        private bool _flag18;
        private WpCloudPdfTemplate _pdfTemplate;
        private string _text7;
        private string _text8;
        private string _text9;
        private IList<WpSmFeeMethod> _feeMethods6;
        private IList<PersonalizedProduct> _personalizedProducts;
        private IList<int> _identifiers;
        private bool _flag19;
        private bool _flag20;
        private bool _flag21;
        private bool _flag22;
        private CheckoutAddonFileItemViewModel _checkoutAddonFile;
        private bool _flag23;
        private ImageSource _imageSource;
        private IList<KeyValuePair<int, string>> _keyValueOptions;
        private CartItemViewModel _cartItemViewModel;
        private readonly ICouponService _coupon;
        private readonly ICartService _cart;
        private readonly IProductRepository _productRepository;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ITransactionValidationService _validation;
        private readonly IPaymentMethodFactory _paymentMethodFactory;
        private readonly IAutoAddItemsToCartService _autoAddItemsToCart;
        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        private readonly IFetchService _fetch;
        private readonly IOrderRepository _orderRepository;
        private readonly ITransactionManager _transaction;
        private readonly IPhotoService _photo;
        private readonly IFeeService _feeService;
        private readonly IShippingInsuranceFeeExecutor _feeExecutor;
        private readonly IRewardService _reward;
        private readonly IOrderIntegrityService _orderIntegrity;
        private readonly ITradeAgreementService _tradeAgreement;
        private readonly ITermsConditionsService _termConditionsService;
        private readonly ICheckoutAddonService _checkoutAddonService;
        private readonly IWorkflowService _workflowService;
        private readonly IUserRepository _userRepository;
        private readonly IPersonalizedCatalogRepository _personalizedCatalogRepository;
        private readonly List<CartLineItem> _cartItems = new List<CartLineItem>();
        private ObservableCollection<BaseCheckoutAddonItemViewModel> _checkoutAddons = new ObservableCollection<BaseCheckoutAddonItemViewModel>();
        private ObservableCollection<CartItemViewModel> _cartItemViewModels = new ObservableCollection<CartItemViewModel>();

        private string _updateLock = "lock";
        private const string InvalidOrderKey = "Invalid order";
        private const string SignatureCustomFieldKey = "Signature";
        private readonly ICooldownService _cooldown;
        private readonly IBranchRepository _branchRepository;
        private readonly IBarcodeScannerService _barcodeScanner;
        private readonly ITaxService _tax;
        private Pickup _pickup = new Pickup();
        private readonly IProductPriceHistoryService _productPriceHistoryService;
        private readonly ILineItemDiscountService _lineItemDiscountService;
        private ObservableCollection<CouponItemViewModel> _couponItemViewModels = new ObservableCollection<CouponItemViewModel>();
        private readonly ITradeAgreementV2Service _tradeAgreementV2;
        private IList<DocumentItemViewModel> _documents = new List<DocumentItemViewModel>();
        private ObservableCollection<DocumentItemViewModel> _documents1 = new ObservableCollection<DocumentItemViewModel>();
        private readonly IPaymentService _paymentService;
        private AggregatedValidatorResult _aggregatedValidatorResult = new AggregatedValidatorResult();
        private ObservableCollection<string> _validationCollection = new ObservableCollection<string>();
        private IList<ProductLicenseTypeModel> _productLicenseTypes = new List<ProductLicenseTypeModel>();
        private IncotermSelectionBarViewModel _incotermSelectionBarViewModel = new IncotermSelectionBarViewModel();
        private EditSalesReturnCartItemViewModel _editSalesReturnCartItemViewModel = new EditSalesReturnCartItemViewModel();
        private EditCartItemViewModel _editCartItemViewModel = new EditCartItemViewModel();
        private DeliveryAddressItemViewModel _selectedDeliveryAddress;
        private ObservableCollection<DeliveryAddressItemViewModel> _addresses;

        public CartViewModel(ICouponService coupon, ICartService cart, IProductRepository productRepository,
            IProductIntegrityService productIntegrity, ITransactionValidationService validation,
            IPaymentMethodFactory paymentMethodFactory, IAutoAddItemsToCartService autoAddItemsToCart,
            ILineItemPriceExecutor lineItemPriceExecutor, IFetchService fetch, IOrderRepository orderRepository,
            ITransactionManager transaction, IPhotoService photo, IFeeService shipping,
            IShippingInsuranceFeeExecutor feeExecutor, IRewardService reward, IOrderIntegrityService orderIntegrity,
            ITradeAgreementService tradeAgreement, ITermsConditionsService termConditionsService,
            ICheckoutAddonService checkoutAddonService, IWorkflowService workflowService,
            IUserRepository userRepository, IPersonalizedCatalogRepository personalizedCatalogRepository,
            ICooldownService cooldown, IBranchRepository branchRepository, IBarcodeScannerService barcodeScanner,
            ITaxService tax, IProductPriceHistoryService productPriceHistoryService,
            ILineItemDiscountService lineItemDiscountService, ITradeAgreementV2Service tradeAgreementV2,
            IPaymentService paymentService)
        {
            _coupon = coupon;
            _cart = cart;
            _productRepository = productRepository;
            _productIntegrity = productIntegrity;
            _validation = validation;
            _paymentMethodFactory = paymentMethodFactory;
            _autoAddItemsToCart = autoAddItemsToCart;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            _fetch = fetch;
            _orderRepository = orderRepository;
            _transaction = transaction;
            _photo = photo;
            _feeService = shipping;
            _feeExecutor = feeExecutor;
            _reward = reward;
            _orderIntegrity = orderIntegrity;
            _tradeAgreement = tradeAgreement;
            _termConditionsService = termConditionsService;
            _checkoutAddonService = checkoutAddonService;
            _workflowService = workflowService;
            _userRepository = userRepository;
            _personalizedCatalogRepository = personalizedCatalogRepository;
            // Set once at construction, so this flag stays set on the cart service for as long as
            // this view model lives. It relies on _cart having been assigned above.
            _cart.ShouldPreventSavingCartToDatabase = true;
            _cooldown = cooldown;
            _branchRepository = branchRepository;
            _barcodeScanner = barcodeScanner;
            _tax = tax;
            _productPriceHistoryService = productPriceHistoryService;
            _lineItemDiscountService = lineItemDiscountService;
            _tradeAgreementV2 = tradeAgreementV2;
            _paymentService = paymentService;
        }

        /// <summary>
        /// CartName always falls back to "MainCart", so Equals is never called on null. The match
        /// ignores case, unlike IsRedeemMode and IsSubmissionMode below.
        /// </summary>
        public bool IsDocumentTransferAvailable => CartName.Equals("DocumentTransfer", StringComparison.OrdinalIgnoreCase);
        public bool IsConsumerSalesOrderCart => CartName.Equals("ConsumerSalesOrderCart", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// In a document transfer cart the user is the customer stored on the cart, falling back to
        /// the session user when none is stored. Every other cart always uses the session user.
        /// </summary>
        private WpUser CurrentUser => IsDocumentTransferAvailable ? _cart.GetCartCustomer(CartName) ?? Session.CurrentUser : Session.CurrentUser;
        /// <summary>
        /// Customer selection is off in both direct modes.
        /// </summary>
        public bool CanSelectCustomer => !IsDirectB2C && !IsDirect;
        /// <summary>
        /// Edit mode shows the order id after a hash, e.g. an EditingOrderId of 42 gives
        /// "{EditOrder} #42". Without a parameter IsEditMode is false, so the plain cart title is
        /// used.
        /// </summary>
        public override string Title => IsEditMode ? $"{AppResource.EditOrder} #{InitialParameter?.EditingOrderId}" : AppResource.Cart;
        /// <summary>
        /// A missing parameter or a null cart name both resolve to "MainCart".
        /// </summary>
        public string CartName => InitialParameter?.CartName ?? "MainCart";
        public string CartDocumentType => _cart.GetCartDocumentType(CartName);

        public bool IsBusy
        {
            // Direct B2C always reads as not busy, whatever was stored. The setter compares
            // against the field, not this getter, so in B2C a change is still stored and raised.
            get => !IsDirectB2C && _isBusy;

            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                // These members are re-raised on every busy change so their bindings re-read them.
                // A new busy-dependent member must be added here or its binding goes stale.
                RaisePropertyChanged(() => CanClearCart);
                RaisePropertyChanged(() => CanSaveAsDraft);                
                RaisePropertyChanged(() => SaveAsDraftCommand);
                RaisePropertyChanged(() => CanProceed);                
                RaisePropertyChanged(() => SelectDeliveryAddressCommand);
                RaisePropertyChanged(() => ApplyCouponCodeCommand);
                RaisePropertyChanged(() => SelectPaymentMethodCommand);
                RaisePropertyChanged(() => AddPaymentMethodCommand);
                RaisePropertyChanged();
            }
        }

        public PopupType CurrentBottomPopup
        {
            get => _currentBottomPopup;

            set
            {
                if (_currentBottomPopup == value)
                    return;

                _currentBottomPopup = value;
                // The edit and remark toggle commands are re-raised whenever the open popup
                // changes, so their bindings re-read them.
                RaisePropertyChanged(() => ToggleEditUnitInSalesReturnMainViewCommand);
                RaisePropertyChanged(() => ToggleEditRemarkInSalesReturnMainViewCommand);
                RaisePropertyChanged(() => ToggleEditCartItemMainViewCommand);
                RaisePropertyChanged(() => ToggleEditRemarkInCartItemMainViewCommand);
                RaisePropertyChanged();
            }
        }

        public ViewState ViewState
        {
            get => _viewState;

            set
            {
                if (_viewState == value)
                    return;

                _viewState = value;
                RaisePropertyChanged();
            }
        }

        public bool HasViewAppeared
        {
            get => _hasViewAppeared;

            set
            {
                if (_hasViewAppeared == value)
                    return;

                _hasViewAppeared = value;
                RaisePropertyChanged();
            }
        }

        private string SortingMethod
        {
            get => _sortingMethod;

            set
            {
                // Ordinal comparison. Setting null over null raises nothing.
                if (string.Equals(_sortingMethod, value, StringComparison.Ordinal))
                    return;

                _sortingMethod = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each read of this property builds a new Command instance.
        /// </summary>
        public ICommand DismissPopupCommand => new Command(DismissPopup);

        private void DismissPopup() => IsPopupVisible = false;

        public bool IsEditMode => InitialParameter?.Mode == Mode.Edit;
        /// <summary>
        /// Unlike CartName, this reads the raw parameter name, so the "MainCart" fallback does not
        /// apply and a null parameter gives false. The match is case-sensitive, and a minimum stock
        /// holding cart is never in redeem mode.
        /// </summary>
        public virtual bool IsRedeemMode => !IsMinimumStockHoldingCart && InitialParameter?.CartName == "RewardsCart";
        public bool IsSubmissionMode => InitialParameter?.CartName == "SubmissionCart";
        /// <summary>
        /// The document type must equal "Invoice" exactly, including case.
        /// </summary>
        public bool IsInvoiceCartMode => CanViewPrice && SelectedDocumentType == "Invoice";
        /// <summary>
        /// Redeem, invoice and normal mode are exclusive when prices are visible. When CanViewPrice
        /// is false, all three are false.
        /// </summary>
        public bool IsNormalCartMode => CanViewPrice && !IsRedeemMode && !IsInvoiceCartMode;

        /// <summary>
        /// Loyalty must be enabled in the cloud settings and prices visible. Redeem carts never
        /// show rewards.
        /// </summary>
        public bool IsRewardAvailable =>
            CanViewPrice && Settings.CloudSettings.Engagement.EnableLoyalty && !IsRedeemMode;

        public bool ShouldShowSubtotal => CanViewPrice;

        /// <summary>
        /// Redeem info is hidden for goods received notes even when prices are visible.
        /// </summary>
        public bool ShouldShowRedeemInfo => CanViewPrice && IsRedeemMode && !IsDocumentTypeGoodsReceivedNote;
        /// <summary>
        /// A submission cart shows points without depending on CanViewPrice. A goods received note
        /// never shows points.
        /// </summary>
        public bool ShowPoints => (ShouldShowRedeemInfo || IsSubmissionMode) && !IsDocumentTypeGoodsReceivedNote;

        /// <summary>
        /// The setter is private, and the event is raised only when the value actually changes.
        /// </summary>
        public bool MyProperty
        {
            get => _isRebuildRequired;
            private set
            {
                if (_isRebuildRequired == value)
                {
                    return;
                }

                _isRebuildRequired = value;
                RaisePropertyChanged(() => MyProperty);

            }
        }

        public bool IsSalesReturnMode
        {
            get => _isSalesReturnMode;
            set
            {
                if (_isSalesReturnMode == value)
                {
                    return;
                }

                _isSalesReturnMode = value;
                // Changing sales return mode re-raises every price-dependent member, so bindings
                // re-read CanViewPrice and everything derived from it.
                RaisePriceDependentPropertiesChanged();
                RaisePropertyChanged(() => IsSalesReturnMode);
            }
        }

        public bool IsSalesReturnDocumentBindingMode
        {
            get => _isSalesReturnDocumentBindingMode;
            set
            {
                if (_isSalesReturnDocumentBindingMode == value)
                {
                    return;
                }

                _isSalesReturnDocumentBindingMode = value;
                // The binding mode changes what ConfirmCommand offers, so the command is re-raised
                // before the property itself.
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => IsSalesReturnDocumentBindingMode);
            }
        }

        public SalesReturnValidationMode SalesReturnValidationMode
        {
            get => _salesReturnValidationMode;
            set
            {
                if (_salesReturnValidationMode == value)
                {
                    return;
                }

                _salesReturnValidationMode = value;
                // The validation mode feeds the price-dependent members, so the whole group is
                // re-raised.
                RaisePriceDependentPropertiesChanged();
                RaisePropertyChanged(() => SalesReturnValidationMode);
            }
        }

        public bool IsPriceAvailableSalesReturn
        {
            get => _isPriceAvailableSalesReturn;
            set
            {
                if (_isPriceAvailableSalesReturn == value)
                {
                    return;
                }

                _isPriceAvailableSalesReturn = value;
                // Price availability for a return affects ConfirmCommand, so the command is
                // re-raised before the property itself.
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => IsPriceAvailableSalesReturn);
            }
        }

        /// <summary>
        /// This is the single place that re-raises everything derived from price visibility and
        /// sales return state. Any new member that reads CanViewPrice, directly or through the cart
        /// mode properties, must be listed here. Otherwise its binding keeps the old value after a
        /// mode switch.
        /// </summary>
        private void RaisePriceDependentPropertiesChanged()
        {
            RaisePropertyChanged(() => CanViewPrice);
            RaisePropertyChanged(() => IsInvoiceCartMode);
            RaisePropertyChanged(() => IsNormalCartMode);
            RaisePropertyChanged(() => IsRewardAvailable);
            RaisePropertyChanged(() => ShouldShowSubtotal);
            RaisePropertyChanged(() => ShouldShowRedeemInfo);
            RaisePropertyChanged(() => ShowPoints);
            RaisePropertyChanged(() => HasRoundingAdjustment);
            RaisePropertyChanged(() => HasShippingLineSelectionOptions);
            RaisePropertyChanged(() => ShippingFee);
            RaisePropertyChanged(() => Total);
            RaisePropertyChanged(() => TotalText);
            RaisePropertyChanged(() => TotalDiscount);
            RaisePropertyChanged(() => IsDiscounted);
            RaisePropertyChanged(() => UpdateMixedGroupCartItemsPriceCommand);
            RaisePropertyChanged(() => ConfirmCommand);
            RaisePropertyChanged(() => TaxInclusiveTotal);
            RaisePropertyChanged(() => InsuranceFeeVisible);
            RaisePropertyChanged(() => ToggleEditUnitInSalesReturnMainViewCommand);
            RaisePropertyChanged(() => ToggleEditRemarkInSalesReturnMainViewCommand);
            RaisePropertyChanged(() => ToggleEditCartItemMainViewCommand);
            RaisePropertyChanged(() => ToggleEditRemarkInCartItemMainViewCommand);
        }

        public bool EnableCartReload => Settings.CloudSettings.SettingsCart.EnableCartReload;
        public bool IsJourneyPlanVersion2Enable => Settings.CloudSettings.SettingsJourneyPlan.Version2;
        public bool IsCustomerProductLicenseEnable => Settings.CloudSettings.Product.EnableProductLicense;
        /// <summary>
        /// A rebuild is forced on the first appearance only (count of 1). Later appearances rebuild
        /// only when one has been triggered.
        /// </summary>
        public bool IsRebuildForced => IsRebuildTriggered || ViewAppearedCount == 1;
    }
}
