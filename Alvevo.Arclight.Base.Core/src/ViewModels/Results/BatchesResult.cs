/*
 * Holds the batch number picked on a batch selection screen.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class BatchesResult
    {
        public BatchesResult()
        {
        }

        public string BatchNumber { get; set; }
    }
}
