/*
 * Defines the bindable detail properties of an order screen. These are stored values such as
 * dates, branches, delivery and payment details and the line items, plus read-only flags and
 * totals computed from them. Each stored setter returns early on an unchanged value. Otherwise it
 * raises notifications for any computed members that read it before raising its own, because
 * computed members have no storage and bindings re-read them only when told. Many flags combine
 * order type with Mode, cloud settings and price availability: purchase and goods received note
 * are read from InitialParameter.Order, while sales and sales return are set as fields. Totals,
 * weight, counts and transfer lists are recomputed from Items on every read, and each command read
 * builds a new instance that forwards to methods elsewhere in the class.
 */
using FFImageLoading.Cache;
using Microsoft.CSharp.RuntimeBinder;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using static Alvevo.Arclight.Base.Core.ItemViewModels.LineItemViewModel;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModel : BasePriceWithResultViewModel<OrderParameter, bool>, IAddToCartContainer
    {
        /// <summary>
        /// Backing field read by CreatedAt; writing it directly skips the notifications for both
        /// CreatedAt and HasCreatedAt.
        /// </summary>
        private string _createdAt;
        #region Propeties

        public string CreatedAt
        {
            get { return _createdAt; }
            set
            {
                // Ordinal comparison treats strings that differ only in case as different, so a
                // change of case still stores and notifies. An identical value, including null
                // replacing null, returns before any notification.
                if (string.Equals(_createdAt, value, StringComparison.Ordinal))
                    return;

                _createdAt = value;
                // HasCreatedAt has no backing field and is recomputed from CreatedAt on each read,
                // so this notification is what makes bound views re-evaluate it after the value
                // changes.
                RaisePropertyChanged(() => HasCreatedAt);
                RaisePropertyChanged(() => CreatedAt);
            }
        }

        /// <summary>
        /// Whitespace-only timestamps count as absent. The timestamp shows only in Edit and
        /// PaymentView modes, so a filled CreatedAt in Confirmation mode still yields false,
        /// whereas HasCreatedBy below also accepts Confirmation.
        /// </summary>
        public bool HasCreatedAt => !string.IsNullOrWhiteSpace(CreatedAt) && (Mode == Mode.Edit || Mode == Mode.PaymentView);

        public bool HasCreatedBy => !string.IsNullOrWhiteSpace(CreatedBy) && (Mode == Mode.Edit || Mode == Mode.PaymentView || Mode == Mode.Confirmation);

        /// <summary>
        /// Compares the summed weight with exactly zero, so any non-zero total makes the weight row
        /// visible, including a negative one.
        /// </summary>
        public bool HasTotalProductWeight => TotalProductWeight != 0;

        /// <summary>
        /// Sums each line item's weight afresh on every read; an empty Items collection gives 0,
        /// which hides the weight row.
        /// </summary>
        public decimal TotalProductWeight => Items.Sum(i => i.TotalProductWeight);

        /// <summary>
        /// Prefixes the total with ± and appends the store's weight unit with no space, so a total
        /// of 12.5 with a unit of kg renders as ±12.5kg. string.Format uses the current culture's
        /// decimal separator.
        /// </summary>
        public string TotalProductWeightDisplay =>
            string.Format("±{0}{1}", TotalProductWeight, Settings.SiteMeta.Store.Meta.WeightUnit);

        private string _signatureImageUrl;
        public string SignatureImageUrl
        {
            get { return _signatureImageUrl; }
            set
            {
                if (string.Equals(_signatureImageUrl, value, StringComparison.Ordinal))
                    return;

                _signatureImageUrl = value;
                // HasSignature is derived from the URL, so it is raised alongside it; assigning an
                // empty string clears the signature just as null does.
                RaisePropertyChanged(() => HasSignature);
                RaisePropertyChanged(() => SignatureImageUrl);
            }
        }

        /// <summary>
        /// Only null and empty are rejected here, so a URL made of spaces still counts as a
        /// signature.
        /// </summary>
        public bool HasSignature => !string.IsNullOrEmpty(SignatureImageUrl);

        private string _bonusLinkNumber;
        public string BonusLinkNumber
        {
            get
            {
                return _bonusLinkNumber;
            }
            set
            {
                if (string.Equals(_bonusLinkNumber, value, StringComparison.Ordinal))
                    return;

                _bonusLinkNumber = value;
                RaisePropertyChanged(() => HasBonuslinkNumber);
                RaisePropertyChanged(() => BonusLinkNumber);
            }
        }

        /// <summary>
        /// Hidden for purchase and goods received note orders even when a number is stored. Both
        /// type flags are evaluated from the initial parameter's order each time, not cached.
        /// </summary>
        public bool HasBonuslinkNumber => !string.IsNullOrWhiteSpace(BonusLinkNumber) && !IsPurchaseOrder && !IsGoodsReceivedNoteOrder;

        private bool _isViewAllAvailable;
        /// <summary>
        /// Stored flag with no dependents; nothing in this file derives it from the note
        /// collections or the note count.
        /// </summary>
        public bool IsViewAllAvailable
        {
            get { return _isViewAllAvailable; }
            set
            {
                if (_isViewAllAvailable == value)
                    return;

                _isViewAllAvailable = value;
                RaisePropertyChanged(() => IsViewAllAvailable);
            }
        }

        private ObservableCollection<OrderNoteItemViewModel> _orderNotesMini;
        public ObservableCollection<OrderNoteItemViewModel> OrderNotesMini
        {
            get { return _orderNotesMini; }
            set
            {
                // Equals on a collection compares references. Assigning a new collection with the
                // same contents still replaces it and notifies, while adding to or removing from
                // the current one never passes through this setter.
                if (Equals(OrderNotesMini, value))
                    return;

                _orderNotesMini = value;
                RaisePropertyChanged(() => OrderNotesMini);
            }
        }

        private List<OrderNoteItemViewModel> _orderNotesValue;
        public List<OrderNoteItemViewModel> OrderNotes
        {
            get { return _orderNotesValue; }
            set
            {
                // List<T> raises no change events of its own, so notes added to the current list
                // reach the view only when a new list is assigned here.
                if (Equals(OrderNotes, value))
                    return;

                _orderNotesValue = value;
                RaisePropertyChanged(() => OrderNotes);
            }
        }

        private int _orderNotesCount;
        /// <summary>
        /// Kept as its own field rather than counted from OrderNotes, so it must be set explicitly
        /// and may differ from the number of notes in either collection.
        /// </summary>
        public int OrderNotesCount
        {
            get { return _orderNotesCount; }
            set
            {
                if (_orderNotesCount == value)
                    return;

                _orderNotesCount = value;
                RaisePropertyChanged(() => OrderNotesCount);
            }
        }

        private string _selectedDocumentType;
        public string SelectedDocumentType
        {
            get { return _selectedDocumentType; }
            set
            {
                if (string.Equals(_selectedDocumentType, value, StringComparison.Ordinal))
                    return;

                _selectedDocumentType = value;
                RaisePropertyChanged(() => SelectedDocumentType);
            }
        }

        private bool _shouldShowDocumentType;
        public bool ShouldShowDocumentType
        {
            get { return _shouldShowDocumentType; }
            set
            {
                if (_shouldShowDocumentType == value)
                    return;

                _shouldShowDocumentType = value;
                RaisePropertyChanged(() => ShouldShowDocumentType);
            }
        }

        /// <summary>
        /// The null-conditional call compared with true maps a null coupon list to false, the same
        /// as an empty one.
        /// </summary>
        public bool HasCouponUsed => CouponLineItems?.Any() == true;

        /// <summary>
        /// Reads straight from the order in the initial parameter on every access; InitialParameter
        /// and its Order must be set before this or HasCouponUsed is read.
        /// </summary>
        public IList<WpCouponLineItem> CouponLineItems => InitialParameter.Order.CouponLineItems;

        private bool _isSalesReturnOrder;
        public bool IsSalesReturnOrder
        {
            get { return _isSalesReturnOrder; }
            set
            {
                if (_isSalesReturnOrder == value)
                    return;

                _isSalesReturnOrder = value;
                // IsRewardAvailable depends on this flag, so it is raised before the flag's own
                // notification.
                RaisePropertyChanged(() => IsRewardAvailable);
                RaisePropertyChanged(() => IsSalesReturnOrder);
            }
        }

        private bool _isSalesOrder;
        public bool IsSalesOrder
        {
            get { return _isSalesOrder; }
            set
            {
                if (_isSalesOrder == value)
                    return;

                _isSalesOrder = value;
                // Switching between sales and other order types changes which footer, edit,
                // reorder and transfer controls apply. Every dependent visibility flag and the
                // edit and transfer commands are re-raised so bindings read them again.
                RaisePropertyChanged(() => IsDocumentTransferFooterVisible);
                RaisePropertyChanged(() => IsPlaceThisOrderAgainVisible);
                RaisePropertyChanged(() => IsEditOrderButtonVisible);
                RaisePropertyChanged(() => IsEditOrderPayNowButtonVisible);
                RaisePropertyChanged(() => IsEditOrderAgainVisible);
                RaisePropertyChanged(() => IsPlaceThisOrderAgainVisibleInEditOrder);
                RaisePropertyChanged(() => IsTransferQuantityVisible);
                RaisePropertyChanged(() => EditOrderCommand);
                RaisePropertyChanged(() => TransferItemCommand);
                RaisePropertyChanged(() => IsSalesOrder);
            }
        }

        /// <summary>
        /// Evaluated on each read from the order in the initial parameter; a missing parameter
        /// passes null to the helper rather than failing here.
        /// </summary>
        public bool IsPurchaseOrder => GetIsPurchaseOrder(InitialParameter?.Order);

        public bool IsGoodsReceivedNoteOrder => GetIsGoodsReceivedNoteOrder(InitialParameter?.Order);

        private bool _isPriceAvailableSalesReturn;
        public bool IsPriceAvailableSalesReturn
        {
            get
            {
                return _isPriceAvailableSalesReturn;
            }
            // Only this class and subclasses may set the flag. HasShippingFee and HasInsuranceFee
            // read it directly, and the other members raised here are refreshed alongside them.
            protected set
            {
                if (_isPriceAvailableSalesReturn == value)
                    return;

                _isPriceAvailableSalesReturn = value;
                RaisePropertyChanged(() => IsViewingRedeemHistory);
                RaisePropertyChanged(() => IsFooterVisible);
                RaisePropertyChanged(() => ShouldShowPricesRelatedInformation);
                RaisePropertyChanged(() => HasShippingFee);
                RaisePropertyChanged(() => HasInsuranceFee);
                RaisePropertyChanged(() => HasPaymentFee);
                RaisePropertyChanged(() => IsPriceAvailableSalesReturn);
            }
        }

        private bool _showTotalPriceInListing;
        /// <summary>
        /// Both listing flags have private setters, so only code inside this class can turn them on
        /// or off.
        /// </summary>
        public bool ShowTotalPriceInListing
        {
            get
            {
                return _showTotalPriceInListing;
            }
            private set
            {
                if (_showTotalPriceInListing == value)
                    return;

                _showTotalPriceInListing = value;
                RaisePropertyChanged(() => ShowTotalPriceInListing);
            }
        }

        private bool _showPriceInListing;
        public bool ShowPriceInListing
        {
            get
            {
                return _showPriceInListing;
            }
            private set
            {
                if (_showPriceInListing == value)
                    return;

                _showPriceInListing = value;
                RaisePropertyChanged(() => ShowPriceInListing);
            }
        }

        private string _fromBranch;
        public string FromBranch
        {
            get => _fromBranch;
            set
            {
                if (string.Equals(_fromBranch, value, StringComparison.Ordinal))
                    return;

                _fromBranch = value;
                RaisePropertyChanged(() => HasFromBranch);
                RaisePropertyChanged(() => FromBranch);
            }
        }

        private string _toBranch;
        public string ToBranch
        {
            get => _toBranch;
            set
            {
                if (string.Equals(_toBranch, value, StringComparison.Ordinal))
                    return;

                _toBranch = value;
                RaisePropertyChanged(() => HasToBranch);
                RaisePropertyChanged(() => ToBranch);
            }
        }

        /// <summary>
        /// Only null and empty are rejected, so a branch name of spaces still shows its row.
        /// </summary>
        public bool HasFromBranch => !string.IsNullOrEmpty(FromBranch);

        public bool HasToBranch => !string.IsNullOrEmpty(ToBranch);

        private bool _isCashLabelVisible;
        public bool IsCashLabelVisible
        {
            get { return _isCashLabelVisible; }
            private set
            {
                if (_isCashLabelVisible == value)
                    return;

                _isCashLabelVisible = value;
                RaisePropertyChanged(() => IsCashLabelVisible);
            }
        }

        /// <summary>
        /// Each read builds a new Command, so a binding that re-reads the property gets a different
        /// instance. These commands are created without a CanExecute delegate, so they are always
        /// enabled.
        /// </summary>
        public ICommand ViewAllNotesCommand => new Command(ViewAllNotesAsync);

        /// <summary>
        /// The async lambda lets the command return at its first await while ViewAttachmentAsync
        /// continues with the note passed as the command parameter.
        /// </summary>
        public ICommand ViewAttachmentCommand => new Command<OrderNoteItemViewModel>(async (o) => await ViewAttachmentAsync(o));

        /// <summary>
        /// Purchase and goods received note orders show the extra section only when checkout
        /// add-ons exist, and every other order type shows it. For example, a purchase order
        /// without add-ons returns false and a sales order without them returns true.
        /// </summary>
        private bool GetShouldShowAdditionalInformation()
        {
            if (IsPurchaseOrder || IsGoodsReceivedNoteOrder)
            {
                if (HasCheckoutAddOns)
                    return true;

                return false;
            }

            return true;
        }

        /// <summary>
        /// False for purchase and goods received note orders whatever
        /// ShouldShowAdditionalInformation says, so for those types the item total stays hidden
        /// even when add-ons open the additional section.
        /// </summary>
        public bool IsTotalNumberOfItemsVisible => ShouldShowAdditionalInformation && !IsPurchaseOrder && !IsGoodsReceivedNoteOrder;

        private string _packedAt;
        public string PackedAt
        {
            get { return _packedAt; }
            set
            {
                if (string.Equals(_packedAt, value, StringComparison.Ordinal))
                    return;

                _packedAt = value;
                RaisePropertyChanged(() => HasPackedAt);
                RaisePropertyChanged(() => PackedAt);
            }
        }

        /// <summary>
        /// Packing details use IsNullOrEmpty, so whitespace-only values still count as present.
        /// </summary>
        public bool HasPackedAt => !string.IsNullOrEmpty(PackedAt);

        private string _packedByName;
        public string PackedByName
        {
            get { return _packedByName; }
            set
            {
                if (string.Equals(_packedByName, value, StringComparison.Ordinal))
                    return;

                _packedByName = value;
                RaisePropertyChanged(() => HasPackedByName);
                RaisePropertyChanged(() => PackedByName);
            }
        }

        public bool HasPackedByName => !string.IsNullOrEmpty(PackedByName);

        /// <summary>
        /// Starts as an empty collection so the sums and filters below return zero or empty before
        /// any items are loaded.
        /// </summary>
        private ObservableCollection<LineItemViewModel> _items = new ObservableCollection<LineItemViewModel>();
        public ObservableCollection<LineItemViewModel> Items
        {
            get { return _items; }
            set
            {
                if (Equals(Items, value))
                    return;

                _items = value;

                // Every total, count, transfer and approval member raised here reads Items on
                // demand, so replacing the collection re-raises all of them. Items added to or
                // removed from the current collection do not run this setter and raise none of
                // these.
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => TotalDiscount);
                RaisePropertyChanged(() => IsDiscounted);
                RaisePropertyChanged(() => TaxInclusiveTotal);
                RaisePropertyChanged(() => TotalProductWeight);
                RaisePropertyChanged(() => HasTotalProductWeight);
                RaisePropertyChanged(() => TotalProductWeightDisplay);
                RaisePropertyChanged(() => TransferItems);
                RaisePropertyChanged(() => FillInRemainingForTransferCommand);
                RaisePropertyChanged(() => AddToCartForTransferCommand);
                RaisePropertyChanged(() => ItemCount);
                RaisePropertyChanged(() => TransferItemCommand);
                RaisePropertyChanged(() => PendingProductsCount);
                RaisePropertyChanged(() => WarningMessagePendingProduct);
                RaisePropertyChanged(() => IsWarningMessageVisible);
                RaisePropertyChanged(() => PriceApprovalTotalLineItemCount);
                RaisePropertyChanged(() => PriceApprovalTotalLineCountLabel);
                RaisePropertyChanged(() => PricePendingApprovalLineItemCount);
                RaisePropertyChanged(() => IsUserAllowedToApprovePrices);
                RaisePropertyChanged(() => TaxNameAndTaxRates);
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// Builds a fresh collection on each read holding the lines whose untransferred quantity is
        /// non-zero. With quantities 3, 0 and -1, the first and third lines are kept, so negative
        /// remainders are included.
        /// </summary>
        public ObservableCollection<LineItemViewModel> TransferItems => new ObservableCollection<LineItemViewModel>(Items.Where(x => x.UntransferredQuantity != 0));

        /// <summary>
        /// Quantities are decimal, so fractional amounts add exactly: lines of 1.5 and 2 give 3.5.
        /// </summary>
        public decimal ItemCount => Items.Sum(i => i.Quantity);

        private IEnumerable<WpLineItem> _childItems;
        public IEnumerable<WpLineItem> ChildItems
        {
            get { return _childItems; }
            set
            {
                // An IEnumerable compares by reference, and a deferred query assigned here is
                // stored unevaluated and runs again each time it is enumerated.
                if (Equals(ChildItems, value))
                    return;

                _childItems = value;
                RaisePropertyChanged(() => ChildItems);
            }
        }

        public ICommand SelectItemCommand => new Command<LineItemViewModel>((item) =>
        {
            // Forwards the tapped line item to OnSelectingItem synchronously.
            OnSelectingItem(item);
        });

        public ICommand ViewItemPriceHistoryCommand => new Command<LineItemViewModel>(async (item) => await ViewItemPriceHistoryAsync(item));

        private string _deliveryAddress;
        public string DeliveryAddress
        {
            get { return _deliveryAddress; }
            set
            {
                if (string.Equals(_deliveryAddress, value, StringComparison.Ordinal))
                    return;

                _deliveryAddress = value;
                RaisePropertyChanged(() => DeliveryAddress);
            }
        }

        public bool ShouldShowDeliveryAddress => GetShouldShowDeliveryAddress();

        private DateTime? _deliveryDate;
        public DateTime? DeliveryDate
        {
            get { return _deliveryDate; }
            set
            {
                // Nullable.Equals treats two nulls as equal and null against a date as different,
                // so clearing a set date notifies while clearing it again does not. DateTime
                // equality compares ticks and ignores Kind.
                if (Nullable.Equals(DeliveryDate, value))
                    return;

                _deliveryDate = value;
                RaisePropertyChanged(() => DeliveryDate);
            }
        }

        private DateTime? _deliveredAt;
        public DateTime? DeliveredAt
        {
            get { return _deliveredAt; }
            set
            {
                if (Nullable.Equals(DeliveredAt, value))
                    return;

                _deliveredAt = value;
                // DeliveredAtDateTimeString is raised too, so views bound to it re-read after the
                // date changes.
                RaisePropertyChanged(() => DeliveredAtDateTimeString);
                RaisePropertyChanged(() => DeliveredAt);
            }
        }

        private string _deliveredByName;
        public string DeliveredByName
        {
            get
            {
                return _deliveredByName;
            }
            set
            {
                if (string.Equals(_deliveredByName, value, StringComparison.Ordinal))
                    return;

                _deliveredByName = value;
                RaisePropertyChanged(() => IsDeliveredByNameVisible);
                RaisePropertyChanged(() => DeliveredByName);
            }
        }

        public bool IsDeliveredByNameVisible => string.IsNullOrEmpty(DeliveredByName);

        private string _documentNumber;
        public string DocumentNumber
        {
            get => _documentNumber;
            set
            {
                if (string.Equals(_documentNumber, value, StringComparison.Ordinal))
                    return;

                _documentNumber = value;
                RaisePropertyChanged(() => DocumentNumber);
            }
        }

        private string _externalDocumentNumber;
        public string ExternalDocumentNumber
        {
            get => _externalDocumentNumber;
            set
            {
                if (string.Equals(_externalDocumentNumber, value, StringComparison.Ordinal))
                    return;

                _externalDocumentNumber = value;
                RaisePropertyChanged(() => ExternalDocumentNumber);
            }
        }

        /// <summary>
        /// Requires the cloud ordering setting for delivery date selection and an order that is
        /// neither a purchase nor a goods received note. The setting is read on each evaluation,
        /// and nothing here raises a notification when it changes.
        /// </summary>
        public bool DeliveryDateVisibility => Settings.CloudSettings.Ordering.EnableDeliveryDateSelect && !IsPurchaseOrder && !IsGoodsReceivedNoteOrder;

        private DateTime? _pickupDateTime;
        public DateTime? PickupDateTime
        {
            get { return _pickupDateTime; }
            set
            {
                if (Nullable.Equals(PickupDateTime, value))
                    return;

                _pickupDateTime = value;
                RaisePropertyChanged(() => PickupDateTime);
            }
        }

        private string _pickupBranch;
        public string PickupBranch
        {
            get { return _pickupBranch; }
            set
            {
                if (string.Equals(_pickupBranch, value, StringComparison.Ordinal))
                    return;

                _pickupBranch = value;
                RaisePropertyChanged(() => PickupBranch);
            }
        }

        private bool _isPickupMethodSelected;
        public bool IsPickupMethodSelected
        {
            get { return _isPickupMethodSelected; }
            set
            {
                if (_isPickupMethodSelected == value)
                    return;

                _isPickupMethodSelected = value;
                RaisePropertyChanged(() => IsPickupMethodSelected);
            }
        }

        private string _driverName;
        public string DriverName
        {
            get { return _driverName; }
            set
            {
                if (string.Equals(_driverName, value, StringComparison.Ordinal))
                    return;

                _driverName = value;
                RaisePropertyChanged(() => HasDriverName);
                RaisePropertyChanged(() => HasDeliveryDetails);
                RaisePropertyChanged(() => DriverName);
            }
        }

        public bool HasDriverName => !string.IsNullOrWhiteSpace(DriverName);

        private string _driverPhoneNumber;
        public string DriverPhoneNumber
        {
            get { return _driverPhoneNumber; }
            set
            {
                if (string.Equals(_driverPhoneNumber, value, StringComparison.Ordinal))
                    return;

                _driverPhoneNumber = value;
                RaisePropertyChanged(() => HasDriverPhoneNumber);
                RaisePropertyChanged(() => HasDeliveryDetails);
                // CallDriverCommand is re-raised with the number so bound buttons re-read the
                // command after the number changes.
                RaisePropertyChanged(() => CallDriverCommand);
                RaisePropertyChanged(() => DriverPhoneNumber);
            }
        }

        public bool HasDriverPhoneNumber => !string.IsNullOrWhiteSpace(DriverPhoneNumber);

        /// <summary>
        /// True if any single detail is present, so a lone tracking URL still shows the section.
        /// Blank or whitespace strings count as missing, while any non-null arrival time counts.
        /// Each of the five detail setters raises this flag.
        /// </summary>
        public bool HasDeliveryDetails =>
            HasDriverName || HasDriverPhoneNumber || HasEstimatedTimeOfArrival || HasTrackingUrl || HasVehicleNumber;

        private DateTime? _estimatedTimeOfArrival;
        public DateTime? EstimatedTimeOfArrival
        {
            get { return _estimatedTimeOfArrival; }
            set
            {
                if (Nullable.Equals(EstimatedTimeOfArrival, value))
                    return;

                _estimatedTimeOfArrival = value;
                RaisePropertyChanged(() => HasEstimatedTimeOfArrival);
                RaisePropertyChanged(() => HasDeliveryDetails);
                RaisePropertyChanged(() => EstimatedTimeOfArrival);
            }
        }

        public bool HasEstimatedTimeOfArrival => EstimatedTimeOfArrival.HasValue;

        private string _vehicleNumber;
        public string VehicleNumber
        {
            get { return _vehicleNumber; }
            set
            {
                if (string.Equals(_vehicleNumber, value, StringComparison.Ordinal))
                    return;

                _vehicleNumber = value;
                RaisePropertyChanged(() => HasVehicleNumber);
                RaisePropertyChanged(() => HasDeliveryDetails);
                RaisePropertyChanged(() => VehicleNumber);
            }
        }

        public bool HasVehicleNumber => !string.IsNullOrWhiteSpace(VehicleNumber);

        private string _trackingUrl;
        public string TrackingUrl
        {
            get { return _trackingUrl; }
            set
            {
                if (string.Equals(_trackingUrl, value, StringComparison.Ordinal))
                    return;

                _trackingUrl = value;
                RaisePropertyChanged(() => HasTrackingUrl);
                RaisePropertyChanged(() => HasDeliveryDetails);
                // TrackOrderCommand is re-raised with the URL so bound controls re-read the
                // command once tracking becomes available or goes away.
                RaisePropertyChanged(() => TrackOrderCommand);
                RaisePropertyChanged(() => TrackingUrl);
            }
        }

        public bool HasTrackingUrl => !string.IsNullOrWhiteSpace(TrackingUrl);

        public ICommand CallDriverCommand => new Command(CallDriver);

        public ICommand TrackOrderCommand => new Command(TrackOrder);

        /// <summary>
        /// Purchase and goods received note orders never show the address. For other orders it is
        /// hidden while the status slug equals one of the inventory status slugs under ==.
        /// </summary>
        private bool GetShouldShowDeliveryAddress()
        {
            if (IsPurchaseOrder || IsGoodsReceivedNoteOrder)
            {
                return false;
            }

            return !WpOrderStatuses.InventoryStatusSlugs.Any(i => i == OrderStatusSlug);
        }

        /// <summary>
        /// Calls the fee service on every read with no caching, so each binding evaluation and each
        /// use in HasShippingFee fetches the sorted enabled shipping zones anew.
        /// </summary>
        public IList<WpSmFeeZone> ShippingFeeZones => _feeService.GetSortedEnabledZones(FeeLinesType.Shipping);

        private decimal _shippingFee;
        public decimal ShippingFee
        {
            get { return _shippingFee; }
            set
            {
                // Decimal equality ignores scale, so changing 5.0 to 5.00 counts as no change and
                // the stored value keeps its old scale.
                if (_shippingFee == value)
                    return;

                _shippingFee = value;
                // The tax-inclusive total and discount members are raised before the fee's own
                // notification, so views showing them re-read after the fee changes.
                RaisePropertyChanged(() => TaxInclusiveTotal);
                RaisePropertyChanged(() => TotalDiscount);
                RaisePropertyChanged(() => IsDiscounted);
                RaisePropertyChanged(() => ShippingFee);
            }
        }

        /// <summary>
        /// All four must hold: price information is shown, the zone list is non-null, it has at
        /// least one enabled shipping zone, and prices are available for sales returns.
        /// </summary>
        public bool HasShippingFee => ShouldShowPricesRelatedInformation && ShippingFeeZones != null && ShippingFeeZones.Any() && IsPriceAvailableSalesReturn;

        /// <summary>
        /// Depends only on SelectedShippingLine being non-null, not on HasShippingFee, so a line
        /// can be present while the fee row is hidden.
        /// </summary>
        public bool HasShippingLine => SelectedShippingLine != null;

        private WpOrderFeeLine _selectedShippingLine;
        public WpOrderFeeLine SelectedShippingLine
        {
            get { return _selectedShippingLine; }
            set
            {
                if (Equals(_selectedShippingLine, value))
                    return;

                _selectedShippingLine = value;

                RaisePropertyChanged(() => HasShippingLine);
                RaisePropertyChanged(() => SelectedShippingLine);
            }
        }

        private decimal _insuranceFee;
        public decimal InsuranceFee
        {
            get { return _insuranceFee; }
            set
            {
                if (_insuranceFee == value)
                    return;

                _insuranceFee = value;

                RaisePropertyChanged(() => TotalDiscount);
                RaisePropertyChanged(() => IsDiscounted);
                RaisePropertyChanged(() => InsuranceFee);
            }
        }

        private bool _hasInsuranceLines;
        public bool HasInsuranceLines
        {
            get { return _hasInsuranceLines; }
            set
            {
                if (_hasInsuranceLines == value)
                    return;

                _hasInsuranceLines = value;

                // HasInsuranceFee reads this flag, so it is raised first.
                RaisePropertyChanged(() => HasInsuranceFee);
                RaisePropertyChanged(() => HasInsuranceLines);
            }
        }

        /// <summary>
        /// Visible only when prices are shown and either the insurance setting is on or the order
        /// carries insurance lines, and then only if sales-return prices are available. For
        /// example, the setting off, HasInsuranceLines true and IsPriceAvailableSalesReturn false
        /// gives false.
        /// </summary>
        public bool HasInsuranceFee
        {
            get
            {
                if (ShouldShowPricesRelatedInformation)
                {
                    if (Settings.CloudSettings.Ordering.EnableInsuranceFee || HasInsuranceLines)
                    {
                        return IsPriceAvailableSalesReturn;
                    }
                }

                return false;
            }
        }

        private IPaymentMethod _paymentMethod;
        public IPaymentMethod PaymentMethod
        {
            get { return _paymentMethod; }
            set
            {
                // The static object.Equals handles null on either side and otherwise defers to the
                // payment method's own Equals, so a distinct instance that compares equal does not
                // replace the current one.
                if (Equals(_paymentMethod, value))
                    return;

                _paymentMethod = value;
                RaisePropertyChanged(() => HasPaymentMethod);
                RaisePropertyChanged(() => PaymentMethod);
            }
        }

        private DateTime? _paymentValueDate;
        public DateTime? PaymentValueDate
        {
            get { return _paymentValueDate; }
            set
            {
                if (Nullable.Equals(PaymentValueDate, value))
                    return;

                _paymentValueDate = value;

                RaisePropertyChanged(() => HasPaymentValueDate);
                RaisePropertyChanged(() => PaymentValueDate);
            }
        }

        /// <summary>
        /// Any date, including DateTime.MinValue, counts as a value date; only null hides it.
        /// </summary>
        public bool HasPaymentValueDate => PaymentValueDate.HasValue;

        private decimal _paymentFee;
        public decimal PaymentFee
        {
            get { return _paymentFee; }
            set
            {
                if (_paymentFee == value)
                    return;

                _paymentFee = value;

                RaisePropertyChanged(() => HasPaymentFee);
                RaisePropertyChanged(() => PaymentFee);
            }
        }

        /// <summary>
        /// Only strictly positive fees show: a fee of 0 or a negative amount hides the row even
        /// when prices are shown.
        /// </summary>
        public bool HasPaymentFee => ShouldShowPricesRelatedInformation && PaymentFee > 0;

        #endregion
    }
}
