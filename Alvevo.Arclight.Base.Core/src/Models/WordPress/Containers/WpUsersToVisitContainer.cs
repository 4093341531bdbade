/*
 * Wraps the list of customers to visit under the JSON key customers_to_visit.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpUsersToVisitContainer
    {
        [JsonProperty("customers_to_visit")]
        public IList<WpUsersToVisit> UsersToVisit { get; set; }
    }
}
