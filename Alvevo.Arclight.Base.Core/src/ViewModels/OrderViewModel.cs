/*
 * Presents a single order, or an order confirmation, as a bindable view model. The constructor
 * stores the injected services in fields, and most of the properties shown are then derived from
 * InitialParameter (its Mode, its Order and that order's status slug), from cloud settings and
 * from a few notifying backing fields. Many getters read InitialParameter.Order without a null
 * check, so the parameter must be set before the view binds to them. Setters that feed derived
 * values, such as TotalAfterDiscount, ShouldDisplayPriceInclusiveOfTax and HasCheckoutAddOns, also
 * raise change notifications for the computed properties that depend on them, so bound totals and
 * visibility flags refresh together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross;
using MvvmCross.Commands;
using Xamarin.Essentials.Interfaces;
using System.Collections.ObjectModel;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using FFImageLoading;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using System.Text.Json;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModel : BasePriceWithResultViewModel<OrderParameter, bool>, IAddToCartContainer
    {
        protected const string InvalidOrderKey = "Invalid order";

        /// <summary>
        /// A System.Threading.Mutex belongs to the thread that acquires it, and only that thread
        /// may release it. Waiting before an await and releasing after it on a different thread
        /// throws instead of unlocking.
        /// </summary>
        private Mutex _mutex { get; } = new Mutex();

        /// <summary>
        /// The field is readonly, so the list reference never changes, but its contents can still
        /// be added to and cleared.
        /// </summary>
        protected readonly List<CartLineItem> _cartItems = new List<CartLineItem>();
        protected readonly IProductIntegrityService _productIntegrity;
        protected readonly IProductRepository _productRepository;
        protected readonly IBranchRepository _branchRepository;
        protected readonly ITransactionManager _transaction;
        protected readonly ICartService _cart;
        protected readonly IPrintingService _printing;
        protected readonly IPaymentMethodFactory _paymentMethodFactory;
        protected readonly IOrderRepository _orderRepository;
        protected readonly IBrowser _browser;
        protected readonly IPhoneDialer _phoneDialer;
        protected readonly IUserRepository _userRepository;
        protected readonly IPdfExecutor _pdfExecutor;
        protected readonly IRewardService _reward;
        protected readonly IInvoicePaymentService _invoicePayment;
        protected readonly IFeeService _feeService;
        protected readonly IImageService _imageService;
        protected readonly IOrderIntegrityService _orderIntegrity;
        protected readonly ICheckoutAddonService _checkoutAddonService;
        protected readonly IPdfGenerationService _pdfGeneration;
        protected readonly IDeviceService _deviceService;
        protected readonly ITaxService _taxService;
        protected readonly IRestoreToCartService _restoreToCartService;
        protected readonly ICreditApprovalService _creditApprovalService;
        protected readonly ICooldownService _cooldownService;
        protected readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        protected readonly ITripService _tripService;
        private const string CashPaymentSlug = "cash";
        /// <summary>
        /// This is a composite format string. Filling {0} with a customer id gives each customer a
        /// separate cooldown key, so one customer's cooldown does not hold back another's fetch.
        /// </summary>
        private const string FetchAndCacheCreditApprovalCooldownKey = "fetch_and_cache_credit_approvals_for_customer_id_{0}";

        /// <summary>
        /// All dependencies arrive through the constructor except the line item price executor,
        /// which is resolved from the MvvmCross container. Resolve throws if no implementation is
        /// registered when the view model is built.
        /// </summary>
        public OrderViewModel(ICheckoutAddonService checkoutAddonService,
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
                          ITripService tripService)
        {
            _checkoutAddonService = checkoutAddonService;
            _productIntegrity = productIntegrity;
            _productRepository = productRepository;
            _branchRepository = branchRepository;
            _transaction = transaction;
            _cart = cart;
            _printing = printing;
            _paymentMethodFactory = paymentMethodFactory;
            _orderRepository = orderRepository;
            _browser = browser;
            _phoneDialer = phoneDialer;
            _userRepository = userRepository;
            _pdfExecutor = pdfExecutor;
            _reward = reward;
            _invoicePayment = invoicePayment;
            _feeService = feeService;
            _orderIntegrity = orderIntegrity;
            _imageService = image;
            _pdfGeneration = pdfGeneration;
            _deviceService = deviceService;
            _taxService = taxService;
            _restoreToCartService = restoreToCartService;
            _creditApprovalService = creditApprovalService;
            _cooldownService = cooldownService;

            // This copies CanViewPrice once, at construction. Later changes to CanViewPrice do not
            // reach IsPriceAvailableSalesReturn unless something assigns it again.
            IsPriceAvailableSalesReturn = CanViewPrice;

            _lineItemPriceExecutor = Mvx.IoCProvider.Resolve<ILineItemPriceExecutor>();
            _tripService = tripService;
        }

        private List<LineItemViewModel> _updatedOrderItems = new List<LineItemViewModel>();
        /// <summary>
        /// Equals compares list references here, so changing the current list in place raises no
        /// notification. Only assigning a different list does.
        /// </summary>
        public List<LineItemViewModel> UpdatedOrderItems
        {
            get => _updatedOrderItems;
            set
            {
                if (Equals(UpdatedOrderItems, value))
                    return;

                _updatedOrderItems = value;
                RaisePropertyChanged(nameof(UpdatedOrderItems));
            }
        }

        /// <summary>
        /// This reads InitialParameter without a null check, so it throws before the parameter is
        /// set. Every visibility property that uses Mode inherits that precondition.
        /// </summary>
        public Mode Mode => InitialParameter.Mode;

        /// <summary>
        /// This is a substring match on the status slug, so any slug containing "redemption" turns
        /// on redeem mode; an order without a status is not in it. It throws if the parameter is
        /// set but its Order is null.
        /// </summary>
        public bool IsRedeemMode => InitialParameter != null && InitialParameter.Order.StatusSlug?.Contains("redemption") == true;

        public bool IsOrderStatusVisible => Mode != Mode.Confirmation;

        public virtual bool IsOrderNotesVisible => GetIsOrderNotesVisible();

        public bool IsInventoryRelated => InitialParameter.IsInventoryRelatedOrder;

        /// <summary>
        /// Unlike IsRedeemMode, this is an exact membership test of the slug in
        /// DocumentStatusSlugs, not a substring match.
        /// </summary>
        public bool IsOrderPaymentRelated => WpOrderStatuses.DocumentStatusSlugs.Contains(InitialParameter.Order.StatusSlug);

        /// <summary>
        /// A null list and an empty list both give false, so only an event with at least one item
        /// counts as a stock count confirmation.
        /// </summary>
        public bool IsConfirmingStockCount => InitialParameter.StockCountEventItems != null && InitialParameter.StockCountEventItems.Any();

        /// <summary>
        /// The reward history view always qualifies. Any other mode except Confirmation qualifies
        /// only when more than zero points were redeemed and prices are available. For example, a
        /// detail view of an order with 50 points redeemed is true, and the same order in
        /// Confirmation mode is false.
        /// </summary>
        public bool IsViewingRedeemHistory => Mode == Mode.RewardHistoryView || (HasPointsRedeemed && Mode != Mode.Confirmation && IsPriceAvailableSalesReturn);

        public bool IsRewardAvailable
        {
            get
            {
                // Loyalty rewards need price visibility, loyalty turned on in cloud settings, a
                // mode other than Create, and an order that is neither a redemption nor a sales
                // return.
                return CanViewPrice && Settings.CloudSettings.Engagement.EnableLoyalty && Mode != Mode.Create && !IsRedeemMode && IsSalesReturnOrder == false;
            }
        }

        public bool IsEarnedRewardsAvailable
        {
            get
            {
                // Because this checks that PointsEarned is not null, TotalPointsEarned can safely
                // read PointsEarned.Value after testing this flag.
                return Settings.CloudSettings.Engagement.EnableLoyalty && InitialParameter.Order.PointsEarned != null && !IsRedeemMode;
            }
        }

        /// <summary>
        /// The is check also matches subclasses of InventoryOrderDetailsViewModel, so every
        /// inventory details screen hides the footer.
        /// </summary>
        public virtual bool IsFooterVisible => !IsViewingRedeemHistory && !(this is InventoryOrderDetailsViewModel);

        /// <summary>
        /// Two gates always apply: the status slug check and CanViewPrice. After them, a restorable
        /// order needs only the view price capability. Any other order must be outside the
        /// inventory app, must have no parameter or a parameter that allows prices and is not a
        /// redemption, and must have IsPriceAvailableSalesReturn set.
        /// </summary>
        public bool ShouldShowPricesRelatedInformation => GetShouldShowPricesRelatedInformationBasedOnDocumentStatusSlug() && CanViewPrice && (CanRestoreOrder ? UserHaveCapabilityViewPrice : (AppConfiguration.IsInventory == false && (InitialParameter == null || (InitialParameter.ShouldShowPricesRelatedInformation && !IsRedeemMode)) && IsPriceAvailableSalesReturn));

        public bool ShouldShowRedeemInfo => CanViewPrice && IsRedeemMode;

        public bool IsOrderInformationFooterVisible => !IsRedeemMode;

        private bool GetIsOrderNotesVisible()
        {
            // Purchase orders and goods received notes never show notes, in any mode. Other orders
            // show them everywhere except Confirmation.
            if (IsPurchaseOrder || IsGoodsReceivedNoteOrder)
            {
                return false;
            }

            return Mode != Mode.Confirmation;
        }

        public decimal Total
        {
            get
            {
                // In redeem mode the total is the points redeemed rather than a money sum. For
                // example, 250 redeemed points gives a Total of 250. If the order is in redeem
                // mode but PointsRedeemed is null, it falls through to the item sum.
                if (IsRedeemMode)
                {
                    var pointsRedeemed = InitialParameter?.Order.PointsRedeemed;

                    if (pointsRedeemed.HasValue)
                    {
                        return pointsRedeemed.GetValueOrDefault();
                    }
                }

                // With no items this is 0. It excludes shipping, unlike TaxInclusiveTotal.
                return Items.Sum(i => i.Total);
            }
        }

        private bool _shouldDisplayPriceInclusiveOfTax;
        /// <summary>
        /// TotalDiscount chooses between the tax-inclusive and plain totals based on this flag, so
        /// its dependants are notified along with it.
        /// </summary>
        public bool ShouldDisplayPriceInclusiveOfTax
        {
            get => _shouldDisplayPriceInclusiveOfTax;
            set
            {
                if (_shouldDisplayPriceInclusiveOfTax == value)
                {
                    return;
                }
                _shouldDisplayPriceInclusiveOfTax = value;
                RaisePropertyChanged(nameof(TotalDiscount));
                RaisePropertyChanged(nameof(IsDiscounted));
                RaisePropertyChanged(nameof(ShouldDisplayPriceInclusiveOfTax));
            }
        }

        public decimal TaxInclusiveTotal
        {
            get
            {
                // Shipping is added here, which is why TotalDiscount subtracts ShippingFee from
                // this value before adding shipping back.
                return Items.Sum(i => i.TaxInclusiveTotal) + ShippingFee;
            }
        }

        private decimal _totalRewardPoints;
        public decimal TotalRewardPoints
        {
            get => _totalRewardPoints;
            set
            {
                if (_totalRewardPoints == value)
                {
                    return;
                }

                _totalRewardPoints = value;
                RaisePropertyChanged(nameof(TotalRewardPoints));
            }
        }

        public decimal TotalPointsEarned
        {
            get
            {
                if (!IsEarnedRewardsAvailable)
                {
                    // Returning 0 when earned rewards are unavailable keeps the PointsEarned.Value
                    // read below from running on a null value.
                    return 0;
                }

                return InitialParameter.Order.PointsEarned.Value;
            }
        }

        /// <summary>
        /// A missing redemption counts as 0, and only a positive amount counts as points redeemed.
        /// </summary>
        public bool HasPointsRedeemed => InitialParameter.Order.PointsRedeemed.GetValueOrDefault() > 0;

        private decimal _totalAfterDiscount = 0;
        public decimal TotalAfterDiscount
        {
            get => _totalAfterDiscount;
            set
            {
                if (_totalAfterDiscount == value)
                {
                    return;
                }

                // TotalDiscount and IsDiscounted are computed from this value, so they are
                // notified whenever it changes.
                _totalAfterDiscount = value;
                RaisePropertyChanged(nameof(TotalDiscount));
                RaisePropertyChanged(nameof(IsDiscounted));
                RaisePropertyChanged(nameof(TotalAfterDiscount));
            }
        }

        private decimal _roundingAdjustment = 0;
        public decimal RoundingAdjustment
        {
            get => _roundingAdjustment;
            set
            {
                if (_roundingAdjustment == value)
                {
                    return;
                }

                _roundingAdjustment = value;
                // HasRoundingAdjustment has no backing field and is derived from this value, so it
                // is notified here.
                RaisePropertyChanged(nameof(HasRoundingAdjustment));
                RaisePropertyChanged(nameof(RoundingAdjustment));
            }
        }

        public bool HasRoundingAdjustment => RoundingAdjustment != 0;

        /// <summary>
        /// Discount is the gross amount minus TotalAfterDiscount, using the tax-inclusive or plain
        /// total to match the current display mode. Example: tax-inclusive total 110, shipping 5,
        /// insurance 0, after-discount 100 gives a discount of 10. TaxInclusiveTotal already
        /// contains ShippingFee, so it is taken out first and shipping is counted once.
        /// </summary>
        public decimal TotalDiscount => ((ShouldDisplayPriceInclusiveOfTax ? TaxInclusiveTotal - ShippingFee : Total) + ShippingFee + InsuranceFee) - TotalAfterDiscount;

        /// <summary>
        /// The test is strictly greater than zero. When TotalAfterDiscount is higher than the gross
        /// amount, the discount is negative and reads as not discounted.
        /// </summary>
        public bool IsDiscounted => TotalDiscount > 0;

        private string _currencySymbol;
        public string CurrencySymbol
        {
            get => _currencySymbol;
            private set
            {
                // The comparison is ordinal, so setting a symbol that differs only by culture
                // rules still counts as a change. TaxNameAndTaxRates is refreshed with it.
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                    return;

                _currencySymbol = value;
                RaisePropertyChanged(nameof(TaxNameAndTaxRates));
                RaisePropertyChanged(nameof(CurrencySymbol));
            }
        }

        /// <summary>
        /// This gives 0 when either the parameter or its order is missing, instead of throwing.
        /// </summary>
        protected int OrderId => InitialParameter?.Order?.Id ?? 0;

        /// <summary>
        /// The stored time is converted to the device's local time before formatting. A null
        /// DeliveredAt gives an empty string.
        /// </summary>
        public string DeliveredAtDateTimeString => DeliveredAt?.ToLocalTime().ToString(AppResource.OrderDateFormat) ?? string.Empty;

        public string OrderStatus
        {
            get
            {
                // Unlike most getters here, this checks both the parameter and the order for null
                // and returns an empty string instead of throwing.
                var param = InitialParameter;

                if (param == null)
                {
                    return string.Empty;
                }

                var order = param.Order;

                if (order == null)
                {
                    return string.Empty;
                }

                // A pending order shows the localized pending label in place of its raw status
                // text.
                return order.IsPendingOrder ? AppResource.PendingOrder : order.Status;
            }
        }

        public string OrderStatusSlug => InitialParameter?.Order?.StatusSlug ?? string.Empty;

        private ObservableCollection<BaseCheckoutAddonItemViewModel> _checkoutAddOns = new ObservableCollection<BaseCheckoutAddonItemViewModel>();
        public ObservableCollection<BaseCheckoutAddonItemViewModel> CheckoutAddOns
        {
            get => _checkoutAddOns;
            set
            {
                if (Equals(CheckoutAddOns, value))
                    return;

                _checkoutAddOns = value;
                RaisePropertyChanged(nameof(CheckoutAddOns));
            }
        }

        private bool _hasCheckoutAddOns;
        public bool HasCheckoutAddOns
        {
            get => _hasCheckoutAddOns;
            set
            {
                if (_hasCheckoutAddOns == value)
                    return;

                _hasCheckoutAddOns = value;
                // HasAdditionalInformation, ShouldShowAdditionalInformation and
                // IsTotalNumberOfItemsVisible depend on this flag, so each is notified.
                RaisePropertyChanged(nameof(HasAdditionalInformation));
                RaisePropertyChanged(nameof(ShouldShowAdditionalInformation));
                RaisePropertyChanged(nameof(IsTotalNumberOfItemsVisible));
                RaisePropertyChanged(nameof(HasCheckoutAddOns));
            }
        }

        bool _hasSummary;
        public bool HasSummary
        {
            get => _hasSummary;
            set
            {
                if (_hasSummary == value)
                    return;

                _hasSummary = value;
                RaisePropertyChanged(nameof(HasSummary));
            }
        }


        public bool HasAdditionalInformation
        {
            get
            {
                // Either a visible delivery date or at least one checkout add-on is enough to
                // count as additional information.
                return DeliveryDateVisibility ||
                    HasCheckoutAddOns;
            }
        }

        public bool ShouldShowAdditionalInformation => GetShouldShowAdditionalInformation();

        private string _createdBy;
        public string CreatedBy
        {
            get => _createdBy;
            set
            {
                if (string.Equals(_createdBy, value, StringComparison.Ordinal))
                    return;

                _createdBy = value;
                RaisePropertyChanged(nameof(HasCreatedBy));
                RaisePropertyChanged(nameof(CreatedBy));
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if( _isBusy == value)
                {
                    return;
                }
                _isBusy = value;

                // CanPlaceOrder and PlaceOrderCommand are both notified, so bound controls read
                // them again whenever the busy state changes.
                RaisePropertyChanged(nameof(CanPlaceOrder));
                RaisePropertyChanged(nameof(PlaceOrderCommand));
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        private ObservableCollection<OrderNoteItemViewModel> _orderNotes = new ObservableCollection<OrderNoteItemViewModel>();

        private ObservableCollection<EarlyPaymentDiscountItemViewModel> _earlyPaymentDiscountItems = new ObservableCollection<EarlyPaymentDiscountItemViewModel>();

        private string _sortingMethod;
        public string SortingMethod
        {
            get => _sortingMethod;
            set
            {
                if (string.Equals(_sortingMethod, value, StringComparison.Ordinal))
                    return;

                _sortingMethod = value;
                RaisePropertyChanged(nameof(SortingMethod));
            }
        }

        /// <summary>
        /// When no cart name is passed in, the view model works against "MainCart".
        /// </summary>
        public virtual string CartName => InitialParameter?.CartName ?? "MainCart";

        /// <summary>
        /// The order's own user is preferred, and the session's selected customer is the fallback.
        /// A new item view model is built on every read.
        /// </summary>
        public SelectedUserItemViewModel SelectedUser => SelectedUserItemViewModel.FromWpUser(
            this,
            InitialParameter.Order?.User ?? Session.SelectedCustomer);

        public override string Title
        {
            get
            {
                // Every mode except Confirmation titles the page with the order's document
                // numbers, which requires a non-null Order. Confirmation uses a fixed localized
                // title.
                if (Mode != Mode.Confirmation)
                {
                    return InitialParameter.Order.GetDisplayDocumentNumbers(true);
                }

                return AppResource.OrderConfirmation;
            }
        }

        /// <summary>
        /// Customer details are shown only while the early payment discount, post document option
        /// and document transfer sections are all hidden.
        /// </summary>
        public bool IsCustomerDetailsVisible => !IsEarlyPaymentDiscountVisible && !IsPostDocumentOptionVisible && !IsDocumentTransferVisible;

        private bool _isOrderInstallmentOrderPurchase;

        private DateTime? _expiryDate;
    }
}
