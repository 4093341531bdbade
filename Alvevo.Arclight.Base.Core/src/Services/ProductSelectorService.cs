/*
 * Opens the product catalog in selection mode and delivers each chosen catalog item to a caller's
 * callback. Before navigating, the callback is subscribed to the "ProductSelected" message, keyed
 * to this service.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class ProductSelectorService : IProductSelectorService
    {
        private readonly IMvxNavigationService _navigation;

        public ProductSelectorService(IMvxNavigationService navigation)
        {
            _navigation = navigation;
        }
        
        /// <summary>
        /// Calling again replaces the earlier callback. With single selection, the callback runs
        /// once and then unsubscribes.
        /// </summary>
        public async Task SelectProductAsync(System.Action<IBoCatalogItemViewModel> resultHandler, string cartName,
            string searchText = default(string), bool shouldStartScanningImmediately = false, bool isStockOperation = false, bool isMultipleProductSelectionAllowed = false)
        {
            // Drops any callback left by an earlier call, so repeated calls do not stack handlers
            // that would each fire for one selection.
            MessagingCenter.Unsubscribe<object, IBoCatalogItemViewModel>(this, "ProductSelected");
            MessagingCenter.Subscribe<object, IBoCatalogItemViewModel>(this, "ProductSelected",
                (sender, selectedProduct) =>
                {
                    resultHandler.Invoke(selectedProduct);

                    // In multiple-selection mode the handler stays subscribed and receives every
                    // later selection, until the next call removes it.
                    if (!isMultipleProductSelectionAllowed)
                    {
                        MessagingCenter.Unsubscribe<object, IBoCatalogItemViewModel>(this, "ProductSelected");
                    }
                });

            var catalogParameter = GetCatalogParameter(cartName, searchText,
                shouldStartScanningImmediately, isStockOperation, isMultipleProductSelectionAllowed);

            // Navigation comes after the subscription, so a selection sent from the opened page
            // already has a listener.
            await _navigation.OpenProductSelectionPageAsync(catalogParameter);
        }
        
        private static CatalogParameter GetCatalogParameter(
            string cartName, string searchText, bool shouldStartScanningImmediately, bool isStockOperation = false, bool isMultipleProductSelectionAllowed = false)
        {
            return new CatalogParameter(CatalogMode.Selection)
            {
                CartName = cartName,
                SearchText = searchText, 
                ShouldStartScanningImmediately = shouldStartScanningImmediately,
                IsStockOperation = isStockOperation,
                IsMultipleProductSelectionAllowed = isMultipleProductSelectionAllowed
            };
        }
    }
}
