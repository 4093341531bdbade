/*
 * Carries a list of cart line items together with two string lists for unavailable items and
 * unavailable price approval items.
 */
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class CartItemsAndErrorMessage
    {
        public IList<CartLineItem> CartItems { get; set; }

        public IList<string> UnavailableItems { get; set; }

        public IList<string> UnavailablePriceApprovalItems { get; set; }
    }
}
