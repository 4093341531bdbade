/*
 * Groups a user with a flag and an InventoryMode that mark an inventory stock operation, for
 * passing between view models.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class OrdersParameter
    {
        public WpUser User { get; set; }
        public bool IsInventoryStockOperation { get; set; }
        public InventoryMode InventoryStockMode { get; set; }
    }
}
