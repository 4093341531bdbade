/*
 * Pairs a batch number with a decimal count, so fractional quantities are allowed.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class BatchItem
    {
        public string BatchNumber { get; set; }

        public decimal Count { get; set; }
    }
}
