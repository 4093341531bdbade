/*
 * Declares one operation that annotates a supplier's orders with data from a supplied list of
 * trips.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ITripAnnotationService
    {
        void AnnotateOrdersWithTrip(Supplier supplier, IList<WpOrder> orders, IList<LvTrip> trips);
    }
}
