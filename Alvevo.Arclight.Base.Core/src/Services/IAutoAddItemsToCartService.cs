/*
 * Declares one asynchronous step over a given list of cart line items that reports its outcome as
 * a bool.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IAutoAddItemsToCartService
    {
        Task<bool> AutoAddCartItemsIfNeededAsync(IList<CartLineItem> cartItems);
    }
}
