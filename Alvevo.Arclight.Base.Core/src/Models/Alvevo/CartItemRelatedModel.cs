/*
 * Holds the current and previous specific trade agreement items together with two lists of related
 * cart item entries, RelatedCartItems and ExcludedRelatedCartItems; both lists start null.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class CartItemRelatedModel
    {
        public WpProductTradeAgreementItem PreviousSpecificProductTradeAgreementItem { get; set; }

        public WpProductTradeAgreementItem SpecificProductTradeAgreementItem { get; set; }

        public IList<CartItemRelatedItemModel> ExcludedRelatedCartItems { get; set; }

        public IList<CartItemRelatedItemModel> RelatedCartItems { get; set; }
    }
}
