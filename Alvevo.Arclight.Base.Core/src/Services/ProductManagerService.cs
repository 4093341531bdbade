/*
 * Turns a selected line item view model into cart line items: a single line through ToCartItem, or
 * a bundle or composite package as a parent line that carries a list of child lines. For packages,
 * GetParentCartLineItem builds the parent, the parent is turned into a sales-return line if asked,
 * and an annotate step then builds the children. That step links each child to the parent's Id
 * through PackageParentId and replaces the parent's weight and volume with the children's totals.
 * Children get their own prices only when the package product is priced individually.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Force.DeepCloner;
using MoreLinq;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class ProductManagerService : IProductManagerService
    {
        /// <summary>
        /// Builds the bundle parent and its children. The parent has no stock count (quantity 0,
        /// empty option).
        /// </summary>
        public CartLineItem ToBundleCartItem(IProductIntegrityService productIntegrity, ITaxService taxService,
            ILineItemViewModel item, WpUser selectedCustomer,
            bool isSalesReturn, IList<Discount> discounts)
        {
            var selectedProduct = item.Product;
            var cartLineItem = GetParentCartLineItem(taxService, item, selectedCustomer, 0, string.Empty, discounts);

            // The sales-return conversion runs before the annotate step, so the children and the
            // package weight and volume are set on the object that is returned. PackageParentId is
            // read from that object's Id.
            if (isSalesReturn)
                cartLineItem = cartLineItem.ToSalesReturnCartLineItem();

            AnnotateBundleChildrenCartItems(productIntegrity, taxService, cartLineItem, selectedProduct, selectedCustomer, isSalesReturn);

            return cartLineItem;
        }

        /// <summary>
        /// Builds one child for each bundled product, using defaults rather than a user's choice:
        /// the first visible attribute, its first option, and the matching variation. A bundle with
        /// no products gives an empty child list and zero weight and volume on the parent.
        /// </summary>
        private void AnnotateBundleChildrenCartItems(IProductIntegrityService productIntegrity, ITaxService taxService, CartLineItem parent,
            WpProduct product, WpUser selectedCustomer, bool isSalesReturn)
        {
            var bundles = product.BundleProductDetails.BundleProducts;
            var childrenCartItems = new List<CartLineItem>();

            foreach (var bundle in bundles)
            {
                var selectedAttribute = productIntegrity.GetFirstVisibleProductAttribute(bundle.Product, true);
                var selectedAttributeName = selectedAttribute.Name;
                // Null when the attribute has no options; the null is still passed on to the
                // variation lookup.
                var selectedAttributeValue = selectedAttribute.Options.FirstOrDefault();

                var selectedVariation = productIntegrity.GetSelectedVariation(bundle.Product,
                    selectedAttributeName, selectedAttributeValue);

                // A missing minimum quantity gives 0, so that child adds nothing to the parent's
                // weight or volume totals.
                var bundleChild = new CartLineItem()
                {
                    Quantity = bundle.MinimumQuantity ?? 0,
                    ProductId = selectedVariation.Id,
                    ProductAttributeOptions = selectedAttribute.Options,
                    ProductAttributeOptionName = selectedAttributeName,
                    ProductSelectedAttributeOption = selectedAttributeValue,
                    ImageUrl = bundle.Product.Images.FirstOrDefault().GetSmallThumbnailImageUrl(),
                    ProductDisplayName = bundle.Product.ProductDisplayName,
                    ProductSku = bundle.Product.Sku,
                    Product = bundle.Product,
                    UserId = selectedCustomer?.Id,
                    IsBundleChild = true,
                    PackageParentId = parent.Id,
                    TaxClass = bundle.Product.TaxClass,
                    TaxRate = taxService.GetTaxRate(bundle.Product.TaxClass),
                    Status = LineItemStatus.Default,
                    Weight = selectedVariation.Weight ?? 0,
                    Volume = selectedVariation.Volume,
                    BundleComponentSuggestedQuantity = bundle.MinimumQuantity ?? 0
                };

                var cartItem = bundleChild;

                if (isSalesReturn)
                {
                    cartItem = cartItem.ToSalesReturnCartLineItem();
                }
                
                // FixedPrice wins when present. Otherwise the base price of the product's first
                // allowed variation is reduced by DiscountPercentage. For example, base 20 with 25
                // percent gives 20 * (75 / 100) = 15. A null or 0 percentage leaves the base price
                // unchanged.
                if (product.IsPricedIndividually)
                {
                    cartItem.IsPricedIndividually = true;
                    cartItem.ProductRegularPrice = bundle.FixedPrice ?? productIntegrity.GetBasePrice(bundle.Product, bundle.Product.GetFirstAllowedVariationId());
                    cartItem.ProductUnitPrice = bundle.FixedPrice
                        ?? (bundle.DiscountPercentage == 0 ? cartItem.ProductRegularPrice
                            : cartItem.ProductRegularPrice * ((100 - (bundle.DiscountPercentage ?? 0)) / 100m));
                }
                
                childrenCartItems.Add(cartItem);
            }

            // Overwrites the parent's own weight and volume with the children's totals. For
            // example, children weighing 0.5 x 2 and 1.0 x 3 give the parent a weight of 4.0.
            parent.PackageChildren = childrenCartItems;

            parent.Weight = childrenCartItems.Sum(i => i.Weight * i.Quantity);
            parent.Volume = childrenCartItems.Sum(i => i.Volume * i.Quantity);
        }

        /// <summary>
        /// Same flow as the bundle path, but the parent keeps the stock count values it is given.
        /// The children come from the user's component choices, not from defaults.
        /// </summary>
        public CartLineItem ToCompositeCartItem(ITaxService taxService, ILineItemViewModel item, WpUser selectedCustomer,
            IList<CompositeComponentItemViewModel> compositeComponentItems, bool isSalesReturn, decimal stockCountQuantity, string stockCountSelectedVisibleAttributeOption, IList<Discount> discounts)
        {
            var selectedProduct = item.Product;
            var cartLineItem = GetParentCartLineItem(taxService, item, selectedCustomer, stockCountQuantity, stockCountSelectedVisibleAttributeOption, discounts);

            if (isSalesReturn)
                cartLineItem = cartLineItem.ToSalesReturnCartLineItem();

            AnnotateCompositeChildrenCartItems(taxService, cartLineItem, selectedProduct, selectedCustomer, compositeComponentItems, isSalesReturn);

            return cartLineItem;
        }

        /// <summary>
        /// The children come only from components whose selections exist, meet every requirement
        /// and are not empty. Other components add nothing, so the parent may end up with no
        /// children and zero weight and volume.
        /// </summary>
        private void AnnotateCompositeChildrenCartItems(ITaxService taxService, CartLineItem parent,
            WpProduct product, WpUser selectedCustomer, IList<CompositeComponentItemViewModel> compositeComponentItems, bool isSalesReturn)
        {
            var childrenCartItems = new List<CartLineItem>();

            foreach (var component in compositeComponentItems)
            {
                if (component.SelectedComponentProducts != null && component.IsComponentMeetAllRequirements &&
                    component.SelectedComponentProductsCount != 0)
                {
                    foreach (var selectedItem in component.SelectedComponentProducts)
                    {
                        // Tax-exempt customers get an empty tax class, and a rate looked up for
                        // it, on composite children. Bundle children always use the product's tax
                        // class.
                        var compositeChild = new CartLineItem()
                        {
                            Discounts = selectedItem.Discounts,
                            Quantity = selectedItem.Quantity,
                            ProductId = selectedItem.SelectedVariation.Id,
                            ProductAttributeOptions = selectedItem.VisibleAttributeOptions,
                            ProductAttributeOptionName = selectedItem.VisibleAttributeOptionName,
                            ProductSelectedAttributeOption = selectedItem.SelectedVisibleAttributeOption,
                            ImageUrl = selectedItem.ImageUrl,
                            ProductDisplayName = selectedItem.ProductDisplayName,
                            ProductSku = selectedItem.ProductSku,
                            Product = selectedItem.Product,
                            UserId = selectedCustomer?.Id,
                            IsCompositeChild = true,
                            PackageParentId = parent.Id,
                            TaxClass = selectedCustomer?.IsTaxExempted == true
                                ? string.Empty
                                : selectedItem.Product.TaxClass,
                            TaxRate = taxService.GetTaxRate(
                                selectedCustomer?.IsTaxExempted == true ? string.Empty : selectedItem.Product.TaxClass),
                            Status = LineItemStatus.Default,
                            IsPricedIndividually = parent.IsPricedIndividually,
                            Weight = selectedItem.ProductWeight,
                            Volume = selectedItem.ProductVolume,
                            CompositeComponentSuggestedQuantity = selectedItem.Quantity,
                            CompositeComponentDiscountOnRegularPrice = selectedItem.CompositeComponentDiscountOnRegularPrice,
                            CompositeComponentFixedPrice = selectedItem.CompositeComponentFixedPrice,
                            CompositeComponentDiscountAmount = selectedItem.CompositeComponentDiscountAmount,
                            IsCompositeComponentFixedPriceProvided = selectedItem.IsCompositeComponentFixedPriceProvided
                        };
                        
                        var cartItem = compositeChild;

                        // The product is deep-copied before the conversion and set on the returned
                        // line. The sales-return child then holds its own copy rather than the
                        // instance shared with the selected component item.
                        if (isSalesReturn)
                        {
                            var clonedProduct = compositeChild.Product.DeepClone();
                            cartItem = cartItem.ToSalesReturnCartLineItem();
                            cartItem.Product = clonedProduct;
                        }
                        
                        // Prices copied from the component selection only when the package product
                        // is priced individually. Otherwise the child keeps no price of its own.
                        if (product.IsPricedIndividually)
                        {
                            cartItem.IsPricedIndividually = true;
                            cartItem.ProductRegularPrice = selectedItem.ProductRegularPrice;
                            cartItem.ProductUnitPrice = selectedItem.ProductUnitPrice;
                        }
                        
                        childrenCartItems.Add(cartItem);
                    }
                }
            }
            
            parent.PackageChildren = childrenCartItems;
            
            // Weight and volume add up as weight times quantity for each selected child, replacing
            // the parent's own values.
            parent.Weight = childrenCartItems.Sum(i => i.Weight*i.Quantity);
            parent.Volume = childrenCartItems.Sum(i => i.Volume*i.Quantity);
        }

        /// <summary>
        /// Builds a single, non-package line, choosing its shape by mode. ProductId falls back to
        /// the product's Id when no variation is selected. visibleAttribute must not be null.
        /// </summary>
        public CartLineItem ToCartItem(ITaxService taxService, ILineItemViewModel item, WpUser selectedCustomer,
            WpProductAttribute visibleAttribute, string selectedVisibleAttributeOption, IList<Discount> discounts, decimal redeemPoints,
            Mode salesReturnMode)
        {
            var selectedProduct = item.Product;
            var selectedQuantity = item.Quantity;
            var selectedVariation = item.SelectedVariation;
            // With no selected variation, weight and volume fall back to 0.
            var selectedWeight = selectedVariation?.Weight ?? 0;
            var selectedVolume = selectedVariation?.Volume ?? 0;
            var visibleAttributes = visibleAttribute.Options;
            var visibleAttributeName = visibleAttribute.Name;
            var requireApprovalForPriceEditing = item.IsPriceApprovalNeeded;
            var requireApprovalForQuantity = item.IsPurchaseLimitApprovalNeeded;
            var unitPrice = item.ProductUnitPrice;
            var basePrice = item.ProductRegularPrice;
            var isUnitPriceEdited = item.IsPriceEdited;

            switch (salesReturnMode)
            {
                // Returns for these two modes carry no price, discount or tax values, only product
                // identity, quantity and measurements.
                case Mode.SalesReturn:
                case Mode.SalesReturnDocumentBinding:
                    return new SalesReturnCartLineItem
                    {
                        Quantity = selectedQuantity,
                        ProductId = selectedVariation?.Id ?? selectedProduct.Id,
                        ProductAttributeOptions = visibleAttributes,
                        ProductAttributeOptionName = visibleAttributeName,
                        ProductSelectedAttributeOption = selectedVisibleAttributeOption,
                        ImageUrl = selectedProduct.GetSmallThumbnailImageUrl(),
                        ProductDisplayName = selectedProduct.ProductDisplayName,
                        ProductSku = selectedProduct.Sku,
                        Product = selectedProduct,
                        UserId = selectedCustomer?.Id,
                        Weight = selectedWeight,
                        Volume = selectedVolume,
                        Status = LineItemStatus.Default
                    };
                // Carries prices, discounts and tax. The current unit price is also stored as
                // UnitPriceBasedOnDocument.
                case Mode.SalesReturnNoneWithPrice:
                    return new SalesReturnCartLineItem
                    {
                        Quantity = selectedQuantity,
                        ProductId = selectedVariation?.Id ?? selectedProduct.Id,
                        ProductAttributeOptions = visibleAttributes,
                        ProductAttributeOptionName = visibleAttributeName,
                        ProductSelectedAttributeOption = selectedVisibleAttributeOption,
                        ImageUrl = selectedProduct.GetSmallThumbnailImageUrl(),
                        ProductDisplayName = selectedProduct.ProductDisplayName,
                        ProductSku = selectedProduct.Sku,
                        Product = selectedProduct,
                        UserId = selectedCustomer?.Id,
                        Weight = selectedWeight,
                        Volume = selectedVolume,
                        Status = LineItemStatus.Default,
                        ProductUnitPrice = unitPrice,
                        ProductRegularPrice = basePrice,
                        IsPriceEdited = isUnitPriceEdited,
                        Discounts = discounts,
                        TaxClass = selectedProduct.TaxClass,
                        TaxRate = taxService.GetTaxRate(selectedProduct.TaxClass),
                        UnitPriceBasedOnDocument = unitPrice
                    };
                // A normal sale line. If a purchase-limit approval is needed, the status becomes
                // PendingApproval and replaces the item's own status. Mixed group tags are copied
                // into a new list, or an empty one when the product has none.
                default:
                    return new CartLineItem
                    {
                        Quantity = selectedQuantity,
                        ProductId = selectedVariation?.Id ?? selectedProduct.Id,
                        ProductAttributeOptions = visibleAttributes,
                        ProductAttributeOptionName = visibleAttributeName,
                        ProductSelectedAttributeOption = selectedVisibleAttributeOption,
                        ImageUrl = selectedProduct.GetSmallThumbnailImageUrl(),
                        ProductDisplayName = selectedProduct.ProductDisplayName,
                        ProductSku = selectedProduct.Sku,
                        Product = selectedProduct,
                        UserId = selectedCustomer?.Id,
                        Weight = selectedWeight,
                        Volume = selectedVolume,
                        ProductUnitPrice = unitPrice,
                        ProductRegularPrice = basePrice,
                        IsPriceEdited = isUnitPriceEdited,
                        Discounts = discounts,
                        TaxClass = selectedProduct.TaxClass,
                        TaxRate = taxService.GetTaxRate(selectedProduct.TaxClass),
                        Status = requireApprovalForQuantity
                            ? LineItemStatus.PendingApproval
                            : item.Status,
                        UnitRedeemPoints = redeemPoints,
                        MixedGroupTagIds = selectedProduct.MixedGroupTags?.ToList() ?? new List<int>(),
                        IsPurchaseLimitApprovalNeeded = requireApprovalForQuantity,
                        IsPriceApprovalNeeded = requireApprovalForPriceEditing,
                        PriceApprovalStatus = item.PriceApprovalStatus,
                        PriceApprovalType = item.PriceApprovalType
                    };
            }
        }

        /// <summary>
        /// Builds the package parent from the product itself, never from a variation. It carries
        /// prices, approvals and the flags that mark it as a bundle or composite parent.
        /// IsPricedIndividually taken from the product here is later copied onto composite
        /// children.
        /// </summary>
        private CartLineItem GetParentCartLineItem(ITaxService taxService, ILineItemViewModel item, WpUser selectedCustomer,
            decimal stockCountQuantity, string stockCountSelectedVisibleAttributeOption,
            IList<Discount> discounts)
        {
            var selectedProduct = item.Product;
            var requireApprovalForQuantity = item.IsPurchaseLimitApprovalNeeded;
            
            return new CartLineItem
            {
                Quantity = item.Quantity,
                ProductId = selectedProduct.Id,
                ImageUrl = selectedProduct.GetSmallThumbnailImageUrl(),
                ProductDisplayName = selectedProduct.ProductDisplayName,
                ProductSku = selectedProduct.Sku,
                Product = selectedProduct,
                UserId = selectedCustomer?.Id,
                Discounts = discounts,
                ProductUnitPrice = item.ProductUnitPrice,
                ProductRegularPrice = item.ProductRegularPrice,
                IsPriceEdited = item.IsPriceEdited,
                TaxClass = selectedProduct.TaxClass,
                TaxRate = taxService.GetTaxRate(selectedProduct.TaxClass),
                Status = requireApprovalForQuantity
                    ? LineItemStatus.PendingApproval
                    : item.Status,
                IsBundleParent = selectedProduct.IsBundle,
                IsCompositeParent = selectedProduct.IsComposite,
                IsPriceApprovalNeeded = item.IsPriceApprovalNeeded,
                IsPurchaseLimitApprovalNeeded = requireApprovalForQuantity,
                IsPricedIndividually = selectedProduct.IsPricedIndividually,
                StockCountQuantity = stockCountQuantity,
                StockCountSelectedAttributeOption = stockCountSelectedVisibleAttributeOption
            };
        }
    }
}
