/*
 * Serves as the root settings object read from JSON, with one property per top-level section key,
 * including hyphenated keys such as settings-cart; a missing section leaves its property null. It
 * also decides which consumer inputs the app shows. Each visibility method checks the app
 * configuration first, and only for direct, non-B2C setups does it fall back to the consumer
 * attribute list in Users.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Services;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudSettings
    {
        [JsonProperty("ordering")] public WpCloudOrdering Ordering { get; set; }
        [JsonProperty("products")] public WpCloudProducts Product { get; set; }
        [JsonProperty("users")] public WpCloudUsers Users { get; set; }
        [JsonProperty("trade_promotions")] public WpCloudTradePromotions TradePromotions { get; set; }
        [JsonProperty("engagement")] public WpCloudEngagement Engagement { get; set; }
        [JsonProperty("hardware")] public WpCloudHardware Hardware { get; set; }
        [JsonProperty("site")] public WpCloudSite Site { get; set; }
        [JsonProperty("payment")] public WpCloudPayment Payment { get; set; }
        [JsonProperty("settings-cart")] public WpCloudSettingsCart SettingsCart { get; set; }
        [JsonProperty("settings-catalog")] public WpCloudSettingsCatalog SettingsCatalog { get; set; }
        [JsonProperty("settings-credit_control")] public WpCloudSettingsCreditControl SettingsCreditControl { get; set; }
        [JsonProperty("settings-journey_plan")] public WpCloudSettingsJourneyPlan SettingsJourneyPlan { get; set; }
        [JsonProperty("settings-payment")] public WpCloudSettingsPayment SettingsPayment { get; set; }
        [JsonProperty("settings-shipping")] public WpCloudSettingsShipping SettingsShipping { get; set; }
        [JsonProperty("settings-site")] public WpCloudSettingsSite SettingsSite { get; set; }
        [JsonProperty("settings-stock")] public WpCloudSettingsStock SettingsStock { get; set; }
        [JsonProperty("settings-wc")] public WpSettingsWooCommerce SettingsWooCommerce { get; set; }
        [JsonProperty("document")] public WpCloudSettingsDocument SettingsDocument { get; set; }
        [JsonProperty("account")] public WpCloudAccount Account { get; set; }
        [JsonProperty("coupon")] public WpCloudCoupon Coupon { get; set; }
        [JsonProperty("logistics")] public WpCloudLogistics Logistics { get; set; }
        /// <summary>
        /// Excluded from JSON, and always returns the same fixed string rather than any configured
        /// value.
        /// </summary>
        [JsonIgnore]
        public string PhoneForChangingPhoneNumber => "60100000000";

        #region V2 settings
        /// <summary>
        /// Direct B2C hides the email input and non-direct setups show it; only a direct, non-B2C
        /// setup consults the attribute list. The B2C test runs first, so its answer wins whatever
        /// IsDirect says.
        /// </summary>
        internal bool IsConsumerEmailInputVisibleInApp(IAppConfigurationService appConfiguration)
        {
            if (appConfiguration.IsDirectB2C) return false;
            
            if (!appConfiguration.IsDirect) return true;

            return IsConsumerAttributeExist(Users, "email");
        }

        /// <summary>
        /// A missing Users, a null list and an empty list all count as present, so every field
        /// shows by default. Otherwise the name must match an entry, ignoring case, with null
        /// entries compared as empty strings. For example, a list of Phone with phone gives true,
        /// and a list of email with last_name gives false.
        /// </summary>
        private static bool IsConsumerAttributeExist(WpCloudUsers users, string attributeName)
        {
            var consumerAttributeList = users?.ConsumerAttributeList ?? new List<string>();
            if (consumerAttributeList.Count <= 0) return true;

            return consumerAttributeList.Any(i => attributeName.Equals(i ?? "", System.StringComparison.OrdinalIgnoreCase));
        }

        internal bool IsConsumerLastNameVisibleInApp(IAppConfigurationService appConfiguration)
        {
            if (appConfiguration.IsDirectB2C)
                return false;

            if (!appConfiguration.IsDirect) return true;

            return IsConsumerAttributeExist(Users, "last_name");
        }

        internal bool IsConsumerPhoneInputVisibleInApp(IAppConfigurationService appConfiguration)
        {
            // Unlike the email and last-name checks, direct B2C shows the phone input here, so
            // phone is the one consumer field that B2C always sees.
            if (appConfiguration.IsDirectB2C) return true;

            if (!appConfiguration.IsDirect) return true;

            return IsConsumerAttributeExist(Users, "phone");
        }
        #endregion
    }
}
