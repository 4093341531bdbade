/*
 * Computes a price history entry's unit price from its line item totals and quantity, both before
 * and after discount. The whole total is returned when quantity is zero. A discount counts as
 * visible only when the after-discount unit price is strictly lower.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ExtensionMethods
{
    public static class WpPriceHistoryItemExtensionMethods
    {
        public static decimal GetUnitPriceAfterDiscount(this WpPriceHistoryItem priceHistoryItem)
        {
            var totalAfterDiscount = priceHistoryItem.LineItemTotal;
            if (priceHistoryItem.LineItemQuantity == decimal.Zero)
            {
                return totalAfterDiscount;
            }
            return totalAfterDiscount / priceHistoryItem.LineItemQuantity;
        }

        public static decimal GetUnitPriceBeforeDiscount(this WpPriceHistoryItem priceHistoryItem)
        {
            var totalBeforeDiscount = priceHistoryItem.LineItemSubtotal;
            if (priceHistoryItem.LineItemQuantity == decimal.Zero)
            {
                return totalBeforeDiscount;
            }
            return totalBeforeDiscount / priceHistoryItem.LineItemQuantity;
        }

        public static bool GetDiscountVisible(this WpPriceHistoryItem source)
        {
            var unitPriceAfterDiscount = source.GetUnitPriceAfterDiscount();
            var unitPriceBeforeDiscount = source.GetUnitPriceBeforeDiscount();
            // Subtotal 50, total 45 and quantity 5 give 9 < 10, so true; equal prices give false.
            return unitPriceAfterDiscount < unitPriceBeforeDiscount;
        }
    }
}
