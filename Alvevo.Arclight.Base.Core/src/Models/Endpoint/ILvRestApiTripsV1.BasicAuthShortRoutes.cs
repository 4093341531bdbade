/*
 * Refit client for trip records: list trips, fetch one by id, and create or post to a trip, each
 * under a class-level Basic Authorization header.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint {
    [Headers("Authorization: Basic")]
    public interface ILvRestApiTripsV1 : IRestApiEndpoint {
        [Get("/trips")]
        Task<IList<LvTrip>> GetTrips();

        /// <summary>
        /// Unmatched parameters become query values, so representativeId 5 and limit 20 request
        /// /trips?include_subordinate_trips=true&amp;limit=20&amp;representative_id=5.
        /// </summary>
        [Get("/trips?include_subordinate_trips=true&limit={limit}")]
        Task<IList<LvTrip>> GetTrips([AliasAs("representative_id")] int representativeId, [AliasAs("limit")] int limit);

        [Get("/trips")]
        Task<IList<LvTrip>> GetAllTrips();

        [Get("/trips/{tripId}")]
        Task<LvTrip> GetTrip([AliasAs("tripId")] int tripId);

        [Post("/trips")]
        Task<LvTrip> PostTrip([Body] LvTrip trip);

        [Post("/trips/{tripId}")]
        Task<LvTrip> PostTripById([Body] LvTrip trip, [AliasAs("tripId")] int tripId);
    }
}
