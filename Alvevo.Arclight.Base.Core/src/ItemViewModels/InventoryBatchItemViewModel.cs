/*
 * Wraps one inventory batch's number and stock quantity for display. A missing number is replaced
 * by the localized no-batch text and flagged, so callers can tell a real batch from the
 * placeholder.
 */
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class InventoryBatchItemViewModel
    {
        
        public string BatchNumber { get; set; }


        public decimal StockQuantity { get; set; }
        /// <summary>
        /// Zero or negative stock counts as out of stock.
        /// </summary>
        public bool IsInStock => StockQuantity > decimal.Zero;
        public bool IsLastItem { get; set; }

        public bool IsEmptyNumberBatch { get; set; }

        public InventoryBatchItemViewModel(string batchNumber, decimal stockQuantity)
        {
            // Only null or empty triggers the placeholder, so a whitespace-only number is kept as
            // a real batch number.
            if (string.IsNullOrEmpty(batchNumber))
            {
                BatchNumber = AppResource.NoBatch;
                IsEmptyNumberBatch = true;
            }
            else
            {
                BatchNumber = batchNumber;
            }

            StockQuantity = stockQuantity;
        }

    }
}
