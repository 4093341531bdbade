/*
 * Holds the price history kind that derived price history records carry.
 */
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.ProductPriceHistory
{
    public class BaseProductPriceHistoryModel
    {
		 public ProductPriceHistoryType ProductPriceHistoryType { get; set; }
	}
}
