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
        private string nyw;
        #region Propeties

        public string CreatedAt
        {
            get { return nyw; }
            set
            {
                if (string.Equals(nyw, value, StringComparison.Ordinal))
                    return;

                nyw = value;
                // The dependent flag is raised before the value itself, and the other setters keep
                // the same order.
                RaisePropertyChanged(() => HasCreatedAt);
                RaisePropertyChanged(() => CreatedAt);
            }
        }

        /// <summary>
        /// Creation time shows only in editable order and payment view modes. Mode has no notifying
        /// setter in this class, so if Mode changes after CreatedAt is set, the view does not learn
        /// of it through this class.
        /// </summary>
        public bool HasCreatedAt => !string.IsNullOrWhiteSpace(CreatedAt) && (Mode == Mode.Edit || Mode == Mode.PaymentView);

        /// <summary>
        /// Unlike HasCreatedAt, this also shows in confirmation mode.
        /// </summary>
        public bool HasCreatedBy => !string.IsNullOrWhiteSpace(CreatedBy) && (Mode == Mode.Edit || Mode == Mode.PaymentView || Mode == Mode.Confirmation);

        /// <summary>
        /// Weight is a sum over line items, so an order whose weights cancel to zero or are all
        /// missing shows no weight row.
        /// </summary>
        public bool HasTotalProductWeight => TotalProductWeight != 0;

        public decimal TotalProductWeight => Items.Sum(i => i.TotalProductWeight);

        /// <summary>
        /// The "±" prefix marks the weight as approximate. For example, 12.5 with unit kg displays
        /// "±12.5kg".
        /// </summary>
        public string TotalProductWeightDisplay =>
            string.Format("±{0}{1}", TotalProductWeight, Settings.SiteMeta.Store.Meta.WeightUnit);

        private string nyx;
        public string SignatureImageUrl
        {
            get { return nyx; }
            set
            {
                if (string.Equals(nyx, value, StringComparison.Ordinal))
                    return;

                nyx = value;
                RaisePropertyChanged(() => HasSignature);
                RaisePropertyChanged(() => SignatureImageUrl);
            }
        }

        public bool HasSignature => !string.IsNullOrEmpty(SignatureImageUrl);

        private string nyy;
        public string BonusLinkNumber
        {
            get
            {
                return nyy;
            }
            set
            {
                if (string.Equals(nyy, value, StringComparison.Ordinal))
                    return;

                nyy = value;
                RaisePropertyChanged(() => HasBonuslinkNumber);
                RaisePropertyChanged(() => BonusLinkNumber);
            }
        }

        /// <summary>
        /// The bonus number is hidden for purchase orders and goods received notes even when it is
        /// set.
        /// </summary>
        public bool HasBonuslinkNumber => !string.IsNullOrWhiteSpace(BonusLinkNumber) && !IsPurchaseOrder && !IsGoodsReceivedNoteOrder;

        private bool nyz;
        public bool IsViewAllAvailable
        {
            get { return nyz; }
            set
            {
                if (nyz == value)
                    return;

                nyz = value;
                RaisePropertyChanged(() => IsViewAllAvailable);
            }
        }

        private ObservableCollection<OrderNoteItemViewModel> nza;
        public ObservableCollection<OrderNoteItemViewModel> OrderNotesMini
        {
            get { return nza; }
            set
            {
                // Equals here compares references, so assigning a different collection with the
                // same notes still raises a change.
                if (Equals(OrderNotesMini, value))
                    return;

                nza = value;
                RaisePropertyChanged(() => OrderNotesMini);
            }
        }

        private List<OrderNoteItemViewModel> nzb;
        public List<OrderNoteItemViewModel> OrderNotes
        {
            get { return nzb; }
            set
            {
                if (Equals(OrderNotes, value))
                    return;

                nzb = value;
                RaisePropertyChanged(() => OrderNotes);
            }
        }

        private int nzc;
        public int OrderNotesCount
        {
            get { return nzc; }
            set
            {
                if (nzc == value)
                    return;

                nzc = value;
                RaisePropertyChanged(() => OrderNotesCount);
            }
        }

        private string nzd;
        public string SelectedDocumentType
        {
            get { return nzd; }
            set
            {
                if (string.Equals(nzd, value, StringComparison.Ordinal))
                    return;

                nzd = value;
                RaisePropertyChanged(() => SelectedDocumentType);
            }
        }

        private bool nze;
        public bool ShouldShowDocumentType
        {
            get { return nze; }
            set
            {
                if (nze == value)
                    return;

                nze = value;
                RaisePropertyChanged(() => ShouldShowDocumentType);
            }
        }

        /// <summary>
        /// A null coupon list counts as no coupons; comparing with true folds null into false.
        /// </summary>
        public bool HasCouponUsed => CouponLineItems?.Any() == true;

        /// <summary>
        /// This reads InitialParameter.Order directly, so it throws if either is null.
        /// IsPurchaseOrder and IsGoodsReceivedNoteOrder guard against that with ?. instead.
        /// </summary>
        public IList<WpCouponLineItem> CouponLineItems => InitialParameter.Order.CouponLineItems;

        private bool nzf;
        public bool IsSalesReturnOrder
        {
            get { return nzf; }
            set
            {
                if (nzf == value)
                    return;

                nzf = value;
                RaisePropertyChanged(() => IsRewardAvailable);
                RaisePropertyChanged(() => IsSalesReturnOrder);
            }
        }

        private bool nzg;
        public bool IsSalesOrder
        {
            get { return nzg; }
            set
            {
                if (nzg == value)
                    return;

                nzg = value;
                // Each of these visibility flags and commands depends on IsSalesOrder. The
                // commands are re-announced as well, so the view fetches a fresh command and
                // re-queries whether it can run.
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

        public bool IsPurchaseOrder => GetIsPurchaseOrder(InitialParameter?.Order);

        public bool IsGoodsReceivedNoteOrder => GetIsGoodsReceivedNoteOrder(InitialParameter?.Order);

        private bool nzh;
        public bool IsPriceAvailableSalesReturn
        {
            get
            {
                return nzh;
            }
            protected set
            {
                if (nzh == value)
                    return;

                // Shipping, insurance and payment visibility and the price sections all read this
                // flag. They are re-announced so that sales returns without prices hide every
                // amount at once.
                nzh = value;
                RaisePropertyChanged(() => IsViewingRedeemHistory);
                RaisePropertyChanged(() => IsFooterVisible);
                RaisePropertyChanged(() => ShouldShowPricesRelatedInformation);
                RaisePropertyChanged(() => HasShippingFee);
                RaisePropertyChanged(() => HasInsuranceFee);
                RaisePropertyChanged(() => HasPaymentFee);
                RaisePropertyChanged(() => IsPriceAvailableSalesReturn);
            }
        }

        private bool nzi;
        public bool ShowTotalPriceInListing
        {
            get
            {
                return nzi;
            }
            private set
            {
                if (nzi == value)
                    return;

                nzi = value;
                RaisePropertyChanged(() => ShowTotalPriceInListing);
            }
        }

        private bool nzj;
        public bool ShowPriceInListing
        {
            get
            {
                return nzj;
            }
            private set
            {
                if (nzj == value)
                    return;

                nzj = value;
                RaisePropertyChanged(() => ShowPriceInListing);
            }
        }

        private string nzk;
        public string FromBranch
        {
            get => nzk;
            set
            {
                if (string.Equals(nzk, value, StringComparison.Ordinal))
                    return;

                nzk = value;
                RaisePropertyChanged(() => HasFromBranch);
                RaisePropertyChanged(() => FromBranch);
            }
        }

        private string nzl;
        public string ToBranch
        {
            get => nzl;
            set
            {
                if (string.Equals(nzl, value, StringComparison.Ordinal))
                    return;

                nzl = value;
                RaisePropertyChanged(() => HasToBranch);
                RaisePropertyChanged(() => ToBranch);
            }
        }

        public bool HasFromBranch => !string.IsNullOrEmpty(FromBranch);

        public bool HasToBranch => !string.IsNullOrEmpty(ToBranch);

        private bool nzm;
        public bool IsCashLabelVisible
        {
            get { return nzm; }
            private set
            {
                if (nzm == value)
                    return;

                nzm = value;
                RaisePropertyChanged(() => IsCashLabelVisible);
            }
        }

        public ICommand ViewAllNotesCommand => new Command(ViewAllNotesAsync);

        /// <summary>
        /// A null argument reaches ViewAttachmentAsync unchanged. The command allows a null
        /// parameter from the view.
        /// </summary>
        public ICommand ViewAttachmentCommand => new Command<OrderNoteItemViewModel>(async (o) => await ViewAttachmentAsync(o));

        /// <summary>
        /// Purchase orders and goods received notes show additional information only when checkout
        /// add-ons exist. Every other order type always shows it.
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
        /// The item total stays hidden for purchase orders and goods received notes even when
        /// additional information is shown because of add-ons.
        /// </summary>
        public bool IsTotalNumberOfItemsVisible => ShouldShowAdditionalInformation && !IsPurchaseOrder && !IsGoodsReceivedNoteOrder;

        private string nzn;
        public string PackedAt
        {
            get { return nzn; }
            set
            {
                if (string.Equals(nzn, value, StringComparison.Ordinal))
                    return;

                nzn = value;
                RaisePropertyChanged(() => HasPackedAt);
                RaisePropertyChanged(() => PackedAt);
            }
        }

        public bool HasPackedAt => !string.IsNullOrEmpty(PackedAt);

        private string nzo;
        public string PackedByName
        {
            get { return nzo; }
            set
            {
                if (string.Equals(nzo, value, StringComparison.Ordinal))
                    return;

                nzo = value;
                RaisePropertyChanged(() => HasPackedByName);
                RaisePropertyChanged(() => PackedByName);
            }
        }

        public bool HasPackedByName => !string.IsNullOrEmpty(PackedByName);

        private ObservableCollection<LineItemViewModel> nzp = new ObservableCollection<LineItemViewModel>();
        public ObservableCollection<LineItemViewModel> Items
        {
            get { return nzp; }
            set
            {
                if (Equals(Items, value))
                    return;

                // Every derived total and count below is computed from Items on each read, so each
                // one is re-announced here when the collection is replaced. A new derived member
                // that reads Items must be added to this list. Changes inside the same collection
                // raise none of these notices.
                nzp = value;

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
        /// Builds a new collection on every read, holding only lines with a nonzero untransferred
        /// quantity. Binding to it gives a snapshot, so the view sees changes only when
        /// TransferItems is raised again.
        /// </summary>
        public ObservableCollection<LineItemViewModel> TransferItems => new ObservableCollection<LineItemViewModel>(Items.Where(x => x.UntransferredQuantity != 0));

        /// <summary>
        /// Sums quantities, not lines. Two lines of 3 and 1.5 units give 4.5.
        /// </summary>
        public decimal ItemCount => Items.Sum(i => i.Quantity);

        private IEnumerable<WpLineItem> nzq;
        public IEnumerable<WpLineItem> ChildItems
        {
            get { return nzq; }
            set
            {
                if (Equals(ChildItems, value))
                    return;

                nzq = value;
                RaisePropertyChanged(() => ChildItems);
            }
        }

        public ICommand SelectItemCommand => new Command<LineItemViewModel>((item) =>
        {
            OnSelectingItem(item);
        });

        /// <summary>
        /// Each read returns a new command instance. Commands are built this way throughout the
        /// class.
        /// </summary>
        public ICommand ViewItemPriceHistoryCommand => new Command<LineItemViewModel>(async (item) => await ViewItemPriceHistoryAsync(item));

        private string nzr;
        public string DeliveryAddress
        {
            get { return nzr; }
            set
            {
                if (string.Equals(nzr, value, StringComparison.Ordinal))
                    return;

                nzr = value;
                RaisePropertyChanged(() => DeliveryAddress);
            }
        }

        public bool ShouldShowDeliveryAddress => GetShouldShowDeliveryAddress();

        private DateTime? nzs;
        public DateTime? DeliveryDate
        {
            get { return nzs; }
            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an already empty date
                // raises nothing.
                if (Nullable.Equals(DeliveryDate, value))
                    return;

                nzs = value;
                RaisePropertyChanged(() => DeliveryDate);
            }
        }

        private DateTime? nzt;
        public DateTime? DeliveredAt
        {
            get { return nzt; }
            set
            {
                if (Nullable.Equals(DeliveredAt, value))
                    return;

                nzt = value;
                RaisePropertyChanged(() => DeliveredAtDateTimeString);
                RaisePropertyChanged(() => DeliveredAt);
            }
        }

        private string nzu;
        public string DeliveredByName
        {
            get
            {
                return nzu;
            }
            set
            {
                if (string.Equals(nzu, value, StringComparison.Ordinal))
                    return;

                nzu = value;
                RaisePropertyChanged(() => IsDeliveredByNameVisible);
                RaisePropertyChanged(() => DeliveredByName);
            }
        }

        /// <summary>
        /// This is true only while DeliveredByName is null or empty, and its setter re-announces
        /// it.
        /// </summary>
        public bool IsDeliveredByNameVisible => string.IsNullOrEmpty(DeliveredByName);

        private string nzv;
        public string DocumentNumber
        {
            get => nzv;
            set
            {
                if (string.Equals(nzv, value, StringComparison.Ordinal))
                    return;

                nzv = value;
                RaisePropertyChanged(() => DocumentNumber);
            }
        }

        private string nzw;
        public string ExternalDocumentNumber
        {
            get => nzw;
            set
            {
                if (string.Equals(nzw, value, StringComparison.Ordinal))
                    return;

                nzw = value;
                RaisePropertyChanged(() => ExternalDocumentNumber);
            }
        }

        /// <summary>
        /// Delivery date selection follows the cloud ordering setting. Purchase and goods received
        /// orders never show it.
        /// </summary>
        public bool DeliveryDateVisibility => Settings.CloudSettings.Ordering.EnableDeliveryDateSelect && !IsPurchaseOrder && !IsGoodsReceivedNoteOrder;

        private DateTime? nzx;
        public DateTime? PickupDateTime
        {
            get { return nzx; }
            set
            {
                if (Nullable.Equals(PickupDateTime, value))
                    return;

                nzx = value;
                RaisePropertyChanged(() => PickupDateTime);
            }
        }

        private string nzy;
        public string PickupBranch
        {
            get { return nzy; }
            set
            {
                if (string.Equals(nzy, value, StringComparison.Ordinal))
                    return;

                nzy = value;
                RaisePropertyChanged(() => PickupBranch);
            }
        }

        private bool nzz;
        public bool IsPickupMethodSelected
        {
            get { return nzz; }
            set
            {
                if (nzz == value)
                    return;

                nzz = value;
                RaisePropertyChanged(() => IsPickupMethodSelected);
            }
        }

        private string oaa;
        public string DriverName
        {
            get { return oaa; }
            set
            {
                if (string.Equals(oaa, value, StringComparison.Ordinal))
                    return;

                // HasDeliveryDetails combines five fields. Each of their setters raises it, so the
                // delivery block shows as soon as any one of them has content and hides only when
                // all five are empty.
                oaa = value;
                RaisePropertyChanged(() => HasDriverName);
                RaisePropertyChanged(() => HasDeliveryDetails);
                RaisePropertyChanged(() => DriverName);
            }
        }

        public bool HasDriverName => !string.IsNullOrWhiteSpace(DriverName);

        private string oab;
        public string DriverPhoneNumber
        {
            get { return oab; }
            set
            {
                if (string.Equals(oab, value, StringComparison.Ordinal))
                    return;

                oab = value;
                RaisePropertyChanged(() => HasDriverPhoneNumber);
                RaisePropertyChanged(() => HasDeliveryDetails);
                // CallDriverCommand is rebuilt on every read. Raising it makes the view pick up a
                // command that sees the new number.
                RaisePropertyChanged(() => CallDriverCommand);
                RaisePropertyChanged(() => DriverPhoneNumber);
            }
        }

        public bool HasDriverPhoneNumber => !string.IsNullOrWhiteSpace(DriverPhoneNumber);

        public bool HasDeliveryDetails =>
            HasDriverName || HasDriverPhoneNumber || HasEstimatedTimeOfArrival || HasTrackingUrl || HasVehicleNumber;

        private DateTime? oac;
        public DateTime? EstimatedTimeOfArrival
        {
            get { return oac; }
            set
            {
                if (Nullable.Equals(EstimatedTimeOfArrival, value))
                    return;

                oac = value;
                RaisePropertyChanged(() => HasEstimatedTimeOfArrival);
                RaisePropertyChanged(() => HasDeliveryDetails);
                RaisePropertyChanged(() => EstimatedTimeOfArrival);
            }
        }

        public bool HasEstimatedTimeOfArrival => EstimatedTimeOfArrival.HasValue;

        private string oad;
        public string VehicleNumber
        {
            get { return oad; }
            set
            {
                if (string.Equals(oad, value, StringComparison.Ordinal))
                    return;

                oad = value;
                RaisePropertyChanged(() => HasVehicleNumber);
                RaisePropertyChanged(() => HasDeliveryDetails);
                RaisePropertyChanged(() => VehicleNumber);
            }
        }

        public bool HasVehicleNumber => !string.IsNullOrWhiteSpace(VehicleNumber);

        private string oae;
        public string TrackingUrl
        {
            get { return oae; }
            set
            {
                if (string.Equals(oae, value, StringComparison.Ordinal))
                    return;

                oae = value;
                RaisePropertyChanged(() => HasTrackingUrl);
                RaisePropertyChanged(() => HasDeliveryDetails);
                // TrackOrderCommand is raised here for the same reason as the driver call command:
                // the bound command must see the current URL.
                RaisePropertyChanged(() => TrackOrderCommand);
                RaisePropertyChanged(() => TrackingUrl);
            }
        }

        public bool HasTrackingUrl => !string.IsNullOrWhiteSpace(TrackingUrl);

        public ICommand CallDriverCommand => new Command(CallDriver);

        public ICommand TrackOrderCommand => new Command(TrackOrder);

        private bool GetShouldShowDeliveryAddress()
        {
            if (IsPurchaseOrder || IsGoodsReceivedNoteOrder)
            {
                return false;
            }

            // The address is hidden for purchase orders, goods received notes and any status
            // listed in InventoryStatusSlugs. The slug match is exact, so a null or unknown slug
            // leaves the address visible.
            return !WpOrderStatuses.InventoryStatusSlugs.Any(i => i == OrderStatusSlug);
        }

        /// <summary>
        /// Asks the fee service on every read, so shipping fee visibility follows the current zone
        /// settings. If no enabled zones exist, HasShippingFee is false even when ShippingFee is
        /// nonzero.
        /// </summary>
        public IList<WpSmFeeZone> ShippingFeeZones => _feeService.GetSortedEnabledZones(FeeLinesType.Shipping);

        private decimal oaf;
        public decimal ShippingFee
        {
            get { return oaf; }
            set
            {
                if (oaf == value)
                    return;

                oaf = value;
                // Shipping feeds the tax inclusive total and the discount figures, so both are
                // re-announced here. InsuranceFee re-announces only the discount figures.
                RaisePropertyChanged(() => TaxInclusiveTotal);
                RaisePropertyChanged(() => TotalDiscount);
                RaisePropertyChanged(() => IsDiscounted);
                RaisePropertyChanged(() => ShippingFee);
            }
        }

        /// <summary>
        /// Needs prices to be shown, at least one enabled shipping zone, and prices available for a
        /// sales return. The null check comes first, so a null list never reaches Any().
        /// </summary>
        public bool HasShippingFee => ShouldShowPricesRelatedInformation && ShippingFeeZones != null && ShippingFeeZones.Any() && IsPriceAvailableSalesReturn;

        public bool HasShippingLine => SelectedShippingLine != null;

        private WpOrderFeeLine oag;
        public WpOrderFeeLine SelectedShippingLine
        {
            get { return oag; }
            set
            {
                if (Equals(oag, value))
                    return;

                oag = value;

                // HasShippingLine is raised alongside the line so that the view can hide the
                // shipping row when the line becomes null.
                RaisePropertyChanged(() => HasShippingLine);
                RaisePropertyChanged(() => SelectedShippingLine);
            }
        }

        private decimal oah;
        public decimal InsuranceFee
        {
            get { return oah; }
            set
            {
                if (oah == value)
                    return;

                oah = value;

                RaisePropertyChanged(() => TotalDiscount);
                RaisePropertyChanged(() => IsDiscounted);
                RaisePropertyChanged(() => InsuranceFee);
            }
        }

        private bool oai;
        public bool HasInsuranceLines
        {
            get { return oai; }
            set
            {
                if (oai == value)
                    return;

                oai = value;

                // Setting or clearing insurance lines can change insurance visibility even when
                // the fee itself stays the same.
                RaisePropertyChanged(() => HasInsuranceFee);
                RaisePropertyChanged(() => HasInsuranceLines);
            }
        }

        public bool HasInsuranceFee
        {
            // Insurance shows when prices are visible, prices are available for a sales return,
            // and either the insurance setting is on or the order already carries insurance lines.
            // Existing lines keep the fee visible after the setting is turned off.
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

        private IPaymentMethod oaj;
        public IPaymentMethod PaymentMethod
        {
            get { return oaj; }
            set
            {
                if (Equals(oaj, value))
                    return;

                oaj = value;
                // HasPaymentMethod is re-announced so the view refreshes whether a payment method
                // is shown whenever one is set or cleared.
                RaisePropertyChanged(() => HasPaymentMethod);
                RaisePropertyChanged(() => PaymentMethod);
            }
        }

        private DateTime? oak;
        public DateTime? PaymentValueDate
        {
            get { return oak; }
            set
            {
                if (Nullable.Equals(PaymentValueDate, value))
                    return;

                oak = value;

                // A null value date hides its row. Any set date, including the minimum date, shows
                // it.
                RaisePropertyChanged(() => HasPaymentValueDate);
                RaisePropertyChanged(() => PaymentValueDate);
            }
        }

        public bool HasPaymentValueDate => PaymentValueDate.HasValue;

        private decimal oal;
        public decimal PaymentFee
        {
            get { return oal; }
            set
            {
                if (oal == value)
                    return;

                oal = value;

                RaisePropertyChanged(() => HasPaymentFee);
                RaisePropertyChanged(() => PaymentFee);
            }
        }

        /// <summary>
        /// A zero or negative fee hides the row. Only a strictly positive payment fee is shown.
        /// </summary>
        public bool HasPaymentFee => ShouldShowPricesRelatedInformation && PaymentFee > 0;

        #endregion
    }
}
