using Alvevo.Arclight.Base.Core.Models.WordPress;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    // The HTML ResponseHandler consumes URL paramaters as camelCase and is not aware of the
    // C-style name (PascalCase). This DTO allows us present the data to the web with the appropriate
    // naming cases for each system.
    public class Mastercard3dsEnrollmentParameter
    {
        /// <summary>
        /// Value written to paymentFlow for a card payment.
        /// </summary>
        public const string CardPaymentFlow = "card";
        /// <summary>
        /// Value written to paymentFlow for a tokenised payment.
        /// </summary>
        public const string TokenPaymentFlow = "token";
        /// <summary>
        /// Security code used when no real one is supplied.
        /// </summary>
        public const string DefaultSecurityCode = "000";
        /// <summary>
        /// Transaction id used when none is supplied.
        /// </summary>
        public const string DefaultTransactionId = "1";

        [JsonProperty("htmlContent")]
        public string HtmlContent { get; set; }
        [JsonProperty("order")]
        public WpOrder Order { get; set; }
        [JsonProperty("paymentFlow")]
        public string PaymentFlow { get; set; }
        /// <summary>
        /// The web side expects this exact casing, with capital ID, so the JSON name must stay as
        /// written.
        /// </summary>
        [JsonProperty("secureID")]
        public string SecureId { get; set; }
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }
        [JsonProperty("securityCode")]
        public string SecurityCode { get; set; }
    }
}
