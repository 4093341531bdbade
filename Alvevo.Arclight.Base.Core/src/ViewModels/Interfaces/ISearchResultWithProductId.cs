/*
 * Lets a search result expose a nullable product id, so a result may carry none.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Interfaces
{
    public interface ISearchResultWithProductId
    {
        int? ProductId { get; set; }
    }
}
