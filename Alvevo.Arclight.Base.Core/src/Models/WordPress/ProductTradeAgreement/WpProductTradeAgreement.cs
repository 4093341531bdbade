/*
 * Maps a trade agreement from JSON: its id, name, type and priority strings, optional start and
 * end dates, timestamps, a deletion flag and its rules. It also names the type values as string
 * constants, and two static arrays list which of those types each conversion accepts.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement
{
    public class WpProductTradeAgreement
    {
        /// <summary>
        /// Equals the JSON key that Id is mapped from.
        /// </summary>
        public const string ProductIdKey = "id";

        [JsonProperty("id")]
        public int Id { get; set; }

        #region Trade Agreement Name

        [JsonProperty("name")]
        public string Name { get; set; }

        #endregion

        #region Trade Agreement Type

        /// <summary>
        /// Type is a plain string, so a value outside these constants still deserializes without
        /// error; KeyTypeMinimumStockHolding has no inline note but is part of the same set.
        /// </summary>
        public const string KeyTypeVisibility = "visibility"; //product visibility restriction
        public const string KeyTypeMustSell = "must_sell"; //must sell/ must keep stock holding
        public const string KeyTypeDocument = "documents"; //mandatory document
        public const string KeyTypePricing = "pricing"; //pricing restriction
        public const string KeyTypePurchaseLimit = "purchase_limit"; //purchase limit
        public const string KeyTypeMinimumStockHolding = "minimum_stock_holding";
        public const string KeyTypeTeamVisibility = "team_visibility"; //product team visibility restriction
        public const string KeyTypeMinimumPricing = "minimum_price"; //minimum pricing restriction

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Five types; all five also appear in the item array below, which adds visibility, team
        /// visibility and minimum price for eight in all.
        /// </summary>
        public static readonly string[] ConversionToPersonalizedProductsSupportedTypes =
        {
            KeyTypeMustSell,
            KeyTypeDocument,
            KeyTypePricing,
            KeyTypePurchaseLimit,
            KeyTypeMinimumStockHolding
        };

        public static readonly string[] ConversionToProductTradeAgreementItemSupportedTypes =
        {
            KeyTypeMustSell,
            KeyTypeDocument,
            KeyTypePricing,
            KeyTypePurchaseLimit,
            KeyTypeMinimumStockHolding,
            KeyTypeVisibility,
            KeyTypeTeamVisibility,
            KeyTypeMinimumPricing
        };

        #endregion

        #region Trade Agreement Priority

        /// <summary>
        /// Arrives as a string here, unlike the int Priority on WpProductTradeAgreementItem.
        /// </summary>
        [JsonProperty("priority")]
        public string Priority { get; set; }

        #endregion

        #region Starts and End Dates

        /// <summary>
        /// Nullable: a missing or null key leaves the bound unset instead of failing.
        /// </summary>
        [JsonProperty("starts_at")]
        public DateTime? StartsAt { get; set; }

        [JsonProperty("ends_at")]
        public DateTime? EndsAt { get; set; }

        #endregion

        /// <summary>
        /// Not nullable, unlike the other timestamps: an absent key gives default(DateTime), and an
        /// explicit JSON null fails deserialization.
        /// </summary>
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("rules")]
        public IList<WpRule> Rules { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("deleted_at")]
        public DateTime? DeletedAt { get; set; }

        [JsonProperty("to_delete")]
        public bool ToDelete { get; set; }
    }
}
