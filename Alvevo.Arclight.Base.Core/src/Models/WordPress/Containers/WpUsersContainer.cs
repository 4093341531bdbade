/*
 * Wraps the customers list from JSON; IsUserExist is true only for a non-null list holding an
 * entry, and false for null or empty.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpUsersContainer
    {
        [JsonProperty("customers")]
        public List<WpUser> Users { get; set; }

        /// <summary>
        /// Is user exist
        /// </summary>
        [JsonIgnore]
        public bool IsUserExist => Users?.Any() == true;
    }
}
