/*
 * Declares a Refit client contract for the trips API. Refit generates the implementation: each
 * method maps to a GET or POST on a relative path and asynchronously returns the deserialized
 * LvTrip or list of trips.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
    public interface ILvRestApiTripsV1 : IRestApiEndpoint
    {
        [Get("/api/v1/trips")]
        public Task<IList<LvTrip>> GetTrips();
        
        /// <summary>
        /// Neither argument appears in the path, so Refit sends both as query-string parameters,
        /// with limit sent as per_page.
        /// </summary>
        [Get("/api/v1/trips")]
        public Task<IList<LvTrip>> GetTrips(int representativeId, [AliasAs("per_page")]int limit);

        /// <summary>
        /// The include clause is fixed in the route, so every call asks for the nested journey plan
        /// customers.
        /// </summary>
        [Get("/api/v1/trips?include=journeyPlanVariation.journeyPlan.customers")]
        public Task<IList<LvTrip>> GetAllTrips();

        [Get("/api/v1/trips/{tripId}")]
        public Task<LvTrip> GetTrip(int tripId);
        
        [Post("/api/v1/trips")]
        public Task<LvTrip> PostTrip([Body]LvTrip trip);

        /// <summary>
        /// The trip is sent as the JSON body, and tripId fills the path segment.
        /// </summary>
        [Post("/api/v1/trips/{tripId}")]
        public Task<LvTrip> PostTripById([Body]LvTrip trip, int tripId);
    }
}
