/*
 * Sorts catalogue view models for display. Each pair is split by IsCategory into two categories,
 * two products, or a mixed pair. Within a same-kind pair, ChosenSortingMethod picks the first key.
 * A tie, or a key that no case matches, falls through to menu order, then display name, then Sku.
 * The key is read on every call, so setting the property between sorts changes the order without a
 * new comparer.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Comparers
{
    public class CatalogItemViewModelComparer : IComparer<ICatalogItemViewModel>
    {
        /// <summary>
        /// Matched exactly by the switch statements: "Name" and "name" both work, but only "SKU" in
        /// upper case does. A null or unknown value sets no first key, so menu order decides.
        /// </summary>
        public string ChosenSortingMethod
        {
            get;
            set;
        }

        public CatalogItemViewModelComparer(string sortingMethod)
        {
            ChosenSortingMethod = sortingMethod;
        }

        /// <summary>
        /// Orders catalogue items. Categories are compared to categories and products to products,
        /// with ties broken by menu order, then name, then Sku.
        /// </summary>
        public int Compare(ICatalogItemViewModel x, ICatalogItemViewModel y)
        {
            var returnValue = 0;
            // Neither argument may be null, because IsCategory is read from each one directly.
            var isXCategory = x.IsCategory;
            var isYCategory = y.IsCategory;

            if (isXCategory && isYCategory)
            {
                // A negative category id skips name sorting, so menu order alone decides.
                if (x.Category.Id >= 0 && y.Category.Id >= 0)
                {
                    // Name is the only key that applies to categories. Price, SKU and stock keys
                    // leave returnValue at 0, so categories fall through to menu order.
                    switch (ChosenSortingMethod)
                    {
                        case "Name":
                        case "name":
                            returnValue = string.Compare(x.CategoryDisplayName, y.CategoryDisplayName);
                            break;
                    }
                }

                if (returnValue == 0)
                {
                    returnValue = x.Category.MenuOrder.CompareTo(y.Category.MenuOrder);
                    if (returnValue == 0)
                    {
                        returnValue = string.Compare(x.CategoryDisplayName, y.CategoryDisplayName);
                    }
                }
            }
            else if (!isXCategory && !isYCategory)
            {
                switch (ChosenSortingMethod)
                {
                    case "Name":
                    case "name":
                        returnValue = string.Compare(x.Product.Name, y.Product.Name);
                        break;
                    case "SKU":
                        returnValue = string.Compare(x.Product.Sku, y.Product.Sku);
                        break;
                    case "Price: Low To High":
                    case "price_ascending":
                        // Lower prices come first: with prices of 5 for x and 9 for y,
                        // decimal.Compare gives -1, so x sorts first.
                        returnValue = decimal.Compare(x.ProductUnitPrice, y.ProductUnitPrice);
                        break;
                    case "Price: High To Low":
                    case "price_descending":
                        // The arguments are swapped to reverse the order: with 5 for x and 9 for
                        // y, the result is 1, so x sorts after y.
                        returnValue = decimal.Compare(y.ProductUnitPrice, x.ProductUnitPrice);
                        break;
                    case "Stock Status":
                    case "stock":
                        // Higher stock sorts first. On equal stock, items without backorder come
                        // first.
                        returnValue = decimal.Compare(y.ProductStockQuantity, x.ProductStockQuantity);
                        if (returnValue == 0)
                        {
                            returnValue = x.ProductIsBackorderAllowed.CompareTo(y.ProductIsBackorderAllowed);
                        }
                        break;
                }
                if (returnValue == 0)
                {
                    returnValue = x.Product.MenuOrder.CompareTo(y.Product.MenuOrder);
                    if (returnValue == 0)
                    {
                        returnValue = string.Compare(x.ProductDisplayName, y.ProductDisplayName);
                        if (returnValue == 0)
                        {
                            returnValue = string.Compare(x.Product.Sku, y.Product.Sku);
                        }
                    }
                }
            }
            else
            {
                // Mixed pairs: categories sort before products.
                returnValue = isXCategory ? -1 : 1;
            }

            // A negative result puts x first, a positive one puts y first, and zero treats the two
            // as equal.
            return returnValue;
        }
    }
}
