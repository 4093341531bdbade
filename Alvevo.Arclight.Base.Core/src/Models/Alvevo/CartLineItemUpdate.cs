/*
 * Wraps a line item with an IsDeleted flag; the parameterless constructor leaves CartLineItem null
 * and IsDeleted false.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class CartLineItemUpdate
    {
        public CartLineItemUpdate()
        {

        }

        public CartLineItemUpdate(CartLineItem cartLineItem)
        {
            CartLineItem = cartLineItem;
        }

        public CartLineItem CartLineItem { get; set; }

        public bool IsDeleted { get; set; }
    }
}
