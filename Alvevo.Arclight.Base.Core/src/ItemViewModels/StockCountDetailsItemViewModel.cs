/*
 * Extends the inherited stock count product details with the cart row id, product id, on-hand
 * quantity and a batches badge text. It derives totals and variances from the inherited base and
 * current prices and the counted quantity. Only the OnHandQuantity setter announces dependent
 * values; members that read only inherited values get no notification from this class.
 */
using System;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class StockCountDetailsItemViewModel : VariableStockCountProductDetailsItemViewModel
    {
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ISettingsService _settingsService;
        string _cartItemId;
        int _productId;
        decimal _onHandQuantity;
        string _batchesBadgeText;

        public StockCountDetailsItemViewModel(IProductIntegrityService productIntegrity,ISettingsService settingsService) : base(productIntegrity)
        {
            _productIntegrity = productIntegrity;
            _settingsService = settingsService;
        }

        public string CartItemId
        {
            get { return _cartItemId; }
            set
            {
                if (string.Equals(_cartItemId, value, StringComparison.Ordinal))
                    return;
                _cartItemId = value;
                RaisePropertyChanged(() => CartItemId);
            }
        }
        public int ProductId
        {
            get { return _productId; }
            set
            {
                if (_productId == value)
                    return;
                _productId = value;
                RaisePropertyChanged(() => ProductId);
            }
        }
        
        /// <summary>
        /// Same rule as the cart row: the price is shown only when current and base price differ
        /// and EnableStockCountPriceInput is on.
        /// </summary>
        public bool IsItemCurrentPriceVisible => ProductCurrentPrice != ProductBasePrice && _settingsService.CloudSettings.SettingsStock.EnableStockCountPriceInput;

        public decimal OnHandQuantity
        {
            get { return _onHandQuantity; }
            set
            {
                if (decimal.Equals(_onHandQuantity, value))
                    return;
                _onHandQuantity = value;

                // Only the members that read OnHandQuantity are announced; StockCountTotalPrice
                // and the price variance do not depend on it.
                RaisePropertyChanged(() => OnHandTotalPrice);
                RaisePropertyChanged(() => QuantityVariance);
                RaisePropertyChanged(() => IsQuantityVariancePositive);
                RaisePropertyChanged(() => IsQuantityVarianceNegative);

                RaisePropertyChanged(() => OnHandQuantity);
            }
        }

        public string BatchesBadgeText
        { 
            get { return _batchesBadgeText; }
            set
            {
                if (string.Equals(_batchesBadgeText, value, StringComparison.Ordinal))
                    return;
                _batchesBadgeText = value;
                RaisePropertyChanged(() => BatchesBadgeText);
            }
        }

        /// <summary>
        /// On-hand stock is valued at the base price, counted stock at the current price.
        /// </summary>
        public decimal OnHandTotalPrice => ProductBasePrice * OnHandQuantity;
        public decimal StockCountTotalPrice => ProductCurrentPrice * StockCountQuantity;

        /// <summary>
        /// Positive when the current price is below the base price. Base 10, current 8 and 5
        /// counted give (10 - 8) * 5 = 10, so IsPriceVariancePositive is true and
        /// AbsolutePriceVariance is 10.
        /// </summary>
        public decimal PriceVariance => (ProductBasePrice - ProductCurrentPrice) * StockCountQuantity;

        /// <summary>
        /// Counted 7 against 10 on hand gives -3, which sets IsQuantityVarianceNegative.
        /// </summary>
        public decimal QuantityVariance => StockCountQuantity - OnHandQuantity;
        
        public bool IsPriceVarianceVisible => PriceVariance != 0.00M;
        
        public decimal AbsolutePriceVariance => Math.Abs(PriceVariance);

        public bool IsPriceVariancePositive => PriceVariance > 0;

        public bool IsQuantityVariancePositive => QuantityVariance > 0;

        public bool IsQuantityVarianceNegative => QuantityVariance < 0;

        public bool HasProductCurrentPrice => ProductCurrentPrice != ProductBasePrice;
    }
}
