/*
 * Sets up an inventory order cart with its mode, source and target branches, target branch user
 * and van flag. It also records whether each branch may still be changed on screen.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class InventoryOrderCartParameter
    {
        public bool CanSelectFromBranch { get; set; }
        public bool CanSelectToBranch { get; set; }
        public WpBranch FromBranch { get; set; }
        public InventoryMode Mode { get; set; }
        public WpBranch ToBranch { get; set; }
        public WpUser ToBranchUser { get; set; }
        public bool IsVanAction { get; set; }
    }
}
