/*
 * Keeps the cart in line with configured rules that add related variations whenever certain
 * products are in it. The public entry first flattens package children into a working list,
 * scaling each child's quantity by its parent's. From that list it builds the lines the rules call
 * for and finds the lines already in the cart whose SKUs the rules add. Only when those two sets
 * differ does it edit the caller's list in place, removing the old auto-added lines and appending
 * the new ones, and it then returns true.
 */
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Repositories;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class AutoAddItemsToCartService : IAutoAddItemsToCartService
    {
        private readonly ISettingsService _settings;
        private readonly ISessionService _session;
        private readonly IProductRepository _productRepository;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ITaxService _tax;

        public AutoAddItemsToCartService(ISettingsService settings, ISessionService session, IProductRepository productRepository, IProductIntegrityService productIntegrity, ITaxService tax)
        {
            _settings = settings;
            _session = session;
            _productRepository = productRepository;
            _productIntegrity = productIntegrity;
            _tax = tax;
        }

        /// <summary>
        /// Returns false without touching the list when no rules are configured or when the current
        /// auto-added lines already match the computed ones.
        /// </summary>
        public async Task<bool> AutoAddCartItemsIfNeededAsync(IList<CartLineItem> cartItems)
        {
            var rules = _settings.SettingsPortal.AddRelatedProductsToCart;
            if (rules == null || !rules.Any())
            {
                return false;
            }

            // Children are added to the working list so that items inside a package can trigger
            // rules too. They are cloned so the scaling doesn't change the package itself: a
            // package of quantity 3 holding a child of quantity 2 adds a clone of quantity 6.
            var cartItemsIncludingPackageChildren = new List<CartLineItem>();
            foreach (var cartItem in cartItems)
            {
                cartItemsIncludingPackageChildren.Add(cartItem);
                if (cartItem.IsParent)
                {
                    foreach (var child in cartItem.PackageChildren)
                    {
                        var cloned = child.Clone();
                        cloned.Quantity *= cartItem.Quantity;
                        cartItemsIncludingPackageChildren.Add(cloned);
                    }
                }
            }

            // Both lists are computed from the same flattened snapshot before any change is made
            // to the caller's list.
            var cartItemsToAutoAdd = await GetCartItemsToAutoAddAsync(cartItemsIncludingPackageChildren, rules);
            var previouslyAutoAddedCartItems = GetPreviouslyAutoAddedCartItems(cartItemsIncludingPackageChildren, rules);
            if (!IsCartItemsUpdateNeeded(previouslyAutoAddedCartItems, cartItemsToAutoAdd))
            {
                return false;
            }

            // The old auto-added lines are replaced as a whole rather than adjusted one by one, so
            // a changed quantity becomes a remove followed by an add.
            RemovePreviousAutoAddedCartItems(cartItems, previouslyAutoAddedCartItems);
            AddCartItemsToAutoAdd(cartItems, cartItemsToAutoAdd);

            return true;
        }

        /// <summary>
        /// A line counts as auto-added when the variation whose Id equals the line's ProductId has
        /// a SKU listed in any rule's AddVariationSkus. A line with no product or no matching
        /// variation yields a null SKU.
        /// </summary>
        private IList<CartLineItem> GetPreviouslyAutoAddedCartItems(IList<CartLineItem> cartItems, IList<WpSpAddRelatedProductsToCart> rules)
        {
            var previouslyAutoAddedCartItems = new List<CartLineItem>();
            var variationSkusToAutoAdd = rules
                .SelectMany(rule => rule.AddVariationSkus)
                .Distinct()
                .ToList();

            foreach (var cartItem in cartItems)
            {
                var variation = cartItem.Product?.Variations?.FirstOrDefault(variation => variation.Id == cartItem.ProductId);
                if (variationSkusToAutoAdd.Contains(variation?.Sku))
                {
                    previouslyAutoAddedCartItems.Add(cartItem);
                }
            }

            return previouslyAutoAddedCartItems;
        }

        /// <summary>
        /// For each trigger line, every SKU in the matching rule's AddVariationSkus becomes a new
        /// line with the trigger's quantity and trade agreement. Two trigger lines matching the
        /// same rule therefore produce two separate lines. A SKU whose product or variation cannot
        /// be resolved is silently skipped.
        /// </summary>
        private async Task<IList<CartLineItem>> GetCartItemsToAutoAddAsync(IList<CartLineItem> cartItems, IList<WpSpAddRelatedProductsToCart> rules)
        {
            var cartItemsToAutoAdd = new List<CartLineItem>();
            var variationSkusToAutoAdd = rules
                .SelectMany(rule => rule.AddVariationSkus)
                .Distinct()
                .ToList();
            var selectedUser = _session.SelectedCustomer;

            foreach (var cartItem in cartItems)
            {
                var variationSku = cartItem.Product?.Variations?.FirstOrDefault(variation => variation.Id == cartItem.ProductId)?.Sku;
                // Lines that are themselves auto-add SKUs never trigger rules, so added items
                // cannot cascade into further additions.
                if (variationSkusToAutoAdd.Contains(variationSku))
                {
                    continue;
                }

                // A rule matching the line's variation SKU takes priority over one matching its
                // product SKU, and within each pass the first matching rule wins.
                var rule = rules.FirstOrDefault(r => r.FindProductSkus.Contains(variationSku)) ??
                           rules.FirstOrDefault(r => r.FindProductSkus.Contains(cartItem.ProductSku));

                if (rule == null)
                {
                    continue;
                }

                foreach (var variationSkuToAutoAdd in rule.AddVariationSkus)
                {
                    var product = await GetProductAsync(variationSkuToAutoAdd, cartItems);
                    var variation = product?.Variations.FirstOrDefault(variation => variation.Sku == variationSkuToAutoAdd);
                    if (variation != null)
                    {
                        cartItemsToAutoAdd.Add(ToCartItem(variation, cartItem.Quantity, product, selectedUser, cartItem.TradeAgreementValidationModel));
                    }
                }
            }

            return cartItemsToAutoAdd;
        }

        /// <summary>
        /// Tries the cheapest source first: products already in the cart, then the repository, and
        /// only then a remote search.
        /// </summary>
        private async Task<WpProduct> GetProductAsync(string variationSku, IList<CartLineItem> cartItems)
        {
            var product = GetProductFromCartItems(variationSku, cartItems) ?? FetchProductFromRepository(variationSku) ??
                          await FetchProductFromCloudAsync(variationSku);
            return product;
        }

        private WpProduct GetProductFromCartItems(string variationSku, IList<CartLineItem> cartItems)
        {
            return cartItems.FirstOrDefault(cartItem => cartItem?.Product?.Variations?.Any(variation => variation?.Sku == variationSku) == true)?.Product;
        }

        private WpProduct FetchProductFromRepository(string variationSku)
        {
            return _productRepository.GetProductBySkuOrVariationSku(_session.Supplier, variationSku, true);
        }

        /// <summary>
        /// The search only fills the repository's cache, so the product is read back through the
        /// same repository lookup afterwards and may still be null.
        /// </summary>
        private async Task<WpProduct> FetchProductFromCloudAsync(string variationSku)
        {
            await _productRepository.FetchAndCacheProductsUsingSearchAsync(_session.Supplier, variationSku);
            return FetchProductFromRepository(variationSku);
        }

        /// <summary>
        /// Pricing uses the trigger line's quantity and trade agreement: Value becomes the regular
        /// price and EffectiveValue the unit price. Attribute fields come only from the first
        /// attribute of the product and of the variation.
        /// </summary>
        private CartLineItem ToCartItem(WpVariation variation, decimal quantity, WpProduct product, WpUser selectedUser, TradeAgreementValidationModel tradeAgreementValidationModel)
        {
            var productPricingInfo = _productIntegrity.GetDynamicPrice(product, variation.Id, quantity, tradeAgreementValidationModel, false);

            return new CartLineItem
            {
                ImageUrl = GetImageUrl(variation, product),
                Quantity = quantity,
                Product = product,
                ProductId = variation.Id,
                ProductAttributeOptions = product.Attributes.FirstOrDefault()?.Options,
                ProductAttributeOptionName = variation.Attributes.FirstOrDefault()?.Name,
                ProductDisplayName = product.ProductDisplayName,
                ProductRegularPrice = productPricingInfo.Value,
                ProductSelectedAttributeOption = variation.Attributes.FirstOrDefault()?.Option,
                ProductSku = product.Sku,
                ProductUnitPrice = productPricingInfo.EffectiveValue,
                TaxClass = product.TaxClass,
                TaxRate = _tax.GetTaxRate(product.TaxClass),
                UserId = selectedUser?.Id
            };
        }

        /// <summary>
        /// Falls back to the product's thumbnail when the variation's is null, empty or whitespace.
        /// </summary>
        private string GetImageUrl(WpVariation variation, WpProduct product)
        {
            var imageUrl = variation.GetSmallThumbnailImageUrl();
            if (string.IsNullOrWhiteSpace(imageUrl))
            {
                imageUrl = product.GetSmallThumbnailImageUrl();
            }
            return imageUrl;
        }

        /// <summary>
        /// Compares the two lists as multisets keyed on ProductId and Quantity, ignoring order. For
        /// example, previous [A×2, B×1] against desired [A×2] consumes A and leaves B, so it
        /// returns true. Desired [A×2, A×2] against previous [A×2] finds no second match and also
        /// returns true.
        /// </summary>
        public bool IsCartItemsUpdateNeeded(IList<CartLineItem> previouslyAutoAddedCartItems, IList<CartLineItem> cartItemsToAutoAdd)
        {
            // Works on a copy so that removing matched entries does not alter the caller's list.
            previouslyAutoAddedCartItems = previouslyAutoAddedCartItems.ToList();
 
            foreach (var cartItemToAutoAdd in cartItemsToAutoAdd)
            {
                var existing = previouslyAutoAddedCartItems.FirstOrDefault(i => i.ProductId == cartItemToAutoAdd.ProductId && i.Quantity == cartItemToAutoAdd.Quantity);
                if (existing == null)
                {
                    return true;
                }
                // Removing each match stops one previous line from satisfying two desired lines.
                previouslyAutoAddedCartItems.Remove(existing);
            }

            return previouslyAutoAddedCartItems.Any();
        }

        private void RemovePreviousAutoAddedCartItems(IList<CartLineItem> cartItems, IList<CartLineItem> previouslyAutoAddedCartItems)
        {
            foreach (var cartItem in previouslyAutoAddedCartItems)
            {
                // IList.Remove drops the first entry equal to the item and does nothing if none is
                // found.
                cartItems.Remove(cartItem);
            }
        }

        private void AddCartItemsToAutoAdd(IList<CartLineItem> cartItems, IList<CartLineItem> cartItemsToAutoAdd)
        {
            foreach (var cartItemToAutoAdd in cartItemsToAutoAdd)
            {
                cartItems.Add(cartItemToAutoAdd);
            }
        }
    }
}
