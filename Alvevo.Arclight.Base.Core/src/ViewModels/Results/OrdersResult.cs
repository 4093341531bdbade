/*
 * Holds the selected orders and the location type they were chosen for. The orders are typed only
 * as IEnumerable, so a caller that needs a count or an index must build a list first.
 */
using System.Collections.Generic;

using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class OrdersResult
    {
        public IEnumerable<WpOrder> SelectedOrders { get; set; }
        public LocationType LocationType { get; set; }
    }
}
