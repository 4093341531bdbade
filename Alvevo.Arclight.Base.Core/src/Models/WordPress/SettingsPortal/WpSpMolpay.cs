/*
 * Maps a JSON object with snake_case keys onto properties for one payment gateway's configuration:
 * switches, display texts, merchant credentials and per-method options. Newtonsoft fills the
 * object through the JsonProperty names.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal
{
    public class WpSpMolpay
    {
        /// <summary>
        /// Nullable, so a missing or null JSON value stays null and can be told apart from an
        /// explicit false.
        /// </summary>
        [JsonProperty("enabled")]
        public bool? Enabled { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; }

        [JsonProperty("application_name")]
        public string ApplicationName { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("verification_key")]
        public string VerificationKey { get; set; }

        [JsonProperty("secret_key")]
        public string SecretKey { get; set; }

        /// <summary>
        /// Typed as string, not bool like the neighbouring switches, so the JSON text is kept as is
        /// and readers must compare string values.
        /// </summary>
        [JsonProperty("enable_personalised_payment")]
        public string EnablePersonalisedPayment { get; set; }

        [JsonProperty("enable_submerchant_fpx_payment_method")]
        public bool? EnableSubmerchantFpxPaymentMethod { get; set; }

        [JsonProperty("enable_submerchant_corporate_fpx_payment_method")]
        public bool? EnableSubmerchantCorporateFpxPaymentMethod { get; set; }

        [JsonProperty("enable_direct_banking_payment_methods")]
        public bool? EnableDirectBankingPaymentMethods { get; set; }

        [JsonProperty("enable_pay_later_payment_method")]
        public bool? EnablePayLaterPaymentMethod { get; set; }

        /// <summary>
        /// Text shown for the pay-later option.
        /// </summary>
        [JsonProperty("pay_later_payment_method_name")]
        public string PayLaterPaymentMethodName { get; set; }

        /// <summary>
        /// Also a string flag rather than a bool.
        /// </summary>
        [JsonProperty("waive_processing_fees")]
        public string WaiveProcessingFees { get; set; }

        [JsonProperty("set_nonmolpay_orders_as_pending_payment")]
        public string SetNonmolpayOrdersAsPendingPayment { get; set; }
    }
}
