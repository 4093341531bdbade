/*
 * Orders catalog items for display. Categories always come before products, then items are ordered
 * by the key named in ChosenSortingMethod, with menu order, display name and SKU as fallbacks.
 * Compare first splits on whether each side is a CatalogCategoryItemViewModel, and a mixed pair is
 * settled by kind alone. Two non-categories are compared as CatalogSalesReturnItemViewModel when
 * both cast to it, and otherwise as CatalogProductItemViewModel, which also accepts price and
 * stock keys. ChosenSortingMethod is read on every call, so changing it between sorts changes the
 * resulting order.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Comparers
{
    public class BoCatalogItemViewModelComparer : IComparer<IBoCatalogItemViewModel>
    {
        /// <summary>
        /// Matched exactly against the literal case labels below, so "Name" and "name" both work
        /// but "SKU" works only in capitals. Any other value, null included, leaves the primary
        /// result at 0, and the fallback keys alone decide the order.
        /// </summary>
        public string ChosenSortingMethod
        {
            get;
            set;
        }

        public BoCatalogItemViewModelComparer(string sortingMethod)
        {
            ChosenSortingMethod = sortingMethod;
        }

        /// <summary>
        /// Category vs non-category: a category in x gives -1 and a non-category in x gives 1,
        /// so categories come first.
        /// </summary>
        public int Compare(IBoCatalogItemViewModel x, IBoCatalogItemViewModel y)
        {
            var returnValue = 0;
            var isXCategory = x is CatalogCategoryItemViewModel;
            var isYCategory = y is CatalogCategoryItemViewModel;

            if (isXCategory && isYCategory)
            {
                var itemX = x as CatalogCategoryItemViewModel;
                var itemY = y as CatalogCategoryItemViewModel;

                // Sorting categories by name applies only when both Ids are non-negative. For
                // example, with Ids -1 and 5 under "Name", the name step is skipped and menu order
                // decides.
                if (itemX.Id >= 0 && itemY.Id >= 0)
                {
                    switch (ChosenSortingMethod)
                    {
                        case "Name":
                        case "name":
                            returnValue = string.Compare(itemX.DisplayName, itemY.DisplayName);
                            break;
                    }
                }

                // Category fallbacks run in this order: menu order, then display name. Under
                // "Name", display name is compared again only if menu order also ties.
                if (returnValue == 0)
                {
                    returnValue = itemX.MenuOrder.CompareTo(itemY.MenuOrder);
                    if (returnValue == 0)
                    {
                        returnValue = string.Compare(itemX.DisplayName, itemY.DisplayName);
                    }
                }
            }
            else if (!isXCategory && !isYCategory)
            {
                var itemX = x as CatalogSalesReturnItemViewModel;
                var itemY = y as CatalogSalesReturnItemViewModel;

                // Both items must cast to the sales-return type; if either does not, the pair
                // takes the product branch below.
                if (itemX != null && itemY != null)
                {
                    switch (ChosenSortingMethod)
                    {
                        case "Name":
                        case "name":
                            returnValue = string.Compare(itemX.Product.Name, itemY.Product.Name);
                            break;
                        case "SKU":
                            returnValue = string.Compare(itemX.Product.Sku, itemY.Product.Sku);
                            break;
                    }

                    // After the chosen key, sales-return items fall back to product menu order,
                    // then display name, then product SKU. Each step runs only while the result is
                    // still 0.
                    if (returnValue == 0)
                    {
                        returnValue = itemX.Product.MenuOrder.CompareTo(itemY.Product.MenuOrder);
                    }

                    if (returnValue == 0)
                    {
                        returnValue = string.Compare(itemX.DisplayName, itemY.DisplayName);
                    }

                    if (returnValue == 0)
                    {
                        returnValue = string.Compare(itemX.Product.Sku, itemY.Product.Sku);
                    }
                }
                else
                {
                    var newItemX = x as CatalogProductItemViewModel;
                    var newItemY = y as CatalogProductItemViewModel;

                    switch (ChosenSortingMethod)
                    {
                        case "Name":
                        case "name":
                            returnValue = string.Compare(newItemX.Product.Name, newItemY.Product.Name);
                            break;
                        case "SKU":
                            returnValue = string.Compare(newItemX.Product.Sku, newItemY.Product.Sku);
                            break;
                        // Ascending price passes x first to decimal.Compare, so 5 against 10 gives
                        // -1 and the cheaper item comes first. The descending case swaps the
                        // arguments, so the same pair gives 1.
                        case "Price: Low To High":
                        case "price_ascending":
                            returnValue = decimal.Compare(newItemX.ProductUnitPrice, newItemY.ProductUnitPrice);
                            break;
                        case "Price: High To Low":
                        case "price_descending":
                            returnValue = decimal.Compare(newItemY.ProductUnitPrice, newItemX.ProductUnitPrice);
                            break;
                        case "Stock Status":
                        case "stock":
                            // Stock sorting compares IsInStock, and Boolean.CompareTo puts false
                            // before true, so items not in stock come first. On a tie, the
                            // quantity arguments are swapped so that larger stock comes first. A
                            // further tie is broken by IsBackorderAllowed, again with false first.
                            var catalogItemX = x as IStockQuantity;
                            var catalogItemY = y as IStockQuantity;
                            returnValue = catalogItemX.ProductStockQuantityItemViewModel.IsInStock.CompareTo(catalogItemY.ProductStockQuantityItemViewModel.IsInStock);
                            if (returnValue == 0)
                                returnValue = decimal.Compare(catalogItemY.ProductStockQuantity, catalogItemX.ProductStockQuantity);

                            if (returnValue == 0)
                            {
                                returnValue = catalogItemX.ProductStockQuantityItemViewModel.IsBackorderAllowed.CompareTo(catalogItemY.ProductStockQuantityItemViewModel.IsBackorderAllowed);
                            }

                            break;
                    }
                    // Product fallbacks are menu order, display name and then SKU. They also
                    // decide the whole order when the chosen key matched none of the cases.
                    if (returnValue == 0)
                    {
                        returnValue = newItemX.Product.MenuOrder.CompareTo(newItemY.Product.MenuOrder);
                        if (returnValue == 0)
                        {
                            returnValue = string.Compare(newItemX.DisplayName, newItemY.DisplayName);
                            if (returnValue == 0)
                            {
                                returnValue = string.Compare(newItemX.Product.Sku, newItemY.Product.Sku);
                            }
                        }
                    }
                }
            }
            else
            {
                // With one category and one product, x = category gives -1 (first), while x =
                // product gives 1.
                returnValue = isXCategory ? -1 : 1;
            }

            // This is 0 only when every key applied to the pair ties.
            return returnValue;
        }
    }
}
