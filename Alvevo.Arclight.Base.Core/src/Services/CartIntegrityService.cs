/*
 * Turns a cart line into a free-of-charge line, and passes document-type lookups through to the
 * cart service. How the line is zeroed depends on a cloud ordering setting. With it off, a 100
 * percent discount tagged Foc is attached and the regular price comes from the chosen variation.
 * With it on, no discount is added and the regular price is set to zero.
 */
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class CartIntegrityService : ICartIntegrityService
    {
        private readonly ICartService _cartService;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ISettingsService _settingsService;

        public CartIntegrityService(
           ICartService cartService,
           IProductIntegrityService productIntegrity,
           ISettingsService settingsService
        )
        {
            _cartService = cartService;
            _productIntegrity = productIntegrity;
            _settingsService = settingsService;
        }

        /// <summary>
        /// In both modes the unit price becomes 0, the line is marked as price-edited, and the
        /// quantity and selected option are stored.
        /// </summary>
        public void MakeFreeOfCharge(CartLineItem cartItem, decimal quantity, string selectedAttributeOption)
        {
            // Missing cloud settings or ordering settings count as false, which selects the
            // discount mode.
            bool setUnitPriceToZero = _settingsService.CloudSettings?.Ordering?.EnableSetFocLineItemsUnitPriceZero ?? false;
            if (!setUnitPriceToZero)
            {
                // Replaces any discounts already on the line with the single Foc discount.
                cartItem.Discounts = (new[] { new Discount { Type = "percentage", Value = 100, DiscountCategory = "Foc" } }).ToList();
            }

            // When no variation matches the option, the regular price and the product id are left
            // unchanged.
            var wpVariation = _productIntegrity.GetSelectedVariation(cartItem.Product, cartItem.ProductAttributeOptionName, selectedAttributeOption);
            if (wpVariation != null)
            {
                if (!setUnitPriceToZero)
                {
                    var basePriceFromVariants = _productIntegrity.GetBasePrice(cartItem.Product, wpVariation.Id);
                    cartItem.ProductRegularPrice = basePriceFromVariants;
                }
                else
                {
                    cartItem.ProductRegularPrice = 0;
                }

                // The line is moved to the variation's id, so the selected option and the product
                // id refer to the same variant.
                cartItem.ProductId = wpVariation.Id;
            }

            cartItem.ProductSelectedAttributeOption = selectedAttributeOption;
            cartItem.IsPriceEdited = true;
            cartItem.ProductUnitPrice = 0;
            cartItem.Quantity = quantity;
        }

        /// <summary>
        /// Pass-through to the cart service for the named cart.
        /// </summary>
        public string GetCartDocumentType(string cartName)
        {
            return _cartService.GetCartDocumentType(cartName);
        }
    }
}
