/*
 * Bundles the inputs of a price editing screen: the variation and product fixed at construction,
 * price figures, discounts, tax rate, quantity and permission flags. The SKU and wholesale members
 * are derived from the variation and product on every read and are not stored.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class PriceParameter
    {
        public PriceParameter(WpVariation variation, WpProduct product)
        {
            Variation = variation;
            Product = product;
        }

        public string CurrencySymbol { get; set; }

        public bool IsReadOnly { get; set; }

        public bool CanEditPrice { get; set; }

        public decimal OriginalPrice { get; set; }

        public decimal MinimumPrice { get; set; }

        public decimal UnitPrice { get; set; }

        public IList<Discount> Discounts { get; set; }

        public bool ShouldShowPriceHistory { get; set; }

        public string DebtorCode { get; set; }

        public string ProductName { get; set; }

        public bool IsMinimumPriceValidatorEnable { get; set; }

        public WpVariation Variation { get; }

        public WpProduct Product { get; }

        /// <summary>
        /// Recomputed on every read by passing VariationSku and a hyphen to
        /// WpLineItem.GetNormalizedSku.
        /// </summary>
        public string NormalizedVariationSku => WpLineItem.GetNormalizedSku(VariationSku, "-");

        /// <summary>
        /// Falls back to an empty string when no variation was given, so a null Variation is never
        /// dereferenced here.
        /// </summary>
        public string VariationSku => Variation == null ? string.Empty : Variation.Sku;

        /// <summary>
        /// Separate from Variation. Variation is fixed by the constructor, while this one can be
        /// reassigned.
        /// </summary>
        public WpVariation SelectedVariation { get; set; }

        public decimal TaxRate { get; set; }

        public bool CanViewOrder { get; set; }

        /// <summary>
        /// Null-safe: a missing Product yields false instead of throwing.
        /// </summary>
        public bool IsWholeSale => Product?.IsWholesale ?? false;

        public decimal Quantity { get; set; }

        public string CartName { get; set; }
    }
}
