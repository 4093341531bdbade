/*
 * Binds an order to an inventory mode, and both are fixed at construction.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Utils;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class StockOperationCartParameter
    {
        public StockOperationCartParameter(WpOrder order, InventoryMode mode)
        {
            Order = order;
            Mode = mode;
        }

        public InventoryMode Mode { get; }

        public WpOrder Order { get; }

        /// <summary>
        /// Only code in this assembly can set the cart name, so outside callers get it already
        /// filled or still null.
        /// </summary>
        public string CartName { get; internal set; }
    }
}
