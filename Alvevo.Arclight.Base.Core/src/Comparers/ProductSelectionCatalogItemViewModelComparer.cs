/*
 * Orders catalog entries with a fixed key sequence and no selectable mode. Categories come before
 * products. Categories sort by display name, then menu order, then display name again; products
 * sort by product name, menu order, display name and SKU. Products are first tried as
 * product-selection view models, and when that cast does not yield two of them, the same key chain
 * runs on stock-count view models instead.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization.Json;

namespace Alvevo.Arclight.Base.Core.Comparers
{
    public class ProductSelectionCatalogItemViewModelComparer: IComparer<IBoCatalogItemViewModel>
    {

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
                // A negative Id on either side skips the name key and leaves menu order as the
                // first key; for example, Ids -1 and 4 compare MenuOrder first.
                if ((xCategory.Id >= 0) && (yCategory.Id >= 0))
                    result = String.Compare(xCategory.DisplayName, yCategory.DisplayName);
                    
                if (result == 0)
                {
                    result = xCategory.MenuOrder.CompareTo(yCategory.MenuOrder);
                    if (result == 0)
                    {
                        result = String.Compare(xCategory.DisplayName, yCategory.DisplayName);
                    }
                }

            }
            else if (!xIsCategory && !yIsCategory)
            {
                CatalogProductSelectionItemViewModel xP = x as CatalogProductSelectionItemViewModel;
                // The selection path runs only when both x and y are selection view models; if x
                // is one but y is not, control falls through to the stock-count comparison below.
                if(xP != null)
                {
                    CatalogProductSelectionItemViewModel yP = y as CatalogProductSelectionItemViewModel;
                    if (yP != null)
                    {
                        result = String.Compare(xP.Product.Name, yP.Product.Name);
                        if(result == 0)
                        {
                            result = xP.Product.MenuOrder.CompareTo(yP.Product.MenuOrder);
                            if(result == 0)
                            {
                                result = String.Compare(xP.DisplayName, yP.DisplayName);
                                if (result == 0)
                                {
                                    result = String.Compare(xP.Product.Sku, yP.Product.Sku);
                                }
                            }
                        }
                        // Returning here keeps a matched pair of selection entries from also
                        // reaching the stock-count comparison.
                        return result;
                    }
                }
                // Both entries are handled as stock-count view models here, with the same four
                // keys as the selection path, so either kind of entry sorts alike.
                CatalogProductStockCountItemViewModel xPS = x as CatalogProductStockCountItemViewModel;
                CatalogProductStockCountItemViewModel yPS = y as CatalogProductStockCountItemViewModel;

                result = String.Compare(xPS.Product.Name, yPS.Product.Name);
                if (result == 0)
                {
                    result = xPS.Product.MenuOrder.CompareTo(yPS.Product.MenuOrder);
                    if (result == 0)
                    {
                        result = String.Compare(xPS.DisplayName, yPS.DisplayName);
                        if (result == 0)
                        {
                            result = String.Compare(xPS.Product.Sku, yPS.Product.Sku);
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
