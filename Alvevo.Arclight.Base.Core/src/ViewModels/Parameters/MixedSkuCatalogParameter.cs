/*
 * Carries the products of a mixed SKU group, a quantity and their volume pricing tiers into a
 * mixed SKU catalog screen.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class MixedSkuCatalogParameter
    {
        public IList<WpProduct> MixedSkuProducts { get; set; }
        public decimal Quantity { get; set; }
        public IList<VolumePricingItemViewModel> VolumePricingItems { get; set; }
    }
}
