/*
 * A date paired with the users to visit on it. The list is read from the JSON field "customers".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpUsersToVisit
    {
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("customers")]
        public IList<WpUser> Users { get; set; }
    }
}
