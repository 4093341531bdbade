/*
 * Compares WpLineItem entries by product display name or by SKU, chosen by a mode string that
 * stays settable after construction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Comparers
{
    public class WpLineItemComparer : IComparer<WpLineItem>
    {
        public string ChosenSortingMethod { get; set; }
        public WpLineItemComparer(string sortingMethod)
        {
            ChosenSortingMethod = sortingMethod;
        }

        public int Compare(WpLineItem x, WpLineItem y)
        {
            int result;
            switch (ChosenSortingMethod)
            {

                case "product_name":
                    result = String.Compare(x.ProductDisplayName, y.ProductDisplayName);
                    break;
                case "product_sku":
                    // String.Compare here is culture-sensitive and case-sensitive, and a null SKU
                    // sorts before any non-null one.
                    result = String.Compare(x.Sku, y.Sku);
                    break;
                case "default":
                case "last_item_added":
                // Null and any unlisted mode, like "default" and "last_item_added", return 0 for
                // every pair, which leaves the order to whatever sort uses this comparer.
                default:
                    return 0;

            }

            return result;
        }
    }
}
