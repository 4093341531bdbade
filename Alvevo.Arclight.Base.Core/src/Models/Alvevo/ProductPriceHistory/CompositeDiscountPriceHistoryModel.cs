/*
 * Extends the base price history record with a product's regular price and its unit price.
 */
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.ProductPriceHistory
{
    public class CompositeDiscountPriceHistoryModel : BaseProductPriceHistoryModel
    {
		public decimal ProductRegularPrice { get; set; }
		
		public decimal ProductUnitPrice { get; set; }
	}
}
