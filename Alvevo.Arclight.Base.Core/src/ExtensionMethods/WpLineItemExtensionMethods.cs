/*
 * Derives display text, prices and attribute options from an order line item. Unit prices divide
 * the before-discount Subtotal or the after-discount Total by Quantity, optionally adding the
 * matching tax first. When quantity is zero they return the whole amount. Lines whose SKU is the
 * generic-product marker take their name, SKU and unit of measure from separate generic-product
 * accessors.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.ExtensionMethods
{
    public static class WpLineItemExtensionMethods
    {
        public static string GetSummary(this WpLineItem lineItem)
        {
            var firstLine = (lineItem.IsChild ? "- " : string.Empty) + $"{lineItem.Sku} {lineItem.Name}";
            // Fixed widths keep the columns aligned. Quantity 3, unit price 12.5 and total 37.5
            // give "   3 x    12.50    37.50".
            var secondLine = $"{lineItem.Quantity,4} x {lineItem.UnitPrice,8:N2} {lineItem.Total,8:N2}";

            return $"{firstLine}\n{secondLine}\n";
        }

        public static decimal GetUnitPriceBeforeDiscount(this WpLineItem lineItem)
        {
            // A zero quantity returns the whole subtotal, because dividing a decimal by zero
            // throws DivideByZeroException.
            if (lineItem.Quantity == decimal.Zero)
            {
                return lineItem.Subtotal;
            }
            return lineItem.Subtotal / lineItem.Quantity;
        }

        public static decimal GetUnitPriceAfterDiscount(this WpLineItem lineItem)
        {
            if (lineItem.Quantity == decimal.Zero)
            {
                return lineItem.Total;
            }
            return lineItem.Total / lineItem.Quantity;
        }

        public static string GetDisplayName(this WpLineItem lineItem)
        {
            return lineItem.IsGenericProduct() ? lineItem.GetGenericProductName() : lineItem.ProductDisplayName;
        }

        public static string GetDisplaySku(this WpLineItem lineItem)
        {
            // Generic products are checked first, then parent lines keep their raw Sku, and all
            // other lines use the SKU normalized with "-".
            return lineItem.IsGenericProduct() ? lineItem.GetGenericProductSku() : lineItem.IsParent ? lineItem.Sku : lineItem.GetNormalizedSku("-");
        }

        public static string GetDisplaySkuSuffix(this WpLineItem lineItem)
        {
            return lineItem.IsGenericProduct() ? lineItem.GetGenericProductUom() : lineItem.GetSkuSuffix("-");
        }

        public static bool IsGenericProduct(this WpLineItem lineItem)
        {
            return lineItem.Sku == "generic-product";
        }

        public static decimal GetTaxInclusiveTotalAfterDiscount(this WpLineItem lineItem)
        {
            return lineItem.Total + lineItem.TotalTax;
        }

        public static decimal GetTaxInclusiveTotalBeforeDiscount(this WpLineItem lineItem)
        {
            return lineItem.Subtotal + lineItem.SubtotalTax;
        }

        /// <summary>
        /// Tax is added before dividing: Total 100, TotalTax 6 and Quantity 4 give 26.5 per unit.
        /// </summary>
        public static decimal GetTaxInclusiveUnitPriceAfterDiscount(this WpLineItem lineItem)
        {
            if (lineItem.Quantity == decimal.Zero)
            {
                return GetTaxInclusiveTotalAfterDiscount(lineItem);
            }
            return GetTaxInclusiveTotalAfterDiscount(lineItem) / lineItem.Quantity;
        }

        public static decimal GetTaxInclusiveUnitPriceBeforeDiscount(this WpLineItem lineItem)
        {
            if (lineItem.Quantity == decimal.Zero)
            {
                return GetTaxInclusiveTotalBeforeDiscount(lineItem);
            }
            return GetTaxInclusiveTotalBeforeDiscount(lineItem) / lineItem.Quantity;
        }

        public static IList<WpProductAttributeOption> GetAttributeOptions(this WpLineItem lineItem)
        {
            var options = new List<WpProductAttributeOption>();
            if (lineItem.Meta != null)
            {
                foreach (var meta in lineItem.Meta)
                {
                    // Only meta entries whose key starts with "pa_" become options, using the
                    // label as the name; a null Meta yields an empty list.
                    if (meta.Key.StartsWith("pa_"))
                    {
                        options.Add(new WpProductAttributeOption { Name = meta.Label, Option = meta.Value });
                    }
                }
            }
            return options;
        }

        public static string GetVariationSku(this WpLineItem lineItem, string variationSkuSeparator)
        {
            // Generic products join the generic SKU, separator and unit of measure; other lines
            // return Sku and ignore the separator.
            return lineItem.IsGenericProduct() ? lineItem.GetGenericProductSku() + variationSkuSeparator + lineItem.GetGenericProductUom() : lineItem.Sku;
        }
    }
}
