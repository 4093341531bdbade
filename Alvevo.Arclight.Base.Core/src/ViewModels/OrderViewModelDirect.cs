/*
 * Backs an order detail or confirmation screen with bindable state read from the navigation
 * parameter (its Order, Mode and CartName) and from the current session. Most flags and display
 * strings are computed on each read, so they change only when the view is told to re-read them.
 * Each settable property ignores a write of an equal value and otherwise raises change notices for
 * itself and for the computed properties that read it. Totals, points, discounts and weight come
 * from the base class's line items and fees, and the display text depends on whether the app runs
 * as direct B2C or B2B.
 */
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Alvevo.SharedLibrary.Utils;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using FFImageLoading;
using DynamicData;
using System.Text.Json;
using Xamarin.Essentials;
using System.Collections;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModelDirect : OrderViewModel, IAddToCartContainer, ICongratulationPageConsumer
    {
        /// <summary>
        /// Receives every collaborator by injection and hands all but the data clearance service to
        /// the base class, which keeps them; only DataClearance is stored here.
        /// </summary>
        public OrderViewModelDirect(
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
            FFImageLoading.IImageService image,
            IPdfGenerationService pdfGeneration,
            IDeviceService deviceService,
            IDataClearanceService dataClearance,
            ITaxService taxService,
            IRestoreToCartService restoreToCartService,
            ICreditApprovalService creditApprovalService,
            ICooldownService cooldownService,
            ITripService tripService)
            : base(checkoutAddonService, productIntegrity, productRepository, branchRepository, transaction, cart, printing, paymentMethodFactory, orderRepository, browser, phoneDialer, userRepository, pdfExecutor, reward, invoicePayment, feeService, orderIntegrity, image, pdfGeneration, deviceService, taxService, restoreToCartService, creditApprovalService,cooldownService,tripService)
        {
            DataClearance = dataClearance;
            // Sales-return price visibility starts out equal to the general price permission.
            IsPriceAvailableSalesReturn = CanViewPrice;
            IsPriceAvailableSalesReturn = CanViewPrice;
        }
        /// <summary>
        /// Data clearance service held only by this type, because the base constructor does not
        /// take it.
        /// </summary>
        protected IDataClearanceService DataClearance { get; }

        /// <summary>
        /// Uses ordinal comparison, so a change in letter case alone counts as a new value and
        /// raises a notice.
        /// </summary>
        string SortingMethod
        {
            get => _sortingMethod;
            set
            {
                if (string.Equals(_sortingMethod, value, StringComparison.Ordinal))
                {
                    return;
                }

                _sortingMethod = value;
                RaisePropertyChanged(() => SortingMethod);
            }
        }
        /// <summary>
        /// Each collection starts out empty rather than null, so bindings and Sum calls have
        /// something to enumerate before any data is loaded.
        /// </summary>
        ObservableCollection<BaseCheckoutAddonItemViewModel> _checkoutAddOns = new ObservableCollection<BaseCheckoutAddonItemViewModel>();
        ObservableCollection<OrderNoteItemViewModel> _orderNotes = new ObservableCollection<OrderNoteItemViewModel>();
        /// <summary>
        /// Backs OrderNotes, while _orderNotes backs OrderNotesMini.
        /// </summary>
        List<OrderNoteItemViewModel> _orderNotesHistory = new List<OrderNoteItemViewModel>();
        ObservableCollection<LineItemViewModel> _lineItems = new ObservableCollection<LineItemViewModel>();
        ObservableCollection<DocumentItemViewModel> _payments = new ObservableCollection<DocumentItemViewModel>();

        bool _isBusy;

        string _sortingMethod;
        bool _shouldDisplayPriceInclusiveOfTax;

        decimal _totalAfterDiscount;

        decimal _roundingAdjustment;

        string _currencySymbol;

        bool _hasCheckoutAddOns;

        bool _hasSummary;

        string _createdBy;
        string _createdAt;
        string _signatureImageUrl;
        string _bonusLinkNumber;

        bool _isViewAllAvailable;

        DateTime? _date = DateTime.Now;

        /// <summary>
        /// Any mode other than Confirmation shows the order's document numbers, which requires
        /// InitialParameter and its Order to be set; Confirmation shows a fixed resource title.
        /// </summary>
        public override string Title
        {
            get
            {
                if (Mode != Mode.Confirmation)
                    return InitialParameter.Order.GetDisplayDocumentNumbers(true);

                return AppResource.OrderConfirmation;
            }
        }
        /// <summary>
        /// Reads as false in direct B2C mode whatever was stored. The setter also raises notices
        /// for CanPlaceOrder and PlaceOrderCommand, because whether an order can be placed depends
        /// on the busy state.
        /// </summary>
        public bool IsBusy
        {
            get => !IsDirectB2C && _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged(() => CanPlaceOrder);
                RaisePropertyChanged(() => PlaceOrderCommand);
                RaisePropertyChanged(() => IsBusy);
            }
        }
        /// <summary>
        /// Falls back to "MainCart" when there is no parameter or it names no cart.
        /// </summary>
        public virtual string CartName { get { return InitialParameter?.CartName ?? "MainCart"; } }
        /// <summary>
        /// Builds a new item view model on every read from the order's user, or from the session's
        /// selected customer when the order has no user.
        /// </summary>
        public SelectedUserItemViewModel SelectedUser => SelectedUserItemViewModel.FromWpUser(this, SelectedCustomer);
        WpUser SelectedCustomer => InitialParameter.Order?.User ?? Session.SelectedCustomer;

        /// <summary>
        /// Customer details are hidden while either the early payment discount panel or the post
        /// document panel is showing.
        /// </summary>
        public bool IsCustomerDetailsVisible => !IsEarlyPaymentDiscountVisible && !IsPostDocumentOptionVisible;
        public Mode Mode => InitialParameter.Mode;
        public bool IsClickee => Session.Supplier.IsClickee;
        /// <summary>
        /// Matches any status slug that contains "redemption" anywhere in it. A null parameter
        /// gives false, but a parameter whose Order or StatusSlug is null throws.
        /// </summary>
        public bool IsRedeemMode => InitialParameter != null && InitialParameter.Order.StatusSlug.Contains("redemption");
        public bool IsSubmissionMode => UiUtils.IsSubmissionCart(this);
        public bool ShowPoints => IsRedeemMode || IsSubmissionMode;
        public bool IsOrderStatusVisible => Mode != Mode.Confirmation;
        public bool IsOrderNotesVisible => Mode != Mode.Confirmation;
        public bool IsInventoryRelated => InitialParameter.IsInventoryRelatedOrder;
        /// <summary>
        /// True when the order's status slug is one of the document status slugs.
        /// </summary>
        public bool IsOrderPaymentRelated => WpOrderStatuses.DocumentStatusSlugs.Contains(InitialParameter.Order.StatusSlug);
        /// <summary>
        /// Submission orders always show earned rewards. Any other order needs loyalty enabled in
        /// cloud settings, more than zero points earned, and an order that is not in redeem mode.
        /// </summary>
        public bool IsEarnedRewardsAvailable
        {
            get
            { 
                if (IsSubmissionOrder)
                    return true;
                
                return Settings.CloudSettings.Engagement.EnableLoyalty && InitialParameter.Order.GetPointsEarned() > 0 && !IsRedeemMode;
            }
        }
        /// <summary>
        /// A null event item list and an empty one both count as not confirming a stock count.
        /// </summary>
        public bool IsConfirmingStockCount => InitialParameter.StockCountEventItems != null && InitialParameter.StockCountEventItems.Any();
        public bool IsFeesSectionVisible => !AppConfiguration.IsInventory;

        /// <summary>
        /// Redeem history is shown in the reward history mode, or outside confirmation when points
        /// were redeemed and sales-return prices may be shown.
        /// </summary>
        public bool IsViewingRedeemHistory => Mode == Mode.RewardHistoryView || (HasPointsRedeemed && Mode != Mode.Confirmation && IsPriceAvailableSalesReturn);
        public bool IsRewardAvailable => CanViewPrice && Settings.CloudSettings.Engagement.EnableLoyalty && Mode != Mode.DefaultView && !IsRedeemMode && !IsSalesReturnOder;
        public bool IsFooterVisible => !IsViewingRedeemHistory && IsFeesSectionVisible && !IsInventoryRelated;
        /// <summary>
        /// Requires price permission, a non-inventory app and sales-return price visibility. A
        /// missing parameter still allows prices, while an existing parameter must ask for them and
        /// must not be in redeem mode.
        /// </summary>
        public bool ShouldShowPricesRelatedInformation
        {
            get
            {
                if (!CanViewPrice) return false;
                return !AppConfiguration.IsInventory && (InitialParameter == null || (InitialParameter.ShouldShowPricesRelatedInformation && !IsRedeemMode)) && IsPriceAvailableSalesReturn;
            }
        }
        public bool ShouldShowRedeemInfo => CanViewPrice && IsRedeemMode;
        public bool HasReceipt => !string.IsNullOrEmpty(ReceiptNumber);
        /// <summary>
        /// Looks up the "Receipt Number" checkout add-on, uses an empty dictionary when the order
        /// has none, and trims the value; a missing entry gives "" so HasReceipt is false.
        /// </summary>
        public string ReceiptNumber => DictionaryParserUtil.GetObject(InitialParameter?.Order?.CheckoutAddOns ?? new Dictionary<string, WpCheckoutAddOn>(), "Receipt Number", null)?.Value?.Trim() ?? "";
        public string SummaryFromText => IsDirectB2C ? AppResource.PurchasedFrom : AppResource.From;

        decimal Subtotal => (InitialParameter?.Order).GetTotal();
        public bool HasSubtotal => Subtotal > 0;
        /// <summary>
        /// Direct B2C and B2B submission orders show the subtotal as points through a resource
        /// format. Everything else shows the currency symbol followed by a two-decimal grouped
        /// amount; for example, "$" and 1234.5 give "$ 1,234.50" under a culture that uses commas
        /// for thousands.
        /// </summary>
        public string SubtotalText => (IsDirectB2C || IsSubmissionOrderInB2B) ? string.Format(AppResource.CurrentCustomerPointsFormat, Subtotal) : $"{CurrencySymbol} {Subtotal:N2}";
        /// <summary>
        /// Checks run in order and the first match wins. A positive OrderId returns the order's
        /// earned points, or 0 when none are set. Otherwise an existing order returns its total.
        /// With no order, submission mode sums unit redeem points, and any other case sums item
        /// totals.
        /// </summary>
        public decimal Total
        {
            get
            {
                var items = Items ?? new ObservableCollection<LineItemViewModel>();
                var wpOrder = InitialParameter?.Order;

                if (OrderId > 0)
                    return wpOrder.PointsEarned ?? 0;
                
                if (wpOrder != null)
                    return wpOrder.GetTotal();

                if (IsSubmissionMode)
                    return items.Sum(i => i.UnitRedeemPoints!);

                if (!IsRedeemMode)
                    return items.Sum(i => i.Total);

                // Execution only gets here when there is no order, so the item totals are summed.
                return wpOrder?.PointsRedeemed ?? items.Sum(i => i.Total);
            }
        }
        /// <summary>
        /// The number format depends on the configured app type.
        /// </summary>
        public string TotalText => Total.ToString(ConstantValues.GetNumberFormat(AppConfiguration.Type));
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
                RaisePropertyChanged(() => ShouldDisplayPriceInclusiveOfTax);
            }
        }

        /// <summary>
        /// Adds the shipping fee once to the sum of the tax-inclusive item totals; for example,
        /// items of 10.60 and 5.30 with a fee of 4 give 19.90.
        /// </summary>
        public decimal TaxInclusiveTotal => Items.Sum(i => i.TaxInclusiveTotal) + ShippingFee;

        decimal _totalRewardPoints;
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
                // The full text embeds the point count, so it is notified together with the value.
                RaisePropertyChanged(() => TotalRewardPointsFullText);
                RaisePropertyChanged(() => TotalRewardPoints);
            }
        }
        public string TotalRewardPointsFullText => TotalRewardPoints.ToString(ConstantValues.GetNumberFormat(AppConfiguration.Type)) + " " + AppResource.Points;
        /// <summary>
        /// Returns 0 unless earned rewards are available or submission mode is active; otherwise it
        /// reads the order's earned points, which needs InitialParameter.Order to be set.
        /// </summary>
        public decimal TotalPointsEarned
        {
            get
            {
                if (!IsEarnedRewardsAvailable && !IsSubmissionMode)
                    return 0;

                return InitialParameter.Order.GetPointsEarned();
            }
        }

        public string TotalPointsEarnedText => TotalPointsEarned.ToString(ConstantValues.GetNumberFormat(AppConfiguration.Type));
        /// <summary>
        /// A missing redeemed value counts as 0, so it gives false.
        /// </summary>
        public bool HasPointsRedeemed => InitialParameter.Order.PointsRedeemed.GetValueOrDefault() > 0;
        public decimal TotalAfterDiscount
        {
            get => _totalAfterDiscount;
            // Only this class can set the discounted total. A change raises notices for the text,
            // TotalDiscount and IsDiscounted, which all read it.
            private set
            {
                if (_totalAfterDiscount == value)
                {
                    return;
                }

                _totalAfterDiscount = value;
                RaisePropertyChanged(() => TotalAfterDiscountText);
                RaisePropertyChanged(() => TotalDiscount);
                RaisePropertyChanged(() => IsDiscounted);
                RaisePropertyChanged(() => TotalAfterDiscount);
            }
        }
        public bool IsSubmissionOrderInB2B => IsSubmissionOrder && IsB2B;
        /// <summary>
        /// Direct B2C and B2B submission orders reuse the subtotal text in points instead of a
        /// currency amount.
        /// </summary>
        public string TotalAfterDiscountText => IsDirectB2C || IsSubmissionOrderInB2B ? SubtotalText : $"{CurrencySymbol} {TotalAfterDiscount:N2}";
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
                // A negative adjustment also counts as one, since only an exact zero hides it.
                RaisePropertyChanged(() => HasRoundingAdjustment);
                RaisePropertyChanged(() => RoundingAdjustment);
            }
        }
        public bool HasRoundingAdjustment => RoundingAdjustment != 0;
        /// <summary>
        /// Total plus fees minus the discounted total. For example, a total of 100, shipping of 10,
        /// insurance of 0 and a discounted total of 95 give a discount of 15.
        /// </summary>
        public decimal TotalDiscount => Total + ShippingFee + InsuranceFee - TotalAfterDiscount;
        /// <summary>
        /// Discounts are shown only in B2B, and only when the computed discount is positive.
        /// </summary>
        public bool IsDiscounted => IsB2B && TotalDiscount > 0;
        public string CurrencySymbol
        {
            get => _currencySymbol;
            // Both money text properties embed the symbol, so they are notified on change. The
            // comparison is ordinal.
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currencySymbol = value;
                RaisePropertyChanged(() => SubtotalText);
                RaisePropertyChanged(() => TotalAfterDiscountText);
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }
        /// <summary>
        /// A missing order gives an empty string, and a pending order shows a fixed resource label.
        /// Otherwise it uses the order's own status text, or a default status derived from the
        /// order when that text is null or empty.
        /// </summary>
        public string OrderStatus
        {
            get
            {
                var order = InitialParameter?.Order;
                if (order is null)
                    return string.Empty;

                if (order.IsPendingOrder)
                    return AppResource.PendingOrder;

                var status = order.Status;
                if (!string.IsNullOrEmpty(status))
                    return status;

                status = WpOrderStatuses.GetDefaultStatusFromOrder(order);
                return status;
            }
        }

        public string OrderStatusSlug => InitialParameter?.Order?.StatusSlug ?? string.Empty;

        public ObservableCollection<BaseCheckoutAddonItemViewModel> CheckoutAddOns
        {
            get => _checkoutAddOns;
            set
            {
                // Compares by reference, so assigning the same collection instance raises no
                // notice even if its contents changed.
                if (Equals(CheckoutAddOns, value))
                {
                    return;
                }

                _checkoutAddOns = value;
                RaisePropertyChanged(() => CheckoutAddOns);
            }
        }
        public bool HasCheckoutAddOns
        {
            get => _hasCheckoutAddOns;
            // HasAdditionalInformation reads this flag, so it is notified as well.
            set
            {
                if (_hasCheckoutAddOns == value)
                {
                    return;
                }

                _hasCheckoutAddOns = value;
                RaisePropertyChanged(() => HasAdditionalInformation);
                RaisePropertyChanged(() => HasCheckoutAddOns);
            }
        }
        public bool HasSummary
        {
            get => _hasSummary;
            private set
            {
                if (_hasSummary == value)
                {
                    return;
                }

                _hasSummary = value;
                RaisePropertyChanged(() => HasSummary);
            }
        }

        /// <summary>
        /// Also reads DeliveryDateVisibility, but that property does not notify
        /// HasAdditionalInformation from this class.
        /// </summary>
        public bool HasAdditionalInformation => DeliveryDateVisibility || HasCheckoutAddOns;

        public string CreatedBy
        {
            get => _createdBy;
            set
            {
                if (string.Equals(_createdBy, value, StringComparison.Ordinal))
                {
                    return;
                }

                _createdBy = value;
                RaisePropertyChanged(() => HasCreatedBy);
                RaisePropertyChanged(() => CreatedBy);
            }
        }

        public string CreatedAt
        {
            get => _createdAt;
            set
            {
                if (string.Equals(_createdAt, value, StringComparison.Ordinal))
                {
                    return;
                }

                _createdAt = value;
                RaisePropertyChanged(() => HasCreatedAt);
                RaisePropertyChanged(() => CreatedAt);
            }
        }

        /// <summary>
        /// Both creation fields are shown only in Create or PaymentView mode and only when they are
        /// not blank.
        /// </summary>
        public bool HasCreatedAt => !string.IsNullOrWhiteSpace(CreatedAt) && (Mode == Mode.Create || Mode == Mode.PaymentView);

        public bool HasCreatedBy => !string.IsNullOrWhiteSpace(CreatedBy) && (Mode == Mode.Create || Mode == Mode.PaymentView);

        public bool HasTotalProductWeight => TotalProductWeight != 0;

        /// <summary>
        /// Sums the per-item weights; a weight of 0 hides the weight row through
        /// HasTotalProductWeight.
        /// </summary>
        public decimal TotalProductWeight => Items.Sum(i => i.TotalProductWeight);

        /// <summary>
        /// Adds a plus-minus sign and the store's weight unit with no space; for example, 12.5 with
        /// unit "kg" gives "±12.5kg".
        /// </summary>
        public string TotalProductWeightDisplay => $"±{TotalProductWeight}{Settings.SiteMeta.Store.Meta.WeightUnit}";

        public string SignatureImageUrl
        {
            get => _signatureImageUrl;
            set
            {
                if (string.Equals(_signatureImageUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _signatureImageUrl = value;
                // HasSignature treats null and empty as having no signature, so it is notified
                // whenever the URL changes.
                RaisePropertyChanged(() => HasSignature);
                RaisePropertyChanged(() => SignatureImageUrl);
            }
        }

        public bool HasSignature => !string.IsNullOrEmpty(SignatureImageUrl);

        public string BonusLinkNumber
        {
            get => _bonusLinkNumber;
            set
            {
                if (string.Equals(_bonusLinkNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _bonusLinkNumber = value;
                RaisePropertyChanged(() => HasBonuslinkNumber);
                RaisePropertyChanged(() => BonusLinkNumber);
            }
        }

        /// <summary>
        /// A value made only of whitespace counts as having no number.
        /// </summary>
        public bool HasBonuslinkNumber => !string.IsNullOrWhiteSpace(BonusLinkNumber);

        public bool IsViewAllAvailable
        {
            get => _isViewAllAvailable;
            set
            {
                if (_isViewAllAvailable == value)
                {
                    return;
                }

                _isViewAllAvailable = value;
                RaisePropertyChanged(() => IsViewAllAvailable);
            }
        }
        /// <summary>
        /// Holds the short list of notes bound to the page, kept apart from the full note list in
        /// OrderNotes.
        /// </summary>
        public ObservableCollection<OrderNoteItemViewModel> OrderNotesMini
        {
            get => _orderNotes;
            set
            {
                if (Equals(OrderNotesMini, value))
                {
                    return;
                }

                _orderNotes = value;
                RaisePropertyChanged(() => OrderNotesMini);
            }
        }
        /// <summary>
        /// Holds the full note list. As a plain List, items added to it raise no collection
        /// notices; only assigning a different list instance does.
        /// </summary>
        public List<OrderNoteItemViewModel> OrderNotes
        {
            get => _orderNotesHistory;
            set
            {
                if (Equals(OrderNotes, value))
                {
                    return;
                }

                _orderNotesHistory = value;
                RaisePropertyChanged(() => OrderNotes);
            }
        }

    }
}
