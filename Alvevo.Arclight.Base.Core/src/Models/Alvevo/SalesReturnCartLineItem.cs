/*
 * Extends a cart line item for sales returns with identifiers and the unit price taken from the
 * originating document, plus whether the line came through warranty.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class SalesReturnCartLineItem : CartLineItem
    {
        public string DocumentNumber { get; set; }
        public bool IsAddedThroughWarranty { get; set; }
        public int OrderIdBasedOnDocument { get; set; }
        public decimal UnitPriceBasedOnDocument { get; set; }
        public int LineItemIdBasedOnDocument { get; set; }
        public int LineItemIndexOnDocument { get; set; }
    }
}
