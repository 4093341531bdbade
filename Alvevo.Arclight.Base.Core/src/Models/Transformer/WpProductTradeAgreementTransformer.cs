/*
 * Filters the items returned for one trade agreement and enriches each kept item in place with the
 * agreement's name, type, dates and priority. It then sets type-specific flags on each item and
 * fills derived values in its TradeAgreementData. The public method guards its input and loops
 * over the items. For each kept item it calls AnnotateProductTradeAgreementTypeDetails, only after
 * the header fields are copied. The result holds the same item objects that were passed in, not
 * copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Utils;

namespace Alvevo.Arclight.Base.Core.Models.Transformer
{
    public class WpProductTradeAgreementTransformer : IWpProductTradeAgreementTransformer
    {
        /// <summary>
        /// Returns null when the agreement is deleted, missing or of an unsupported type, or when
        /// there are no items. Otherwise it returns a new list, which can be empty if every item is
        /// skipped.
        /// </summary>
        public IList<WpProductTradeAgreementItem> ToProductTradeAgreementItemList(WpProductTradeAgreement productTradeAgreement, IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            // Note: Ensure server has returned valid, non-paginated data.
            // The server should not return trash data.

            if (productTradeAgreement?.DeletedAt != null)
            {
                // Sanity check.
                return null;
            }

            // A null item list is handled here as well as an empty one.
            if (productTradeAgreement == null || productTradeAgreementItems.IsNullOrEmpty())
            {
                return null;
            }

            var conversionType = productTradeAgreement.Type;
            // Only types listed in ConversionToProductTradeAgreementItemSupportedTypes are
            // expanded; any other type yields null instead of an empty list.
            if (!WpProductTradeAgreement.ConversionToProductTradeAgreementItemSupportedTypes.Contains(conversionType))
            {
                return null;
            }

            var expandedProductTradeAgreementItems = new List<WpProductTradeAgreementItem>();
            var productTradeAgreementId = productTradeAgreement.Id;
            // Priority is parsed once for all items, with 999 passed as the fallback value.
            var priority = IntUtil.ParseOrDefault(productTradeAgreement.Priority, 999);

            foreach (var productTradeAgreementItem in productTradeAgreementItems)
            {
                // Items that are skipped are not modified, so only the returned items carry the
                // copied agreement fields.
                if (productTradeAgreementItem.DeletedAt != null ||
                    productTradeAgreementItem.TradeAgreementId != productTradeAgreementId)
                {
                    // Server might return trashed items, if any.
                    // Or, sanity check if server returned extra trade agreement items unrelated to "productTradeAgreement".
                    continue;
                }

                // This populate 'list view' UI which doesn't populate Future or Past prices
                productTradeAgreementItem.TradeAgreementName = productTradeAgreement.Name;
                productTradeAgreementItem.TradeAgreementType = conversionType;
                productTradeAgreementItem.StartDate = productTradeAgreement.StartsAt;
                productTradeAgreementItem.EndDate = productTradeAgreement.EndsAt;
                productTradeAgreementItem.Priority = priority;

                // The agreement's Type drives which flag is set; an unrecognised type leaves all
                // flags untouched.
                AnnotateProductTradeAgreementTypeDetails(productTradeAgreement, productTradeAgreementItem);

                // The list order follows the input order, minus the skipped items.
                expandedProductTradeAgreementItems.Add(productTradeAgreementItem);
            }

            return expandedProductTradeAgreementItems;
        }


        /// <summary>
        /// Sets at most one type flag per item and may also write derived fields into the item's
        /// TradeAgreementData.
        /// </summary>
        private void AnnotateProductTradeAgreementTypeDetails(WpProductTradeAgreement productTradeAgreement, WpProductTradeAgreementItem productTradeAgreementItem)
        {
            var type = productTradeAgreement.Type;
            var conversionTypeData = productTradeAgreementItem.TradeAgreementData;
            // When TradeAgreementData is null, no flag is set, even for types such as "documents"
            // that do not read it, while TradeAgreementType stays filled.
            if (conversionTypeData == null)
            {
                return;
            }

            switch (type)
            {
                case "pricing":
                    // Pricing items are always flagged, and the mixed-group flag is copied from
                    // the data.
                    productTradeAgreementItem.IsPricingType = true;

                    productTradeAgreementItem.IsMixedGroupType = conversionTypeData.IsMixedGroup;
                    break;
                case "must_sell":
                    productTradeAgreementItem.IsMustSellType = conversionTypeData.IsActive;
                    break;
                case "purchase_limit":
                    // For purchase limits, the flag follows IsActive, so an inactive entry is kept
                    // but not flagged.
                    productTradeAgreementItem.IsPurchaseLimitType = conversionTypeData.IsActive;

                    // Populate the [PurchaseLimitValue] and [PurchaseLimitMode] since
                    // these are the ones used to create a purchase limit cell view.
                    conversionTypeData.PurchaseLimitMode = conversionTypeData.ValueMode;
                    // The raw Value is parsed with 0 as the fallback; this is the same Value field
                    // that the minimum-stock case parses.
                    conversionTypeData.PurchaseLimitValue = IntUtil.ParseOrDefault(conversionTypeData.Value, 0);

                    break;
                case "minimum_stock_holding":
                    productTradeAgreementItem.IsMinimumStockHoldingType = true;

                    // Populate the [MinimumStockHoldingValue] since the transformer
                    // is used to create the MSH cell view.
                    conversionTypeData.MinimumStockHoldingValue = IntUtil.ParseOrDefault(conversionTypeData.Value, 0);

                    break;
                case "documents":
                    productTradeAgreementItem.IsDocumentType = true;
                    break;
                case "visibility":
                    productTradeAgreementItem.IsVisibilityType = true;
                    // Visibility and team visibility both copy IsActive into IsProductVisible,
                    // while the type flag is set unconditionally.
                    conversionTypeData.IsProductVisible = conversionTypeData.IsActive;
                    break;
                case "team_visibility":
                    productTradeAgreementItem.IsTeamVisibilityType = true;
                    conversionTypeData.IsProductVisible = conversionTypeData.IsActive;
                    break;
                case "minimum_price":
                    productTradeAgreementItem.IsMinimumPriceType = true;
                    break;
            }
        }
    }

    public interface IWpProductTradeAgreementTransformer
    {
        IList<WpProductTradeAgreementItem> ToProductTradeAgreementItemList(
            WpProductTradeAgreement productTradeAgreement,
            IList<WpProductTradeAgreementItem> productTradeAgreementItems);
    }
}
