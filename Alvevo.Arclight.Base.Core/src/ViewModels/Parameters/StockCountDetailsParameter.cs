/*
 * Gathers what a stock count details screen needs: the branch, stock count event, supervisor,
 * customer and cart name. Two flags record whether the event has started and whether the screen
 * was opened from history.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class StockCountDetailsParameter
    {
        public WpBranch Branch { get; set; }

        public string CartName { get; set; }

        public WpStockCountEvent StockCountEvent { get; set; }

        public WpUser Supervisor { get; set; }

        public bool IsStockCountEventStarted { get; set; }

        public bool IsFromHistory { get; set; }

        public WpUser Customer { get; set; }
    }
}
