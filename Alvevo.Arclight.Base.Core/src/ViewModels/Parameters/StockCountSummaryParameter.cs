/*
 * Holds the branch, stock count event, supervisor and two flags passed to a stock count summary
 * view, where IsFromHistory marks an opening from history.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class StockCountSummaryParameter
    {
        public WpBranch Branch { get; set; }

        public WpStockCountEvent StockCountEvent { get; set; }

        public WpUser Supervisor { get; set; }

        public bool IsStockCountEventStarted { get; set; }

        public bool IsFromHistory { get; set; }
    }
}
