/*
 * Plain data holder that ties a task rule, a product group and an optional reference price to a
 * product, with no change notifications.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class PriceCheckItemViewModel
    {
        public int TaskRuleId { get; set; }

        public string ProductGroup { get; set; }

        public decimal? ReferencePrice { get; set; }

        public WpProduct Product { get; set; }
    }
}
