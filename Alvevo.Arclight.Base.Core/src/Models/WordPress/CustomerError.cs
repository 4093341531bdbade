/*
 * Error payload whose message is a map from keys to values. IsInvalidReferralCode checks for the
 * referral-code field key and treats a null map as having no keys.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class CustomerError
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public Dictionary<string, object> Message { get; set; }

        public bool IsInvalidReferralCode()
        {
            return (Message ?? new Dictionary<string, object>()).ContainsKey("customer.user_metas.ReferredByCode");
        }
    }
}
