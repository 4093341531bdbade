/*
 * Sets IsUploaded to true on one trip or on every trip in a list, and returns the same instance so
 * calls can be chained.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Laravel;

namespace Alvevo.Arclight.Base.Core.ExtensionMethods
{
    public static class UploadStatusExtensionMethods
    {
        public static LvTrip MarkAsUploaded(this LvTrip trip)
        {
            trip.IsUploaded = true;
            return trip;
        }

        public static IList<LvTrip> MarkAsUploaded(this IList<LvTrip> trips)
        {
            trips.ForEach(trip => trip.IsUploaded = true);
            return trips;
        }
    }
}
