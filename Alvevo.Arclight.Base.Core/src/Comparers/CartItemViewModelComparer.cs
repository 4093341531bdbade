/*
 * Orders cart items by product display name or by SKU, according to ChosenSortingMethod. Any other
 * key returns 0, so every pair compares equal. For SKU sorting, an item's selected variation SKU
 * is used when a variation is chosen, and its product SKU otherwise.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Comparers
{
    public class CartItemViewModelComparer : IComparer<CartItemViewModel>
    {
        public string ChosenSortingMethod { get; set; }

        public CartItemViewModelComparer(string sortingMethod)
        {
            ChosenSortingMethod = sortingMethod;
        }

        public int Compare(CartItemViewModel x, CartItemViewModel y)
        {
            switch (ChosenSortingMethod)
            {
                case "product_name":
                    return string.Compare(x.ProductDisplayName, y.ProductDisplayName);
                case "product_sku":
                    // The two lines test the null case in opposite order but pick the same source:
                    // the variation SKU if a variation is selected, otherwise the product SKU.
                    var xSku = x.SelectedVariation == null ? x.ProductSku : x.SelectedVariation.Sku;
                    var ySku = y.SelectedVariation != null ? y.SelectedVariation.Sku : y.ProductSku;
                    return string.Compare(xSku, ySku);
                default:
                    return 0;
            }
        }
    }
}
