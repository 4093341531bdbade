/*
 * Compares line item view models by product display name or by SKU, chosen by a mode string that
 * can still be changed after construction through the public setter.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

namespace Alvevo.Arclight.Base.Core.Comparers
{
    public class LineItemViewModelComparer : IComparer<LineItemViewModel>
    {
        public string ChosenSortingMethod { get; set; }
        public LineItemViewModelComparer(string sortingMethod)
        {
            ChosenSortingMethod = sortingMethod;
        }

        public int Compare(LineItemViewModel x, LineItemViewModel y)
        {
            int result;
            switch (ChosenSortingMethod)
            {
                
                case "product_name":
                    result = String.Compare(x.ProductDisplayName, y.ProductDisplayName);
                    break;
                case "product_sku":
                    result = String.Compare(x.ProductSku, y.ProductSku);
                    break;
                case "default":
                case "last_item_added":
                // Any mode other than the two named ones, including null, reports every pair as
                // equal, so this comparer imposes no order and the sorting routine alone decides
                // the final sequence.
                default:
                    return 0;

            }

            return result;
        }
    }
}
