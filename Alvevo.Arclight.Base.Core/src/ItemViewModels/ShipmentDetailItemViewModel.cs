/*
 * Plain data holders for one shipment: its date as display text, its invoice id and a list of
 * named stock lines with decimal quantities, without change notification.
 */
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class ShipmentDetailItemViewModel
    {
        public string DateInString { get; set; }

        public string InvoiceId { get; set; }

        public IList<ShipmentStockDetailItemViewModel> ShippingDetails { get; set; }
    }

    public class ShipmentStockDetailItemViewModel
    {
        public string Name { get; set; }

        public decimal Quantity { get; set; }
    }
}
