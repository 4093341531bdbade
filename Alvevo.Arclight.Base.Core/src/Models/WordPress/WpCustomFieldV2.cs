using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    /// <summary>
    /// One custom field of a product or variation: its name, the account type it is meant for and
    /// its value.
    /// </summary>
    public class WpCustomFieldV2
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("account_type")]
        public string AccountType { get; set; }

        [JsonProperty("data")]
        public WpCustomFieldV2Data Data { get; set; }
    }
}
