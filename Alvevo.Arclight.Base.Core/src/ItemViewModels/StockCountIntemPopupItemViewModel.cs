/*
 * Holds the editable values of one stock count item shown in a popup: a selected user, the product
 * and its display fields, base and current prices, batch, barcode, shelf, counted and damaged
 * quantities and a remark. Every setter returns early on an equal value. Otherwise it stores the
 * value and raises notifications for itself and for any Has* or IsImageVisible flag that reads it.
 * Unlike the cart row, it has no attribute options, photo collection or price visibility flag, so
 * the two price setters announce only themselves.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class StockCountIntemPopupItemViewModel : BaseItemViewModel
    {
        private readonly IProductIntegrityService _productIntegrity;
        string _currencySymbol;
        WpUser _selectedUser;
        WpProduct _product;
        string _productDisplayName;
        string _productSku;
        string _productImageUrl;
        decimal _productCurrentPrice;
        decimal _productBasePrice;
        string _batchNumber;
        bool _canSelectBatches;
        string _barcode;
        string _variationShelf;
        decimal _stockCountQuantity;
        decimal _stockCountDamagedQuantity;
        string _lineItemRemark;

        /// <summary>
        /// Receives the integrity service as a constructor argument instead of resolving a service
        /// from the container itself.
        /// </summary>
        public StockCountIntemPopupItemViewModel(IProductIntegrityService productIntegrity)
        {
            _productIntegrity = productIntegrity;
        }

        public string CurrencySymbol
        {
            get { return _currencySymbol; }
            set
            {
                // Ordinal comparison, so symbols that differ only in case or by a trailing space
                // count as a change.
                if (string.Equals(_currencySymbol, value, System.StringComparison.Ordinal))
                    return;
                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        public WpUser SelectedUser
        {
            get { return _selectedUser; }
            set
            {
                // object.Equals handles null and uses reference equality unless WpUser overrides
                // Equals, so a different instance for the same user still raises a notification.
                if (Equals(_selectedUser, value))
                    return;
                _selectedUser = value;
                RaisePropertyChanged(() => SelectedUser);
            }
        }

        /// <summary>
        /// Setting Product does not fill ProductDisplayName, ProductSku or ImageUrl; those are set
        /// on their own.
        /// </summary>
        public WpProduct Product
        {
            get { return _product; }
            set
            {
                if (Equals(_product, value))
                    return;
                _product = value;
                RaisePropertyChanged(() => Product);
            }
        }

        public string ProductDisplayName
        {
            get { return _productDisplayName; }
            set
            {
                if (string.Equals(_productDisplayName, value, System.StringComparison.Ordinal))
                    return;
                _productDisplayName = value;
                RaisePropertyChanged(() => ProductDisplayName);
            }
        }

        public string ProductSku
        {
            get { return _productSku; }
            set
            {
                if (string.Equals(_productSku, value, System.StringComparison.Ordinal))
                    return;
                _productSku = value;
                RaisePropertyChanged(() => ProductSku);
            }
        }

        public string ImageUrl
        {
            get { return _productImageUrl; }
            set
            {
                if (string.Equals(_productImageUrl, value, System.StringComparison.Ordinal))
                    return;
                _productImageUrl = value;

                // IsImageVisible reads the URL field, so it is announced together with the URL.
                RaisePropertyChanged(() => IsImageVisible);
                RaisePropertyChanged(() => ImageUrl);
            }
        }

        /// <summary>
        /// A null, empty or whitespace-only URL hides the image.
        /// </summary>
        public bool IsImageVisible => !string.IsNullOrWhiteSpace(_productImageUrl);

        public decimal ProductCurrentPrice
        {
            get { return _productCurrentPrice; }
            set
            {
                if (decimal.Equals(_productCurrentPrice, value))
                    return;
                _productCurrentPrice = value;
                // No member of this class derives from the current price, so only the property
                // itself is announced.
                RaisePropertyChanged(() => ProductCurrentPrice);
            }
        }

        public decimal ProductBasePrice
        {
            get { return _productBasePrice; }
            set
            {
                if (decimal.Equals(_productBasePrice, value))
                    return;
                _productBasePrice = value;
                RaisePropertyChanged(() => ProductBasePrice);
            }
        }

        public string BatchNumber
        {
            get
            {
                return _batchNumber;
            }
            set
            {
                if (string.Equals(_batchNumber, value, System.StringComparison.Ordinal))
                    return;
                _batchNumber = value;
                // HasBatchNumber is false for null or "" but true for " ", since it uses
                // IsNullOrEmpty rather than IsNullOrWhiteSpace.
                RaisePropertyChanged(() => HasBatchNumber);
                RaisePropertyChanged(() => BatchNumber);
            }
        }
        public bool HasBatchNumber => !string.IsNullOrEmpty(BatchNumber);

        /// <summary>
        /// A plain flag; this class does not tie it to BatchNumber.
        /// </summary>
        public bool CanSelectBatches
        {
            get { return _canSelectBatches; }
            set
            {
                if (_canSelectBatches == value)
                    return;
                _canSelectBatches = value;
                RaisePropertyChanged(() => CanSelectBatches);
            }
        }

        public string Barcode
        {
            get
            {
                return _barcode;
            }
            set
            {
                if (string.Equals(_barcode, value, System.StringComparison.Ordinal))
                    return;
                _barcode = value;
                RaisePropertyChanged(() => HasBarcode);
                // Same pattern as the batch number: the derived flag has no setter of its own, so
                // it must be announced here along with the value.
                RaisePropertyChanged(() => Barcode);
            }
        }
        public bool HasBarcode => !string.IsNullOrEmpty(Barcode);

        public string VariationShelf
        {
            get
            {
                return _variationShelf;
            }
            set
            {
                if (string.Equals(_variationShelf, value, System.StringComparison.Ordinal))
                    return;
                _variationShelf = value;
                RaisePropertyChanged(() => HasVariationShelf);
                RaisePropertyChanged(() => VariationShelf);
            }
        }
        public bool HasVariationShelf => !string.IsNullOrEmpty(VariationShelf);

        public decimal StockCountQuantity
        {
            get { return _stockCountQuantity; }
            set
            {
                // Decimal equality ignores scale, so 3.00 replacing 3 returns here and raises
                // nothing.
                if (decimal.Equals(_stockCountQuantity, value))
                return;
                _stockCountQuantity = value;
                RaisePropertyChanged(() => StockCountQuantity);
            }
        }

        public decimal StockCountDamagedQuantity
        {
            get { return _stockCountDamagedQuantity; }
            set
            {
                // Kept separate from StockCountQuantity; this class does not check the damaged
                // amount against the counted one, so any value is stored.
                if (decimal.Equals(_stockCountDamagedQuantity, value))
                return;
                _stockCountDamagedQuantity = value;
                RaisePropertyChanged(() => StockCountDamagedQuantity);
            }
        }

        public string LineItemRemark
        {
            get
            {
                return _lineItemRemark;
            }
            set
            {
                if (string.Equals(_lineItemRemark, value, System.StringComparison.Ordinal))
                    return;
                _lineItemRemark = value;
                RaisePropertyChanged(() => HasLineItemRemark);
                RaisePropertyChanged(() => LineItemRemark);
            }
        }
        /// <summary>
        /// An empty remark and a null remark both count as no remark.
        /// </summary>
        public bool HasLineItemRemark => !string.IsNullOrEmpty(LineItemRemark);


    }
}
