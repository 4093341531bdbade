/*
 * Carries an order into the Epod delivery flow, along with a trip update flag and the order
 * screen's own parameter.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class EpodDeliveryFlowParameter
    {
        public WpOrder Order { get; set; }
        public bool ShouldUpdateTrip { get; set; }
        public OrderParameter InitialParameterFromOrderViewModel { get; set; }
    }
}
