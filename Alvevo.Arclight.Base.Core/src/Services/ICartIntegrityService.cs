/*
 * Declares marking one cart line item free of charge for a quantity and attribute option, and
 * looking up a cart's document type by cart name.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ICartIntegrityService
    {
        void MakeFreeOfCharge(CartLineItem cartItem, decimal quantity, string selectedAttributeOption);
        string GetCartDocumentType(string cartName);
    }
}
