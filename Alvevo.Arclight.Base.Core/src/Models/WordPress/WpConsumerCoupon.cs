/*
 * Points-redeemable coupon as delivered in JSON. It binds the base Amount to the amount key and
 * adds a points cost, an image, and product, category, account and tier restriction lists. Banner
 * and tile URLs are derived from the image rather than read from JSON, and fall back to fixed
 * placeholder URLs when the image or its URL is null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpConsumerCoupon : BaseConsumerCouponItem
    {
        [JsonProperty("amount")]
        public override decimal Amount { get; set; }

        [JsonProperty("number_of_points_to_redeem")]
        public decimal Points { get; set; }

        [JsonProperty("image")]
        public WpStampImage Image { get; set; }

        /// <summary>
        /// Only the getter is overridden, so a value written through the inherited setter is stored
        /// but never returned by this property.
        /// </summary>
        [JsonIgnore]
        public override string BannerImageUrl => Image?.SourceUrlLarge ?? "https://placehold.jp/300x300.png";

        /// <summary>
        /// The tile uses the small source URL and the banner uses the large one, each with its own
        /// placeholder size.
        /// </summary>
        [JsonIgnore]
        public override string TileImageUrl => Image?.SourceUrlSmall ?? "https://placehold.jp/65x65.png";

        [JsonProperty("is_products_excluded")]
        public bool IsProductsExcluded { get; set; }

        [JsonProperty("individual_use")]
        public bool IsIndividualUse { get; set; }

        [JsonProperty("product_ids")]
        public int[] ProductIds { get; set; }

        [JsonProperty("exclude_product_ids")]
        public int[] ExcludeProductIds { get; set; }

        [JsonProperty("product_categories")]
        public int[] ProductCategories { get; set; }

        [JsonProperty("exclude_product_categories")]
        public int[] ExcludeProductCategories { get; set; }

        [JsonProperty("exclude_nett_price_products")]
        public bool ExcludeNettPriceProducts { get; set; }

        [JsonProperty("is_accounts_excluded")]
        public bool IsAccountsExcluded { get; set; }

        [JsonProperty("is_tiers_excluded")]
        public bool IsTiersExcluded { get; set; }

        [JsonProperty("tiers")]
        public IList<WpTier> Tiers { get; set; }

        [JsonProperty("account_ids")]
        public int[] AccountIds { get; set; }
    }
}
