/*
 * Links a cart item view model and its index to a relationship type and an optional trade
 * agreement volume pricing type, which may be null.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class CartItemRelatedItemModel
    {
        public int CartItemIndex { get; set; }

        public CartItemViewModel CartItem { get; set; }

        public CartItemRelationshipType CartItemRelationshipType { get; set; }

        public TradeAgreementVolumePricingType? TradeAgreementVolumePricingType { get; set; }
    }
}
