/*
 * Maps a customer entry from the JSON payload: an integer id, the chain, channel, classification,
 * region and tier as plain strings, and a nested LvCustomerData object.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel.RuleData;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Laravel
{
    public class LvCustomer
    {
        [JsonProperty("customer_id")]
        public int CustomerId { get; set; }

        [JsonProperty("customer_chain")]
        public string CustomerChain { get; set; }
 
        [JsonProperty("customer_channel")]
        public string CustomerChannel { get; set; }
 
        [JsonProperty("customer_classification")]
        public string CustomerClassification { get; set; }
 
        [JsonProperty("customer_region")]
        public string CustomerRegion { get; set; }
 
        [JsonProperty("customer_tier")]
        public string CustomerTier { get; set; }

        /// <summary>
        /// Read from the "data" key; it stays null when the payload leaves that key out.
        /// </summary>
        [JsonProperty("data")]
        public LvCustomerData Data { get; set; }
    }
}
