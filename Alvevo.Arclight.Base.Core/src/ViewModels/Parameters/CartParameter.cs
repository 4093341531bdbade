/*
 * Navigation data for a cart screen: the mode is fixed at construction, and every other field can
 * be set afterwards.
 */
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class CartParameter
    {
        public CartParameter(Mode mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// Defaults to "MainCart" unless the caller assigns another cart name.
        /// </summary>
        public string CartName { get; set; } = "MainCart";
        public Mode Mode { get; }
        public int EditingOrderId { get; set; }
        public int FromBranchId { get; set; }
        public bool IsFromRestoreOrder { get; set; }
        public string PendingOrderReference { get; set; }
    }
}
