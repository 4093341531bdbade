/*
 * Maps one side of a rule from JSON: a key type and key, a nested value of user details, and
 * optional lists of product ids and roles.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement
{
    public class WpRuleDetail
    {
        /// <summary>
        /// Named key strings; KeyType and Key are plain strings that this class never checks
        /// against them.
        /// </summary>
        public const string TagIdKey = "tag_id";
        public const string IdKey = "id";
        public const string TagKey = "tag";
        public const string VariationIdKey = "variation_id";

        #region Key

        /// <summary>
        /// Key type for product rule and customer rule (id or tag or role)
        /// </summary>
        [JsonProperty("key_type")]
        public string KeyType { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        #endregion

        [JsonProperty("value")]
        public WpUsersDetails Value { get; set; }

        [JsonProperty("ids")]
        public IList<int> ProductIds { get; set; }

        [JsonProperty("roles")]
        public IList<string> Roles { get; set; }
    }
}
