/*
 * Holds the state of one wholesale order line for bound views: product, variation, prices, tax,
 * quantity, discounts, approval flags and stock. Each setter first compares the new value with the
 * stored one and returns on a match, so change notifications fire only on real changes. Discount
 * figures are not stored; the injected product-integrity service computes them from Discounts, the
 * regular and unit prices and the composite percentage each time they are read. Because those
 * derived properties carry [DoNotNotify], the setters of their inputs raise the notifications for
 * them by hand. ConvertToProductQuantityMeta packs stock-related fields and needs
 * SelectedVariation, StockQuantity and Product set before it is called.
 */
using System;
using System.Collections.Generic;
using PropertyChanged;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// CanViewPrice and RaisePropertyChanged are not declared here and come from
    /// BasePriceItemViewModel; the price-visibility and discount flags below depend on
    /// CanViewPrice.
    /// </summary>
    public class WholesaleLineItemViewModel : BasePriceItemViewModel, ILineItemViewModel
    {
        /// <summary>
        /// Read only by the three discount getters, which call it again on every read, so nothing
        /// about discounts is cached on this object.
        /// </summary>
        private readonly IProductIntegrityService _productIntegrity;

        private string _attributeOption;
        private decimal? _compositeDiscountPercentage;
        private string _currencySymbol;
        /// <summary>
        /// Starts as an empty list so discount calculations see a non-null list until a caller
        /// assigns null.
        /// </summary>
        private IList<Discount> _discounts = new List<Discount>();
        private string _displayAttributeName;
        private string _groupAttributeOption;
        private bool _isPriceEdited;
        private bool _isPriceChangedDisabled;
        private WpProduct _product;
        private decimal _productRegularPrice;
        private decimal _productUnitPrice;
        private decimal _baseProductUnitPrice;
        private bool _showBaseUnitPrice;
        private decimal _quantity;
        private WpVariation _selectedVariation;
        private bool _shouldShowPriceInclusiveOfTax;
        private LineItemStatus _status;
        private bool _isPriceApprovalNeeded;
        private bool _isPurchaseLimitApprovalNeeded;
        private StockQuantityItemViewModel _stockQuantity;
        private string _taxClass;
        private decimal _taxRate;
        private bool _isPartOfMixedSkuGroup;
        private bool _isSelected;
        private TradeAgreementValidationModel _tradeAgreementValidationModel;
        private PriceApprovalType _priceApprovalType;
        private PriceApprovalStatusModel _priceApprovalStatus;

        private string _batchNumber;
        private string _remark;
        private string _serialNumber;

        /// <summary>
        /// The settings service is passed to the base class. The integrity service is stored
        /// without a null check, so a null one only fails later, when a discount property is read.
        /// </summary>
        public WholesaleLineItemViewModel(IProductIntegrityService productIntegrity, ISettingsService settingsService)
            : base(settingsService)
        {
            _productIntegrity = productIntegrity;
        }

        public string AttributeOption
        {
            get { return _attributeOption; }
            set
            {
                // Ordinal comparison treats two nulls as equal, so assigning null over null raises
                // nothing.
                if (string.Equals(_attributeOption, value, StringComparison.Ordinal)) return;
                _attributeOption = value;
                RaisePropertyChanged(() => AttributeOption);
            }
        }

        public decimal? CompositeDiscountPercentage
        {
            get { return _compositeDiscountPercentage; }
            set
            {
                // Nullable comparison: null == null is true, but null against 0 is false, so
                // moving from "no composite discount" to 0 still notifies. The derived discount
                // properties are announced before the property itself.
                if (CompositeDiscountPercentage == value) return;
                _compositeDiscountPercentage = value;
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => CompositeDiscountPercentage);
            }
        }

        public string CurrencySymbol
        {
            get { return _currencySymbol; }
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal)) return;
                _currencySymbol = value;
                // DiscountText is announced because the service builds that text with the currency
                // symbol.
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        public IList<Discount> Discounts
        {
            get { return _discounts; }
            set
            {
                // For List<T>, which does not override Equals, this is a reference check. Adding
                // or removing items in the existing list raises nothing, so assign a new list to
                // refresh the discount properties.
                if (Equals(Discounts, value)) return;
                _discounts = value;
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => Discounts);
            }
        }

        public string DisplayAttributeName
        {
            get { return _displayAttributeName; }
            set
            {
                if (string.Equals(_displayAttributeName, value, StringComparison.Ordinal)) return;
                _displayAttributeName = value;
                RaisePropertyChanged(() => DisplayAttributeName);
            }
        }

        public string GroupAttributeOption
        {
            get { return _groupAttributeOption; }
            set
            {
                if (string.Equals(_groupAttributeOption, value, StringComparison.Ordinal)) return;
                _groupAttributeOption = value;
                RaisePropertyChanged(() => GroupAttributeOption);
            }
        }

        public bool IsPriceEdited
        {
            get => _isPriceEdited;
            set
            {
                if (_isPriceEdited == value) return;
                _isPriceEdited = value;
                RaisePropertyChanged(() => IsPriceEdited);
            }
        }

        public bool IsPriceChangedDisabled
        {
            get => _isPriceChangedDisabled;
            set
            {
                if (_isPriceChangedDisabled == value) return;
                _isPriceChangedDisabled = value;
                RaisePropertyChanged(() => IsPriceChangedDisabled);
            }
        }

        /// <summary>
        /// Reports false whenever prices are hidden, even if the computed discount is positive.
        /// </summary>
        public bool IsProductDiscounted => CanViewPrice && ProductDiscountPercentage > 0;

        public WpProduct Product
        {
            get { return _product; }
            set
            {
                if (Equals(_product, value)) return;
                _product = value;
                RaisePropertyChanged(() => Product);
            }
        }

        /// <summary>
        /// Combines the explicit discounts, the default discount derived from the prices, and the
        /// composite percentage into one figure via the service.
        /// </summary>
        [DoNotNotify] public decimal ProductDiscountPercentage => _productIntegrity.GetProductDiscountPercentage(Discounts, DefaultDiscountPercentage, CompositeDiscountPercentage);

        /// <summary>
        /// Derived only from the regular and unit prices, so the setters of both prices announce
        /// it.
        /// </summary>
        [DoNotNotify] public decimal DefaultDiscountPercentage => _productIntegrity.CalculateDefaultDiscountPercentage(ProductRegularPrice, ProductUnitPrice);

        /// <summary>
        /// Depends on CurrencySymbol, Discounts and both percentages. The setter of each input
        /// announces it.
        /// </summary>
        [DoNotNotify] public string DiscountText => _productIntegrity.GetDiscountListText(CurrencySymbol, Discounts, ProductDiscountPercentage, CompositeDiscountPercentage);

        public decimal ProductRegularPrice
        {
            get { return _productRegularPrice; }
            set
            {
                // decimal.Equals compares numeric value, so changing 10.0 to 10.00 counts as no
                // change and raises nothing.
                if (decimal.Equals(_productRegularPrice, value)) return;
                _productRegularPrice = value;
                // Every property that reads the regular price is announced here, before
                // ProductRegularPrice itself.
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
                RaisePropertyChanged(() => ProductRegularPrice);
            }
        }

        /// <summary>
        /// Both tax-inclusive prices are recomputed from TaxRate on every read. The TaxRate setter
        /// and the matching price setter announce them.
        /// </summary>
        public decimal ProductTaxInclusiveRegularPrice => TaxUtil.GetTaxInclusivePrice(ProductRegularPrice, TaxRate);
        public decimal ProductTaxInclusiveUnitPrice => TaxUtil.GetTaxInclusivePrice(ProductUnitPrice, TaxRate);

        public decimal ProductUnitPrice
        {
            get { return _productUnitPrice; }
            set
            {
                if (decimal.Equals(_productUnitPrice, value)) return;
                _productUnitPrice = value;
                // Mirrors the regular-price setter, but announces the tax-inclusive unit price
                // instead of the tax-inclusive regular price.
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
                RaisePropertyChanged(() => ProductUnitPrice);
            }
        }

        public decimal ProductBaseUnitPrice
        {
            get => _baseProductUnitPrice;
            set
            {
                // Only its own notification is raised; whether it is shown is decided separately
                // by IsProductBaseUnitPriceVisible.
                if (decimal.Equals(_baseProductUnitPrice, value)) return;
                _baseProductUnitPrice = value;
                RaisePropertyChanged(() => ProductBaseUnitPrice);
            }
        }
        /// <summary>
        /// All four conditions must hold. For example, a variation with ConversionRate 1 hides the
        /// base price and one with 12 shows it. A null SelectedVariation short-circuits before
        /// ConversionRate is read, so no exception occurs.
        /// </summary>
        public bool IsProductBaseUnitPriceVisible => CanViewPrice && ShowBaseUnitPrice && SelectedVariation != null && SelectedVariation.ConversionRate > 1;

        public bool ShowBaseUnitPrice
        {
            get { return _showBaseUnitPrice; }
            set
            {
                if (_showBaseUnitPrice == value) return;
                _showBaseUnitPrice = value;
                // The visibility flag reads ShowBaseUnitPrice, so it is announced here. The
                // SelectedVariation setter does the same.
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => ShowBaseUnitPrice);
            }
        }

        public decimal Quantity
        {
            get { return _quantity; }
            set
            {
                // Quantity is a decimal, so fractional amounts are kept. No derived property
                // depends on it, so only its own notification is raised.
                if (decimal.Equals(_quantity, value)) return;
                _quantity = value;
                RaisePropertyChanged(() => Quantity);
            }
        }

        public WpVariation SelectedVariation
        {
            get { return _selectedVariation; }
            set
            {
                // Equals follows whatever equality WpVariation defines, or reference equality if
                // it defines none. An equal but different instance is not stored.
                if (Equals(_selectedVariation, value)) return;
                _selectedVariation = value;
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => SelectedVariation);
            }
        }

        public bool ShouldDisplayPriceInclusiveOfTax
        {
            get { return _shouldShowPriceInclusiveOfTax; }
            set
            {
                // A display flag only; the tax-inclusive price properties are computed the same
                // way whatever its value.
                if (_shouldShowPriceInclusiveOfTax == value) return;
                _shouldShowPriceInclusiveOfTax = value;
                RaisePropertyChanged(() => ShouldDisplayPriceInclusiveOfTax);
            }
        }

        public LineItemStatus Status
        {
            get { return _status; }
            set
            {
                // Enum comparison; setting the same status again raises nothing.
                if (_status == value) return;
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        public bool IsPriceApprovalNeeded
        {
            get { return _isPriceApprovalNeeded; }
            set
            {
                if (_isPriceApprovalNeeded == value) return;
                _isPriceApprovalNeeded = value;
                RaisePropertyChanged(() => IsPriceApprovalNeeded);
            }
        }

        public bool IsPurchaseLimitApprovalNeeded
        {
            get { return _isPurchaseLimitApprovalNeeded; }
            set
            {
                if (_isPurchaseLimitApprovalNeeded == value) return;
                _isPurchaseLimitApprovalNeeded = value;
                RaisePropertyChanged(() => IsPurchaseLimitApprovalNeeded);
            }
        }

        public StockQuantityItemViewModel StockQuantity
        {
            get { return _stockQuantity; }
            set
            {
                // With no equality override on the stock model, this is a reference check, so
                // updating fields inside the same instance raises nothing here.
                if (Equals(_stockQuantity, value)) return;
                _stockQuantity = value;
                RaisePropertyChanged(() => StockQuantity);
            }
        }

        public string TaxClass
        {
            get { return _taxClass; }
            set
            {
                if (string.Equals(_taxClass, value, StringComparison.Ordinal)) return;
                _taxClass = value;
                RaisePropertyChanged(() => TaxClass);
            }
        }

        public decimal TaxRate
        {
            get { return _taxRate; }
            set
            {
                // Changing the rate affects both tax-inclusive prices, so both are announced along
                // with TaxRate.
                if (decimal.Equals(_taxRate, value)) return;
                _taxRate = value;
                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
                RaisePropertyChanged(() => TaxRate);
            }
        }

        public bool IsPartOfMixedSkuGroup
        {
            get { return _isPartOfMixedSkuGroup; }
            set
            {
                if (_isPartOfMixedSkuGroup == value) return;
                _isPartOfMixedSkuGroup = value;
                RaisePropertyChanged(() => IsPartOfMixedSkuGroup);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// Constant for this type; no setter and no notification, so views bound to it never see it
        /// change.
        /// </summary>
        public bool IsEditMode => false;

        public TradeAgreementValidationModel TradeAgreementValidationModel
        {
            get { return _tradeAgreementValidationModel; }
            set
            {
                if (Equals(_tradeAgreementValidationModel, value)) return;
                _tradeAgreementValidationModel = value;
                RaisePropertyChanged(() => TradeAgreementValidationModel);
            }
        }

        /// <summary>
        /// Throws NullReferenceException if SelectedVariation, StockQuantity or Product is null.
        /// The label joins name and option with " - ". For example, "Size" and "Large" give "Size -
        /// Large", and a null name gives " - Large" because null concatenates as empty. The final
        /// argument is always false here.
        /// </summary>
        public ProductQuantityMeta ConvertToProductQuantityMeta()
        {
            return new ProductQuantityMeta(
                SelectedVariation.Id
                , DisplayAttributeName + " - " + AttributeOption
                , Quantity
                , StockQuantity.StockQuantity
                , SelectedVariation.BackordersAllowed
                , Product.ManageStock
                , Product.InStock
                , false
            );
        }

        public PriceApprovalType PriceApprovalType
        {
            get => _priceApprovalType;
            set
            {
                // Enum comparison; only PriceApprovalType itself is announced, and no other member
                // here reads it.
                if (_priceApprovalType == value) return;
                _priceApprovalType = value;
                RaisePropertyChanged(() => PriceApprovalType);
            }
        }

        public PriceApprovalStatusModel PriceApprovalStatus
        {
            get => _priceApprovalStatus;
            set
            {
                // object.Equals applies the model's own equality if it has one, otherwise
                // reference equality.
                if (Equals(_priceApprovalStatus, value)) return;
                _priceApprovalStatus = value;
                RaisePropertyChanged(() => PriceApprovalStatus);
            }
        }

        public string BatchNumber
        {
            get => _batchNumber;
            set
            {
                // Batch, remark and serial number are free-text fields compared ordinally. A
                // case-only edit, such as "ab" to "AB", counts as a change and notifies.
                if (string.Equals(_batchNumber, value, StringComparison.Ordinal)) return;
                _batchNumber = value;
                RaisePropertyChanged(() => BatchNumber);
            }
        }

        public string Remark
        {
            get => _remark;
            set
            {
                if (string.Equals(_remark, value, StringComparison.Ordinal)) return;
                _remark = value;
                RaisePropertyChanged(() => Remark);
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal)) return;
                _serialNumber = value;
                RaisePropertyChanged(() => SerialNumber);
            }
        }

    }
}
