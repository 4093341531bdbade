using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using MvvmCross;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModelDirect : OrderViewModel, IAddToCartContainer, ICongratulationPageConsumer
    {
        private int ovi;
        public int OrderNotesCount { get => ovi; set => SetProperty(ref ovi, value); }

        private string ovj;
        public string SelectedDocumentType
        {
            get => ovj;
            set
            {
                // Ordinal comparison, so values that differ only in case or culture still count as
                // a change and raise a notification.
                if (string.Equals(ovj, value, StringComparison.Ordinal)) return;
                ovj = value;
                this.RaisePropertyChanged(nameof(SelectedDocumentType));
            }
        }

        private bool ovk;
        public bool ShouldShowDocumentType
        {
            get => ovk;
            set => SetProperty(ref ovk, value);
        }

        /// <summary>
        /// False when the order has no coupon list as well as when the list is empty.
        /// </summary>
        public bool HasCouponUsed => CouponLineItems?.Any() == true;

        public IList<WpCouponLineItem> CouponLineItems => InitialParameter.Order.CouponLineItems;

        private bool ovl;
        public bool IsSalesReturnOder
        {
            get => ovl;
            set
            {
                if (ovl == value) return;
                ovl = value;
                // Reward availability depends on this flag, so it is raised as well.
                RaisePropertyChanged(nameof(IsRewardAvailable));
                RaisePropertyChanged(nameof(IsSalesReturnOder));
            }
        }

        private bool ovm;
        public bool IsPriceAvailableSalesReturn
        {
            get => ovm;
            // Several price and footer related values depend on this flag. All of them are raised
            // before the property itself.
            protected set
            {
                if (ovm == value) return;
                ovm = value;
                RaisePropertyChanged(nameof(IsViewingRedeemHistory));
                RaisePropertyChanged(nameof(IsFooterVisible));
                RaisePropertyChanged(nameof(ShouldShowPricesRelatedInformation));
                RaisePropertyChanged(nameof(HasShippingFee));
                RaisePropertyChanged(nameof(HasInsuranceFee));
                RaisePropertyChanged(nameof(HasPaymentFee));
                RaisePropertyChanged(nameof(IsPriceAvailableSalesReturn));
            }
        }

        private bool ovn;
        public bool ShowTotalPriceInListing
        {
            get => ovn;
            private set => SetProperty(ref ovn, value);
        }

        private bool ovo;
        public bool ShowPriceInListing
        {
            get => ovo;
            private set => SetProperty(ref ovo, value);
        }

        private string ovp;
        public string FromBranch
        {
            get => ovp;
            private set
            {
                if (string.Equals(ovp, value, StringComparison.Ordinal)) return;
                ovp = value;
                // HasFromBranch is derived from this value, so it is raised first.
                this.RaisePropertyChanged(nameof(HasFromBranch));
                this.RaisePropertyChanged(nameof(FromBranch));
            }
        }

        private string ovq;
        public string ToBranch
        {
            get => ovq;
            set
            {
                if (string.Equals(ovq, value, StringComparison.Ordinal)) return;
                ovq = value;
                // HasToBranch is derived from this value, so it is raised first.
                this.RaisePropertyChanged(nameof(HasToBranch));
                this.RaisePropertyChanged(nameof(ToBranch));
            }
        }

        /// <summary>
        /// Null and empty both count as no branch. Whitespace counts as a branch here, unlike the
        /// driver fields below.
        /// </summary>
        public bool HasFromBranch => !string.IsNullOrEmpty(FromBranch);

        public bool HasToBranch => !string.IsNullOrEmpty(ToBranch);

        /// <summary>
        /// A new command instance is returned on every read.
        /// </summary>
        public ICommand ViewAllNotesCommand => new Command(ViewAllNotesAsync);

        /// <summary>
        /// The async result is awaited inside the handler, so Command itself does not wait for it.
        /// </summary>
        public ICommand ViewAttachmentCommand => new Command<OrderNoteItemViewModel>(async (o) => await ViewAttachmentAsync(o));

        public bool HasAttachment => InitialParameter?.Order?.Attachments?.Any() == true;

        private ObservableCollection<LineItemViewModel> ovr;
        /// <summary>
        /// Every total, discount, weight, count and pending-product value is derived from Items, so
        /// replacing the collection raises all of them. The check is reference equality. Adding or
        /// removing items inside the same collection raises none of these, so a full refresh needs
        /// a new collection.
        /// </summary>
        public ObservableCollection<LineItemViewModel> Items
        {
            get => ovr;
            set
            {
                if (Equals(Items, value)) return;
                ovr = value;

                RaisePropertyChanged(nameof(Total));
                RaisePropertyChanged(nameof(TotalText));

                RaisePropertyChanged(nameof(TotalDiscount));
                RaisePropertyChanged(nameof(IsDiscounted));

                RaisePropertyChanged(nameof(TaxInclusiveTotal));

                RaisePropertyChanged(nameof(TotalProductWeight));
                RaisePropertyChanged(nameof(HasTotalProductWeight));
                RaisePropertyChanged(nameof(TotalProductWeightDisplay));

                RaisePropertyChanged(nameof(ItemCount));

                RaisePropertyChanged(nameof(PendingProductsCount));
                RaisePropertyChanged(nameof(WarningMessagePendingProduct));
                RaisePropertyChanged(nameof(IsWarningMessageVisible));

                RaisePropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Quantities are decimal, so fractional amounts add up as they are. For example, 2 and 1.5
        /// give 3.5.
        /// </summary>
        public decimal ItemCount => Items.Sum(i => i.Quantity);

        private IEnumerable<WpLineItem> ovs;
        public IEnumerable<WpLineItem> ChildItems
        {
            get => ovs;
            set
            {
                if (Equals(ChildItems, value)) return;
                ovs = value;
                RaisePropertyChanged(nameof(ChildItems));
            }
        }

        public ICommand SelectItemCommand => new Command<LineItemViewModel>((item) => SelectItem(item));


        private string ovt;
        public string DeliveryAddress
        {
            get => ovt;
            set
            {
                if (string.Equals(ovt, value, StringComparison.Ordinal)) return;
                ovt = value;
                this.RaisePropertyChanged(nameof(DeliveryAddress));
            }
        }

        public bool ShouldShowDeliveryAddress
        {
            get
            {
                // Orders in an inventory status never show the delivery address, and neither do
                // direct B2C orders.
                var hideForStatus = WpOrderStatuses.InventoryStatusSlugs.Any(i => i == OrderStatusSlug);
                return !IsDirectB2C && !hideForStatus;
            }
        }

        private DateTime? ovu;
        public DateTime? DeliveryDate
        {
            get => ovu;
            set
            {
                if (Equals(DeliveryDate, value)) return;
                ovu = value;
                this.RaisePropertyChanged(nameof(DeliveryDate));
            }
        }

        /// <summary>
        /// Shown only outside direct B2C, and only when delivery date selection is enabled in the
        /// cloud ordering settings.
        /// </summary>
        public bool DeliveryDateVisibility => !IsDirectB2C && Settings.CloudSettings.Ordering.EnableDeliveryDateSelect;

        private DateTime? ovv;
        public DateTime? PickupDateTime
        {
            get => ovv;
            set
            {
                if (Equals(PickupDateTime, value)) return;
                ovv = value;
                this.RaisePropertyChanged(nameof(PickupDateTime));
            }
        }

        private string ovw;
        public string PickupBranch
        {
            get => ovw;
            set
            {
                if (string.Equals(ovw, value, StringComparison.Ordinal)) return;
                ovw = value;
                this.RaisePropertyChanged(nameof(PickupBranch));
            }
        }

        private bool ovx;
        public bool IsPickupMethodSelected
        {
            get => ovx;
            set
            {
                if (ovx == value) return;
                ovx = value;
                this.RaisePropertyChanged(nameof(IsPickupMethodSelected));
            }
        }

        private string ovy;
        public string DriverName
        {
            get => ovy;
            set
            {
                if (string.Equals(ovy, value, StringComparison.Ordinal)) return;
                ovy = value;
                this.RaisePropertyChanged(nameof(HasDriverName));
                this.RaisePropertyChanged(nameof(HasDeliveryDetails));
                this.RaisePropertyChanged(nameof(DriverName));
            }
        }

        /// <summary>
        /// Whitespace-only names count as missing.
        /// </summary>
        public bool HasDriverName => !string.IsNullOrWhiteSpace(DriverName);

        private string ovz;
        public string DriverPhoneNumber
        {
            get => ovz;
            set
            {
                if (string.Equals(ovz, value, StringComparison.Ordinal)) return;
                ovz = value;
                this.RaisePropertyChanged(nameof(HasDriverPhoneNumber));
                this.RaisePropertyChanged(nameof(HasDeliveryDetails));
                // The command is created anew on every read. Raising it here makes bindings fetch
                // a fresh command after the phone number changes.
                this.RaisePropertyChanged(nameof(CallDriverCommand));
                this.RaisePropertyChanged(nameof(DriverPhoneNumber));
            }
        }

        public bool HasDriverPhoneNumber => !string.IsNullOrWhiteSpace(DriverPhoneNumber);

        /// <summary>
        /// The delivery section shows when any one of the five details is present. Each of their
        /// setters therefore also raises HasDeliveryDetails.
        /// </summary>
        public bool HasDeliveryDetails => HasDriverName || HasDriverPhoneNumber || HasEstimatedTimeOfArrival || HasTrackingUrl || HasVehicleNumber;

        private DateTime? owa;
        public DateTime? EstimatedTimeOfArrival
        {
            get => owa;
            set
            {
                if (Equals(EstimatedTimeOfArrival, value)) return;
                owa = value;
                this.RaisePropertyChanged(nameof(HasEstimatedTimeOfArrival));
                this.RaisePropertyChanged(nameof(HasDeliveryDetails));
                this.RaisePropertyChanged(nameof(EstimatedTimeOfArrival));
            }
        }

        /// <summary>
        /// Any value, including DateTime.MinValue, counts as present.
        /// </summary>
        public bool HasEstimatedTimeOfArrival => EstimatedTimeOfArrival.HasValue;

        private string owb;
        public string VehicleNumber
        {
            get => owb;
            set
            {
                if (string.Equals(owb, value, StringComparison.Ordinal)) return;
                owb = value;
                this.RaisePropertyChanged(nameof(HasVehicleNumber));
                this.RaisePropertyChanged(nameof(HasDeliveryDetails));
                this.RaisePropertyChanged(nameof(VehicleNumber));
            }
        }

        public bool HasVehicleNumber => !string.IsNullOrWhiteSpace(VehicleNumber);

        private string owc;
        public string TrackingUrl
        {
            get => owc;
            set
            {
                if (string.Equals(owc, value, StringComparison.Ordinal)) return;
                owc = value;
                this.RaisePropertyChanged(nameof(HasTrackingUrl));
                this.RaisePropertyChanged(nameof(HasDeliveryDetails));
                // Raised so bindings fetch a fresh command after the tracking URL changes.
                this.RaisePropertyChanged(nameof(TrackOrderCommand));
                this.RaisePropertyChanged(nameof(TrackingUrl));
            }
        }

        public bool HasTrackingUrl => !string.IsNullOrWhiteSpace(TrackingUrl);

        public ICommand CallDriverCommand => new Command(CallDriver);

        public ICommand TrackOrderCommand => new Command(TrackOrder);

        /// <summary>
        /// The service is queried on every read, so each binding refresh asks for the sorted
        /// enabled shipping zones again.
        /// </summary>
        public IList<WpSmFeeZone> ShippingFeeZones => _feeService.GetSortedEnabledZones(FeeLinesType.Shipping);

        private decimal owd;
        public decimal ShippingFee
        {
            get => owd;
            set
            {
                if (Equals(owd, value)) return;
                owd = value;
                // Shipping feeds the tax-inclusive total and the discount figures, so those are
                // raised along with it.
                this.RaisePropertyChanged(nameof(TaxInclusiveTotal));
                this.RaisePropertyChanged(nameof(TotalDiscount));
                this.RaisePropertyChanged(nameof(IsDiscounted));
                this.RaisePropertyChanged(nameof(ShippingFee));
            }
        }

        /// <summary>
        /// All three must hold: prices may be shown, at least one enabled shipping zone exists, and
        /// prices are available for a sales return.
        /// </summary>
        public bool HasShippingFee => ShouldShowPricesRelatedInformation && ShippingFeeZones?.Any() == true && IsPriceAvailableSalesReturn;

        public bool HasShippingLine => SelectedShippingLine != null;

        private WpOrderFeeLine owe;
        public WpOrderFeeLine SelectedShippingLine
        {
            get => owe;
            set
            {
                if (Equals(owe, value)) return;
                owe = value;
                this.RaisePropertyChanged(nameof(HasShippingLine));
                this.RaisePropertyChanged(nameof(SelectedShippingLine));
            }
        }

        private decimal owf;
        public decimal InsuranceFee
        {
            get => owf;
            set
            {
                if (Equals(owf, value)) return;
                owf = value;
                // Insurance affects the discount figures, so they are re-raised here.
                this.RaisePropertyChanged(nameof(TotalDiscount));
                this.RaisePropertyChanged(nameof(IsDiscounted));
                this.RaisePropertyChanged(nameof(InsuranceFee));
            }
        }

        private bool owg;
        public bool HasInsuranceLines
        {
            get => owg;
            set
            {
                if (owg == value) return;
                owg = value;
                this.RaisePropertyChanged(nameof(HasInsuranceFee));
                this.RaisePropertyChanged(nameof(HasInsuranceLines));
            }
        }

        /// <summary>
        /// The fee is shown when insurance is enabled globally or the order already carries
        /// insurance lines, still subject to the two price conditions.
        /// </summary>
        public bool HasInsuranceFee => ShouldShowPricesRelatedInformation && (Settings.CloudSettings.Ordering.EnableInsuranceFee || HasInsuranceLines) && IsPriceAvailableSalesReturn;

        private IPaymentMethod owh;
        public IPaymentMethod PaymentMethod
        {
            get => owh;
            set
            {
                if (Equals(owh, value)) return;
                owh = value;
                this.RaisePropertyChanged(nameof(HasPaymentMethod));
                this.RaisePropertyChanged(nameof(PaymentMethod));
            }
        }

        private DateTime? owi;
        public DateTime? PaymentValueDate
        {
            get => owi;
            set
            {
                if (Equals(PaymentValueDate, value)) return;
                owi = value;
                this.RaisePropertyChanged(nameof(HasPaymentValueDate));
                this.RaisePropertyChanged(nameof(PaymentValueDate));
            }
        }

        public bool HasPaymentValueDate => PaymentValueDate.HasValue;

        private decimal owj;
        public decimal PaymentFee
        {
            get => owj;
            set
            {
                if (Equals(owj, value)) return;
                owj = value;
                this.RaisePropertyChanged(nameof(HasPaymentFee));
                this.RaisePropertyChanged(nameof(PaymentFee));
            }
        }

        /// <summary>
        /// Only a positive fee is shown; zero or a negative amount hides the row.
        /// </summary>
        public bool HasPaymentFee => ShouldShowPricesRelatedInformation && PaymentFee > 0;

        public bool HasPaymentMethod => PaymentMethod != null;

        private ObservableCollection<DocumentItemViewModel> owk;
        public ObservableCollection<DocumentItemViewModel> DisplayMultiPaymentMethodItems
        {
            get => owk;
            set
            {
                if (Equals(DisplayMultiPaymentMethodItems, value)) return;
                owk = value;
                this.RaisePropertyChanged(nameof(DisplayMultiPaymentMethodItems));
            }
        }

        private IList<DocumentItemViewModel> owl;
        public IList<DocumentItemViewModel> MultiPaymentMethodItems
        {
            get => owl;
            set
            {
                if (Equals(MultiPaymentMethodItems, value)) return;
                owl = value;
                this.RaisePropertyChanged(nameof(HasMultiPaymentMethodItems));
                this.RaisePropertyChanged(nameof(MultiPaymentMethodItems));
            }
        }

        public bool HasMultiPaymentMethodItems => MultiPaymentMethodItems.Count > 0;

        public bool HasTermsConditions => SelectedTermsConditions?.Sections?.Any() == true;

        /// <summary>
        /// Sections whose Contents is null add nothing, and a null template or null section list
        /// gives 0. For example, two sections with 3 and 2 contents give 5.
        /// </summary>
        public int SelectedTermConditionsCount => SelectedTermsConditions?.Sections?.Sum(s => s.Contents?.Count()) ?? 0;

        /// <summary>
        /// With the example above, this gives "5 section contents".
        /// </summary>
        public string TermsAndConditionsText => $"{SelectedTermConditionsCount} section contents";

        private WpCloudPdfTemplate owm;
        public WpCloudPdfTemplate SelectedTermsConditions
        {
            get => owm;
            set
            {
                if (Equals(owm, value)) return;
                owm = value;
                this.RaisePropertyChanged(nameof(HasTermsConditions));
                this.RaisePropertyChanged(nameof(SelectedTermConditionsCount));
                this.RaisePropertyChanged(nameof(TermsAndConditionsText));
                this.RaisePropertyChanged(nameof(SelectedTermsConditions));
            }
        }

        /// <summary>
        /// Points earned are shown only for direct B2C orders.
        /// </summary>
        public bool IsPointsEarnedVisible => IsDirectB2C;

        /// <summary>
        /// Only B2B, non-submission orders that can be restored, are not drafts, are not editable
        /// here, and are outside inventory and redeem mode qualify. The status must also be a
        /// quotation status or one of the configured filter statuses. A null status slug is
        /// compared as an empty string.
        /// </summary>
        public bool IsPlaceThisOrderAgainVisible => IsB2B && !IsSubmissionOrder
                                                          && CanRestoreOrder && !InitialParameter.Order.IsDraftOrder
                                                          && !CanEditThisOrder && !AppConfiguration.IsInventory && !IsRedeemMode
                                                          && (WpOrderStatuses.QuotationStatusSlugs.Contains(InitialParameter.Order.StatusSlug ?? "") || Settings.CloudSettings.Ordering.OrderStatusesInFilterList.Contains(InitialParameter.Order.StatusSlug ?? ""));

        /// <summary>
        /// Hidden in inventory builds and while redeeming.
        /// </summary>
        public bool IsOrderAgainVisible => !AppConfiguration.IsInventory && !IsRedeemMode;

        /// <summary>
        /// Requires a restorable, non-draft order that can be edited.
        /// </summary>
        public bool IsEditOrderAgainVisible => CanRestoreOrder && !InitialParameter.Order.IsDraftOrder && CanEditThisOrder;

        /// <summary>
        /// This is the same status rule as IsPlaceThisOrderAgainVisible, but it is used when the
        /// edit action is shown. So it requires IsEditOrderAgainVisible and does not check redeem
        /// mode.
        /// </summary>
        public bool IsPlaceThisOrderAgainVisibleInEditOrder => IsB2B && !IsSubmissionOrder
                                                                     && CanRestoreOrder && !InitialParameter.Order.IsDraftOrder
                                                                     && IsEditOrderAgainVisible && !AppConfiguration.IsInventory
                                                                     && (WpOrderStatuses.QuotationStatusSlugs.Contains(InitialParameter.Order.StatusSlug ?? "") || Settings.CloudSettings.Ordering.OrderStatusesInFilterList.Contains(InitialParameter.Order.StatusSlug ?? ""));

        /// <summary>
        /// Drafts get the restore action instead of the reorder and edit actions.
        /// </summary>
        public bool IsRestoreDraftOrderVisible => CanRestoreOrder && InitialParameter.Order.IsDraftOrder;

        /// <summary>
        /// Hidden on the confirmation screen and for payment-related orders, even when the order is
        /// otherwise editable.
        /// </summary>
        public bool IsEditOrderOnlyVisible => IsClickee && Mode != Mode.Confirmation
                                                        && !IsOrderPaymentRelated && IsOrderEditable;

        /// <summary>
        /// The place-order footer appears only on the confirmation screen, and never for pending or
        /// draft orders.
        /// </summary>
        public bool IsPlaceOrderFooterVisible => Mode == Mode.Confirmation
                                                 && !InitialParameter.Order.IsPendingOrder
                                                 && !InitialParameter.Order.IsDraftOrder;

        private bool own;
        public bool IsEpodEnabled
        {
            get => own;
            set
            {
                if (own == value) return;
                own = value;
                this.RaisePropertyChanged(nameof(IsEpodEnabled));
            }
        }

        private bool owo;
        public bool IsPayNowButtonVisible
        {
            get => owo;
            set
            {
                if (owo == value) return;
                owo = value;
                this.RaisePropertyChanged(nameof(IsPayNowButtonVisible));
            }
        }

        private string owp;
        public string SelectedPostDocumentOption
        {
            get => owp;
            set
            {
                if (string.Equals(owp, value, StringComparison.Ordinal)) return;
                owp = value;
                // Raised so bindings fetch a fresh command after the selection changes.
                this.RaisePropertyChanged(nameof(ConfirmPostDocumentSelectionChangeCommand));
                this.RaisePropertyChanged(nameof(SelectedPostDocumentOption));
            }
        }

        private bool owq;
        public bool IsPostDocumentOptionVisible
        {
            get => owq;
            set
            {
                if (owq == value) return;
                owq = value;
                // Customer details visibility depends on this flag, so it is raised too.
                this.RaisePropertyChanged(nameof(IsCustomerDetailsVisible));
                this.RaisePropertyChanged(nameof(IsPostDocumentOptionVisible));
            }
        }


        private ObservableCollection<PostDocumentTypeSelectionItemViewModel> owr;
        public ObservableCollection<PostDocumentTypeSelectionItemViewModel> PostDocumentOptions
        {
            get => owr;
            set
            {
                if (Equals(PostDocumentOptions, value)) return;
                owr = value;
                // Both commands are re-raised so bindings pick them up again when the option list
                // is replaced.
                this.RaisePropertyChanged(nameof(PostDocumentSelectionCommand));
                this.RaisePropertyChanged(nameof(ShowPostDocumentCommand));
                this.RaisePropertyChanged(nameof(PostDocumentOptions));
            }
        }

        public ICommand PlaceOrderCommand => new Command(() => PlaceOrder());

        public ICommand RestoreToCartCommand => new Command(RestoreToCart);

        public ICommand EditOrderCommand => new Command(RestoreOrderToEdit);

        public ICommand ConfirmPostDocumentSelectionChangeCommand => new Command(ConfirmPostDocumentSelectionChange);

        public ICommand GoToEpodAttachmentsPageCommand => new Command(async () => await GoToEpodAttachmentsPageAsync());
    }
}
