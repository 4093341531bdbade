using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Alvevo.SharedLibrary.Models;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    /// <summary>
    /// Coupon as sent by the store backend; Tiers, AccountIds and the two exclusion flags are
    /// ignored by JSON and must be filled in by other code.
    /// </summary>
    public class WpCoupon
    {
        /// <summary>
        /// The discount type used for absolute discounts in dollars or smallest unit of the default presentment currency.
        /// </summary>
        public const string CartFixedDiscountType = "fixed_cart";
        /// <summary>
        /// The discount type used for percentage discounts.
        /// </summary>
        public const string CartPercentageDiscountType = "percent";
        /// <summary>
        /// The discount type used for percentage discounts.
        /// </summary>
        public const string ProductPercentageDiscountType = "percent_product";
        /// <summary>
        /// The discount type used for percentage discounts based on the product regular price.
        /// </summary>
        public const string ProductPercentageDiscountOnRegularPriceType = "percent_product_regular_price";
        /// <summary>
        /// All percentage types; the only type treated as absolute is "fixed_cart", so an unknown
        /// or null type string counts as neither.
        /// </summary>
        public static readonly string[] PercentDiscountTypes = new[]
            { CartPercentageDiscountType, ProductPercentageDiscountType, ProductPercentageDiscountOnRegularPriceType };

        [JsonProperty("code")]
        public string Code { get; set; }
        /// <summary>
        /// The amount of the coupon discount.
        /// Absolute discounts are in the smallest unit of the default presentment currency.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        /// <summary>
        /// The date the coupon expires.
        /// </summary>
        [JsonProperty("expiry_date")]
        public DateTime? ExpiryDate { get; set; }
        [JsonProperty("id")]
        public int? Id { get; set; }
        [JsonProperty("discount_type")]
        public string DiscountTypeString { get; set; }
        [JsonProperty("usage_count")]
        public int? UsageCount { get; set; }
        [JsonProperty("usage_limit")]
        public int? UsageLimit { get; set; }
        /// <summary>
        /// The four id-list getters never return null: a missing or null JSON array reads back as
        /// an empty array, so callers can iterate without checks.
        /// </summary>
        private int[] _excludedProductCategoryIds;
        /// <summary>
        /// List of category IDs that the discount will not be applied to line items that belong to this category.
        /// </summary>
        [JsonProperty("excluded_product_categories")]
        public int[] ExcludedProductCategoryIds { get { return _excludedProductCategoryIds ?? new int[0]; } set { _excludedProductCategoryIds = value; } }

        private int[] _productCategoryIds;
        /// <summary>
        /// List of product category IDs the coupon applies to, whether or not product_ids parameter is set.
        /// </summary>
        [JsonProperty("product_categories")]
        public int[] ProductCategoryIds { get { return _productCategoryIds ?? new int[0]; } set { _productCategoryIds = value; } }

        private int[] _productIds;
        /// <summary>
        /// List of product IDs the coupon can be used on.
        /// </summary>
        [JsonProperty("product_ids")]
        public int[] ProductIds { get { return _productIds ?? new int[0]; } set { _productIds = value; } }

        private int[] _excludedProductIds;
        /// <summary>
        /// List of product IDs the coupon cannot be used on.
        /// </summary>
        [JsonProperty("exclude_product_ids")]
        public int[] ExcludedProductIds { get { return _excludedProductIds ?? new int[0]; } set { _excludedProductIds = value; } }
        /// <summary>
        /// The minimum amount to spend, in cents, by a customer to use this coupon.
        /// </summary>
        [JsonProperty("minimum_amount")]
        public decimal MinimumAmount { get; set; }
        /// <summary>
        /// To exclude cash sales/nett price products from the coupon application
        /// The items with "nettPrice" meta-value "true" are the only items being excluded from the coupon applciation
        /// </summary>
        [JsonProperty("exclude_nett_price_products")]
        public bool ToExcludeNettPriceProducts { get; set; }
        /// <summary>
        /// Mapped from "individual_use"; carried as given, with no rule applied in this class.
        /// </summary>
        [JsonProperty("individual_use")]
        public bool IsIndividualUse { get; set; }

        [JsonIgnore]
        public IList<WpTier> Tiers { get; set; }

        [JsonIgnore]
        public int[] AccountIds { get; set; }

        [JsonIgnore]
        public bool IsAccountsExcluded { get; set; }
        [JsonIgnore]
        public bool IsTiersExcluded { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        /// <summary>
        /// The date the coupon can be used.
        /// </summary>
        [JsonProperty("start_date")]
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// True only when DiscountTypeString equals "fixed_cart" exactly (case-sensitive); null,
        /// empty or any other value gives false.
        /// </summary>
        public bool IsAbsoluteCoupon { get { return GetIsAbsoluteCoupon(); } }

        private bool GetIsAbsoluteCoupon()
        {
            if (DiscountTypeString == CartFixedDiscountType) { return true; }
            return false;
        }
    }
}
