/*
 * Handles a tap on a cart line by opening a detail page for it, unless the cart is in
 * document-transfer or minimum-stock-holding mode. The work runs in the background, inside
 * EnsureSingleNavigationAsync. Service products open their own detail page directly. Other
 * products are fetched again from the product repository, so the page shows current data. If the
 * product is not found, comes back null while forced online search applies, or is not visible to
 * the user, an alert asks whether to go on; if the user agrees, the line is removed from the cart.
 * Otherwise the fetched product takes the line's incoterm and price history and opens the product
 * detail page.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Humanizer;
using ReactiveUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        #region Private Methods
        /// <summary>
        /// Serves two purposes.<para/>
        /// 1. Selects the item<para/>
        /// 2. Refreshes the item e.g. to reflect permission change.<para/>
        /// </summary>
        private void SelectItem(ItemViewModels.CartItemViewModel originalCartItem)
        {
            // In document-transfer mode a tap does nothing, and no background work is scheduled.
            if (IsDocumentTransferAvailable)
            {
                return;
            }

            // Don't execute custom price editing if it's minimum stock holding page
            if (IsMinimumStockHoldingCart)
            {
                return;
            }

            // RunInBackground moves the repository fetch, the alerts and the navigation off the
            // calling path; every exit below only returns from the inner lambda.
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // Service products skip the fetch and every validity check below, and open
                    // their detail page with the cart line itself.
                    bool isSelectedProductServiceProduct = originalCartItem.Product.IsServiceProduct;
                    if (isSelectedProductServiceProduct)
                    {
                        await Navigation.GoToServiceProductDetailPageAsync(originalCartItem);
                    }
                    else
                    {
                        WpProduct latestProductData;

                        try
                        {
                            // Fetches fresh product data for the current supplier instead of
                            // reusing the product held by the line; the filtering flag is false,
                            // so stock-based filtering does not hide the product here.
                            latestProductData = await _productRepository.FetchAndCacheProductAsync(CurrentSupplier, originalCartItem.ProductId, isFilteringAccountableToUserOrUnlimitedStockItems: false);
                        }
                        catch (Exception exc)
                        {
                            // Errors are told apart by their message text; an offline-only error
                            // ends the selection with no alert and no change to the cart.
                            if (exc.Message == nameof(OfflineOnlyAvailableException))
                            {
                                return;
                            }

                            // Any error other than product-not-found is rethrown out of the
                            // navigation lambda.
                            if (!exc.Message.Equals(JsonApiExceptionCode.ProductNotFound))
                            {
                                // Last resort: throw it again without any protection to ensure the program stops accordingly
                                throw;
                            }

                            // Ensure product still exists
                            Session.RemoveLocalProductInfo(originalCartItem.ProductId);

                            // The cached local info is already gone at this point; the user's
                            // answer decides only whether the line also leaves the cart.
                            bool shouldProceedInvalidProductNavigation = await UiService.ShowInvalidProductExecutableAlert();

                            if (shouldProceedInvalidProductNavigation)
                            {
                                // After removal, selection moves to the first line only if the
                                // removed line was the previously selected one and the cart still
                                // has items; an empty cart leaves the selection untouched.
                                await _cart.RemoveItemFromCartAsync(CartName, originalCartItem.ProductId);
                                // Hack: this is to highlight the first product after user navigates from Search Page
                                if (previouslySelectedItem?.ProductId == originalCartItem.ProductId)
                                {
                                    if (Items.Count > 0)
                                    {
                                        // Items is raised before SelectedIndex and
                                        // SelectedCartItem are set, so bindings see the updated
                                        // list before the selection points into it.
                                        RaisePropertyChanged(() => Items);
                                        SelectedIndex = 0;
                                        UpdateCartDiscountButtonBadges();
                                        SelectedCartItem = Items[0];
                                    }
                                }
                            }

                            return;
                        }

                        // A null result without an exception just stops the selection when offline
                        // or when forced online search is off, leaving the line and its cached
                        // info in place.
                        if (latestProductData is null)
                        {
                            if (!Settings.IsForceOnlineSearch || IsOfflineMode)
                            {
                                return;
                            }

                            // Ensure product still exists
                            bool shouldProceedInvalidProductNavigation = await UiService.ShowInvalidProductExecutableAlert();
                            // On this path the local info is dropped after the alert is answered,
                            // whatever the answer, before any removal from the cart.
                            Session.RemoveLocalProductInfo(originalCartItem.ProductId);

                            if (shouldProceedInvalidProductNavigation)
                            {
                                await _cart.RemoveItemFromCartAsync(CartName, originalCartItem.ProductId);

                                // Hack: this is to highlight the first product after user navigates from Search Page
                                if (previouslySelectedItem?.ProductId == originalCartItem.ProductId)
                                {
                                    if (Items.Count > 0)
                                    {
                                        RaisePropertyChanged(() => Items);
                                        SelectedIndex = 0;
                                        UpdateCartDiscountButtonBadges();
                                        SelectedCartItem = Items[0];
                                    }
                                }
                            }

                            return;
                        }
                        else if (!latestProductData.IfVisibleToUser(CurrentSupplier, CurrentUser, IsOfflineMode))
                        {
                            // The product exists, but IfVisibleToUser rejects it for this
                            // supplier, user and offline state, so the same alert-and-remove flow
                            // runs; local info is dropped afterwards in either case.
                            bool shouldProceedInvalidProductNavigation = await UiService.ShowInvalidProductExecutableAlert();

                            if (shouldProceedInvalidProductNavigation)
                            {
                                await _cart.RemoveItemFromCartAsync(CartName, originalCartItem.ProductId);
                                // Hack: this is to highlight the first product after user navigates from Search Page
                                if (previouslySelectedItem?.ProductId == originalCartItem.ProductId)
                                {
                                    if (Items.Count > 0)
                                    {
                                        RaisePropertyChanged(() => Items);
                                        SelectedIndex = 0;
                                        UpdateCartDiscountButtonBadges();
                                        SelectedCartItem = Items[0];
                                    }
                                }
                            }
                            Session.RemoveLocalProductInfo(originalCartItem.ProductId);

                            return;
                        }

                        // Note: previously, SKU group product becomes stale
                        // , this patch should mitigate the staleness
                        if (!latestProductData.IsPartOfMixedSkuGroup && originalCartItem.IsPartOfMixedSkuGroup)
                        {
                            // Runs only when the line was in a mixed SKU group but the fresh data
                            // says it no longer is; the document-level incoterm is used only if
                            // the line's cart allows trade agreement selection, otherwise null is
                            // passed.
                            IncotermModel documentLevelIncoterm =
                                IsTradeAgreementSelectionAllowed(originalCartItem.CartName)
                                    ? _tradeAgreement.GetDocumentLevelIncoterm()
                                    : null;

                            // Price and stock values are recalculated from the line's trade
                            // agreement validation model and replace the fetched product used
                            // below.
                            latestProductData = this._productRepository.EnsurePriceAndStockVariableAreCalcualted(
                                latestProductData,
                                originalCartItem.ProductId,
                                originalCartItem.TradeAgreementValidationModel,
                                documentLevelIncoterm,
                                CartName);
                        }

                        // Puts the line's chosen incoterm onto the fresh product, so the detail
                        // page shows the same term as the cart.
                        latestProductData.SwitchSelectedIncoterm(originalCartItem.IncotermCode);

                        // The fresh product has no history of its own from the cart, so the line's
                        // price history is copied onto it before navigation.
                        InheritPriceHistoryFromCartItem(originalCartItem, latestProductData);

                        // Used in ProductPriceHistoryPage
                        Session.SetSelectedLineItemAsync(CartName, originalCartItem);
                        // Inventory highlighting is reset on the detail page only when a customer
                        // is set.
                        bool shouldResetInventoryHighlighting = HasCustomer;
                        // The line stored in Session for this cart is handed to the detail page
                        // together with the fresh product.
                        var cartItemInNavigation = Session.GetCartItemInRamtainment(CartName);
                        // The stock-out highlight flag is worked out for the cart context, using
                        // the selected document type and current supplier, from the fresh
                        // product's data.
                        await NavigationExtensions.GoToProductDetailPageAsync(
                            Navigation,
                            section: null,
                            product: latestProductData,
                            ProductItemViewModel.IsStockOutHighlightedIfThereIsShortSupply(UiService, latestProductData, CurrentUser, Settings, documentType: SelectedDocumentType, isCartViewModel: true, CurrentSupplier),
                            shouldResetInventoryHighlighting: shouldResetInventoryHighlighting,
                            cartItemInNavigation: cartItemInNavigation);
                    }
                });
            });
        }
        #endregion
    }
}
