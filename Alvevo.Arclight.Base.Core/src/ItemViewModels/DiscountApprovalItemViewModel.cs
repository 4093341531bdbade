/*
 * Represents one order line item in an approval list, and lets the user approve or reject its
 * requested price or purchase limit. Stored values such as prices, quantity, status and labels sit
 * behind setters that skip unchanged values and raise change notifications for the property itself
 * and for every derived property that reads it. Derived values such as Total, the discount
 * percentage and the visibility flags are not stored; they are recomputed on each read. The
 * approve and reject commands set Status, the label and both selection flags together.
 * SelectItemCommand passes this item to Parent's own SelectItemCommand, so Parent must be set
 * before that command runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// Items of the same type nest through PackageItems, so a package parent row can hold its child
    /// rows. IsPackageParent and IsPackageChild are plain flags, and nothing in this class sets
    /// them from the collection.
    /// </summary>
    public class DiscountApprovalItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// Status labels that ApproveItem and RejectItem write into LineItemStatusLabel.
        /// </summary>
        private const string ApprovedStatusString = "Approved";
        private const string RejectedStatusString = "Rejected";

        private readonly IProductIntegrityService _productIntegrity;

        private int _lineItemId;
        private decimal _quantity;
        private decimal _productRegularPrice;
        private decimal _productUnitPrice;
        private decimal _productStockQuantity;
        private string _productDisplayName;
        private string _productAttributeOptionName;
        private string _productSelectedAttributeOption;
        private string _productSku;
        private string _currencySymbol;
        private string _imageUrl;
        private string _remark;
        private WpProduct _product;
        /// <summary>
        /// Starts as an empty collection, so bindings and callers see no items rather than null
        /// until a collection is assigned.
        /// </summary>
        private ObservableCollection<DiscountApprovalItemViewModel> _packageItems = new ObservableCollection<DiscountApprovalItemViewModel>();
        private OrderLineItemsApprovalViewModel _parent;
        private IList<ShipmentStockDetailItemViewModel> _overallShippingItemDetails = new List<ShipmentStockDetailItemViewModel>();
        /// <summary>
        /// Unlike the overall shipping list above, this field has no initial value and stays null
        /// until it is assigned.
        /// </summary>
        private IList<ShipmentDetailItemViewModel> _shipmentDetails;

        private bool _isPackageParent;
        private bool _isPackageChild;

        private string _batchNumber;
        private decimal _productTaxInclusiveRegularPrice;
        private decimal _productTaxInclusiveUnitPrice;
        private bool _shouldDisplayPriceInclusiveOfTax;
        private decimal _taxInclusiveTotal;
        private LineItemStatus _status;
        private string _lineItemStatusLabel;

        private LineItemStatus _priceApprovalStatus;
        private LineItemStatus _purchaseLimitApprovalStatus;

        private bool? _isApprovedSelected;
        private bool? _isRejectedSelected;

        private string _barcode;
        private string _purchaseLimitValueMode;
        private string _purchaseLimitValue;
        private decimal _purchaseLimitRequestedValue;
        private decimal _purchaseLimitCurrentPurchasedValue;

        /// <summary>
        /// The product integrity service is kept for the discount calculation, which reads it on
        /// every access to ProductDiscountPercentage.
        /// </summary>
        public DiscountApprovalItemViewModel(IProductIntegrityService productIntegrity, bool canViewPrice)
        {
            _productIntegrity = productIntegrity;
            // Fixed at construction: false whenever the base class's IsDirectB2C is true,
            // otherwise the caller's flag. Because it never changes, nothing raises a change
            // notification for it.
            CanViewPrice = (!IsDirectB2C) && canViewPrice;
        }

        public bool CanViewPrice { get; }

        public int LineItemId
        {
            get => _lineItemId;
            set
            {
                if (_lineItemId == value) return;
                _lineItemId = value;
                RaisePropertyChanged(() => LineItemId);
            }
        }

        /// <summary>
        /// Computed on read from the tax-exclusive unit price. For example, 12.50 × 4 = 50.00.
        /// TaxInclusiveTotal is a separate stored value and does not follow changes to this
        /// product.
        /// </summary>
        public decimal Total => ProductUnitPrice * Quantity;

        public decimal Quantity
        {
            get => _quantity;
            set
            {
                if (decimal.Equals(_quantity, value)) return;
                _quantity = value;
                // Total and the quantity label both read Quantity, so they are notified here.
                // Without these calls, bound views would keep showing stale values.
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => QuantityAttributeLabel);
                RaisePropertyChanged(() => Quantity);
            }
        }

        public decimal ProductRegularPrice
        {
            get => _productRegularPrice;
            set
            {
                if (decimal.Equals(_productRegularPrice, value)) return;
                _productRegularPrice = value;
                // Both prices feed the discount values, so this setter and the ProductUnitPrice
                // setter each raise the same set of discount notifications.
                RaisePropertyChanged(() => ProductRegularPriceDisplay);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => ProductDiscountPercentageLabel);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => ProductRegularPrice);
            }
        }

        public decimal ProductUnitPrice
        {
            get => _productUnitPrice;
            set
            {
                if (decimal.Equals(_productUnitPrice, value)) return;
                _productUnitPrice = value;
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => ProductUnitPriceDisplay);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => ProductDiscountPercentageLabel);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => ProductUnitPrice);
            }
        }

        /// <summary>
        /// Formatted with the shared price format resource only. CurrencySymbol is a separate
        /// property and is not part of this string.
        /// </summary>
        public string ProductRegularPriceDisplay => ProductRegularPrice.ToString(AppResource.PriceDisplayFormat);

        public string ProductUnitPriceDisplay => ProductUnitPrice.ToString(AppResource.PriceDisplayFormat);

        /// <summary>
        /// Delegated to the integrity service on every read, with regular and unit price in that
        /// order. The result is not cached, so each binding read calls the service again.
        /// </summary>
        public decimal ProductDiscountPercentage =>
            _productIntegrity.CalculateDefaultDiscountPercentage(ProductRegularPrice, ProductUnitPrice);

        /// <summary>
        /// Prefixes the raw percentage with a minus sign and a space. For example, a percentage of
        /// 15 becomes "- 15".
        /// </summary>
        public string ProductDiscountPercentageLabel => $"- {ProductDiscountPercentage}";

        /// <summary>
        /// Hidden whenever prices are hidden, even if the calculated percentage is positive. This
        /// keeps a discount badge from revealing price information.
        /// </summary>
        public bool IsProductDiscounted => CanViewPrice && ProductDiscountPercentage > 0;

        public decimal ProductStockQuantity
        {
            get => _productStockQuantity;
            set
            {
                if (decimal.Equals(_productStockQuantity, value)) return;
                _productStockQuantity = value;
                RaisePropertyChanged(() => ProductStockQuantity);
            }
        }

        public string ProductDisplayName
        {
            get => _productDisplayName;
            set
            {
                if (string.Equals(_productDisplayName, value, StringComparison.Ordinal)) return;
                _productDisplayName = value;
                RaisePropertyChanged(() => ProductDisplayName);
            }
        }

        public string ProductAttributeOptionName
        {
            get => _productAttributeOptionName;
            set
            {
                if (string.Equals(_productAttributeOptionName, value, StringComparison.Ordinal)) return;
                _productAttributeOptionName = value;
                RaisePropertyChanged(() => IsAttributeOptionVisible);
                RaisePropertyChanged(() => ProductAttributeOptionName);
            }
        }

        /// <summary>
        /// Whitespace-only option names count as absent, so the attribute row stays hidden for
        /// them.
        /// </summary>
        public bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(ProductAttributeOptionName);
        
        public string ProductSelectedAttributeOption
        {
            get => _productSelectedAttributeOption;
            set
            {
                if (string.Equals(_productSelectedAttributeOption, value, StringComparison.Ordinal)) return;
                _productSelectedAttributeOption = value;
                RaisePropertyChanged(() => QuantityAttributeLabel);
                RaisePropertyChanged(() => ProductSelectedAttributeOption);
            }
        }

        /// <summary>
        /// Joins quantity and selected option with a space. For example, Quantity 3 and option
        /// "box" give "3 box". A null option leaves "3 " with a trailing space.
        /// </summary>
        public string QuantityAttributeLabel => $"{Quantity} {ProductSelectedAttributeOption}";
        
        public string ProductSku
        {
            get => _productSku;
            set
            {
                if (string.Equals(_productSku, value, StringComparison.Ordinal)) return;
                _productSku = value;
                RaisePropertyChanged(() => ProductSku);
            }
        }

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal)) return;
                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        public string ImageUrl
        {
            get => _imageUrl;
            set
            {
                if (string.Equals(_imageUrl, value, StringComparison.Ordinal)) return;
                _imageUrl = value;
                RaisePropertyChanged(() => IsImageVisible);
                RaisePropertyChanged(() => ImageUrl);
            }
        }

        public string Remark
        {
            get => _remark;
            set
            {
                if (string.Equals(_remark, value, StringComparison.Ordinal)) return;
                _remark = value;
                RaisePropertyChanged(() => HasRemark);
                RaisePropertyChanged(() => Remark);
            }
        }

        /// <summary>
        /// True if the item has a remark, false otherwise.
        /// </summary>
        public bool HasRemark => !string.IsNullOrEmpty(Remark);

        /// <summary>
        /// Only a non-blank URL makes the image visible, so whitespace-only URLs are treated the
        /// same as no image.
        /// </summary>
        public bool IsImageVisible => !string.IsNullOrWhiteSpace(ImageUrl);

        public WpProduct Product
        {
            get => _product;
            set
            {
                if (Equals(_product, value)) return;
                _product = value;
                RaisePropertyChanged(() => Product);
            }
        }

        public ObservableCollection<DiscountApprovalItemViewModel> PackageItems
        {
            get => _packageItems;
            set
            {
                // The collection is compared by reference through the getter, so only assigning a
                // different instance raises this notification. Adding or removing items relies on
                // the collection's own change events.
                if (Equals(PackageItems, value)) return;
                _packageItems = value;
                RaisePropertyChanged(() => PackageItems);
            }
        }

        public OrderLineItemsApprovalViewModel Parent
        {
            get => _parent;
            set
            {
                if (Equals(_parent, value)) return;
                _parent = value;
                // SelectItemCommand builds a new command on each read, so it is notified here to
                // make bindings fetch it again after Parent changes.
                RaisePropertyChanged(() => SelectItemCommand);
                RaisePropertyChanged(() => Parent);
            }
        }

        public IList<ShipmentStockDetailItemViewModel> OverallShippingItemDetails
        {
            get => _overallShippingItemDetails;
            set
            {
                if (Equals(OverallShippingItemDetails, value)) return;
                _overallShippingItemDetails = value;
                RaisePropertyChanged(() => OverallShippingItemDetails);
            }
        }

        public IList<ShipmentDetailItemViewModel> ShipmentDetails
        {
            get => _shipmentDetails;
            set
            {
                if (Equals(ShipmentDetails, value)) return;
                _shipmentDetails = value;
                RaisePropertyChanged(() => ShipmentDetails);
            }
        }
        
        /// <summary>
        /// The lambda reads Parent when it executes, not when it is created. If Parent is null at
        /// that moment, Execute throws a NullReferenceException.
        /// </summary>
        public ICommand SelectItemCommand => new Command(() =>
        {
            Parent.SelectItemCommand.Execute(this);
        });

        /// <summary>
        /// Like SelectItemCommand, each read of this property and of RejectItemCommand returns a
        /// new Command instance.
        /// </summary>
        public ICommand ApproveItemCommand => new Command(ApproveItem);

        public ICommand RejectItemCommand => new Command(RejectItem);

        public bool IsPackageParent
        {
            get => _isPackageParent;
            set
            {
                if (_isPackageParent == value) return;
                _isPackageParent = value;
                RaisePropertyChanged(() => IsPackageParent);
            }
        }

        public bool IsPackageChild
        {
            get => _isPackageChild;
            set
            {
                if (_isPackageChild == value) return;
                _isPackageChild = value;
                RaisePropertyChanged(() => IsPackageChild);
            }
        }

        public string BatchNumber
        {
            get => _batchNumber;
            set
            {
                if (string.Equals(_batchNumber, value, StringComparison.Ordinal)) return;
                _batchNumber = value;
                RaisePropertyChanged(() => HasBatchNumber);
                RaisePropertyChanged(() => BatchNumber);
            }
        }

        public bool HasBatchNumber => !string.IsNullOrWhiteSpace(BatchNumber);

        /// <summary>
        /// These tax-inclusive prices are stored as given. They are not derived from the
        /// tax-exclusive prices, and they raise no discount or total notifications.
        /// </summary>
        public decimal ProductTaxInclusiveRegularPrice
        {
            get => _productTaxInclusiveRegularPrice;
            set
            {
                if (decimal.Equals(_productTaxInclusiveRegularPrice, value)) return;
                _productTaxInclusiveRegularPrice = value;
                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
            }
        }

        public decimal ProductTaxInclusiveUnitPrice
        {
            get => _productTaxInclusiveUnitPrice;
            set
            {
                if (decimal.Equals(_productTaxInclusiveUnitPrice, value)) return;
                _productTaxInclusiveUnitPrice = value;
                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
            }
        }

        public bool ShouldDisplayPriceInclusiveOfTax
        {
            get => _shouldDisplayPriceInclusiveOfTax;
            set
            {
                if (_shouldDisplayPriceInclusiveOfTax == value) return;
                _shouldDisplayPriceInclusiveOfTax = value;
                RaisePropertyChanged(() => ShouldDisplayPriceInclusiveOfTax);
            }
        }

        public decimal TaxInclusiveTotal
        {
            get => _taxInclusiveTotal;
            set
            {
                if (decimal.Equals(_taxInclusiveTotal, value)) return;
                _taxInclusiveTotal = value;
                RaisePropertyChanged(() => TaxInclusiveTotal);
            }
        }

        public LineItemStatus Status
        {
            get => _status;
            set
            {
                if (_status == value) return;
                _status = value;
                // The status label is visible only when Status is not Default, so changing Status
                // must also refresh IsStatusLabelVisible.
                RaisePropertyChanged(() => IsStatusLabelVisible);
                RaisePropertyChanged(() => Status);
            }
        }

        public LineItemStatus PriceApprovalStatus
        {
            get => _priceApprovalStatus;
            set
            {
                if (_priceApprovalStatus == value) return;
                _priceApprovalStatus = value;
                RaisePropertyChanged(() => HasPriceApproval);
                RaisePropertyChanged(() => PriceApprovalStatus);
            }
        }

        public LineItemStatus PurchaseLimitApprovalStatus
        {
            get => _purchaseLimitApprovalStatus;
            set
            {
                if (_purchaseLimitApprovalStatus == value) return;
                _purchaseLimitApprovalStatus = value;
                RaisePropertyChanged(() => HasPurchaseLimitApproval);
                RaisePropertyChanged(() => PurchaseLimitApprovalStatus);
            }
        }

        public string LineItemStatusLabel
        {
            get => _lineItemStatusLabel;
            set
            {
                if (string.Equals(_lineItemStatusLabel, value, StringComparison.Ordinal)) return;
                _lineItemStatusLabel = value;
                RaisePropertyChanged(() => IsStatusLabelVisible);
                RaisePropertyChanged(() => LineItemStatusLabel);
            }
        }

        /// <summary>
        /// Needs both a non-empty label and a non-Default status. For example, after ApproveItem
        /// the label is "Approved" and Status is RequestApproved, so the label shows. A label with
        /// Default status stays hidden.
        /// </summary>
        public bool IsStatusLabelVisible => !string.IsNullOrEmpty(LineItemStatusLabel) && Status != LineItemStatus.Default;

        /// <summary>
        /// Null until the item is approved or rejected. ApproveItem and RejectItem always set this
        /// flag and IsRejectedSelected to opposite values.
        /// </summary>
        public bool? IsApprovedSelected
        {
            get => _isApprovedSelected;
            set
            {
                // Equals on the boxed nullable values compares them by value, so null equals null
                // and true equals true. Repeated assignments of the same value raise nothing.
                if (Equals(IsApprovedSelected, value)) return;
                _isApprovedSelected = value;
                RaisePropertyChanged(() => IsApprovedSelected);
            }
        }

        public bool? IsRejectedSelected
        {
            get => _isRejectedSelected;
            set
            {
                if (Equals(IsRejectedSelected, value)) return;
                _isRejectedSelected = value;
                RaisePropertyChanged(() => IsRejectedSelected);
            }
        }

        public string Barcode
        {
            get => _barcode;
            set
            {
                if (string.Equals(_barcode, value, StringComparison.Ordinal)) return;
                _barcode = value;
                RaisePropertyChanged(() => HasBarcode);
                RaisePropertyChanged(() => Barcode);
            }
        }

        /// <summary>
        /// Whitespace-only barcodes count as absent, the same rule used for batch numbers and
        /// attribute option names.
        /// </summary>
        public bool HasBarcode => !string.IsNullOrWhiteSpace(Barcode);

        /// <summary>
        /// Default means the line carries no price approval request. Any other status, whether
        /// pending, approved or rejected, makes this true. HasPurchaseLimitApproval applies the
        /// same rule to the purchase-limit status.
        /// </summary>
        public bool HasPriceApproval => PriceApprovalStatus != LineItemStatus.Default;

        public bool HasPurchaseLimitApproval => PurchaseLimitApprovalStatus != LineItemStatus.Default;

        public string PurchaseLimitValueMode
        {
            get => _purchaseLimitValueMode;
            set
            {
                if (string.Equals(_purchaseLimitValueMode, value, StringComparison.Ordinal)) return;
                _purchaseLimitValueMode = value;
                RaisePropertyChanged(() => HasPurchaseLimitValueMode);
                // The shrink flag depends on the mode, so it is notified together with
                // HasPurchaseLimitValueMode whenever the mode changes.
                RaisePropertyChanged(() => ToShrinkPurchaseLimitLabel);
                RaisePropertyChanged(() => PurchaseLimitValueMode);
            }
        }

        /// <summary>
        /// Uses IsNullOrEmpty, so a whitespace-only mode still counts as present. The
        /// purchase-limit value check below follows the same rule.
        /// </summary>
        public bool HasPurchaseLimitValueMode => !string.IsNullOrEmpty(PurchaseLimitValueMode);

        public string PurchaseLimitValue
        {
            get => _purchaseLimitValue;
            set
            {
                if (string.Equals(_purchaseLimitValue, value, StringComparison.Ordinal)) return;
                _purchaseLimitValue = value;
                RaisePropertyChanged(() => HasPurchaseLimitValue);
                RaisePropertyChanged(() => PurchaseLimitValue);
            }
        }

        public bool HasPurchaseLimitValue => !string.IsNullOrEmpty(PurchaseLimitValue);

        public decimal PurchaseLimitRequestedValue
        {
            get => _purchaseLimitRequestedValue;
            set
            {
                if (decimal.Equals(_purchaseLimitRequestedValue, value)) return;
                _purchaseLimitRequestedValue = value;
                RaisePropertyChanged(() => PurchaseLimitRequestedValue);
            }
        }

        public decimal PurchaseLimitCurrentPurchasedValue
        {
            get => _purchaseLimitCurrentPurchasedValue;
            set
            {
                if (decimal.Equals(_purchaseLimitCurrentPurchasedValue, value)) return;
                _purchaseLimitCurrentPurchasedValue = value;
                RaisePropertyChanged(() => PurchaseLimitCurrentPurchasedValue);
            }
        }

        /// <summary>
        /// True only when the mode is exactly "price" under the ordinal, case-sensitive comparison
        /// that == performs, so "Price" gives false. A null or empty mode fails the first check.
        /// </summary>
        public bool ToShrinkPurchaseLimitLabel => HasPurchaseLimitValueMode && PurchaseLimitValueMode == "price";

        /// <summary>
        /// Sets Status before the label and then sets both selection flags. Each setter raises its
        /// own notifications, and IsStatusLabelVisible is raised from both the Status and label
        /// setters.
        /// </summary>
        private void ApproveItem()
        {
            Status = LineItemStatus.RequestApproved;
            LineItemStatusLabel = ApprovedStatusString;
            IsApprovedSelected = true;
            IsRejectedSelected = false;
            // The setters above raise nothing when a value is unchanged, for example when an item
            // that is already approved is approved again. This call raises the label and
            // visibility notifications unconditionally so bound views refresh anyway.
            UpdateLineItemStatusUi();
        }

        /// <summary>
        /// Mirror of ApproveItem: sets Status to RequestRejected, writes the rejected label and
        /// flips the two selection flags the other way round before the same forced refresh.
        /// </summary>
        private void RejectItem()
        {
            Status = LineItemStatus.RequestRejected;
            LineItemStatusLabel = RejectedStatusString;
            IsApprovedSelected = false;
            IsRejectedSelected = true;
            UpdateLineItemStatusUi();
        }

        /// <summary>
        /// Uses the typed RaisePropertyChanged overloads with explicit generic arguments. It raises
        /// only the label and its visibility, not Status or the selection flags.
        /// </summary>
        private void UpdateLineItemStatusUi()
        {
            RaisePropertyChanged<string>(() => LineItemStatusLabel);
            RaisePropertyChanged<bool>(() => IsStatusLabelVisible);
        }
    }
}
