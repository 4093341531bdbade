/*
 * Holds the branch, stock count event, start state and supervisor that are passed to a stock count
 * cart view model.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class StockCountCartParameter
    {
        public WpBranch Branch { get; set; }

        public WpStockCountEvent StockCountEvent { get; set; }

        public bool IsStockCountEventStarted { get; set; }

        public WpUser Supervisor { get; set; }

        /// <summary>
        /// Yields null, without throwing, when no supervisor is set.
        /// </summary>
        public string SupervisorName => Supervisor?.GetFullName();
    }
}
