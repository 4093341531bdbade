/*
 * Carries two lists of cart item view models for volume pricing: the related items and the related
 * items set aside as excluded.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class RelatedVolumePricingCartItemModel
    {
        public IList<CartItemViewModel> RelatedCartItems { get; set; }
        public IList<CartItemViewModel> ExcludedRelatedCartItems { get; set; }
    }
}
