/*
 * Inputs for a partial order edit: the order, its cart name, the edit mode and the OrderParameter
 * that the order screen was given.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class PartialEditOrderParameter
    {
        public WpOrder Order { get; set; }

        public string CartName { get; set; }

        public PartialEditOrderMode Mode { get; set; }
        
        public OrderParameter InitialParameterFromOrderViewModel { get; set; }
    }
}
