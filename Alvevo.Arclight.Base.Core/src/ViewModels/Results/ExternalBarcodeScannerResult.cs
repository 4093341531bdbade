/*
 * Holds what an external barcode scan yielded: selected orders, a cart line, an error message and
 * a stock-in flag.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class ExternalBarcodeScannerResult
    {
        public OrdersResult OrdersResult { get; set; }
        public CartLineItem CartItem { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsStockInOperation { get; set; }
    }
}
