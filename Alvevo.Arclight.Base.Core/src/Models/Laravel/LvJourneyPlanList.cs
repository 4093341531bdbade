/*
 * Maps one JSON response that bundles customers to visit, journey plans, task rules, products,
 * customers and trips into separate lists. Any key missing from the payload leaves its list null.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Laravel
{
    public class LvJourneyPlanList
    {
        [JsonProperty("customers_to_visit")]
        public IList<LvUsersToVisit> UsersToVisit { get; set; }
        
        [JsonProperty("journey_plans")]
        public IList<LvJourneyPlan> JourneyPlan { get; set; }

        [JsonProperty("task_rules")]
        public IList<LvTaskRule> TaskRules { get; set; }

        [JsonProperty("products")]
        public IList<WpProduct> Products { get; set; }

        /// <summary>
        /// The "customers" key fills WpUser objects, while "customers_to_visit" fills
        /// LvUsersToVisit objects.
        /// </summary>
        [JsonProperty("customers")]
        public IList<WpUser> Users { get; set; }

        [JsonProperty("trips")]
        public IList<LvTrip> Trips { get; set; }
    }
}
