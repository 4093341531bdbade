/*
 * Sub-user record with contact details, roles, an optional preferred outlet and any errors
 * returned with it. The display name is derived from the first and last names.
 */
using Newtonsoft.Json;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpSubUser
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("agent_code")]
        public string AgentCode { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("preferred_outlet_id")]
        public int? PreferredOutletId { get; set; }

        /// <summary>
        /// Joins the first and last names with a space, then trims. Null parts concatenate as
        /// empty, so a record with only a last name yields just that name without a stray space.
        /// </summary>
        [JsonIgnore]
        public string FullName => (FirstName + " " + LastName).Trim();

        [JsonProperty("roles")]
        public string[] Roles { get; set; }

        [JsonProperty("errors")]
        public WpError[] Errors { get; set; }
    }
}
