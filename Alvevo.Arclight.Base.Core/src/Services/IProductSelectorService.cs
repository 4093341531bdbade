/*
 * Declares one asynchronous product pick. The selected item reaches the caller through a callback
 * taking IBoCatalogItemViewModel, not through the returned Task, and every argument after the
 * handler is optional.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IProductSelectorService
    {
        Task SelectProductAsync(System.Action<IBoCatalogItemViewModel> resultHandler, string cartName = null, string searchText = null, bool shouldStartScanningImmediately = false, bool isStockOperation = false, bool isMultipleProductSelectAllowed = false);
    }
}
