/*
 * Holds the inventory order that comes out of an inventory order cart screen.
 */
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class InventoryOrderCartResult
    {
        public WpOrder InventoryOrder { get; set; }
    }
}
