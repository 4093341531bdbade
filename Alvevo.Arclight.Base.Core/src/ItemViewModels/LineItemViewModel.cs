/*
 * Presents one order or cart line to bound views, holding its product, price, quantity, discount,
 * tax, weight, shipping, batch and serial, trade-agreement and price-approval state. Stored values
 * sit in private fields behind setters that return early on an equal value and otherwise raise
 * both the property and each computed property that reads it, so any new computed member must be
 * added to the right setters. Discount percentages and discount texts are computed by the product
 * integrity service, and price history is opened through the line item price executor. Item
 * selection is forwarded to the parent order view model. Approve and reject choices are a pair of
 * nullable flags that the approval commands always set together.
 */
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using MvvmCross.Base;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// Uses members declared up the base class chain, such as RaisePropertyChanged, IsDirectB2C and
    /// EnsureSingleNavigationAsync; every setter below notifies through RaisePropertyChanged with a
    /// property expression.
    /// </summary>
    public class LineItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// Read by every discount percentage and discount text getter. Neither public constructor
        /// checks it for null, so those getters throw a NullReferenceException if it was not
        /// supplied.
        /// </summary>
        private readonly IProductIntegrityService _productIntegrity;
        /// <summary>
        /// Only read by ViewItemPriceHistoryAsync; no other member of this class calls the
        /// executor.
        /// </summary>
        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;

        /// <summary>
        /// Nullable because the stored-line constructor leaves it unset for generic products.
        /// </summary>
        private int? _productId;
        /// <summary>
        /// Neither constructor assigns this; it is only filled through the LineItemId setter.
        /// </summary>
        private int? _lineItemId;
        private bool _isRedeemMode;
        private bool _isRedeemPointVisible;
        /// <summary>
        /// Decimal rather than int, so fractional quantities such as 2.5 are stored exactly and
        /// flow into Total, TotalProductWeight and the redeem point totals.
        /// </summary>
        private decimal _quantity;
        /// <summary>
        /// Backs the price the discount percentage is measured against; unlike the unit price it
        /// does not feed Total.
        /// </summary>
        private decimal _productRegularPrice;
        private decimal _productUnitPrice;

        /// <summary>
        /// Drives ProductBaseUnitPrice and ProductMinimumPrice; stays null until the
        /// SelectedVariation setter is used.
        /// </summary>
        private WpVariation _selectedVariation;

        /// <summary>
        /// Count quantity and its unit are kept as text and only shown when both are non-empty.
        /// </summary>
        private string _countQuantity;
        private string _countUom;
        /// <summary>
        /// Null means no composite discount; the null is passed on to the integrity service
        /// unchanged.
        /// </summary>
        private decimal? _compositeDiscountPercentage;

        private decimal _productStockQuantity;
        private string _productDisplayName;
        private string _productAttributeOptionName;
        private string _productSelectedAttributeOption;
        private string _imageUrl;
        private string _toLocation;
        private string _returnReason;
        private bool _isSalesReturnMode;
        private string _productSku;
        private WpProduct _product;
        /// <summary>
        /// Starts as an empty collection so bindings and loops over package children see a list
        /// before any are added; the setter accepts any value, including null.
        /// </summary>
        private ObservableCollection<LineItemViewModel> _packageItems = new ObservableCollection<LineItemViewModel>();
        private string _currencySymbol;
        private OrderViewModel _parent;
        /// <summary>
        /// Starts empty so HasShippedPartialOrderDetails can run its Any query before details are
        /// assigned.
        /// </summary>
        private IList<ShipmentStockDetailItemViewModel> _overallShippingItemDetails = new List<ShipmentStockDetailItemViewModel>();
        /// <summary>
        /// Has no initializer, so it is null until ShipmentDetails is set; HeightRequest reads
        /// Count on it.
        /// </summary>
        private IList<ShipmentDetailItemViewModel> _shipmentDetails;
        private decimal _productWeight;
        private string _weightUnit;
        private bool _isDetailsVisible;
        private bool _isPackageParent;
        private string _batchNumber;
        /// <summary>
        /// Null and empty both mean no serial numbers for HasSerialNumbers, but
        /// SerialNumberFieldText reads Count directly.
        /// </summary>
        private IList<string> _serialNumbers;
        private WpAddress _deliveryAddress;
        private decimal _productTaxInclusiveRegularPrice;
        private decimal _productTaxInclusiveUnitPrice;
        private bool _shouldDisplayPriceInclusiveOfTax;
        private bool _shouldShowPricesRelatedInformation;
        private bool _enableEditCartItemUI;
        private decimal _taxInclusiveTotal;
        private string _taxName;
        private decimal _taxRate;
        /// <summary>
        /// Status is stored on its own; the status label text and colour are not derived from it.
        /// </summary>
        private LineItemStatus _status;
        private string _lineItemStatusLabel;
        private bool _isStatusLabelDisabled;
        private decimal _catchWeightQuantity;
        private string _catchWeightUom;

        // for orders (not cart)
        private DateTime _lastPurchasedDate;

        //partial order
        private string _transferredFromOrderId;
        /// <summary>
        /// Transferred and untransferred quantities are set independently; nothing here keeps them
        /// summing to Quantity.
        /// </summary>
        private decimal _transferredQuantity;
        private decimal _untransferredQuantity;

        //packing
        private decimal _quantityToBeTransferred;

        /// <summary>
        /// Set only through its public setter; no constructor reads a permission for it.
        /// </summary>
        private bool _canViewPriceHistory;
        private decimal _pointsPerUnit;

        /// <summary>
        /// Starts null and has only a private setter, so callers outside the class cannot replace
        /// the collection.
        /// </summary>
        private ObservableCollection<MediaAttachmentItemViewModel> _mediaAttachmentItems;

        private TradeAgreementValidationModel _tradeAgreementValidationModel;

        //trade agreement
        private IncotermSelectionItemViewModel _selectedIncotermType;
        private IncotermSelectionItemViewModel _selectedIncotermFrom;
        private IncotermSelectionItemViewModel _selectedIncotermTo;

        /// <summary>
        /// Null means no choice yet. ApproveItem and RejectItem always assign this and
        /// _isRejectedSelected in the same call, giving the pairs null/null, true/false or
        /// false/true.
        /// </summary>
        private bool? _isApprovedSelected;
        private bool? _isRejectedSelected;
        private bool _isPriceApprovalMode;
        private bool _isLineItemPriceApprovalRemarkVisible;
        private string _lineItemPriceApprovalRemark;
        /// <summary>
        /// Only MinimumPriceApproval is checked, in IsPricePendingApproval; other values make that
        /// method return false.
        /// </summary>
        private PriceApprovalType _priceApprovalType;
        private PriceApprovalStatusModel _priceApprovalStatus;

        /// <summary>
        /// Shared by both public constructors so the price visibility flags are always derived the
        /// same way. These flags are get-only and cannot change after construction.
        /// </summary>
        private LineItemViewModel(bool isProductBaseUnitPriceVisible, bool isRewardAvailable, bool canViewPrice, bool isAttachmentRemarksVisible)
        {
            // Worked case: canViewPrice false hides the base unit price and the reward figures
            // even when their own arguments are true; with canViewPrice true each follows its own
            // argument.
            IsProductBaseUnitPriceVisible = canViewPrice && isProductBaseUnitPriceVisible;
            IsRewardAvailable = canViewPrice && isRewardAvailable;
            // CanViewPrice is false for direct B2C regardless of the argument, while the
            // base-unit-price and reward flags are gated only on the raw canViewPrice argument,
            // not on this result.
            CanViewPrice = !IsDirectB2C && canViewPrice;
            // Fixed for the life of the line; the attachment remark area cannot be toggled later.
            IsAttachmentRemarksVisible = isAttachmentRemarksVisible;
        }

        /// <summary>
        /// Builds an empty line whose fields are filled in through the property setters. Discounts
        /// is get-only, so the list passed here is the one this line keeps.
        /// </summary>
        public LineItemViewModel(IProductIntegrityService productIntegrity, ILineItemPriceExecutor lineItemPriceExecutor, IList<WpDiscount> discounts, bool isProductBaseUnitPriceVisible, bool isRewardAvailable, bool canViewPrice, bool isAttachmentRemarksVisible, bool isSalesReturnMode = false) : this(isProductBaseUnitPriceVisible, isRewardAvailable, canViewPrice, isAttachmentRemarksVisible)
        {
            // Services are stored without null checks; discount getters and the price history
            // command need them.
            _productIntegrity = productIntegrity;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            // The caller's list instance is kept, so items added to it later are seen by the
            // discount getters, though no change notification is raised for them.
            Discounts = discounts;
            // Repeats the assignment made by the chained constructor with the same inputs, so the
            // value is unchanged.
            IsProductBaseUnitPriceVisible = canViewPrice && isProductBaseUnitPriceVisible;
            // Only this constructor accepts the sales return flag; lines built from a stored order
            // line start with it false.
            IsSalesReturnMode = isSalesReturnMode;
        }

        /// <summary>
        /// Builds a line from a stored order line. ProductId stays null for generic products, so
        /// code reading ProductId must allow for that.
        /// </summary>
        public LineItemViewModel(IProductIntegrityService productIntegrity, ILineItemPriceExecutor lineItemPriceExecutor, WpLineItem item, string currencySymbol, DateTime lastPurchasedDate, bool isProductBaseUnitPriceVisible, bool isRewardAvailable, bool canViewPrice, bool isAttachmentRemarksVisible) : this(isProductBaseUnitPriceVisible, isRewardAvailable, canViewPrice, isAttachmentRemarksVisible)
        {
            _productIntegrity = productIntegrity;
            _lineItemPriceExecutor = lineItemPriceExecutor;

            // The generic check and the display, SKU, option and discount helpers are extension
            // methods on the stored line.
            if (!item.IsGenericProduct())
            {
                ProductId = item.ProductId;
            }

            // Each assignment goes through its setter, so the matching change notifications fire
            // during construction, before any view is bound.
            ProductDisplayName = item.GetDisplayName();
            ProductSku = item.GetDisplaySku();
            // Quantity is set before the unit price so Total is raised with both values in place.
            // The resulting Total is the same whichever order is used.
            Quantity = item.Quantity;

            // This fills the selected option, not ProductAttributeOptionName, so the attribute
            // option visibility flags stay false for lines built here.
            ProductSelectedAttributeOption = item.GetSelectedOption();
            ProductUnitPrice = item.UnitPrice;
            // Set after the prices so the discount texts that embed the symbol are raised once the
            // symbol is known.
            CurrencySymbol = currencySymbol;
            // The purchase date comes from the caller, not from the stored line.
            LastPurchasedDate = lastPurchasedDate;
            // A non-empty id makes TransferredFromVisible true through the TransferredFromOrderId
            // setter.
            TransferredFromOrderId = item.GetTransferredFromOrderId();

            // The before/after discount prices are get-only and can only be set here. Lines made
            // through the other constructor keep both at zero.
            UnitPriceAfterDiscount = item.GetUnitPriceAfterDiscount();
            UnitPriceBeforeDiscount = item.GetUnitPriceBeforeDiscount();

            // Discounts is assigned last, after the setters have already raised the discount
            // texts, and its assignment raises nothing.
            Discounts = item.Discounts;
        }

        #region Properties

        public int? ProductId
        {
            get => _productId;
            set
            {
                // Equals on two nullable ints compares values, so setting null over null or 5 over
                // 5 raises no event.
                if (Equals(ProductId, value))
                {
                    return;
                }

                _productId = value;

                // Nothing else in the class reads ProductId, so only this notification is raised.
                RaisePropertyChanged(() => ProductId);
            }
        }

        public int? LineItemId
        {
            get => _lineItemId;
            set
            {
                // Two null ids count as equal here, so clearing an already empty id is a no-op.
                if (Equals(LineItemId, value))
                {
                    return;
                }

                _lineItemId = value;

                RaisePropertyChanged(() => LineItemId);
            }
        }

        /// <summary>
        /// Total uses the pre-tax unit price. The tax-inclusive total is kept separately in
        /// TaxInclusiveTotal and is not derived from this.
        /// </summary>
        public decimal Total => ProductUnitPrice * Quantity;

        /// <summary>
        /// Example: 40 points per unit and a quantity of 3 give 120. Both the Quantity and
        /// UnitRedeemPoints setters re-raise this value and its text.
        /// </summary>
        public decimal TotalRedeemPoints => UnitRedeemPoints * Quantity;

        /// <summary>
        /// Format comes from the app type, so the same points may show with a different number of
        /// decimals in different builds.
        /// </summary>
        public string TotalRedeemPointsText => $"{ TotalRedeemPoints.ToString(ConstantValues.GetNumberFormat(AppConfigurationService.Type))} {AppResource.Points}"; // for grid column [..pt]

        /// <summary>
        /// Raises only itself; no computed property in this class reads the redeem mode.
        /// </summary>
        public bool IsRedeemMode
        {
            get => _isRedeemMode;
            set
            {
                if (_isRedeemMode == value)
                {
                    return;
                }

                _isRedeemMode = value;

                RaisePropertyChanged(() => IsRedeemMode);
            }
        }

        /// <summary>
        /// Raises only itself; visibility of the redeem points is left to the bound view.
        /// </summary>
        public bool IsRedeemPointVisible
        {
            get => _isRedeemPointVisible;
            set
            {
                if (_isRedeemPointVisible == value)
                {
                    return;
                }

                _isRedeemPointVisible = value;

                RaisePropertyChanged(() => IsRedeemPointVisible);
            }
        }

        /// <summary>
        /// Every value derived from Quantity is raised here. A new property that multiplies by
        /// Quantity must be added to this list or the UI will not refresh.
        /// </summary>
        public decimal Quantity
        {
            get => _quantity;
            set
            {
                // Decimal equality is numeric, so replacing 2.0 with 2.00 counts as no change and
                // raises nothing.
                if (Equals(_quantity, value))
                {
                    return;
                }

                _quantity = value;

                // Derived values are raised before Quantity itself, so a handler that reacts to
                // Quantity already sees the new totals notified.
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => TotalRedeemPoints);
                RaisePropertyChanged(() => TotalRedeemPointsText);

                RaisePropertyChanged(() => QuantityText);

                RaisePropertyChanged(() => TotalUnitRedeemPoints);
                RaisePropertyChanged(() => TotalUnitRedeemPointsText);
                RaisePropertyChanged(() => TotalProductWeight);
                // Raised here because a quantity change can move the line across zero, for example
                // from 1 to 0.
                RaisePropertyChanged(() => IsQuantityMoreThanZero);
                RaisePropertyChanged(() => Quantity);
            }
        }

        /// <summary>
        /// "N0" shows whole units only, so 2.5 is rounded for display while the stored quantity
        /// stays 2.5.
        /// </summary>
        public string QuantityText => Quantity.ToString("N0");

        /// <summary>
        /// Does not raise Total, because Total uses the unit price only; it re-raises every
        /// discount member that compares regular and unit prices.
        /// </summary>
        public decimal ProductRegularPrice
        {
            get => _productRegularPrice;
            set
            {
                if (Equals(_productRegularPrice, value))
                {
                    return;
                }

                _productRegularPrice = value;

                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                // Row height depends on IsProductDiscounted, which this price can switch on or
                // off.
                RaisePropertyChanged(() => HeightRequest);
                RaisePropertyChanged(() => ProductDiscountPercentageText);
                RaisePropertyChanged(() => CompleteDiscountText);
                RaisePropertyChanged(() => DiscountListText);

                RaisePropertyChanged(() => ProductRegularPrice);
            }
        }

        /// <summary>
        /// Changing the unit price also changes the discount percentage and the row height, because
        /// a discount badge adds a row.
        /// </summary>
        public decimal ProductUnitPrice
        {
            get => _productUnitPrice;
            set
            {
                // Same numeric decimal check as Quantity, so a price reset to an equal value
                // triggers no discount recalculation.
                if (Equals(_productUnitPrice, value))
                {
                    return;
                }

                _productUnitPrice = value;

                RaisePropertyChanged(() => Total);
                // The base unit price divides this value by the variation rate, so it must be
                // refreshed with it.
                RaisePropertyChanged(() => ProductBaseUnitPrice);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => HeightRequest);
                RaisePropertyChanged(() => ProductDiscountPercentageText);
                RaisePropertyChanged(() => CompleteDiscountText);
                RaisePropertyChanged(() => DiscountListText);

                RaisePropertyChanged(() => ProductUnitPrice);
            }
        }

        /// <summary>
        /// Unit price divided by the variation's conversion rate. For example, 120 for a variation
        /// with conversion rate 12 gives 10 per base unit. With no variation the rate is 1. A
        /// conversion rate of zero would throw.
        /// </summary>
        public decimal ProductBaseUnitPrice => ProductUnitPrice / (SelectedVariation?.ConversionRate ?? decimal.One);

        /// <summary>
        /// Get-only and set in the constructors from the canViewPrice argument, so it never changes
        /// after construction.
        /// </summary>
        public bool IsProductBaseUnitPriceVisible { get; }

        /// <summary>
        /// The minimum price and the base unit price both depend on the variation, so they are
        /// raised along with it.
        /// </summary>
        public WpVariation SelectedVariation
        {
            get => _selectedVariation;
            set
            {
                // Uses the variation type's own Equals, so a different instance that compares
                // equal does not replace the stored one.
                if (Equals(_selectedVariation, value))
                {
                    return;
                }

                _selectedVariation = value;

                RaisePropertyChanged(() => ProductBaseUnitPrice);
                // ProductMinimumPrice dereferences the variation, so reading it after setting null
                // throws.
                RaisePropertyChanged(() => ProductMinimumPrice);
                RaisePropertyChanged(() => ProductMinimumPriceDisplay);

                RaisePropertyChanged(() => SelectedVariation);
            }
        }

        /// <summary>
        /// Raises only itself; no total or text in this class is derived from reward points.
        /// </summary>
        public decimal RewardPoints
        {
            get => _rewardPoints;
            set
            {
                if (Equals(_rewardPoints, value))
                {
                    return;
                }

                _rewardPoints = value;

                RaisePropertyChanged(() => RewardPoints);
            }
        }

        /// <summary>
        /// These fields are declared beside the members that use them rather than with the other
        /// fields; _rewardPoints backs RewardPoints above.
        /// </summary>
        private decimal _unitRedeemPoints;
        private decimal _rewardPoints;

        public decimal UnitRedeemPoints
        {
            get => _unitRedeemPoints;
            set
            {
                // A unit point change feeds both total point values and all three texts raised
                // below.
                if (Equals(_unitRedeemPoints, value))
                {
                    return;
                }

                _unitRedeemPoints = value;

                RaisePropertyChanged(() => TotalRedeemPoints);
                RaisePropertyChanged(() => TotalRedeemPointsText);
                RaisePropertyChanged(() => UnitRedeemPointsText);

                RaisePropertyChanged(() => TotalUnitRedeemPoints);
                RaisePropertyChanged(() => TotalUnitRedeemPointsText);
                RaisePropertyChanged(() => UnitRedeemPoints);
            }
        }

        /// <summary>
        /// Uses the same app-type number format as the other point texts, so unit and total points
        /// show with matching decimals.
        /// </summary>
        public string UnitRedeemPointsText => UnitRedeemPoints.ToString(ConstantValues.GetNumberFormat(AppConfigurationService.Type));

        /// <summary>
        /// Same value as TotalRedeemPoints. Kept private and used only for its formatted text.
        /// </summary>
        private decimal TotalUnitRedeemPoints => UnitRedeemPoints * Quantity;

        /// <summary>
        /// Computed exactly like TotalRedeemPointsText but without the points label, for places
        /// that show only the number.
        /// </summary>
        public string TotalUnitRedeemPointsText => TotalUnitRedeemPoints.ToString(ConstantValues.GetNumberFormat(AppConfigurationService.Type));

        public string CountQuantity
        {
            get => _countQuantity;
            set
            {
                // Ordinal comparison, so a change in letter case alone counts as a new value and
                // raises events.
                if (string.Equals(_countQuantity, value, StringComparison.Ordinal))
                {
                    return;
                }

                _countQuantity = value;

                // Raised from both the count and its unit, because HasCountQuantity needs both.
                RaisePropertyChanged(() => HasCountQuantity);
                RaisePropertyChanged(() => CountQuantity);
            }
        }

        public string CountUom
        {
            get => _countUom;
            set
            {
                if (string.Equals(_countUom, value, StringComparison.Ordinal))
                {
                    return;
                }

                _countUom = value;

                RaisePropertyChanged(() => HasCountQuantity);
                RaisePropertyChanged(() => CountUom);
            }
        }

        /// <summary>
        /// Both the count and its unit must be present before the count is shown.
        /// </summary>
        public bool HasCountQuantity => !string.IsNullOrEmpty(CountQuantity) && !string.IsNullOrEmpty(CountUom);

        //reward level discount which to be used to calculate reward points only
        public bool IsRewardAvailable { get; }

        public decimal? CompositeDiscountPercentage
        {
            get => _compositeDiscountPercentage;
            set
            {
                // Nullable equality: null to null is a no-op, while null to 0 counts as a change.
                if (Equals(CompositeDiscountPercentage, value))
                {
                    return;
                }

                _compositeDiscountPercentage = value;

                // Both discount texts take this percentage as input, so they are raised with it.
                RaisePropertyChanged(() => CompleteDiscountText);
                RaisePropertyChanged(() => DiscountListText);
                RaisePropertyChanged(() => CompositeDiscountPercentage);
            }
        }

        /// <summary>
        /// Derived from the regular and unit prices by the integrity service; a zero regular price
        /// is passed through to that service unchanged.
        /// </summary>
        public decimal ProductDiscountPercentage => _productIntegrity.CalculateDefaultDiscountPercentage(ProductRegularPrice, ProductUnitPrice);

        /// <summary>
        /// Hidden when prices cannot be viewed, so HeightRequest does not reserve the discount row
        /// for those users.
        /// </summary>
        public bool IsProductDiscounted => CanViewPrice && ProductDiscountPercentage > decimal.Zero;

        /// <summary>
        /// The minus sign is added here in front of whatever text the service returns for the
        /// percentage.
        /// </summary>
        public string ProductDiscountPercentageText => "-" + _productIntegrity.GetDiscountPercentText(ProductDiscountPercentage);

        /// <summary>
        /// Reads UnitPriceBeforeDiscount, which is zero for lines built by the first public
        /// constructor.
        /// </summary>
        public string CompleteDiscountText => _productIntegrity.GetCompleteDiscountText(CurrencySymbol, UnitPriceBeforeDiscount, Discounts, ProductDiscountPercentage, CompositeDiscountPercentage);

        /// <summary>
        /// Shares the symbol, discount list and both percentages with CompleteDiscountText but
        /// omits the price before discount.
        /// </summary>
        public string DiscountListText => _productIntegrity.GetDiscountListText(CurrencySymbol, Discounts, ProductDiscountPercentage, CompositeDiscountPercentage);

        /// <summary>
        /// Lines with any discounts show the discount breakdown in place of the plain unit price;
        /// the two flags are always opposite.
        /// </summary>
        public bool IsDiscountVisible => !Discounts.IsNullOrEmpty();

        /// <summary>
        /// Neither flag is raised anywhere, because Discounts is get-only and cannot be replaced
        /// after construction.
        /// </summary>
        public bool IsUnitPriceVisible => !IsDiscountVisible;

        /// <summary>
        /// Stored and raised alone; no quantity check against stock is made in this class.
        /// </summary>
        public decimal ProductStockQuantity
        {
            get => _productStockQuantity;
            set
            {
                if (Equals(_productStockQuantity, value))
                {
                    return;
                }

                _productStockQuantity = value;

                RaisePropertyChanged(() => ProductStockQuantity);
            }
        }

        public string ProductDisplayName
        {
            get => _productDisplayName;
            set
            {
                // Ordinal comparison, so any change in spelling or case of the name refreshes the
                // binding.
                if (string.Equals(_productDisplayName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productDisplayName = value;

                RaisePropertyChanged(() => ProductDisplayName);
            }
        }

        public string ProductAttributeOptionName
        {
            get => _productAttributeOptionName;
            set
            {
                if (string.Equals(_productAttributeOptionName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productAttributeOptionName = value;

                // Both option flags read this name, so each is re-raised before the name itself.
                RaisePropertyChanged(() => IsAttributeOptionVisible);
                RaisePropertyChanged(() => IsAttributeOptionAndUomVisible);
                RaisePropertyChanged(() => ProductAttributeOptionName);
            }
        }

        /// <summary>
        /// Whitespace-only names count as absent, unlike the remark and return reason checks, which
        /// use IsNullOrEmpty.
        /// </summary>
        public bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(ProductAttributeOptionName);

        /// <summary>
        /// Example: with units hidden in configuration this stays false even when an option name is
        /// present.
        /// </summary>
        public bool IsAttributeOptionAndUomVisible => IsUomVisible && IsAttributeOptionVisible;

        /// <summary>
        /// Read from configuration on each access and never raised here, so a configuration change
        /// does not refresh bindings already shown.
        /// </summary>
        public bool IsUomVisible => AppConfigurationService.IsUomVisible;

        /// <summary>
        /// Separate from ProductAttributeOptionName; it raises only itself and drives no visibility
        /// flag.
        /// </summary>
        public string ProductSelectedAttributeOption
        {
            get => _productSelectedAttributeOption;
            set
            {
                if (string.Equals(_productSelectedAttributeOption, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productSelectedAttributeOption = value;

                RaisePropertyChanged(() => ProductSelectedAttributeOption);
            }
        }

        /// <summary>
        /// The stored-line constructor fills this from the line's display SKU helper.
        /// </summary>
        public string ProductSku
        {
            get => _productSku;
            set
            {
                if (string.Equals(_productSku, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productSku = value;

                RaisePropertyChanged(() => ProductSku);
            }
        }

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currencySymbol = value;

                // Both discount texts embed the currency symbol, so they must be rebuilt when it
                // changes.
                RaisePropertyChanged(() => CompleteDiscountText);
                RaisePropertyChanged(() => DiscountListText);

                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        /// <summary>
        /// Get-only, fixed by the constructor argument.
        /// </summary>
        public bool IsAttachmentRemarksVisible { get; }

        public string ImageUrl
        {
            get => _imageUrl;
            set
            {
                if (string.Equals(_imageUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _imageUrl = value;

                // Whitespace-only URLs also hide the image, because IsImageVisible uses
                // IsNullOrWhiteSpace.
                RaisePropertyChanged(() => IsImageVisible);
                RaisePropertyChanged(() => ImageUrl);
            }
        }

        public string Remark
        {
            get => _remark;
            set
            {
                if (string.Equals(_remark, value, StringComparison.Ordinal))
                {
                    return;
                }

                _remark = value;

                RaisePropertyChanged(() => HasRemark);

                // The remark toggle command copies Remark into the approval remark, so it is
                // raised again when Remark changes.
                RaisePropertyChanged(() => ToggleLineItemPriceRemarkCommand);

                RaisePropertyChanged(() => Remark);
            }
        }

        /// <summary>
        /// An empty string and null both mean no remark; a remark of only spaces still counts as
        /// present.
        /// </summary>
        public bool HasRemark => !string.IsNullOrEmpty(Remark);

        public string ToLocation
        {
            get => _toLocation;
            set
            {
                if (string.Equals(_toLocation, value, StringComparison.Ordinal))
                {
                    return;
                }

                _toLocation = value;

                // Raised first so a view hiding the location row updates together with its text.
                RaisePropertyChanged(() => HasToLocation);
                RaisePropertyChanged(() => ToLocation);
            }
        }

        public bool HasToLocation => !string.IsNullOrEmpty(ToLocation);

        public string ReturnReason
        {
            get => _returnReason;
            set
            {
                if (string.Equals(_returnReason, value, StringComparison.Ordinal))
                {
                    return;
                }

                _returnReason = value;

                // Only whitespace-free emptiness hides the reason; a single space still shows the
                // row.
                RaisePropertyChanged(() => HasReturnReason);
                RaisePropertyChanged(() => ReturnReason);
            }
        }

        public bool HasReturnReason => !string.IsNullOrEmpty(ReturnReason);

        /// <summary>
        /// Can also be changed after construction, although only the first public constructor takes
        /// an initial value.
        /// </summary>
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

                RaisePropertyChanged(() => IsSalesReturnMode);
            }
        }

        public bool IsImageVisible => !string.IsNullOrWhiteSpace(ImageUrl);

        /// <summary>
        /// Raises only itself; no price, name or SKU is copied from the product by this setter.
        /// </summary>
        public WpProduct Product
        {
            get => _product;
            set
            {
                if (Equals(_product, value))
                {
                    return;
                }

                _product = value;

                RaisePropertyChanged(() => Product);
            }
        }

        /// <summary>
        /// Replacing the collection raises PackageItems; adding or removing items in the same
        /// collection is reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<LineItemViewModel> PackageItems
        {
            get => _packageItems;
            set
            {
                if (Equals(PackageItems, value))
                {
                    return;
                }

                _packageItems = value;

                RaisePropertyChanged(() => PackageItems);
            }
        }

        /// <summary>
        /// Uses the order view model's Equals, so assigning the same parent again raises nothing.
        /// </summary>
        public OrderViewModel Parent
        {
            get => _parent;
            set
            {
                if (Equals(_parent, value))
                {
                    return;
                }

                _parent = value;

                // The select command forwards to Parent, so it is re-raised once a parent is
                // attached. Running it before Parent is set would fail.
                RaisePropertyChanged(() => SelectItemCommand);
                RaisePropertyChanged(() => Parent);
            }
        }

        public IList<ShipmentStockDetailItemViewModel> OverallShippingItemDetails
        {
            get => _overallShippingItemDetails;
            set
            {
                // Reference or type equality on the list; mutating the same list in place does not
                // re-raise HasShippedPartialOrderDetails.
                if (Equals(OverallShippingItemDetails, value))
                {
                    return;
                }

                _overallShippingItemDetails = value;

                RaisePropertyChanged(() => HasShippedPartialOrderDetails);
                RaisePropertyChanged(() => OverallShippingItemDetails);
            }
        }

        /// <summary>
        /// Assigning this makes HeightRequest readable, since the height formula counts these
        /// details.
        /// </summary>
        public IList<ShipmentDetailItemViewModel> ShipmentDetails
        {
            get => _shipmentDetails;
            set
            {
                if (Equals(ShipmentDetails, value))
                {
                    return;
                }

                _shipmentDetails = value;

                // Height is raised first because each extra shipment detail adds 25 points to the
                // row.
                RaisePropertyChanged(() => HeightRequest);
                RaisePropertyChanged(() => ShipmentDetails);
            }
        }

        /// <summary>
        /// Any non-zero weight counts, including a negative value.
        /// </summary>
        public bool HasProductWeight => ProductWeight != decimal.Zero;

        public decimal ProductWeight
        {
            get => _productWeight;
            set
            {
                if (Equals(_productWeight, value))
                {
                    return;
                }

                _productWeight = value;

                RaisePropertyChanged(() => HasProductWeight);
                RaisePropertyChanged(() => TotalProductWeight);
                RaisePropertyChanged(() => ProductWeightDisplay);

                RaisePropertyChanged(() => ProductWeight);
            }
        }

        /// <summary>
        /// Example: 0.5 per unit at quantity 4 gives 2.0. Raised from both the Quantity and
        /// ProductWeight setters.
        /// </summary>
        public decimal TotalProductWeight => ProductWeight * Quantity;

        /// <summary>
        /// No separator is inserted, so weight 2.5 and unit "kg" show as "2.5kg"; a null unit shows
        /// the number alone. The number uses the current culture's default decimal format.
        /// </summary>
        public string ProductWeightDisplay => $"{ProductWeight}{WeightUnit}";
        public string WeightUnit
        {
            get => _weightUnit;
            set
            {
                if (string.Equals(_weightUnit, value, StringComparison.Ordinal))
                {
                    return;
                }

                _weightUnit = value;

                // Only the display text depends on the unit; total weight is a plain number and is
                // not re-raised.
                RaisePropertyChanged(() => ProductWeightDisplay);

                RaisePropertyChanged(() => WeightUnit);
            }
        }

        /// <summary>
        /// Row height in points: 100 for the base row, plus 25 for each shipment detail after the
        /// first, plus 25 when a discount line shows. For example, 3 shipment details and a
        /// discount give 2*25 + 100 + 25 = 175. ShipmentDetails must not be null when this is read.
        /// </summary>
        public float HeightRequest => (ShipmentDetails.Count >= 1 ? ShipmentDetails.Count - 1 : 0) * 25 + 100 + ((IsProductDiscounted) ? 25 : 0);

        public bool IsDetailsVisible
        {
            get => _isDetailsVisible;
            set
            {
                // Toggling also re-raises the toggle command so the view binds a fresh instance.
                if (_isDetailsVisible == value)
                {
                    return;
                }

                _isDetailsVisible = value;

                // Even when set false, ShowDetail stays true while EnableEditCartItemUI is false.
                RaisePropertyChanged(() => ShowDetail);

                RaisePropertyChanged(() => ToggleLineItemDetails);
                RaisePropertyChanged(() => IsDetailsVisible);
            }
        }

        /// <summary>
        /// When cart editing UI is off, details are always shown regardless of the toggle.
        /// </summary>
        public bool ShowDetail => IsDetailsVisible || !EnableEditCartItemUI;

        /// <summary>
        /// A new command instance is created on each read, which is why raising the property is
        /// enough to rebind it.
        /// </summary>
        public ICommand SelectItemCommand => new Command(() => Parent.SelectItemCommand.Execute(this));

        /// <summary>
        /// Flips through the setter, so ShowDetail and this command are raised on each tap.
        /// </summary>
        public ICommand ToggleLineItemDetails => new Command(() => IsDetailsVisible = (!IsDetailsVisible));

        /// <summary>
        /// Raises only itself; PackageItems is not cleared or filled when this flag changes.
        /// </summary>
        public bool IsPackageParent
        {
            get => _isPackageParent;
            set
            {
                if (_isPackageParent == value)
                {
                    return;
                }

                _isPackageParent = value;

                RaisePropertyChanged(() => IsPackageParent);
            }
        }

        public string BatchNumber
        {
            get => _batchNumber;
            set
            {
                if (string.Equals(_batchNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _batchNumber = value;

                // Both the batch flag and the combined batch-or-serial flag read the batch number.
                RaisePropertyChanged(() => HasBatchNumber);

                RaisePropertyChanged(() => HasBatchNumberOrSerialNumber);

                RaisePropertyChanged(() => BatchNumber);
            }
        }

        public bool HasBatchNumber => !string.IsNullOrWhiteSpace(BatchNumber);

        public IList<string> SerialNumbers
        {
            get => _serialNumbers;
            set
            {
                // Reference or type equality on the list; editing the same list in place raises
                // none of the serial number members.
                if (Equals(SerialNumbers, value))
                {
                    return;
                }

                _serialNumbers = value;

                RaisePropertyChanged(() => HasSerialNumbers);

                RaisePropertyChanged(() => HasBatchNumberOrSerialNumber);

                // Raised with the list, but reading it on a null list throws because it reads
                // Count.
                RaisePropertyChanged(() => SerialNumberFieldText);
                RaisePropertyChanged(() => FirstSerialNumber);

                RaisePropertyChanged(() => SerialNumbers);
            }
        }

        /// <summary>
        /// Uses the null-safe extension, so null and an empty list both give false.
        /// </summary>
        public bool HasSerialNumbers => !SerialNumbers.IsNullOrEmpty();

        /// <summary>
        /// One serial number is shown as-is; otherwise a "multiple" label with the count is shown.
        /// SerialNumbers must not be null here.
        /// </summary>
        public string SerialNumberFieldText
        {
            get
            {
                // Example: ["A1"] shows "A1"; three entries show the multiple label followed by "
                // +3". An empty list also reaches the second branch and shows "+0".
                if (SerialNumbers.Count == 1)
                {
                    return SerialNumbers[0];
                }

                return $"{AppResource.Multiple} +{SerialNumbers.Count}";
            }
        }

        /// <summary>
        /// Returns null for an empty list; a null list makes FirstOrDefault throw
        /// ArgumentNullException.
        /// </summary>
        public string FirstSerialNumber => SerialNumbers.FirstOrDefault();

        /// <summary>
        /// Either a non-blank batch number or at least one serial number is enough.
        /// </summary>
        public bool HasBatchNumberOrSerialNumber => HasBatchNumber || HasSerialNumbers;

        public bool HasDeliveryAddress => DeliveryAddress != null;

        public WpAddress DeliveryAddress
        {
            get => _deliveryAddress;
            set
            {
                if (Equals(_deliveryAddress, value))
                {
                    return;
                }

                _deliveryAddress = value;

                // Both the flag and the formatted text depend on whether an address is set.
                RaisePropertyChanged(() => HasDeliveryAddress);
                RaisePropertyChanged(() => DeliveryAddressInUi);

                RaisePropertyChanged(() => DeliveryAddress);
            }
        }

        /// <summary>
        /// The null-conditional call gives null when no address is set, matching HasDeliveryAddress
        /// being false.
        /// </summary>
        public string DeliveryAddressInUi => DeliveryAddress?.ToCommaSeparatedAddressOnlyString();

        /// <summary>
        /// Tax-inclusive prices are stored as given; nothing here derives them from the unit price
        /// or TaxRate.
        /// </summary>
        public decimal ProductTaxInclusiveRegularPrice
        {
            get => _productTaxInclusiveRegularPrice;
            set
            {
                if (Equals(_productTaxInclusiveRegularPrice, value))
                {
                    return;
                }

                _productTaxInclusiveRegularPrice = value;

                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
            }
        }

        public decimal ProductTaxInclusiveUnitPrice
        {
            get => _productTaxInclusiveUnitPrice;
            set
            {
                if (Equals(_productTaxInclusiveUnitPrice, value))
                {
                    return;
                }

                _productTaxInclusiveUnitPrice = value;

                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
            }
        }

        /// <summary>
        /// Raises only itself; the choice between inclusive and exclusive prices is made by the
        /// bound view.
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

                RaisePropertyChanged(() => ShouldDisplayPriceInclusiveOfTax);
            }
        }

        /// <summary>
        /// Independent of CanViewPrice; the two flags are not combined anywhere in this class.
        /// </summary>
        public bool ShouldShowPricesRelatedInformation
        {
            get => _shouldShowPricesRelatedInformation;
            set
            {
                if (_shouldShowPricesRelatedInformation == value)
                {
                    return;
                }

                _shouldShowPricesRelatedInformation = value;

                RaisePropertyChanged(() => ShouldShowPricesRelatedInformation);
            }
        }

        public bool EnableEditCartItemUI
        {
            get => _enableEditCartItemUI;
            set
            {
                if (_enableEditCartItemUI == value)
                {
                    return;
                }

                _enableEditCartItemUI = value;

                // ShowDetail reads this flag, so turning editing off forces details visible
                // immediately.
                RaisePropertyChanged(() => ShowDetail);

                RaisePropertyChanged(() => EnableEditCartItemUI);
            }
        }

        /// <summary>
        /// Set directly and not recomputed when Quantity or prices change, so it can differ from
        /// Total until the caller updates it.
        /// </summary>
        public decimal TaxInclusiveTotal
        {
            get => _taxInclusiveTotal;
            set
            {
                if (Equals(_taxInclusiveTotal, value))
                {
                    return;
                }

                _taxInclusiveTotal = value;

                RaisePropertyChanged(() => TaxInclusiveTotal);
            }
        }

        public string TaxName
        {
            get => _taxName;
            set
            {
                if (string.Equals(_taxName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _taxName = value;

                // Whitespace-only tax names hide the label, as IsTaxNameVisible uses
                // IsNullOrWhiteSpace.
                RaisePropertyChanged(() => IsTaxNameVisible);

                RaisePropertyChanged(() => TaxName);
            }
        }

        public bool IsTaxNameVisible => !string.IsNullOrWhiteSpace(TaxName);

        /// <summary>
        /// Stored and raised alone; no total in this class multiplies by the rate.
        /// </summary>
        public decimal TaxRate
        {
            get => _taxRate;
            set
            {
                if (Equals(_taxRate, value))
                {
                    return;
                }

                _taxRate = value;

                RaisePropertyChanged(() => TaxRate);
            }
        }

        public LineItemStatus Status
        {
            get => _status;
            set
            {
                // Enum values compare directly, so reassigning the same status raises nothing.
                if (_status == value)
                {
                    return;
                }

                _status = value;

                RaisePropertyChanged(() => Status);
            }
        }

        public string LineItemStatusLabel
        {
            get => _lineItemStatusLabel;
            set
            {
                if (string.Equals(_lineItemStatusLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _lineItemStatusLabel = value;

                // Visibility also depends on IsStatusLabelDisabled, which raises the same flag
                // from its own setter.
                RaisePropertyChanged(() => IsStatusLabelVisible);

                RaisePropertyChanged(() => LineItemStatusLabel);
            }
        }

        /// <summary>
        /// Example: a non-empty label with the disabled flag set stays hidden; an empty label is
        /// hidden whatever the flag.
        /// </summary>
        public bool IsStatusLabelVisible => (!string.IsNullOrEmpty(LineItemStatusLabel) && !IsStatusLabelDisabled);

        /// <summary>
        /// Returns the colour as a string chosen from the price approval status, not from Status.
        /// </summary>
        public string StatusLabelBackgroundColor => GetStatusLabelBackgroundColorType();

        public bool IsStatusLabelDisabled
        {
            get => _isStatusLabelDisabled;
            set
            {
                if (_isStatusLabelDisabled == value)
                {
                    return;
                }

                // Raised from here and from the label setter, since either change can show or hide
                // the label.
                _isStatusLabelDisabled = value;

                RaisePropertyChanged(() => IsStatusLabelVisible);
                RaisePropertyChanged(() => IsStatusLabelDisabled);
            }
        }

        /// <summary>
        /// Catch weight and its unit are plain stored values; they do not feed weight totals.
        /// </summary>
        public decimal CatchWeightQuantity
        {
            get => _catchWeightQuantity;
            set
            {
                if (Equals(_catchWeightQuantity, value))
                {
                    return;
                }

                _catchWeightQuantity = value;

                RaisePropertyChanged(() => CatchWeightQuantity);
            }
        }

        public string CatchWeightUom
        {
            get => _catchWeightUom;
            set
            {
                if (string.Equals(_catchWeightUom, value, StringComparison.Ordinal))
                {
                    return;
                }

                _catchWeightUom = value;

                RaisePropertyChanged(() => CatchWeightUom);
            }
        }

        // for orders (not cart)
        public DateTime LastPurchasedDate
        {
            get => _lastPurchasedDate;
            set
            {
                // DateTime equality compares ticks only, so two dates that differ only in Kind
                // count as equal.
                if (Equals(_lastPurchasedDate, value))
                {
                    return;
                }

                _lastPurchasedDate = value;

                RaisePropertyChanged(() => LastPurchasedDate);
            }
        }

        /// <summary>
        /// Counts as shipped only when a row has the localized "Shipped" name and a non-zero
        /// quantity, so this depends on the row name matching the current language resource.
        /// </summary>
        public bool HasShippedPartialOrderDetails => OverallShippingItemDetails.Any(i => i.Name == AppResource.Shipped && i.Quantity != decimal.Zero);

        //partial order
        public string TransferredFromOrderId
        {
            get => _transferredFromOrderId;
            set
            {
                // Ordinal comparison of ids, so "a1" and "A1" count as different orders.
                if (string.Equals(_transferredFromOrderId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _transferredFromOrderId = value;

                RaisePropertyChanged(() => TransferredFromVisible);
                RaisePropertyChanged(() => TransferredFromOrderId);
            }
        }

        public decimal TransferredQuantity
        {
            get => _transferredQuantity;
            set
            {
                if (Equals(_transferredQuantity, value))
                {
                    return;
                }

                _transferredQuantity = value;

                // Any non-zero transferred quantity shows the transferred row.
                RaisePropertyChanged(() => IsTransferredVisible);
                RaisePropertyChanged(() => TransferredQuantity);
            }
        }

        public decimal UntransferredQuantity
        {
            get => _untransferredQuantity;
            set
            {
                if (Equals(_untransferredQuantity, value))
                {
                    return;
                }

                // Raises only itself; it is not recalculated from Quantity or TransferredQuantity.
                _untransferredQuantity = value;

                RaisePropertyChanged(() => UntransferredQuantity);
            }
        }

        public bool IsTransferredVisible => TransferredQuantity != decimal.Zero;

        /// <summary>
        /// Stored for packing and raised alone; no range against Quantity is enforced here.
        /// </summary>
        public decimal QuantityToBeTransferred
        {
            get => _quantityToBeTransferred;
            set
            {
                if (Equals(_quantityToBeTransferred, value))
                {
                    return;
                }

                _quantityToBeTransferred = value;

                RaisePropertyChanged(() => QuantityToBeTransferred);
            }
        }

        /// <summary>
        /// Always true, so the remaining quantity is shown on every line.
        /// </summary>
        public bool IsRemainVisible => true;

        /// <summary>
        /// Both stay zero for lines built by the first public constructor, since only the
        /// stored-line constructor assigns them.
        /// </summary>
        public decimal UnitPriceAfterDiscount { get; }
        public decimal UnitPriceBeforeDiscount { get; }

        /// <summary>
        /// Only the empty-or-null check is applied, so any non-empty id makes the row visible.
        /// </summary>
        public bool TransferredFromVisible => !string.IsNullOrEmpty(TransferredFromOrderId);

        /// <summary>
        /// May be null when the caller or stored line passes null; the visibility and
        /// custom-discount checks use the null-safe extension.
        /// </summary>
        public IList<WpDiscount> Discounts { get; }

        /// <summary>
        /// A discount counts as custom only when it has a non-empty name.
        /// </summary>
        public bool IsCustomDiscountEnable => !Discounts.IsNullOrEmpty() && Discounts.Any(i => !string.IsNullOrEmpty(i.Name));

        /// <summary>
        /// Set once in the chained constructor; IsProductDiscounted reads it to hide discounts from
        /// users without price access.
        /// </summary>
        public bool CanViewPrice { get; }

        /// <summary>
        /// Raises only itself; it is not tied to CanViewPrice, so both must be checked where
        /// history is offered.
        /// </summary>
        public bool CanViewPriceHistory
        {
            get => _canViewPriceHistory;
            set
            {
                if (_canViewPriceHistory == value)
                {
                    return;
                }

                _canViewPriceHistory = value;

                RaisePropertyChanged(() => CanViewPriceHistory);
            }
        }

        /// <summary>
        /// Only code in the same assembly can set this. Its formatted text is raised along with it.
        /// </summary>
        public decimal PointsPerUnit
        {
            get => _pointsPerUnit;
            internal set
            {
                if (Equals(_pointsPerUnit, value))
                {
                    return;
                }

                _pointsPerUnit = value;

                // Text raised before the value, like the other point setters.
                RaisePropertyChanged(() => PointsPerUnitText);

                RaisePropertyChanged(() => PointsPerUnit);
            }
        }

        /// <summary>
        /// Uses the same app-type number format as the redeem point texts.
        /// </summary>
        public string PointsPerUnitText => PointsPerUnit.ToString(ConstantValues.GetNumberFormat(AppConfigurationService.Type));

        public ObservableCollection<MediaAttachmentItemViewModel> MediaAttachmentItems
        {
            get => _mediaAttachmentItems;
            // Private, so the collection can be replaced only from inside this class.
            private set
            {
                if (Equals(MediaAttachmentItems, value))
                {
                    return;
                }

                _mediaAttachmentItems = value;

                RaisePropertyChanged(() => MediaAttachmentItems);
            }
        }

        /// <summary>
        /// Example: 0.5 gives true; 0 and negative quantities give false. Raised from the Quantity
        /// setter.
        /// </summary>
        public bool IsQuantityMoreThanZero => Quantity > 0;

        public TradeAgreementValidationModel TradeAgreementValidationModel
        {
            get => _tradeAgreementValidationModel;
            set
            {
                // Uses the model's own Equals, so a new but equal model is not stored.
                if (Equals(_tradeAgreementValidationModel, value))
                {
                    return;
                }

                _tradeAgreementValidationModel = value;

                RaisePropertyChanged(() => TradeAgreementValidationModel);
            }
        }

        public IncotermSelectionItemViewModel SelectedIncotermType
        {
            get => _selectedIncotermType;
            set
            {
                if (Equals(_selectedIncotermType, value))
                {
                    return;
                }

                // Each incoterm setter raises its flag and display text before the selection
                // itself.
                _selectedIncotermType = value;

                RaisePropertyChanged(() => HasIncotermType);
                RaisePropertyChanged(() => DisplayIncotermType);

                RaisePropertyChanged(() => SelectedIncotermType);
            }
        }

        public IncotermSelectionItemViewModel SelectedIncotermFrom
        {
            get => _selectedIncotermFrom;
            set
            {
                if (Equals(_selectedIncotermFrom, value))
                {
                    return;
                }

                _selectedIncotermFrom = value;

                RaisePropertyChanged(() => HasIncotermFrom);
                RaisePropertyChanged(() => DisplayIncotermFrom);

                RaisePropertyChanged(() => SelectedIncotermFrom);
            }
        }

        public IncotermSelectionItemViewModel SelectedIncotermTo
        {
            get => _selectedIncotermTo;
            set
            {
                if (Equals(_selectedIncotermTo, value))
                {
                    return;
                }

                _selectedIncotermTo = value;

                RaisePropertyChanged(() => HasIncotermTo);
                RaisePropertyChanged(() => DisplayIncotermTo);

                RaisePropertyChanged(() => SelectedIncotermTo);
            }
        }

        /// <summary>
        /// A selection with a null or empty name counts as no incoterm, same as no selection.
        /// </summary>
        public bool HasIncotermType => SelectedIncotermType != null && !string.IsNullOrEmpty(SelectedIncotermType.Name);

        public bool HasIncotermFrom => SelectedIncotermFrom != null && !string.IsNullOrEmpty(SelectedIncotermFrom.Name);

        public bool HasIncotermTo => SelectedIncotermTo != null && !string.IsNullOrEmpty(SelectedIncotermTo.Name);

        /// <summary>
        /// Returns an empty string rather than null when no incoterm type is chosen, so bound
        /// labels never see null.
        /// </summary>
        public string DisplayIncotermType
        {
            get
            {
                if (!HasIncotermType)
                {
                    return string.Empty;
                }

                return SelectedIncotermType.Name;
            }
        }

        public string DisplayIncotermFrom
        {
            get
            {
                if (!HasIncotermFrom)
                {
                    return string.Empty;
                }

                return SelectedIncotermFrom.Name;
            }
        }

        public string DisplayIncotermTo
        {
            get
            {
                if (!HasIncotermTo)
                {
                    return string.Empty;
                }

                return SelectedIncotermTo.Name;
            }
        }

        /// <summary>
        /// Each read creates a new command, which is why the selection setters raise these commands
        /// to rebind them.
        /// </summary>
        public ICommand ApproveItemCommand => new Command(() => ApproveItem());

        public ICommand RejectItemCommand => new Command(() => RejectItem());

        public ICommand ToggleLineItemPriceRemarkCommand => new Command(() => ToggleLineItemPriceApprovalRemark());

        /// <summary>
        /// True once either approve or reject has been chosen. Both return to null when the same
        /// button is pressed again.
        /// </summary>
        public bool? IsPriceApprovalButtonSelected => IsApprovedSelected != null || IsRejectedSelected != null;

        public bool? IsApprovedSelected
        {
            get => _isApprovedSelected;
            set
            {
                // Nullable equality, so null to null is a no-op while null to false counts as a
                // change.
                if (Equals(IsApprovedSelected, value))
                {
                    return;
                }

                _isApprovedSelected = value;

                // IsApprovedSelected does not raise CanLineItemPriceApprovalRemark; that flag
                // depends only on the reject choice, which ApproveItem sets in the same call.
                RaisePropertyChanged(() => ApproveItemCommand);
                RaisePropertyChanged(() => IsPriceApprovalButtonSelected);

                RaisePropertyChanged(() => IsApprovedSelected);
            }
        }

        public bool? IsRejectedSelected
        {
            get => _isRejectedSelected;
            set
            {
                if (Equals(IsRejectedSelected, value))
                {
                    return;
                }

                _isRejectedSelected = value;

                RaisePropertyChanged(() => RejectItemCommand);
                RaisePropertyChanged(() => IsPriceApprovalButtonSelected);
                // Rejection opens the remark input, so its availability is re-raised here.
                RaisePropertyChanged(() => CanLineItemPriceApprovalRemark);

                RaisePropertyChanged(() => IsRejectedSelected);
            }
        }

        /// <summary>
        /// Raises only itself; the approve and reject commands do not check this mode.
        /// </summary>
        public bool IsPriceApprovalMode
        {
            get => _isPriceApprovalMode;
            set
            {
                if (_isPriceApprovalMode == value)
                {
                    return;
                }

                _isPriceApprovalMode = value;

                RaisePropertyChanged(() => IsPriceApprovalMode);
            }
        }

        /// <summary>
        /// The approval remark can only be entered while the line is marked as rejected.
        /// </summary>
        public bool CanLineItemPriceApprovalRemark => IsRejectedSelected ?? false;

        public bool IsLineItemPriceApprovalRemarkVisible
        {
            get => _isLineItemPriceApprovalRemarkVisible;
            set
            {
                if (_isLineItemPriceApprovalRemarkVisible == value)
                {
                    return;
                }

                _isLineItemPriceApprovalRemarkVisible = value;

                // Raised with the visibility so the view rebinds a fresh toggle command.
                RaisePropertyChanged(() => ToggleLineItemPriceRemarkCommand);
                RaisePropertyChanged(() => IsLineItemPriceApprovalRemarkVisible);
            }
        }

        /// <summary>
        /// Reads the selected variation without a null check, so this and its display text need a
        /// variation to be set.
        /// </summary>
        public decimal ProductMinimumPrice => SelectedVariation.MinimumPrice;

        public string LineItemPriceApprovalRemark
        {
            get => _lineItemPriceApprovalRemark;
            set
            {
                if (string.Equals(_lineItemPriceApprovalRemark, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Stored as typed; ToggleLineItemPriceApprovalRemark overwrites it from Remark.
                _lineItemPriceApprovalRemark = value;

                RaisePropertyChanged(() => LineItemPriceApprovalRemark);
            }
        }

        /// <summary>
        /// Format comes from the resource file, so the minimum price display can differ per
        /// language.
        /// </summary>
        public string ProductMinimumPriceDisplay => ProductMinimumPrice.ToString(AppResource.PriceDisplayFormat);

        public PriceApprovalType PriceApprovalType
        {
            get => _priceApprovalType;
            set
            {
                if (_priceApprovalType == value)
                {
                    return;
                }

                _priceApprovalType = value;

                RaisePropertyChanged(() => PriceApprovalType);
            }
        }

        public PriceApprovalStatusModel PriceApprovalStatus
        {
            get => _priceApprovalStatus;
            set
            {
                // Uses the model's Equals; an equal status object does not refresh the label
                // colour.
                if (Equals(_priceApprovalStatus, value))
                {
                    return;
                }

                _priceApprovalStatus = value;

                // The background colour is computed from this status, so it is raised first.
                RaisePropertyChanged(() => StatusLabelBackgroundColor);

                RaisePropertyChanged(() => PriceApprovalStatus);
            }
        }

        /// <summary>
        /// True only for minimum-price approvals whose status slug is "pending-approval". Other
        /// approval types are never reported as pending here.
        /// </summary>
        public bool IsPricePendingApproval()
        {
            if (PriceApprovalType != PriceApprovalType.MinimumPriceApproval)
            {
                return false;
            }

            // string.Equals(string) is ordinal and case-sensitive, so only the exact slug
            // "pending-approval" matches; a status with a null slug throws here.
            if (PriceApprovalStatus != null && PriceApprovalStatus.Slug.Equals("pending-approval"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Pressing approve again clears both choices. Otherwise approve and reject are set as
        /// opposites so that only one is active at a time.
        /// </summary>
        private void ApproveItem()
        {
            // Trace: from null/null, approve gives true/false; pressing approve again gives
            // null/null; pressing reject from true/false gives false/true.
            if (IsApprovedSelected == true)
            {
                IsApprovedSelected = null;
                IsRejectedSelected = null;
            }
            else
            {
                IsApprovedSelected = true;
                IsRejectedSelected = false;

                // Only the selecting branch refreshes the status label; clearing both choices
                // leaves the label bindings as they were.
                UpdateLineItemStatusUi();
            }
        }

        /// <summary>
        /// Mirrors ApproveItem: pressing it a second time clears the choice, and otherwise this
        /// selects reject and deselects approve.
        /// </summary>
        private void RejectItem()
        {
            if (IsRejectedSelected == true)
            {
                IsApprovedSelected = null;
                IsRejectedSelected = null;
            }
            else
            {
                IsApprovedSelected = false;
                IsRejectedSelected = true;

                // Same refresh as ApproveItem, which also re-raises whether the approval remark
                // can be entered.
                UpdateLineItemStatusUi();
            }
        }

        /// <summary>
        /// Seeds the editable approval remark from the line's remark each time, so text typed
        /// earlier is replaced on every toggle.
        /// </summary>
        private void ToggleLineItemPriceApprovalRemark()
        {
            LineItemPriceApprovalRemark = Remark;

            // The seed runs on both show and hide, so hiding the remark also overwrites the
            // approval remark with Remark.
            IsLineItemPriceApprovalRemarkVisible = !IsLineItemPriceApprovalRemarkVisible;
        }

        /// <summary>
        /// Refreshes the status label bindings after a choice. The label text itself is not changed
        /// here.
        /// </summary>
        private void UpdateLineItemStatusUi()
        {
            // The label text, its visibility and the remark availability are re-read by the view;
            // no field changes here.
            RaisePropertyChanged(() => LineItemStatusLabel);
            RaisePropertyChanged(() => IsStatusLabelVisible);
            RaisePropertyChanged(() => CanLineItemPriceApprovalRemark);
        }

        /// <summary>
        /// Opens history for the command parameter, not for this instance, so the binding must pass
        /// the line to show.
        /// </summary>
        public ICommand ViewItemPriceHistoryCommand => new Command<LineItemViewModel>(async (item) => await ViewItemPriceHistoryAsync(item));

        /// <summary>
        /// The navigation is wrapped so that repeated taps open the price history only once. The
        /// fixed flags choose a read-only, scrollable view with no redeem fields.
        /// </summary>
        public async Task ViewItemPriceHistoryAsync(LineItemViewModel lineItemViewModel)
        {
            // The history call is passed as a delegate so the base navigation guard decides
            // whether it runs.
            await EnsureSingleNavigationAsync(
                async () =>
                    {
                        await _lineItemPriceExecutor.ViewPriceHistoryAsync(
                            lineItemViewModel: lineItemViewModel);
                    });
        }

        /// <summary>
        /// Colour is picked from the price approval status, so it is raised again whenever
        /// PriceApprovalStatus changes.
        /// </summary>
        private string GetStatusLabelBackgroundColorType()
        {
            // The colour lookup is a static helper on the order statuses and receives the status
            // model as is, including null.
            return WpOrderStatuses.GetStatusLabelBackgroundColorType(PriceApprovalStatus);
        }

        /// <summary>
        /// Declared after the members that use them; _remark backs the Remark property.
        /// </summary>
        private bool _isParentProductExpanded;
        private string _remark;

        /// <summary>
        /// Raises only itself; package children are not shown or hidden by this class when it
        /// changes.
        /// </summary>
        public bool IsParentProductExpanded
        {
            get => _isParentProductExpanded;
            set
            {
                if (_isParentProductExpanded == value)
                {
                    return;
                }

                _isParentProductExpanded = value;

                RaisePropertyChanged(() => IsParentProductExpanded);
            }
        }

        #endregion Properties
    }
}
