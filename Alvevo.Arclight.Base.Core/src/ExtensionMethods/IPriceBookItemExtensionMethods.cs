/*
 * Ranks price book items: user-specific items rank 0, items with a non-blank price tag rank 1, and
 * all others rank 2.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ExtensionMethods
{
    public static class IPriceBookItemExtensionMethods
    {

        public static int GetPrecedence(this IPriceBookItem priceBookItem)
        {
            // A user id wins even when a price tag is also set.
            if (priceBookItem.UserId.HasValue)
            {
                return 0;
            }
            if (!string.IsNullOrWhiteSpace(priceBookItem.PriceTag))
            {
                return 1;
            }
            return 2;
        }
    }
}
