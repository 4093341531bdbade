/*
 * Provides lookup helpers for a WpProduct. They cover attribute options, the validity date window,
 * variations found by id, SKU, conversion rate or unit of measure, and projections of
 * bill-of-materials entries. Each variation lookup treats a null Variations list as empty and
 * returns null when nothing matches. GetVariationByUom depends on
 * WpVariationExtensionMethods.HasAttributeOption with the attribute name "Variations".
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using MvvmCross;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.ExtensionMethods
{
    public static class WpProductExtensionMethods
    {
        /// <summary>
        /// Returns the Options of the first attribute whose name passes EqualsIgnoreCase, or null
        /// if no attribute matches.
        /// </summary>
        public static IList<string> GetAttributeOptions(this WpProduct product, string attributeName)
        {
            return product.Attributes.FirstOrDefault(attribute => attribute.Name.EqualsIgnoreCase(attributeName))?.Options;
        }

        /// <summary>
        /// Returns true when the id matches either the product itself or any of its variations. For
        /// a null product, the check becomes null == true, which is false.
        /// </summary>
        public static bool ContainsProductOrVariationId(this WpProduct product, int id)
        {
            if (product != null && product.Id == id)
            {
                return true;
            }

            return product?.Variations?.Any(variation => variation.Id == id) == true;
        }

        /// <summary>
        /// The window is half-open: DateValidFrom is inclusive and DateValidTo is exclusive, and a
        /// null bound leaves that side open. For example, with DateValidTo set to 10:00, a call at
        /// exactly 10:00 returns false. The check uses local time from DateTime.Now.
        /// </summary>
        public static bool IsValidNow(this WpProduct product)
        {
            var now = DateTime.Now;

            if (product.DateValidFrom != null && now < product.DateValidFrom)
            {
                return false;
            }

            if (product.DateValidTo != null && now >= product.DateValidTo)
            {
                return false;
            }

            return true;
        }

        internal static ObservableCollection<UomConversionItem> GetUomConversionItems(
            this WpProduct product
        )
        {
            var items = new ObservableCollection<UomConversionItem>();

            if (product == null)
            {
                return items;
            }

            var uomAttribute = product.UomAttribute;

            if (uomAttribute == null)
            {
                return items;
            }

            // Each UomAttribute option becomes a UomConversionItem with a rate of 1 and an empty
            // third argument. A null product, a null attribute or null options all give an empty
            // collection.
            items = new ObservableCollection<UomConversionItem>(
                (uomAttribute.Options ?? new List<string>()).Select(i => new UomConversionItem(i, 1, string.Empty)).ToList()
            );

            return items;
        }

        /// <summary>
        /// The base variation is the first one whose ConversionRate is exactly 1.
        /// </summary>
        public static WpVariation GetBaseVariation(this WpProduct product)
        {
            return (product.Variations ?? new List<WpVariation>())
                .FirstOrDefault(v => v.ConversionRate == 1);
        }

        public static WpVariation GetVariationByVariationId(this WpProduct product, int variationId)
        {
            return (product.Variations ?? new List<WpVariation>())
                .FirstOrDefault(v => v.Id == variationId);
        }

        public static WpVariation GetVariationByVariationSku(
            this WpProduct product,
            string variationSku
        )
        {
            // The SKU match uses ordinal comparison and ignores case.
            return (product.Variations ?? new List<WpVariation>())
                .FirstOrDefault(v => v.Sku.Equals(variationSku, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// These two helpers take a plain sequence rather than extending WpProduct. A null or empty
        /// source gives an empty list, and otherwise one entry per item is returned, in source
        /// order with duplicates kept.
        /// </summary>
        internal static List<string> GetSkusFromBillOfMaterials(
            IEnumerable<WpBillOfMaterial> source
        )
        {
            var skus = new List<string>();

            source = source ?? new List<WpBillOfMaterial>();

            if (!source.Any())
            {
                return skus;
            }

            skus = source.Select(i => i.Sku).ToList();

            return skus;
        }

        internal static List<int> GetProductIdsFromBillOfMaterials(
            IEnumerable<WpBillOfMaterial> source
        )
        {
            var productIds = new List<int>();

            source = source ?? new List<WpBillOfMaterial>();

            if (!source.Any())
            {
                return productIds;
            }

            productIds = source.Select(i => i.ProductId).ToList();

            return productIds;
        }

        internal static WpVariation GetVariationByUom(this WpProduct product, string uom)
        {
            // Returns the first variation whose "Variations" attribute option equals the given
            // unit, ignoring case.
            return (product.Variations ?? new List<WpVariation>())
                .FirstOrDefault(i => i.HasAttributeOption("Variations", uom));
        }
    }
}
