/*
 * Copies a trip's driver and schedule details onto the orders its tasks refer to, and flags those
 * orders to appear in trip document views.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class TripAnnotationService : ITripAnnotationService
    {
        private readonly IUserRepository _userRepository;

        public TripAnnotationService(IUserRepository userRepository)
        {
            _userRepository = userRepository;
        }

        public void AnnotateOrdersWithTrip(Supplier supplier, IList<WpOrder> orders, IList<LvTrip> trips)
        {
            // Trips are walked in reverse in a new list, so when an order appears in several
            // trips, the trip that comes first in the given list is written last and wins. For
            // trips [A, B] that both hold order 5, order 5 ends up with A's driver and schedule.
            // The caller's list is not changed.
            trips = trips.Reverse().ToList();

            foreach (var trip in trips)
            {
                var orderIds = trip.Tasks.Select(x => x.TaskData.OrderId);

                foreach (var documentId in orderIds)
                {
                    // Task order ids with no matching order in the list are skipped.
                    WpOrder order = orders.FirstOrDefault(x => x.Id == documentId);

                    if (order is null)
                    {
                        continue;
                    }

                    var driver = _userRepository.GetUser(supplier, trip.RepresentativeId);

                    // A user with Id 0 is treated as no driver found, and the order is left
                    // untouched for this trip.
                    if (driver.Id == 0)
                    {
                        continue;
                    }

                    order.TripDriverName = driver.GetFullName();
                    order.TripDriverEmail = driver.Email;
                    order.TripOfDay = trip.TripOfDay;
                    order.TripStartedScheduledDate = trip.StartedAtScheduled;
                    order.ShouldDocumentAppearInTripDocumentViews = true;
                }
            }
        }
    }
}
