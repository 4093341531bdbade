using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// Product Prices view model.
    /// </summary>
    public class PriceItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// CompleteDiscountText is computed by this service on every read. The currency symbol,
        /// unit price before discount, discounts and both percentages must therefore each raise
        /// CompleteDiscountText when set.
        /// </summary>
        private readonly IProductIntegrityService _productIntegrityService;

        private bool _canCopy;
        private string _currencySymbol;
        private System.DateTime _documentDate;
        private string _documentNumber;
        private string _documentType;
        private decimal _quantity;
        private bool _shouldDisplayPriceInclusiveOfTax;
        private decimal _taxInclusiveTotal;
        private decimal _taxInclusiveUnitPriceAfterDiscount;
        private decimal _total;
        private decimal _unitPrice;
        private decimal _unitPriceBeforeDiscount;
        private decimal _unitPriceAfterDiscount;
        private string _uomCode;
        private decimal _productDiscountPercentage;
        private decimal? _compositeDiscountPercentage;
        private List<WpDiscount> _discounts;

        public PriceItemViewModel(IProductIntegrityService productIntegrityService)
        {
            _productIntegrityService = productIntegrityService;
        }

        /// <summary>
        /// Gets or sets a value inidicating the we can copy the line item.
        /// </summary>
        public bool CanCopy
        {
            get => _canCopy;
            set
            {
                if (_canCopy == value)
                {
                    return;
                }

                _canCopy = value;
                RaisePropertyChanged(nameof(CanCopy));
            }
        }

        /// <summary>
        /// Gets the currency symbol of the price.
        /// </summary>
        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _currencySymbol = value;
                // The symbol is part of the discount text, so the text is refreshed with it.
                RaisePropertyChanged(nameof(CompleteDiscountText));
                RaisePropertyChanged(nameof(CurrencySymbol));
            }
        }

        /// <summary>
        /// Gets the date of the price.
        /// </summary>
        public System.DateTime DocumentDate
        {
            get => _documentDate;
            set
            {
                // DateTime equality compares ticks only, so a date that differs only in Kind
                // raises no change.
                if (System.DateTime.Equals(_documentDate, value))
                {
                    return;
                }

                _documentDate = value;
                RaisePropertyChanged(nameof(DocumentDate));
            }
        }

        /// <summary>
        /// Gets the document number of the price.
        /// </summary>
        public string DocumentNumber
        {
            get => _documentNumber;
            set
            {
                if (string.Equals(_documentNumber, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _documentNumber = value;
                RaisePropertyChanged(nameof(DocumentNumber));
            }
        }

        /// <summary>
        /// Gets the document type of the price.
        /// </summary>
        public string DocumentType
        {
            get => _documentType;
            set
            {
                if (string.Equals(_documentType, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _documentType = value;
                RaisePropertyChanged(nameof(DocumentType));
            }
        }

        /// <summary>
        /// Gets the quantity of the product for this price.
        /// </summary>
        public decimal Quantity
        {
            get => _quantity;
            set
            {
                // Decimal equality is numeric, so 2.0 and 2.00 are equal and a change of scale
                // alone raises nothing.
                if (decimal.Equals(_quantity, value))
                {
                    return;
                }

                _quantity = value;
                RaisePropertyChanged(nameof(Quantity));
            }
        }

        /// <summary>
        /// Gets a Boolean value indicating we should display the amount inclusive of tax.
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
                // This is only a display flag. No property here depends on it, so it raises
                // nothing else.
                RaisePropertyChanged(nameof(ShouldDisplayPriceInclusiveOfTax));
            }
        }

        /// <summary>
        /// Gets the tax inclusive total of the product in this price.
        /// </summary>
        public decimal TaxInclusiveTotal
        {
            get => _taxInclusiveTotal;
            set
            {
                if (decimal.Equals(_taxInclusiveTotal, value))
                {
                    return;
                }

                _taxInclusiveTotal = value;
                RaisePropertyChanged(nameof(TaxInclusiveTotal));
            }
        }

        /// <summary>
        /// Gets the tax inclusive unit price of the product in this price.
        /// </summary>
        public decimal TaxInclusiveUnitPriceAfterDiscount
        {
            get => _taxInclusiveUnitPriceAfterDiscount;
            set
            {
                if (decimal.Equals(_taxInclusiveUnitPriceAfterDiscount, value))
                {
                    return;
                }

                _taxInclusiveUnitPriceAfterDiscount = value;
                RaisePropertyChanged(nameof(TaxInclusiveUnitPriceAfterDiscount));
            }
        }

        /// <summary>
        /// Gets the total of the product for this price.
        /// </summary>
        public decimal Total
        {
            get => _total;
            set
            {
                if (decimal.Equals(_total, value))
                {
                    return;
                }

                _total = value;
                RaisePropertyChanged(nameof(Total));
            }
        }

        /// <summary>
        /// Gets the unit price of the product for this price.
        /// </summary>
        public decimal UnitPrice
        {
            get => _unitPrice;
            set
            {
                if (decimal.Equals(_unitPrice, value))
                {
                    return;
                }

                // UnitPrice does not feed CompleteDiscountText; only UnitPriceBeforeDiscount does.
                _unitPrice = value;
                RaisePropertyChanged(nameof(UnitPrice));
            }
        }

        /// <summary>
        /// Gets the unit price of the product for this price before discount.
        /// </summary>
        public decimal UnitPriceBeforeDiscount
        {
            get => _unitPriceBeforeDiscount;
            set
            {
                if (decimal.Equals(_unitPriceBeforeDiscount, value))
                {
                    return;
                }

                _unitPriceBeforeDiscount = value;
                // The pre-discount unit price is an input to the discount text.
                RaisePropertyChanged(nameof(CompleteDiscountText));
                RaisePropertyChanged(nameof(UnitPriceBeforeDiscount));
            }
        }

        /// <summary>
        /// Gets the unit price of the product for this price after discount.
        /// </summary>
        public decimal UnitPriceAfterDiscount
        {
            get => _unitPriceAfterDiscount;
            set
            {
                if (decimal.Equals(_unitPriceAfterDiscount, value))
                {
                    return;
                }

                _unitPriceAfterDiscount = value;
                RaisePropertyChanged(nameof(UnitPriceAfterDiscount));
            }
        }

        /// <summary>
        /// Gets the unit of measurement of the product for this price.
        /// </summary>
        public string UomCode
        {
            get => _uomCode;
            set
            {
                if (string.Equals(_uomCode, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _uomCode = value;
                RaisePropertyChanged(nameof(UomCode));
            }
        }

        /// <summary>
        /// Gets the product discount percentage of the product for this price.
        /// </summary>
        public decimal ProductDiscountPercentage
        {
            get => _productDiscountPercentage;
            set
            {
                if (decimal.Equals(_productDiscountPercentage, value))
                {
                    return;
                }

                _productDiscountPercentage = value;
                // The product percentage is an input to the discount text.
                RaisePropertyChanged(nameof(CompleteDiscountText));
                RaisePropertyChanged(nameof(ProductDiscountPercentage));
            }
        }

        /// <summary>
        /// Gets the composite discount of the product in this price.
        /// </summary>
        public decimal? CompositeDiscountPercentage
        {
            get => _compositeDiscountPercentage;
            set
            {
                // With nullable arguments this resolves to object.Equals. Two nulls are equal, but
                // null and 0 are not, so switching between them raises a change.
                if (decimal.Equals(_compositeDiscountPercentage, value))
                {
                    return;
                }

                _compositeDiscountPercentage = value;
                // The composite percentage, including null, is passed to the discount text.
                RaisePropertyChanged(nameof(CompleteDiscountText));
                RaisePropertyChanged(nameof(CompositeDiscountPercentage));
            }
        }

        /// <summary>
        /// Gets the discounts of the product in this price.
        /// </summary>
        public List<WpDiscount> Discounts
        {
            get => _discounts;
            set
            {
                // List does not override Equals, so this is reference equality. Adding or removing
                // items in the current list raises nothing. Assign a new list to refresh the
                // discount text and IsDiscountVisible.
                if (Equals(this._discounts, value))
                {
                    return;
                }

                _discounts = value;
                // CompleteDiscountText and IsDiscountVisible both read Discounts, so both are
                // refreshed whenever the list is replaced.
                RaisePropertyChanged(nameof(this.CompleteDiscountText));
                RaisePropertyChanged(nameof(this.IsDiscountVisible));
                RaisePropertyChanged(nameof(this.Discounts));
            }
        }

        /// <summary>
        /// Gets the complete discount information.
        /// </summary>
        public string CompleteDiscountText =>
            _productIntegrityService.GetCompleteDiscountText(
                this.CurrencySymbol,
                this.UnitPriceBeforeDiscount,
                this.Discounts,
                this.ProductDiscountPercentage,
                this.CompositeDiscountPercentage);

        /// <summary>
        /// Gets a Boolean value indicating if the product discount UI should be visible.
        /// </summary>
        public bool IsDiscountVisible => !this.Discounts.IsNullOrEmpty();
    }
}
