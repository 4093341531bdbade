/*
 * Plain data holder for one row of a stock count summary. It has auto-properties for the counted
 * and on-hand figures, prices and product details, plus computed variances and flags read on
 * demand. It raises no change notifications, so computed values are correct when read, but
 * bindings are not told when an input property changes.
 */
using System;
using System.Collections.ObjectModel;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class StockCountSummaryItemViewModel
    {
        public string CartItemId { get; set; }

        public decimal StockCountQuantity { get; set; }
        public string CurrencySymbol { get; set; }
        public decimal StockCountDamagedQuantity { get; set; }
        public decimal OnHandQuantity { get; set; }
        public decimal ProductPrice { get; set; }
        
        public decimal QuantityVariance => StockCountQuantity - OnHandQuantity;
        
        public decimal OnHandTotalPrice => ProductPrice * OnHandQuantity;

        /// <summary>
        /// Counted stock is valued at ProductCurrentPrice and on-hand stock at ProductPrice.
        /// ProductCurrentPrice defaults to 0, so this total is 0 until it is set.
        /// </summary>
        public decimal StockCountTotalPrice => ProductCurrentPrice * StockCountQuantity;

        /// <summary>
        /// ProductPrice 10, ProductCurrentPrice 12 and 3 counted give (10 - 12) * 3 = -6, so
        /// IsPriceVariancePositive is false and AbsolutePriceVariance is 6.
        /// </summary>
        public decimal PriceVariance => (ProductPrice - ProductCurrentPrice) * StockCountQuantity;
        
        public bool IsPriceVarianceVisible => PriceVariance != 0.00M;
        
        public decimal AbsolutePriceVariance => Math.Abs(PriceVariance);

        public bool IsPriceVariancePositive => PriceVariance > 0;
        
        public string StockCountSelectedAttributeOption { get; set; } // Attribute Option

        public string ImageUrl { get; set; }
        public string ProductSku { get; set; }
        public string ProductDisplayName { get; set; }
        public bool IsImageVisible => !string.IsNullOrWhiteSpace(ImageUrl);

        public bool IsQuantityVariancePositive => QuantityVariance > 0;
        public bool IsQuantityVarianceNegative => QuantityVariance < 0;
        public decimal ProductCurrentPrice { get; set; }
        public bool HasProductCurrentPrice => ProductCurrentPrice != ProductPrice;

        public ObservableCollection<MediaAttachmentItemViewModel>DamagedItemPhotos { get; set; } = new ObservableCollection<MediaAttachmentItemViewModel>();
        /// <summary>
        /// Reads Count on DamagedItemPhotos, which starts as an empty collection and must stay
        /// non-null for this to be read.
        /// </summary>
        public int DamagedItemPhotosCount=> DamagedItemPhotos.Count;

        public string BatchNumber { get; set; }
        public bool HasBatchNumber => !string.IsNullOrEmpty(BatchNumber);

        public string Barcode { get; set; }
        public bool HasBarcode => !string.IsNullOrEmpty(Barcode);

        public string VariationShelf { get; set; }
        public bool HasVariationShelf => !string.IsNullOrEmpty(VariationShelf);

        public string BatchesBadgeText { get; set; }
    }
}
