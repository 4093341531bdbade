/*
 * Holds the bindable state of the order details screen: line items, branches, delivery and pickup
 * details, driver tracking, fees, payment, terms and the flags that show or hide footer actions.
 * Most properties keep a backing field, and their setters return early on an equal value.
 * Otherwise a setter stores the value and raises change notices for itself and for the computed
 * properties that read it, so views bound to flags such as HasDeliveryDetails or HasInsuranceFee
 * refresh. Computed properties read InitialParameter.Order, Settings.CloudSettings and members
 * from other parts of the class, and they depend on these setters to announce changes. Each
 * command property builds a new Command on every read, wrapping a handler defined elsewhere in the
 * class.
 */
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
        private int _orderNotesCount;
        public int OrderNotesCount { get => _orderNotesCount; set => SetProperty(ref _orderNotesCount, value); }

        private string _selectedDocumentType;
        /// <summary>
        /// The comparison is ordinal, so it is case-sensitive: switching from "Invoice" to
        /// "invoice" counts as a change and raises a notice.
        /// </summary>
        public string SelectedDocumentType
        {
            get => _selectedDocumentType;
            set
            {
                if (string.Equals(_selectedDocumentType, value, StringComparison.Ordinal)) return;
                _selectedDocumentType = value;
                this.RaisePropertyChanged(nameof(SelectedDocumentType));
            }
        }

        private bool _shouldShowDocumentType;
        public bool ShouldShowDocumentType
        {
            get => _shouldShowDocumentType;
            set => SetProperty(ref _shouldShowDocumentType, value);
        }

        /// <summary>
        /// The `== true` turns a null result from `?.Any()` into false, so a null list and an empty
        /// list both report no coupon.
        /// </summary>
        public bool HasCouponUsed => CouponLineItems?.Any() == true;

        /// <summary>
        /// Reads the list from InitialParameter.Order on every access without a null check, so
        /// InitialParameter and its Order must be set before this or HasCouponUsed is evaluated.
        /// </summary>
        public IList<WpCouponLineItem> CouponLineItems => InitialParameter.Order.CouponLineItems;

        private bool _isSalesReturnOder;
        /// <summary>
        /// Also notifies IsRewardAvailable, so bindings to that property re-read it whenever this
        /// flag flips.
        /// </summary>
        public bool IsSalesReturnOder
        {
            get => _isSalesReturnOder;
            set
            {
                if (_isSalesReturnOder == value) return;
                _isSalesReturnOder = value;
                RaisePropertyChanged(nameof(IsRewardAvailable));
                RaisePropertyChanged(nameof(IsSalesReturnOder));
            }
        }

        private bool _isPriceAvailableSalesReturn;
        /// <summary>
        /// The setter is protected, so only this class hierarchy can change it. A change notifies
        /// six dependents: HasShippingFee and HasInsuranceFee both AND this flag in, so false hides
        /// both fees whatever the settings say.
        /// </summary>
        public bool IsPriceAvailableSalesReturn
        {
            get => _isPriceAvailableSalesReturn;
            protected set
            {
                if (_isPriceAvailableSalesReturn == value) return;
                _isPriceAvailableSalesReturn = value;
                RaisePropertyChanged(nameof(IsViewingRedeemHistory));
                RaisePropertyChanged(nameof(IsFooterVisible));
                RaisePropertyChanged(nameof(ShouldShowPricesRelatedInformation));
                RaisePropertyChanged(nameof(HasShippingFee));
                RaisePropertyChanged(nameof(HasInsuranceFee));
                RaisePropertyChanged(nameof(HasPaymentFee));
                RaisePropertyChanged(nameof(IsPriceAvailableSalesReturn));
            }
        }

        private bool _showTotalPriceInListing;
        public bool ShowTotalPriceInListing
        {
            get => _showTotalPriceInListing;
            private set => SetProperty(ref _showTotalPriceInListing, value);
        }

        private bool _showPriceInListing;
        public bool ShowPriceInListing
        {
            get => _showPriceInListing;
            private set => SetProperty(ref _showPriceInListing, value);
        }

        private string _fromBranch;
        /// <summary>
        /// The setter is private, so only this class assigns the source branch. HasFromBranch is
        /// notified before the branch itself.
        /// </summary>
        public string FromBranch
        {
            get => _fromBranch;
            private set
            {
                if (string.Equals(_fromBranch, value, StringComparison.Ordinal)) return;
                _fromBranch = value;
                this.RaisePropertyChanged(nameof(HasFromBranch));
                this.RaisePropertyChanged(nameof(FromBranch));
            }
        }

        private string _toBranch;
        public string ToBranch
        {
            get => _toBranch;
            set
            {
                if (string.Equals(_toBranch, value, StringComparison.Ordinal)) return;
                _toBranch = value;
                this.RaisePropertyChanged(nameof(HasToBranch));
                this.RaisePropertyChanged(nameof(ToBranch));
            }
        }

        /// <summary>
        /// Uses IsNullOrEmpty, so a branch of " " still counts as present. The driver and vehicle
        /// checks below use IsNullOrWhiteSpace and treat blanks as absent.
        /// </summary>
        public bool HasFromBranch => !string.IsNullOrEmpty(FromBranch);

        public bool HasToBranch => !string.IsNullOrEmpty(ToBranch);

        public ICommand ViewAllNotesCommand => new Command(ViewAllNotesAsync);

        /// <summary>
        /// The binding passes the tapped note item in as the command parameter, and it goes
        /// straight to ViewAttachmentAsync.
        /// </summary>
        public ICommand ViewAttachmentCommand => new Command<OrderNoteItemViewModel>(async (o) => await ViewAttachmentAsync(o));

        /// <summary>
        /// Null-safe at every step, so a missing parameter, order or attachment list gives false
        /// instead of throwing.
        /// </summary>
        public bool HasAttachment => InitialParameter?.Order?.Attachments?.Any() == true;

        private ObservableCollection<LineItemViewModel> _items;
        /// <summary>
        /// Equals on a collection compares references, so the totals, weight, count and warning
        /// notices fire only when a different collection instance is assigned. Adding or removing
        /// items inside the current collection does not raise them from here.
        /// </summary>
        public ObservableCollection<LineItemViewModel> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value)) return;
                _items = value;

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
        /// Sums the decimal quantities, so items with quantities 2 and 1.5 give 3.5. Items must be
        /// assigned before this is read, because Sum on a null source throws.
        /// </summary>
        public decimal ItemCount => Items.Sum(i => i.Quantity);

        private IEnumerable<WpLineItem> _childItems;
        /// <summary>
        /// Holds raw order line items rather than view models, and notifies only itself because no
        /// computed property in this part of the class reads it.
        /// </summary>
        public IEnumerable<WpLineItem> ChildItems
        {
            get => _childItems;
            set
            {
                if (Equals(ChildItems, value)) return;
                _childItems = value;
                RaisePropertyChanged(nameof(ChildItems));
            }
        }

        /// <summary>
        /// A new Command is built on every read, with the tapped line item passed through to
        /// SelectItem.
        /// </summary>
        public ICommand SelectItemCommand => new Command<LineItemViewModel>((item) => SelectItem(item));


        private string _deliveryAddress;
        public string DeliveryAddress
        {
            get => _deliveryAddress;
            set
            {
                if (string.Equals(_deliveryAddress, value, StringComparison.Ordinal)) return;
                _deliveryAddress = value;
                this.RaisePropertyChanged(nameof(DeliveryAddress));
            }
        }

        /// <summary>
        /// Computed on every read and never notified from this part of the class. The address is
        /// hidden for direct B2C orders and for any order whose status slug is in the inventory
        /// status list.
        /// </summary>
        public bool ShouldShowDeliveryAddress
        {
            get
            {
                var hideForStatus = WpOrderStatuses.InventoryStatusSlugs.Any(i => i == OrderStatusSlug);
                return !IsDirectB2C && !hideForStatus;
            }
        }

        private DateTime? _deliveryDate;
        public DateTime? DeliveryDate
        {
            get => _deliveryDate;
            set
            {
                // Equals on the nullable value treats null and null as equal, so clearing an
                // already empty date raises no notice.
                if (Equals(DeliveryDate, value)) return;
                _deliveryDate = value;
                this.RaisePropertyChanged(nameof(DeliveryDate));
            }
        }

        /// <summary>
        /// Shown only for non-B2C orders when delivery date selection is on in the cloud ordering
        /// settings. Settings.CloudSettings.Ordering must be loaded before this is read.
        /// </summary>
        public bool DeliveryDateVisibility => !IsDirectB2C && Settings.CloudSettings.Ordering.EnableDeliveryDateSelect;

        private DateTime? _pickupDateTime;
        public DateTime? PickupDateTime
        {
            get => _pickupDateTime;
            set
            {
                if (Equals(PickupDateTime, value)) return;
                _pickupDateTime = value;
                this.RaisePropertyChanged(nameof(PickupDateTime));
            }
        }

        private string _pickupBranch;
        public string PickupBranch
        {
            get => _pickupBranch;
            set
            {
                if (string.Equals(_pickupBranch, value, StringComparison.Ordinal)) return;
                _pickupBranch = value;
                this.RaisePropertyChanged(nameof(PickupBranch));
            }
        }

        private bool _isPickupMethodSelected;
        public bool IsPickupMethodSelected
        {
            get => _isPickupMethodSelected;
            set
            {
                if (_isPickupMethodSelected == value) return;
                _isPickupMethodSelected = value;
                this.RaisePropertyChanged(nameof(IsPickupMethodSelected));
            }
        }

        private string _driverName;
        public string DriverName
        {
            get => _driverName;
            set
            {
                if (string.Equals(_driverName, value, StringComparison.Ordinal)) return;
                _driverName = value;
                // Raises HasDriverName and HasDeliveryDetails first, so the driver section can
                // appear or hide as soon as a name arrives.
                this.RaisePropertyChanged(nameof(HasDriverName));
                this.RaisePropertyChanged(nameof(HasDeliveryDetails));
                this.RaisePropertyChanged(nameof(DriverName));
            }
        }

        /// <summary>
        /// A name made only of spaces counts as missing.
        /// </summary>
        public bool HasDriverName => !string.IsNullOrWhiteSpace(DriverName);

        private string _driverPhoneNumber;
        public string DriverPhoneNumber
        {
            get => _driverPhoneNumber;
            set
            {
                if (string.Equals(_driverPhoneNumber, value, StringComparison.Ordinal)) return;
                _driverPhoneNumber = value;
                this.RaisePropertyChanged(nameof(HasDriverPhoneNumber));
                this.RaisePropertyChanged(nameof(HasDeliveryDetails));
                // Raising CallDriverCommand makes bindings read the property again, which returns
                // a fresh command built for the new number.
                this.RaisePropertyChanged(nameof(CallDriverCommand));
                this.RaisePropertyChanged(nameof(DriverPhoneNumber));
            }
        }

        public bool HasDriverPhoneNumber => !string.IsNullOrWhiteSpace(DriverPhoneNumber);

        /// <summary>
        /// True if any one of the five delivery fields is present, so a vehicle number alone is
        /// enough. Each of those five setters raises this property.
        /// </summary>
        public bool HasDeliveryDetails => HasDriverName || HasDriverPhoneNumber || HasEstimatedTimeOfArrival || HasTrackingUrl || HasVehicleNumber;

        private DateTime? _estimatedTimeOfArrival;
        public DateTime? EstimatedTimeOfArrival
        {
            get => _estimatedTimeOfArrival;
            set
            {
                if (Equals(EstimatedTimeOfArrival, value)) return;
                _estimatedTimeOfArrival = value;
                this.RaisePropertyChanged(nameof(HasEstimatedTimeOfArrival));
                this.RaisePropertyChanged(nameof(HasDeliveryDetails));
                this.RaisePropertyChanged(nameof(EstimatedTimeOfArrival));
            }
        }

        /// <summary>
        /// Any assigned time counts, including one in the past.
        /// </summary>
        public bool HasEstimatedTimeOfArrival => EstimatedTimeOfArrival.HasValue;

        private string _vehicleNumber;
        public string VehicleNumber
        {
            get => _vehicleNumber;
            set
            {
                if (string.Equals(_vehicleNumber, value, StringComparison.Ordinal)) return;
                _vehicleNumber = value;
                this.RaisePropertyChanged(nameof(HasVehicleNumber));
                this.RaisePropertyChanged(nameof(HasDeliveryDetails));
                this.RaisePropertyChanged(nameof(VehicleNumber));
            }
        }

        public bool HasVehicleNumber => !string.IsNullOrWhiteSpace(VehicleNumber);

        private string _trackingUrl;
        public string TrackingUrl
        {
            get => _trackingUrl;
            set
            {
                if (string.Equals(_trackingUrl, value, StringComparison.Ordinal)) return;
                _trackingUrl = value;
                this.RaisePropertyChanged(nameof(HasTrackingUrl));
                this.RaisePropertyChanged(nameof(HasDeliveryDetails));
                // Raising TrackOrderCommand makes bindings pick up a new command instance for the
                // new URL.
                this.RaisePropertyChanged(nameof(TrackOrderCommand));
                this.RaisePropertyChanged(nameof(TrackingUrl));
            }
        }

        public bool HasTrackingUrl => !string.IsNullOrWhiteSpace(TrackingUrl);

        public ICommand CallDriverCommand => new Command(CallDriver);

        public ICommand TrackOrderCommand => new Command(TrackOrder);

        /// <summary>
        /// Asks the fee service on every read, so each evaluation of HasShippingFee calls
        /// GetSortedEnabledZones again.
        /// </summary>
        public IList<WpSmFeeZone> ShippingFeeZones => _feeService.GetSortedEnabledZones(FeeLinesType.Shipping);

        private decimal _shippingFee;
        public decimal ShippingFee
        {
            get => _shippingFee;
            set
            {
                // Decimal equality ignores scale, so going from 5.0 to 5.00 is no change. A real
                // change notifies the total and the discount values that include the shipping fee.
                if (Equals(_shippingFee, value)) return;
                _shippingFee = value;
                this.RaisePropertyChanged(nameof(TaxInclusiveTotal));
                this.RaisePropertyChanged(nameof(TotalDiscount));
                this.RaisePropertyChanged(nameof(IsDiscounted));
                this.RaisePropertyChanged(nameof(ShippingFee));
            }
        }

        /// <summary>
        /// All three must hold: price details are shown, at least one enabled shipping zone exists,
        /// and prices are available for sales returns. The fee amount plays no part, so ShippingFee
        /// does not raise this.
        /// </summary>
        public bool HasShippingFee => ShouldShowPricesRelatedInformation && ShippingFeeZones?.Any() == true && IsPriceAvailableSalesReturn;

        /// <summary>
        /// Derived from the selected line alone; its setter raises this.
        /// </summary>
        public bool HasShippingLine => SelectedShippingLine != null;

        private WpOrderFeeLine _selectedShippingLine;
        public WpOrderFeeLine SelectedShippingLine
        {
            get => _selectedShippingLine;
            set
            {
                if (Equals(_selectedShippingLine, value)) return;
                _selectedShippingLine = value;
                this.RaisePropertyChanged(nameof(HasShippingLine));
                this.RaisePropertyChanged(nameof(SelectedShippingLine));
            }
        }

        private decimal _insuranceFee;
        public decimal InsuranceFee
        {
            get => _insuranceFee;
            set
            {
                // Notifies TotalDiscount and IsDiscounted, the values that include the insurance
                // fee.
                if (Equals(_insuranceFee, value)) return;
                _insuranceFee = value;
                this.RaisePropertyChanged(nameof(TotalDiscount));
                this.RaisePropertyChanged(nameof(IsDiscounted));
                this.RaisePropertyChanged(nameof(InsuranceFee));
            }
        }

        /// <summary>
        /// This flag lets insurance show even when the insurance setting is off.
        /// </summary>
        private bool _hasInsuranceLines;
        public bool HasInsuranceLines
        {
            get => _hasInsuranceLines;
            set
            {
                if (_hasInsuranceLines == value) return;
                _hasInsuranceLines = value;
                this.RaisePropertyChanged(nameof(HasInsuranceFee));
                this.RaisePropertyChanged(nameof(HasInsuranceLines));
            }
        }

        /// <summary>
        /// With EnableInsuranceFee off but HasInsuranceLines true, the fee still shows, provided
        /// price information is shown and prices are available.
        /// </summary>
        public bool HasInsuranceFee => ShouldShowPricesRelatedInformation && (Settings.CloudSettings.Ordering.EnableInsuranceFee || HasInsuranceLines) && IsPriceAvailableSalesReturn;

        private IPaymentMethod _paymentMethod;
        public IPaymentMethod PaymentMethod
        {
            get => _paymentMethod;
            set
            {
                if (Equals(_paymentMethod, value)) return;
                _paymentMethod = value;
                this.RaisePropertyChanged(nameof(HasPaymentMethod));
                this.RaisePropertyChanged(nameof(PaymentMethod));
            }
        }

        private DateTime? _paymentValueDate;
        public DateTime? PaymentValueDate
        {
            get => _paymentValueDate;
            set
            {
                if (Equals(PaymentValueDate, value)) return;
                _paymentValueDate = value;
                this.RaisePropertyChanged(nameof(HasPaymentValueDate));
                this.RaisePropertyChanged(nameof(PaymentValueDate));
            }
        }

        public bool HasPaymentValueDate => PaymentValueDate.HasValue;

        private decimal _paymentFee;
        public decimal PaymentFee
        {
            get => _paymentFee;
            set
            {
                if (Equals(_paymentFee, value)) return;
                _paymentFee = value;
                this.RaisePropertyChanged(nameof(HasPaymentFee));
                this.RaisePropertyChanged(nameof(PaymentFee));
            }
        }

        /// <summary>
        /// Requires a fee above zero, so zero or negative fees stay hidden. Unlike the shipping and
        /// insurance checks, it does not include IsPriceAvailableSalesReturn.
        /// </summary>
        public bool HasPaymentFee => ShouldShowPricesRelatedInformation && PaymentFee > 0;

        public bool HasPaymentMethod => PaymentMethod != null;

        private ObservableCollection<DocumentItemViewModel> _displayMultiPaymentMethodItems;
        /// <summary>
        /// This is a separate collection for display. HasMultiPaymentMethodItems reads only
        /// MultiPaymentMethodItems, so setting this one changes no flag.
        /// </summary>
        public ObservableCollection<DocumentItemViewModel> DisplayMultiPaymentMethodItems
        {
            get => _displayMultiPaymentMethodItems;
            set
            {
                if (Equals(DisplayMultiPaymentMethodItems, value)) return;
                _displayMultiPaymentMethodItems = value;
                this.RaisePropertyChanged(nameof(DisplayMultiPaymentMethodItems));
            }
        }

        private IList<DocumentItemViewModel> _multiPaymentMethodItems;
        public IList<DocumentItemViewModel> MultiPaymentMethodItems
        {
            get => _multiPaymentMethodItems;
            set
            {
                if (Equals(MultiPaymentMethodItems, value)) return;
                _multiPaymentMethodItems = value;
                this.RaisePropertyChanged(nameof(HasMultiPaymentMethodItems));
                this.RaisePropertyChanged(nameof(MultiPaymentMethodItems));
            }
        }

        /// <summary>
        /// Not null-safe: MultiPaymentMethodItems must be assigned before this is bound or read.
        /// </summary>
        public bool HasMultiPaymentMethodItems => MultiPaymentMethodItems.Count > 0;

        public bool HasTermsConditions => SelectedTermsConditions?.Sections?.Any() == true;

        /// <summary>
        /// Adds up the content counts of all sections. Sum over int? skips sections whose Contents
        /// is null, so counts of 3, null and 2 give 5. A missing template or missing sections gives
        /// 0 through the `?? 0`.
        /// </summary>
        public int SelectedTermConditionsCount => SelectedTermsConditions?.Sections?.Sum(s => s.Contents?.Count()) ?? 0;

        /// <summary>
        /// With the 5 from the example above this reads "5 section contents".
        /// </summary>
        public string TermsAndConditionsText => $"{SelectedTermConditionsCount} section contents";

        private WpCloudPdfTemplate _selectedTermsConditions;
        /// <summary>
        /// The setter notifies the three values computed from the template before the template
        /// itself.
        /// </summary>
        public WpCloudPdfTemplate SelectedTermsConditions
        {
            get => _selectedTermsConditions;
            set
            {
                if (Equals(_selectedTermsConditions, value)) return;
                _selectedTermsConditions = value;
                this.RaisePropertyChanged(nameof(HasTermsConditions));
                this.RaisePropertyChanged(nameof(SelectedTermConditionsCount));
                this.RaisePropertyChanged(nameof(TermsAndConditionsText));
                this.RaisePropertyChanged(nameof(SelectedTermsConditions));
            }
        }

        public bool IsPointsEarnedVisible => IsDirectB2C;

        /// <summary>
        /// Every condition must hold. Because it needs !CanEditThisOrder while
        /// IsEditOrderAgainVisible needs CanEditThisOrder, the two never show together. A null
        /// status slug is looked up as an empty string in both the quotation slugs and the
        /// configured filter statuses.
        /// </summary>
        public bool IsPlaceThisOrderAgainVisible => IsB2B && !IsSubmissionOrder
                                                          && CanRestoreOrder && !InitialParameter.Order.IsDraftOrder
                                                          && !CanEditThisOrder && !AppConfiguration.IsInventory && !IsRedeemMode
                                                          && (WpOrderStatuses.QuotationStatusSlugs.Contains(InitialParameter.Order.StatusSlug ?? "") || Settings.CloudSettings.Ordering.OrderStatusesInFilterList.Contains(InitialParameter.Order.StatusSlug ?? ""));

        public bool IsOrderAgainVisible => !AppConfiguration.IsInventory && !IsRedeemMode;

        /// <summary>
        /// Paired with IsRestoreDraftOrderVisible through IsDraftOrder: an order that can be
        /// restored offers either edit-again or restore-draft, never both.
        /// </summary>
        public bool IsEditOrderAgainVisible => CanRestoreOrder && !InitialParameter.Order.IsDraftOrder && CanEditThisOrder;

        /// <summary>
        /// This is the edit-mode twin of IsPlaceThisOrderAgainVisible. It requires
        /// IsEditOrderAgainVisible, so it is true only when CanEditThisOrder is true. It does not
        /// check IsRedeemMode.
        /// </summary>
        public bool IsPlaceThisOrderAgainVisibleInEditOrder => IsB2B && !IsSubmissionOrder
                                                                     && CanRestoreOrder && !InitialParameter.Order.IsDraftOrder
                                                                     && IsEditOrderAgainVisible && !AppConfiguration.IsInventory
                                                                     && (WpOrderStatuses.QuotationStatusSlugs.Contains(InitialParameter.Order.StatusSlug ?? "") || Settings.CloudSettings.Ordering.OrderStatusesInFilterList.Contains(InitialParameter.Order.StatusSlug ?? ""));

        /// <summary>
        /// Only draft orders that can be restored show this.
        /// </summary>
        public bool IsRestoreDraftOrderVisible => CanRestoreOrder && InitialParameter.Order.IsDraftOrder;

        /// <summary>
        /// Hidden in Confirmation mode and for payment-related orders, and shown only when
        /// IsClickee and IsOrderEditable both hold.
        /// </summary>
        public bool IsEditOrderOnlyVisible => IsClickee && Mode != Mode.Confirmation
                                                        && !IsOrderPaymentRelated && IsOrderEditable;

        /// <summary>
        /// Shown only while confirming a new order: pending and draft orders, even in Confirmation
        /// mode, do not get the place-order footer.
        /// </summary>
        public bool IsPlaceOrderFooterVisible => Mode == Mode.Confirmation
                                                 && !InitialParameter.Order.IsPendingOrder
                                                 && !InitialParameter.Order.IsDraftOrder;

        private bool _isEpodEnabled;
        public bool IsEpodEnabled
        {
            get => _isEpodEnabled;
            set
            {
                if (_isEpodEnabled == value) return;
                _isEpodEnabled = value;
                this.RaisePropertyChanged(nameof(IsEpodEnabled));
            }
        }

        private bool _isPayNowButtonVisible;
        public bool IsPayNowButtonVisible
        {
            get => _isPayNowButtonVisible;
            set
            {
                if (_isPayNowButtonVisible == value) return;
                _isPayNowButtonVisible = value;
                this.RaisePropertyChanged(nameof(IsPayNowButtonVisible));
            }
        }

        private string _selectedPostDocumentOption;
        /// <summary>
        /// Ordinal comparison, and a change also raises ConfirmPostDocumentSelectionChangeCommand
        /// so bindings fetch a new command instance.
        /// </summary>
        public string SelectedPostDocumentOption
        {
            get => _selectedPostDocumentOption;
            set
            {
                if (string.Equals(_selectedPostDocumentOption, value, StringComparison.Ordinal)) return;
                _selectedPostDocumentOption = value;
                this.RaisePropertyChanged(nameof(ConfirmPostDocumentSelectionChangeCommand));
                this.RaisePropertyChanged(nameof(SelectedPostDocumentOption));
            }
        }

        private bool _isPostDocumentOptionVisible;
        /// <summary>
        /// Also notifies IsCustomerDetailsVisible, so the customer details area re-evaluates
        /// whenever the post-document options show or hide.
        /// </summary>
        public bool IsPostDocumentOptionVisible
        {
            get => _isPostDocumentOptionVisible;
            set
            {
                if (_isPostDocumentOptionVisible == value) return;
                _isPostDocumentOptionVisible = value;
                this.RaisePropertyChanged(nameof(IsCustomerDetailsVisible));
                this.RaisePropertyChanged(nameof(IsPostDocumentOptionVisible));
            }
        }


        private ObservableCollection<PostDocumentTypeSelectionItemViewModel> _postDocumentOptions;
        /// <summary>
        /// Replacing the option collection also refreshes the selection and show commands, so their
        /// bindings read fresh command instances.
        /// </summary>
        public ObservableCollection<PostDocumentTypeSelectionItemViewModel> PostDocumentOptions
        {
            get => _postDocumentOptions;
            set
            {
                if (Equals(PostDocumentOptions, value)) return;
                _postDocumentOptions = value;
                this.RaisePropertyChanged(nameof(PostDocumentSelectionCommand));
                this.RaisePropertyChanged(nameof(ShowPostDocumentCommand));
                this.RaisePropertyChanged(nameof(PostDocumentOptions));
            }
        }

        /// <summary>
        /// Every read builds a new command, and PlaceOrder runs only when the command is executed.
        /// </summary>
        public ICommand PlaceOrderCommand => new Command(() => PlaceOrder());

        public ICommand RestoreToCartCommand => new Command(RestoreToCart);

        public ICommand EditOrderCommand => new Command(RestoreOrderToEdit);

        public ICommand ConfirmPostDocumentSelectionChangeCommand => new Command(ConfirmPostDocumentSelectionChange);

        /// <summary>
        /// The navigation is awaited inside the command's lambda, so the command itself returns as
        /// soon as the lambda reaches its first await.
        /// </summary>
        public ICommand GoToEpodAttachmentsPageCommand => new Command(async () => await GoToEpodAttachmentsPageAsync());
    }
}
