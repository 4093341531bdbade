/*
 * Carries the inventory mode, source and target branches and target branch user to an inventory
 * orders screen. It has the same fields as InventoryOrderCartParameter, minus the selection and
 * van flags.
 */
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class InventoryOrdersParameter
    {
        public WpBranch FromBranch { get; set; }
        public InventoryMode Mode { get; set; }
        public WpBranch ToBranch { get; set; }
        public WpUser ToBranchUser { get; set; }
    }
}
