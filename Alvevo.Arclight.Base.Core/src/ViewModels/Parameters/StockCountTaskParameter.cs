/*
 * Points at a stock count event through a nullable numeric id and a string offline id, plus
 * whether an offline task should be created.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class StockCountTaskParameter
    {
        public bool ShouldCreateOfflineTask { get; set; }

        public int? StockCountEventId { get; set; }

        public string OfflineStockCountEventId { get; set; }
    }
}
