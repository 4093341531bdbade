/*
 * Orders catalog entries so that every category comes before every product. Within each group it
 * applies the sorting mode fixed at construction, then falls back to menu order and display name,
 * with SKU as a last key for products. The mode string is matched case-sensitively against a few
 * literal spellings. A mode that matches none adds no key and leaves the fallback chain to decide
 * alone.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

namespace Alvevo.Arclight.Base.Core.Comparers
{
    public class CatalogRewardProductItemViewModelComparer : IComparer<IBoCatalogItemViewModel>
    {
        public string ChosenSortingMethod { get; }
        /// <summary>
        /// A null or empty mode becomes "Name", so a comparer built without a choice still sorts
        /// alphabetically before falling back.
        /// </summary>
        public CatalogRewardProductItemViewModelComparer(string sortingMethod)
        {
            if (String.IsNullOrEmpty(sortingMethod))
            {
                ChosenSortingMethod = "Name";
            }
            else
            {
                ChosenSortingMethod = sortingMethod;
            }
        }

        public int Compare(IBoCatalogItemViewModel x, IBoCatalogItemViewModel y)
        {
            int result = 0;
            //Compare first by "Type" then by whatever
            bool xIsCategory = x is CatalogCategoryItemViewModel;
            bool yIsCategory = y is CatalogCategoryItemViewModel;
            if (xIsCategory && yIsCategory)
            {
                CatalogCategoryItemViewModel xCategory = x as CatalogCategoryItemViewModel;
                CatalogCategoryItemViewModel yCategory = y as CatalogCategoryItemViewModel;
                // The name key is used only when both category Ids are zero or above; if either is
                // negative, menu order decides first. Only the name mode has a case here, so the
                // SKU and stock modes sort categories by menu order and then by name.
                if (xCategory.Id >= 0 && yCategory.Id >= 0)
                {
                    switch (ChosenSortingMethod)
                    {
                        case "Name":
                        case "name":
                            result = String.Compare(xCategory.DisplayName, yCategory.DisplayName);
                            break;
                    }
                }
                if (result == 0)
                {
                    // Example: MenuOrder 2 against 5 gives a negative result, so the first
                    // category sorts ahead; equal menu orders pass on to display name.
                    result = xCategory.MenuOrder.CompareTo(yCategory.MenuOrder);
                    if (result == 0)
                    {
                        result = String.Compare(xCategory.DisplayName, yCategory.DisplayName);
                    }
                }

            }
            else if (!xIsCategory && !yIsCategory)
            {
                // Every non-category entry is handled as a reward product view model, whose
                // Product supplies the name, SKU and menu order.
                CatalogRewardProductItemViewModel xP = x as CatalogRewardProductItemViewModel;
                CatalogRewardProductItemViewModel yP = y as CatalogRewardProductItemViewModel;
                switch (ChosenSortingMethod)
                {
                    case "Name":
                    case "name":
                        result = String.Compare(xP.Product.Name, yP.Product.Name);
                        break;
                    case "SKU":
                        result = String.Compare(xP.Product.Sku, yP.Product.Sku);
                        break;
                    case "Stock Status":
                    case "stock":
                        IStockQuantity xVariation = x as IStockQuantity;
                        IStockQuantity yVariation = y as IStockQuantity;

                        // The arguments are swapped so larger stock sorts first: x with 10 and y
                        // with 3 gives decimal.Compare(3, 10) = -1, which places x ahead.
                        result = decimal.Compare(yVariation.ProductStockQuantity, xVariation.ProductStockQuantity);
                        if (result == 0)
                        {
                            // On equal stock, bool.CompareTo puts false before true, so entries
                            // that do not allow backorders come first.
                            result = xVariation.ProductStockQuantityItemViewModel.IsBackorderAllowed.CompareTo(yVariation.ProductStockQuantityItemViewModel.IsBackorderAllowed);
                        }
                        break;
                }
                if (result == 0)
                {
                    // Reached when the mode gave a tie or matched no case; SKU is the last key,
                    // after menu order and display name.
                    result = xP.Product.MenuOrder.CompareTo(yP.Product.MenuOrder);
                    if (result == 0)
                    {
                        result = String.Compare(xP.DisplayName, yP.DisplayName);
                        if (result == 0)
                        {
                            result = String.Compare(xP.Product.Sku, yP.Product.Sku);
                        }
                    }
                }
            }
            else
            {
                // A category against a product gives -1 and a product against a category gives 1.
                result = (xIsCategory) ? -1 : 1;
            }
            return result;
        }
    }
}
