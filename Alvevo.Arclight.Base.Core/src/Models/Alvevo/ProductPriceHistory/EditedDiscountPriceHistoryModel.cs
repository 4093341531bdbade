/*
 * Price-history entry for an edited discount, holding the applied discounts together with the
 * product's regular and unit prices.
 */
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.ProductPriceHistory
{
    public class EditedDiscountPriceHistoryModel : BaseProductPriceHistoryModel
    {
        public IList<Discount> Discounts { get; set; }
        public decimal ProductRegularPrice { get; set; }
        public decimal ProductUnitPrice { get; set; }
    }
}
