using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Razer
{
    /// <summary>
    /// The JSON the Razer (MOLPay) payment screen returns when it closes. Status code "00" means
    /// the payment went through; any other code, or an error text, means it did not.
    /// </summary>
    public class RazerPaymentResult
    {
        public const string SuccessfulStatusCode = "00";

        [JsonProperty("status_code")]
        public string StatusCode { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("channel")]
        public string Channel { get; set; }

        [JsonProperty("txn_ID")]
        public int TransactionId { get; set; }

        [JsonProperty("order_id")]
        public string OrderId { get; set; }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        [JsonProperty("paydate")]
        public long? PayDate { get; set; }

        [JsonProperty("err_desc")]
        public string ErrorDescription { get; set; }

        [JsonProperty("Error")]
        public string ScreenError { get; set; }

        [JsonIgnore]
        public bool IsSuccessful => StatusCode == SuccessfulStatusCode && string.IsNullOrEmpty(ScreenError);

        [JsonIgnore]
        public string Error => !string.IsNullOrEmpty(ScreenError) ? ScreenError : ErrorDescription;

        [JsonIgnore]
        public System.DateTime? DateTime => PayDate.HasValue ? DateTimeOffset.FromUnixTimeSeconds(PayDate.Value).UtcDateTime : (System.DateTime?)null;
    }
}
