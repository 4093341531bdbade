/*
 * Lets the user pick products for one component of a composite product on a separate page, then
 * applies the returned choice to that component. The page gets the cart line, the tapped
 * component, the full component and free-item lists, and this view model. Once the page returns,
 * its products are merged into the component, and for bundles the cart line's bundle description
 * is refreshed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Services;
using Force.DeepCloner;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Enumerable = System.Linq.Enumerable;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using System.Runtime.CompilerServices;
using System.Reactive;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// View the details of an item when purchasing
    /// </summary>
    public partial class ItemDetailsViewModel : BasePriceViewModelWithResult<ItemDetailsParameter, CartLineItemUpdate>,
        ILineItemViewModel,
        IAddToCartContainer,
        IPriceEditorConsumer
    {
        #region ParentCode
        #region --Help View Methods --
        #endregion
        #region -- Composite Product --


        /// <summary>
        /// The method returns void, so callers can't await the selection outcome or see its
        /// failures.
        /// </summary>
        private void SelectAndNavigateToCompositeComponentPage(CompositeComponentItemViewModel compositeComponentItem)
        {
           
            // The continuation isn't returned to the Forms dispatcher, so code after the await
            // doesn't run on the UI thread.
            RunInBackground(async () =>
            {
                // TabIndex 0 and the tapped component decide where the page starts. The flexi flag
                // tells the page how selection is constrained.
                var parameter = new SelectCompositeComponentsParameter(_cartLineItem)
                {
                    TabIndex = 0,
                    CurrentCompositeComponentItem = compositeComponentItem,
                    CompositeComponentItems = CompositeComponentItems,
                    ItemViewModel = this,
                    IsCompositeFlexi = IsCompositeFlexi,
                    FreeCompositeComponentItems = FreeCompositeComponentItems,
                    SelectCollectionBtnText = @AppResources.LblSelectProduct
                };

                // Everything below runs only after the selection page hands back a result, so the
                // component isn't touched while the page is open.
                var result = await NavigationService.NavigateToAsyncWithResult<SelectCompositeComponentsViewModel, SelectCompositeComponentsResult>(parameter);
                // A null result leaves the component's current selection unchanged.
                if (result != null)
                {
                    // The products are applied to the same component instance that was passed as
                    // CurrentCompositeComponentItem.
                    UpdateCompositeItemWithFreeProducts(result.SelectedProducts, compositeComponentItem);
                }
                // The bundle description is copied to the edited line even when selection was
                // cancelled.
                if (IsBundle && _cartLineItem != null)
                {
                    _cartLineItem.BundleDescription = BundleDescription;
                }
            });
        }


        #endregion
        #endregion
        #region T_CreateDocument
        #endregion
    }
}
