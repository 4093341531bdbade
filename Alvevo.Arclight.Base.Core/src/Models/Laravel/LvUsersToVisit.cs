/*
 * Payload listing the customers to visit on a date, optionally tied to a journey plan or a trip;
 * both ids are nullable, so either can be absent.
 */
using Alvevo.Arclight.Base.Core.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Laravel
{
    public class LvUsersToVisit
    {
        [JsonProperty("journey_plan_id")] public int? JourneyPlanId { get; set; }
        [JsonProperty("trip_id")] public int? TripId { get; set; }
        [JsonProperty("date")] public DateTime Date { get; set; }
        [JsonProperty("customers")] public IList<LvId> UserIds { get; set; }
    }
}
