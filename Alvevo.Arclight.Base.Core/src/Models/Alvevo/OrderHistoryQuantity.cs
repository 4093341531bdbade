/*
 * Quantity ordered for a product or variation, with both ids nullable.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class OrderHistoryQuantity
    {
        public int? ProductId { get; set; }

        public int? VariationId { get; set; }

        public decimal VariationQuantity { get; set; }
    }
}
