/*
 * Aggregate cart figures: total amount, summed line quantity and line count, all held as decimals.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class CartInformation
    {
        public decimal TotalAmount { get; set; }

        public decimal TotalLineItemQuantity { get; set; }
        public decimal TotalLineItem { get; set; }
    }
}
