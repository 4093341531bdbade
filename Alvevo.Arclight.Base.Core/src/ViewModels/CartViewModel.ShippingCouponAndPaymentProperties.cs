/*
 * Holds the cart screen's bindable state for line-item actions, draft and proceed checks,
 * progress, delivery, shipping and pickup, coupons, payment and terms and conditions, as one part
 * of the CartViewModel partial class. Most members pair a backing field with a setter that returns
 * early on an equal value and otherwise stores it, raises PropertyChanged for each derived
 * property or command that reads it, and then raises its own name. Computed properties such as
 * ShippingFee, CanProceed and the Has… flags keep no state of their own, so bindings see their new
 * values only through those raised names. Every ICommand property builds a new Command on each
 * read, so raising a change for a command property makes bound views fetch a fresh instance and
 * query its can-execute predicate again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Essentials = Xamarin.Essentials;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        #region Cart Item

        /// <summary>
        /// Gets the select item command.
        /// </summary>
        /// <value>The select item command.</value>
        public ICommand SelectItemCommand => new Command<CartItemViewModel>(async item => await this.ItemSelected(item));

        /// <summary>
        /// Gets the delete item command.
        /// </summary>
        /// <value>The delete item command.</value>
        public ICommand DeleteItemCommand => new Command<CartItemViewModel>(async item => await this.DeleteItemAsync(item));

        /// <summary>
        /// Gets the select item batch command.
        /// </summary>
        /// <value>The select item batch command.</value>
        public ICommand SelectItemBatchCommand => new Command<CartItemViewModel>(item => { this.SelectItemBatch(item); });

        /// <summary>
        /// Derived only from IsDocumentTypeGoodsReceivedNote, so goods received notes hide the
        /// standard product total; bindings refresh it only when a change is raised for this name.
        /// </summary>
        public bool IsProductTotalStandardVisisble => !IsDocumentTypeGoodsReceivedNote;

        /// <summary>
        /// Backing field for ToOverwriteLineItemsInEditMode; it reads false until something sets
        /// it.
        /// </summary>
        private bool _toOverwriteLineItemsInEditMode;
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether to overwrite line items.
        /// </summary>
        /// <value>
        /// <c>true</c> if to overwrite line items; otherwise, <c>false</c>.
        /// </value>
        public bool ToOverwriteLineItemsInEditMode
        {
            get => this._toOverwriteLineItemsInEditMode;
            set
            {
                // Returning on an equal value keeps bound views from getting redundant
                // PropertyChanged events; the same guard opens almost every setter below.
                if (this._toOverwriteLineItemsInEditMode == value)
                {
                    return;
                }

                // The field is stored before the event is raised, so any handler that reads the
                // property during the notification already sees the new value.
                this._toOverwriteLineItemsInEditMode = value;
                this.RaisePropertyChanged(nameof(this.ToOverwriteLineItemsInEditMode));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is save as draft visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is save as draft visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsSaveAsDraftVisible
            => this.CartName == "MainCart" && !WpOrderStatuses.DocumentStatusSlugs.Contains(this.InitialCartStatusSlug);

        /// <summary>
        /// Gets a value indicating whether this instance can save as draft.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can save as draft; otherwise, <c>false</c>.
        /// </value>
        public bool CanSaveAsDraft => !this.IsBusy;

        /// <summary>
        /// Gets a value indicating whether this instance can proceed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can proceed; otherwise, <c>false</c>.
        /// </value>
        public bool CanProceed
        {
            get
            {
                // The checks stop at the first failure, in a fixed order: a busy view model, then
                // a cart with no items, then failing validation each block proceeding, and only a
                // cart that passes all three returns true.
                if (this.IsBusy)
                {
                    return false;
                }

                if (!this.HasItem)
                {
                    return false;
                }
                
                if (this.IsValidationFailing)
                {
                    return false;
                }

                return true;
            }
        }

        #region Actions

        /// <summary>
        /// Gets the change cart status command.
        /// </summary>
        /// <value>The change cart status command.</value>
        public ICommand ChangeCartStatusCommand => new Command(() => { this.ChangeCartStatus(); });

        /// <summary>
        /// Gets the save as draft command.
        /// </summary>
        /// <value>The save as draft command.</value>
        public ICommand SaveAsDraftCommand => new Command(() => { this.SaveAsDraft(); });

        /// <summary>
        /// Gets the CMD clear cart.
        /// </summary>
        /// <value>The cart CMD clear.</value>            
        public ICommand ClearCartCommand => new Command(async () => { await this.ClearCartAsync(); });

        /// <summary>
        /// Gets the save order command.
        /// </summary>
        /// <value>The save order command.</value>
        public ICommand SaveOrderCommand => new Command(async () => { await this.SaveOrderAsync(); });

        /// <summary>
        /// Gets the proceed command.
        /// </summary>
        /// <value>The proceed command.</value>
        public ICommand ProceedCommand => new Command(async () => { await this.ProceedAsync(); });

        private bool _isProgressVisible;
        #endregion

        #region Progress

        public bool IsProgressVisible
        {
            get => this._isProgressVisible;
            set
            {
                // Progress visibility, text and percentage notify independently, so a caller
                // showing progress sets each of the three on its own.
                if (this._isProgressVisible == value) return;

                this._isProgressVisible = value;
                this.RaisePropertyChanged(nameof(this.IsProgressVisible));
            }
        }

        private string _progressDescriptionText;
        public string ProgressDescriptionText
        {
            get => this._progressDescriptionText;
            set
            {
                // Ordinal comparison treats a change in letter case alone as a new value, and two
                // nulls as equal, so clearing an already empty text raises nothing.
                if (string.Equals(this._progressDescriptionText, value, StringComparison.Ordinal)) return;

                this._progressDescriptionText = value;
                this.RaisePropertyChanged(nameof(this.ProgressDescriptionText));
            }
        }

        private decimal _progressPercentage;
        public decimal ProgressPercentage
        {
            get => this._progressPercentage;
            set
            {
                // decimal.Equals compares numeric value, so 0.5 and 0.50 count as equal and a
                // change in scale alone raises no notification.
                if (decimal.Equals(this._progressPercentage, value)) return;

                this._progressPercentage = value;
                this.RaisePropertyChanged(nameof(this.ProgressPercentage));
            }
        }

        private WpAddress _deliveryWpAddress;
        #endregion

        #region Delivery

        public WpAddress DeliveryWpAddress
        {
            get => this._deliveryWpAddress;
            set
            {
                // The static Equals returns true for two nulls or the same reference and otherwise
                // defers to the address's own Equals override, if it has one.
                if (Equals(this._deliveryWpAddress, value)) return;

                this._deliveryWpAddress = value;
                // DeliveryAddress is formatted from this address, so it is raised together with
                // the address itself.
                this.RaisePropertyChanged(nameof(this.DeliveryAddress));
                this.RaisePropertyChanged(nameof(this.DeliveryWpAddress));
            }
        }

        private bool _hasDeliveryAddress;
        public bool HasDeliveryAddress
        {
            get => this._hasDeliveryAddress;
            set
            {
                if (this._hasDeliveryAddress == value) return;

                this._hasDeliveryAddress = value;
                this.RaisePropertyChanged(nameof(this.HasDeliveryAddress));
            }
        }

        /// <summary>
        /// The null-conditional call yields null instead of throwing while no delivery address has
        /// been set.
        /// </summary>
        public string DeliveryAddress => this.DeliveryWpAddress?.ToDisplayDeliveryAddressString();

        private DateTime? _preferredDeliveryDate;
        public DateTime? PreferredDeliveryDate
        {
            get => this._preferredDeliveryDate;
            set
            {
                // Nullable Equals treats two nulls as equal and otherwise compares the dates, so
                // clearing an already empty date raises nothing.
                if (this.PreferredDeliveryDate.Equals(value)) return;

                this._preferredDeliveryDate = value;
                this.RaisePropertyChanged(nameof(this.PreferredDeliveryDate));
            }
        }

        private bool _canSelectDeliveryDate;
        public bool CanSelectDeliveryDate
        {
            get => this._canSelectDeliveryDate;
            set
            {
                if (this._canSelectDeliveryDate == value) return;

                this._canSelectDeliveryDate = value;
                this.RaisePropertyChanged(nameof(this.CanSelectDeliveryDate));
            }
        }

        /// <summary>
        /// Backing field for the chosen shipping method; it holds the enum's zero value until first
        /// set.
        /// </summary>
        private ShippingMethodOption _selectedShippingMethodOption;
        #endregion

        #region Shipping & Pickup

        public ShippingMethodOption SelectedShippingMethodOption
        {
            get => this._selectedShippingMethodOption;
            set
            {
                if (this._selectedShippingMethodOption == value) return;

                this._selectedShippingMethodOption = value;
                // IsPickupMethodSelected is computed from this option, so it is raised before the
                // option's own name.
                this.RaisePropertyChanged(nameof(this.IsPickupMethodSelected));
                this.RaisePropertyChanged(nameof(this.SelectedShippingMethodOption));
            }
        }

        private WpPointConfiguration _pointConguration;
        /// <summary>
        /// Private, yet it still raises notifications, so views fetch fresh
        /// UpdateMixedGroupCartItemsPriceCommand and ConfirmCommand instances whenever the point
        /// configuration is replaced.
        /// </summary>
        private WpPointConfiguration PointConguration
        {
            get => this._pointConguration;
            set
            {
                if (Equals(this._pointConguration, value)) return;

                this._pointConguration = value;

                this.RaisePropertyChanged(nameof(this.UpdateMixedGroupCartItemsPriceCommand));
                this.RaisePropertyChanged(nameof(this.ConfirmCommand));
                this.RaisePropertyChanged(nameof(this.PointConguration));
            }
        }

        /// <summary>
        /// True only for SelfPickUp; every other option, including the default one, gives false.
        /// </summary>
        public bool IsPickupMethodSelected
            => this.SelectedShippingMethodOption == ShippingMethodOption.SelfPickUp;

        /// <summary>
        /// Empty when either CartPickupDetails or its Store is null; otherwise two lines, the store
        /// name and then its opening hours, split by a newline.
        /// </summary>
        public string SelectedBranch => this.CartPickupDetails?.Store == null
            ? string.Empty
            : $"{this.CartPickupDetails.Store.Name}\n{this.CartPickupDetails.Store.OpeningHours}";

        public bool HasPickupSelectedBranch => this.CartPickupDetails.Store != null;

        /// <summary>
        /// A null PickupDateTime reads as no pickup time chosen yet.
        /// </summary>
        public bool HasSelectedPickupDateTime => this.CartPickupDetails.PickupDateTime.HasValue;

        /// <summary>
        /// Fills the resource format string's placeholder with PickupDelayHours, so the label
        /// follows the cloud ordering setting.
        /// </summary>
        public string PickupDelayHoursLabel => string.Format(AppResource.PickupDateTimeDefaultLabel, this.PickupDelayHours);

        private bool _shouldShowShippingProgressBar;
        public bool ShouldShowShippingProgressBar
        {
            get => this._shouldShowShippingProgressBar;
            set
            {
                if (this._shouldShowShippingProgressBar == value) return;

                this._shouldShowShippingProgressBar = value;
                this.RaisePropertyChanged(nameof(this.ShouldShowShippingProgressBar));
            }
        }

        private CartProgressStatus _progressStatus;
        public CartProgressStatus ProgressStatus
        {
            get => this._progressStatus;
            set
            {
                if (this._progressStatus == value) return;

                this._progressStatus = value;
                this.RaisePropertyChanged(nameof(this.ProgressStatus));
            }
        }

        public decimal ShippingFee
        {
            get
            {
                // Hidden shipping options, which include every case where CanViewPrice is false,
                // give a fee of zero regardless of the cart's shipping lines.
                if (!this.HasShippingLineSelectionOptions)
                {
                    return decimal.Zero;
                }

                // Sums the cost of each cart shipping line and counts a missing cost as zero:
                // lines costing 5.00, null and 2.50 give 7.50.
                return this.CartShippingLines.Sum(d => d.Cost ?? decimal.Zero);
            }
        }

        private IList<WpSmFeeMethod> _shippingLineSelectionOptions;
        public IList<WpSmFeeMethod> ShippingLineSelectionOptions
        {
            get => this._shippingLineSelectionOptions;
            set
            {
                // Only assigning a different list reaches this setter; adding to or removing from
                // the current list in place raises nothing, so callers replace the list for the
                // fee and totals to refresh.
                if (Equals(this.ShippingLineSelectionOptions, value)) return;

                this._shippingLineSelectionOptions = value;
                // HasShippingLineSelectionOptions reads this list and ShippingFee reads that flag,
                // so the fee, the totals, the discount flags, the tax-inclusive total and the two
                // affected commands are all raised with it.
                this.RaisePropertyChanged(nameof(this.HasShippingLineSelectionOptions));
                this.RaisePropertyChanged(nameof(this.ShippingFee));
                this.RaisePropertyChanged(nameof(this.Total));
                this.RaisePropertyChanged(nameof(this.TotalText));
                this.RaisePropertyChanged(nameof(this.TotalDiscount));
                this.RaisePropertyChanged(nameof(this.IsDiscounted));
                this.RaisePropertyChanged(nameof(this.UpdateMixedGroupCartItemsPriceCommand));
                this.RaisePropertyChanged(nameof(this.ConfirmCommand));
                this.RaisePropertyChanged(nameof(this.TaxInclusiveTotal));

                this.RaisePropertyChanged(nameof(this.ShippingLineSelectionOptions));
            }
        }

        private IList<WpSmFeeMethod> _flatRateShippingLineSelectionOptions;
        public IList<WpSmFeeMethod> FlatRateShippingLineSelectionOptions
        {
            get => this._flatRateShippingLineSelectionOptions;
            set
            {
                // This list and the table-rate and free-shipping lists below raise only their own
                // names, since no computed property here reads them.
                if (Equals(this.FlatRateShippingLineSelectionOptions, value)) return;

                this._flatRateShippingLineSelectionOptions = value;
                this.RaisePropertyChanged(nameof(this.FlatRateShippingLineSelectionOptions));
            }
        }

        private IList<WpSmFeeMethod> _tableRateShippingLineSelectionOptions;
        public IList<WpSmFeeMethod> TableRateShippingLineSelectionOptions
        {
            get => this._tableRateShippingLineSelectionOptions;
            set
            {
                if (Equals(this.TableRateShippingLineSelectionOptions, value)) return;

                this._tableRateShippingLineSelectionOptions = value;
                this.RaisePropertyChanged(nameof(this.TableRateShippingLineSelectionOptions));
            }
        }

        private IList<WpSmFeeMethod> _freeShippingLineSelectionOptions;
        public IList<WpSmFeeMethod> FreeShippingLineSelectionOptions
        {
            get => this._freeShippingLineSelectionOptions;
            set
            {
                if (Equals(this.FreeShippingLineSelectionOptions, value)) return;

                this._freeShippingLineSelectionOptions = value;
                this.RaisePropertyChanged(nameof(this.FreeShippingLineSelectionOptions));
            }
        }

        private IList<WpSmFeeMethod> _cartShippingLines;
        public IList<WpSmFeeMethod> CartShippingLines
        {
            get => this._cartShippingLines;
            set
            {
                // Same replace-not-mutate rule as ShippingLineSelectionOptions; this is the list
                // ShippingFee sums, so every dependent total is raised again here.
                if (Equals(this.CartShippingLines, value)) return;

                this._cartShippingLines = value;
                this.RaisePropertyChanged(nameof(this.ShippingFee));
                this.RaisePropertyChanged(nameof(this.Total));
                this.RaisePropertyChanged(nameof(this.TotalText));
                this.RaisePropertyChanged(nameof(this.TotalDiscount));
                this.RaisePropertyChanged(nameof(this.IsDiscounted));
                this.RaisePropertyChanged(nameof(this.UpdateMixedGroupCartItemsPriceCommand));
                this.RaisePropertyChanged(nameof(this.ConfirmCommand));
                this.RaisePropertyChanged(nameof(this.TaxInclusiveTotal));
                // CanEditShippingFee needs at least one shipping line, so it and
                // EditShippingFeeCommand are raised whenever the lines change.
                this.RaisePropertyChanged(nameof(this.CanEditShippingFee));
                this.RaisePropertyChanged(nameof(this.EditShippingFeeCommand));
                this.RaisePropertyChanged(nameof(this.HasShippingLineSelectionOptions));

                this.RaisePropertyChanged(nameof(this.CartShippingLines));
            }
        }

        /// <summary>
        /// All four must hold: not in redeem mode, AppConfiguration.IsRep set, a customer chosen,
        /// and at least one shipping line, where a null list counts as none.
        /// </summary>
        public bool CanEditShippingFee =>
            !this.IsRedeemMode
            && AppConfiguration.IsRep
            && this.HasCustomer
            && (this.CartShippingLines != null && this.CartShippingLines.Any());

        private WpSmFeeMethod _selectedShippingLineOption;
        public WpSmFeeMethod SelectedShippingLineOption
        {
            get => this._selectedShippingLineOption;
            set
            {
                if (Equals(this._selectedShippingLineOption, value)) return;

                // Raises only its own name; ShippingFee sums CartShippingLines rather than this
                // selection, so choosing an option alone does not change the fee.
                this._selectedShippingLineOption = value;
                this.RaisePropertyChanged(nameof(this.SelectedShippingLineOption));
            }
        }

        public bool HasShippingLineSelectionOptions
        {
            get
            {
                // With prices hidden the shipping section reports no options whatever the lists
                // hold; otherwise a non-empty option list or a non-empty set of cart shipping
                // lines is enough.
                if (!CanViewPrice) return false;

                return !this.ShippingLineSelectionOptions.IsNullOrEmpty()
                       || !this.CartShippingLines.IsNullOrEmpty();
            }
        }

        /// <summary>
        /// Read from the cloud ordering settings on every access and never cached in this view
        /// model.
        /// </summary>
        public int PickupDelayHours => Settings.CloudSettings.Ordering.PickupDelayHours;

        /// <summary>
        /// Starts from midnight today, so the current minutes are dropped, then adds the current
        /// hour plus one plus the delay: at 14:35 with a delay of 2 it gives 17:00 today, and since
        /// AddHours rolls past midnight, 23:10 with the same delay gives 02:00 tomorrow.
        /// </summary>
        public DateTime MinimumPickupDateTime => DateTime.Today.AddHours(DateTime.Now.Hour + 1 + this.PickupDelayHours);

        private Alvevo.Arclight.Base.Core.Models.Alvevo.Pickup _cartPickupDetails;
        public Alvevo.Arclight.Base.Core.Models.Alvevo.Pickup CartPickupDetails
        {
            get => this._cartPickupDetails;
            set
            {
                if (Equals(this._cartPickupDetails, value)) return;

                this._cartPickupDetails = value;
                // The branch text and both pickup flags read this object, so they are raised
                // before its own name.
                this.RaisePropertyChanged(nameof(this.SelectedBranch));
                this.RaisePropertyChanged(nameof(this.HasPickupSelectedBranch));
                this.RaisePropertyChanged(nameof(this.HasSelectedPickupDateTime));
                this.RaisePropertyChanged(nameof(this.CartPickupDetails));
            }
        }

        #region Commands

        public ICommand SelectShippingMethodOptionCommand => new Command(this.SelectShippingMethodOption);

        /// <summary>
        /// Can-execute is false while IsBusy is true, so address selection is unavailable during
        /// background work.
        /// </summary>
        public ICommand SelectDeliveryAddressCommand => new Command(this.SelectDeliveryAddress, () => !this.IsBusy);

        /// <summary>
        /// The async lambda makes the command return to its caller before the date selection
        /// completes; the pickup time command below works the same way.
        /// </summary>
        public ICommand SelectPreferredDeliveryOrPickupDateCommand => new Command(async () => await this.SelectPickupOrDeliveryDate());

        public ICommand SelectPickupTimeCommand => new Command(async () => await this.SelectPickupTimeAsync());

        public ICommand SelectPickupLocationCommand => new Command(this.SelectPickupLocation);

        #endregion
        #endregion

        #region Coupon

        public bool IsCouponEnabled
        {
            get
            {
                // All four conditions must hold: not a minimum stock holding cart, coupons enabled
                // in cloud trade promotion settings, the current user granted apply_coupons, and
                // not a goods received note.
                return !this.IsMinimumStockHoldingCart
                       && Settings.CloudSettings.TradePromotions.EnableCoupons
                       && Session.CurrentUser.Can("apply_coupons")
                       && !this.IsDocumentTypeGoodsReceivedNote;
            }
        }

        private string _couponCode;
        public string CouponCode
        {
            get => this._couponCode;
            set
            {
                if (string.Equals(this._couponCode, value, StringComparison.Ordinal)) return;

                this._couponCode = value;
                this.RaisePropertyChanged(nameof(this.HasCouponCode));
                // ApplyCouponCodeCommand's can-execute reads HasCouponCode, so raising the command
                // name lets views fetch an instance that is enabled as soon as a code is typed.
                this.RaisePropertyChanged(nameof(this.ApplyCouponCodeCommand));
                this.RaisePropertyChanged(nameof(this.CouponCode));
            }
        }

        /// <summary>
        /// Whitespace-only input counts as no code, which keeps the apply command disabled.
        /// </summary>
        public bool HasCouponCode => !string.IsNullOrWhiteSpace(this.CouponCode);

        private ObservableCollection<CouponItemViewModel> _appliedCoupons;
        public ObservableCollection<CouponItemViewModel> AppliedCoupons
        {
            get => this._appliedCoupons;
            set
            {
                // Only replacing the collection raises these names; adding or removing coupons
                // within the same ObservableCollection does not pass through this setter, so
                // HasAppliedCoupons is not raised by that.
                if (Equals(this.AppliedCoupons, value)) return;

                this._appliedCoupons = value;
                this.RaisePropertyChanged(nameof(this.HasAppliedCoupons));
                this.RaisePropertyChanged(nameof(this.UpdateMixedGroupCartItemsPriceCommand));
                this.RaisePropertyChanged(nameof(this.ConfirmCommand));
                this.RaisePropertyChanged(nameof(this.AppliedCoupons));
            }
        }

        /// <summary>
        /// The cart-type check comes first and short-circuits, so AppliedCoupons is not read at all
        /// for a minimum stock holding cart.
        /// </summary>
        public bool HasAppliedCoupons
        {
            /**
             * To disable the coupon, selecting matched price customer group and manual adjust item price,
             * for minimum stock holding cart (class name MSHCart)
             */
            get => !this.IsMinimumStockHoldingCart && this.AppliedCoupons.Any();
        }

        private bool _isCouponApplied;
        public bool IsCouponApplied
        {
            get => this._isCouponApplied;
            set
            {
                if (this._isCouponApplied == value) return;

                this._isCouponApplied = value;
                this.RaisePropertyChanged(nameof(this.IsCouponApplied));
            }
        }

        private string _applyingCouponMessage;
        public string ApplyingCouponMessage
        {
            get => this._applyingCouponMessage;
            set
            {
                if (string.Equals(this._applyingCouponMessage, value, StringComparison.Ordinal)) return;

                this._applyingCouponMessage = value;
                this.RaisePropertyChanged(nameof(this.ApplyingCouponMessage));
            }
        }

        private bool _isCouponNotificationVisible;
        public bool IsCouponNotificationVisible
        {
            get => this._isCouponNotificationVisible;
            // The private setter lets bindings read the flag while only this class can change it.
            private set
            {
                if (this._isCouponNotificationVisible == value) return;

                this._isCouponNotificationVisible = value;
                this.RaisePropertyChanged(nameof(this.IsCouponNotificationVisible));
            }
        }

        public ICommand HideCouponNotificationCommand => new Command(this.HideCouponNotificationCode);

        /// <summary>
        /// Enabled only with a non-blank coupon code and while not busy.
        /// </summary>
        public ICommand ApplyCouponCodeCommand => new Command(this.ApplyCouponCode, () => this.HasCouponCode && !this.IsBusy);

        public ICommand RemoveAppliedCouponCommand => new Command<CouponItemViewModel>(async (couponItemVm) => await this.RemoveAppliedCouponAsync(couponItemVm));

        private bool _isPaymentSupported;
        #endregion

        #region Payment

        public bool IsPaymentSupported
        {
            get => this._isPaymentSupported;
            set
            {
                if (this._isPaymentSupported == value) return;

                this._isPaymentSupported = value;
                this.RaisePropertyChanged(nameof(this.IsPaymentSupported));
            }
        }

        private IPaymentMethod _paymentMethod;
        public IPaymentMethod PaymentMethod
        {
            get => this._paymentMethod;
            set
            {
                if (Equals(this._paymentMethod, value)) return;

                this._paymentMethod = value;
                // HasPaymentMethod is a null check on this value, so it is raised alongside it.
                this.RaisePropertyChanged(nameof(this.HasPaymentMethod));
                this.RaisePropertyChanged(nameof(this.PaymentMethod));
            }
        }

        public bool HasPaymentMethod => this.PaymentMethod != null;

        private DateTime? _paymentValueDate;
        public DateTime? PaymentValueDate
        {
            get => this._paymentValueDate;
            set
            {
                // Nullable Equals treats two nulls as equal, so clearing an already empty value
                // date raises nothing.
                if (this.PaymentValueDate.Equals(value)) return;

                this._paymentValueDate = value;
                this.RaisePropertyChanged(nameof(this.HasPaymentValueDate));
                this.RaisePropertyChanged(nameof(this.PaymentValueDate));
            }
        }

        public bool HasPaymentValueDate => this.PaymentValueDate.HasValue;

        public bool IsMultiPaymentMethodsEnabled
        {
            get
            {
                // Both must hold: the cart's initial status slug is one of the invoice statuses
                // and the current user has the knock_off_payments capability; the initial slug is
                // used, not any later status.
                return WpOrderStatuses.InvoiceStatusSlugs.Contains(this.InitialCartStatusSlug)
                       && Session.CurrentUser.Can("knock_off_payments");
            }
        }

        private IList<DocumentItemViewModel> _multiPaymentMethodItems;
        public IList<DocumentItemViewModel> MultiPaymentMethodItems
        {
            get => this._multiPaymentMethodItems;
            set
            {
                // Same replace-not-mutate rule as the shipping lists; HasPaymentMethodItems is
                // raised only when a different list is assigned.
                if (Equals(this.MultiPaymentMethodItems, value)) return;

                this._multiPaymentMethodItems = value;
                this.RaisePropertyChanged(nameof(this.HasPaymentMethodItems));
                this.RaisePropertyChanged(nameof(this.UpdateMixedGroupCartItemsPriceCommand));
                this.RaisePropertyChanged(nameof(this.ConfirmCommand));
                this.RaisePropertyChanged(nameof(this.MultiPaymentMethodItems));
            }
        }

        private ObservableCollection<DocumentItemViewModel> _displayMultiPaymentMethodItems;
        public ObservableCollection<DocumentItemViewModel> DisplayMultiPaymentMethodItems
        {
            get => this._displayMultiPaymentMethodItems;
            set
            {
                // Raises only its own name, so views showing payment rows bind here rather than to
                // MultiPaymentMethodItems.
                if (Equals(this.DisplayMultiPaymentMethodItems, value)) return;

                this._displayMultiPaymentMethodItems = value;
                this.RaisePropertyChanged(nameof(this.DisplayMultiPaymentMethodItems));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has payment method items.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has payment method items; otherwise, <c>false</c>.
        /// </value>
        public bool HasPaymentMethodItems => !this.MultiPaymentMethodItems.IsNullOrEmpty();

        private decimal _paymentNeededToPay;
        public decimal PaymentNeededToPay
        {
            get => this._paymentNeededToPay;
            set
            {
                // decimal.Equals compares numeric value, so a change of scale alone, such as 10 to
                // 10.00, raises nothing.
                if (decimal.Equals(this._paymentNeededToPay, value)) return;

                this._paymentNeededToPay = value;
                this.RaisePropertyChanged(nameof(this.PaymentNeededToPay));
            }
        }

        private decimal _exceededPaymentAmount;
        /// <summary>
        /// Gets or sets the exceeded payment amount.
        /// </summary>
        /// <value>The exceeded payment amount.</value>
        public decimal ExceededPaymentAmount
        {
            get => this._exceededPaymentAmount;
            set
            {
                if (decimal.Equals(this._exceededPaymentAmount, value)) return;

                this._exceededPaymentAmount = value;
                // IsPaymentExceeded reads this amount, so it is raised first.
                this.RaisePropertyChanged(nameof(this.IsPaymentExceeded));
                this.RaisePropertyChanged(nameof(this.ExceededPaymentAmount));
            }
        }

        /// <summary>
        /// Only a strictly positive amount counts; zero and negative amounts both read as not
        /// exceeded.
        /// </summary>
        public bool IsPaymentExceeded => this.ExceededPaymentAmount > decimal.Zero;

        public ICommand SelectPaymentMethodCommand => new Command(this.SelectPaymentMethod, () => !this.IsBusy);

        /// <summary>
        /// Like payment method selection, adding a payment method is disabled while busy; removal
        /// has no such predicate.
        /// </summary>
        public ICommand AddPaymentMethodCommand => new Command(this.AddMultiPaymentMethod, () => !this.IsBusy);

        public ICommand RemovePaymentMethodCommand => new Command<DocumentItemViewModel>(async item => await this.RemovePaymentMethodAsync(item));

        private bool _isTermsConditionsSectionVisible;
        #endregion

        #region Term & Condition

        public bool IsTermsConditionsSectionVisible
        {
            get => this._isTermsConditionsSectionVisible;
            set
            {
                if (this._isTermsConditionsSectionVisible == value) return;

                this._isTermsConditionsSectionVisible = value;
                this.RaisePropertyChanged(nameof(this.IsTermsConditionsSectionVisible));
            }
        }

        /// <summary>
        /// A missing selection or missing Sections reads as no terms and conditions rather than
        /// throwing.
        /// </summary>
        public bool HasTermsConditions => this.SelectedTermsConditions?.Sections?.Any() ?? false;

        /// <summary>
        /// Counts selected contents across every section: Sum skips a section whose Contents is
        /// null, and null Sections gives 0, so sections with 2 selected, null contents and 1
        /// selected give 3.
        /// </summary>
        public int SelectedTermConditionsCount => this.SelectedTermsConditions?.Sections?.Sum(s => s.Contents?.Count(c => c.IsSelected)) ?? 0;

        /// <summary>
        /// Builds its text from a fixed literal rather than a resource, so three selected contents
        /// show as "3 section contents".
        /// </summary>
        public string TermsAndConditionsText => $"{this.SelectedTermConditionsCount} section contents";

        #endregion
    }
}
