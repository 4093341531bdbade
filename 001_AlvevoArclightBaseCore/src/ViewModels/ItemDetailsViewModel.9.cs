using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Commands;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class ItemDetailsViewModel : BasePriceViewModelWithResult<ItemDetailsParameter, CartLineItemUpdate>, ILineItemViewModel, IAddToCartContainer, IPriceEditorConsumer
    {
        #region Methods
        /// <summary>
        /// Opens the component picker for one composite slot and writes the returned selection back
        /// onto that slot. The wrapper keeps a second tap from stacking another picker page.
        /// </summary>
        private async Task SelectCompositeComponentsAsync(CompositeComponentItemViewModel compositeComponentItem)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var compositeComponent = compositeComponentItem.CompositeComponent;
                // Free slots share the second ratio, so with a second ratio of 6 and 3 free slots
                // each free slot needs at least 2. Math.Max keeps the divisor at 1 or more when
                // there are no free slots.
                var freeComponentCount = FreeCompositeComponentItems.Count();

                var result = await Navigation.Navigate<SelectCompositeComponentsViewModel, CompositeComponentsParameter, CompositeComponentsParameter>(
                    new CompositeComponentsParameter(CartName)
                    {
                        CompositeComponent = compositeComponent,
                        CompositeComponentRequirements = compositeComponentItem.CompositeComponentRequirements,
                        SelectedComponentProducts = compositeComponentItem.SelectedComponentProducts,
                        DiscountPercentage = compositeComponent.DiscountPercentage.GetValueOrDefault(),
                        SelectedUser = SelectedUser.User,
                        BranchId = GetBranchId(),
                        IsFlexiComponent = IsCompositeFlexi,
                        FlexiComboDealMinQuantity = IsCompositeFlexi
                            ? compositeComponent.IsComponentFree()
                                ? Product.SecondRatio.GetValueOrDefault() / Math.Max(1, freeComponentCount)
                                : Product.FirstRatio.GetValueOrDefault()
                            : 0
                    });

                // A null result means the picker closed without confirming, so the slot keeps its
                // earlier selection.
                if (result != null)
                {
                    compositeComponentItem.CompositeComponentRequirements = result.CompositeComponentRequirements;
                    compositeComponentItem.SelectedComponentProducts = result.SelectedComponentProducts;
                    // Enabled states are re-evaluated before the price check because one slot's
                    // selection can change which other slots are enabled.
                    CheckAndAnnotateIfComponentsAreEnabled();

                    var anyComponentMeetsRequirements = CompositeComponentItems.Any(i => i.IsComponentMeetAllRequirements);
                    ShowProductPrice = anyComponentMeetsRequirements && ShouldShowSalesReturnPrices;
                }
            });
        }

        /// <summary>
        /// The checks run in a fixed order and each branch returns early. Returns go straight to
        /// the cart with no stock, licence or quantity checks, bulk-variation products hand off to
        /// the wholesale screen, and only ordinary and composite items reach the licence, quantity
        /// and stock checks.
        /// </summary>
        private async Task AddToCartAsync()
        {
            if (SalesReturnMode == Mode.SalesReturnDocumentBinding)
            {
                await EnsureSingleNavigationAsync(SelectSalesReturnDocumentAsync);
                return;
            }

            if (SalesReturnMode == Mode.SalesReturn || SalesReturnMode == Mode.SalesReturnNoneWithPrice)
            {
                var cartItem = ToCartItem();
                _cart.AddToCart(cartItem, CartName);
                MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", cartItem);
                // Resetting the quantity lets the user add another return line without leaving the
                // screen.
                Quantity = 0;
                return;
            }

            if (Product.BulkVariationInput?.IsEnabled == true)
            {
                ShowWholesaleProductDetails(Product);
                return;
            }

            // This stays null for non-composite products, and the quantity check is given that
            // null.
            IEnumerable<CartLineItem> componentCartItems = null;
            if (Product.IsComposite)
            {
                var allComponentItems = new List<CompositeComponentItemViewModel>(CompositeComponentItems);
                allComponentItems.AddRange(new List<CompositeComponentItemViewModel>(FreeCompositeComponentItems));
                _productPriceHistoryService.AddProductPriceHistory(allComponentItems);

                // Only slots that have a selection and meet every requirement become component
                // lines. The query is deferred and runs when the quantity check enumerates it.
                componentCartItems = allComponentItems
                    .Where(x => x.SelectedComponentProducts != null && x.SelectedComponentProducts.Any() && x.IsComponentMeetAllRequirements)
                    .SelectMany(x => x.SelectedComponentProducts)
                    .Select(y => y.ToCartItem(false));
            }

            // A licence blocks the add only when every condition holds. When no customer is
            // selected, the add goes ahead.
            if (Settings.CloudSettings.Product.EnableProductLicense
                && IsProductLicenseExpiryDateVisible
                && IsProductLicenseExpired
                && Session.SelectedCustomer != null
                && IsProductLicenseBlocked)
            {
                var renew = await Dialog.ConfirmAsync(AppResource.UnableToAddThisProductIntoCart, AppResource.ProductLicenseExpired, AppResource.Renew, AppResource.Close);
                if (renew)
                {
                    var parameter = new ProductLicenseParameter
                    {
                        IsEditMode = true,
                        SelectedUser = Session.SelectedCustomer,
                        ProductLicense = SelectedProductLicense
                    };
                    await Navigation.Navigate<ProductLicenseViewModel, ProductLicenseParameter, ProductLicenseModel>(parameter);
                }
                // The add stops whether or not the user renews, so a renewal never adds the item
                // by itself.
                return;
            }

            var quantity = Quantity;
            // Free-of-charge units still use stock, so they count toward the quantity being
            // checked.
            if (EnableFocLineItem)
            {
                quantity += FocQuantity;
            }

            var quantityMetas = _productIntegrity.GetProductQuantityMetas(Product, quantity, SelectedVariation, GetBranchId(), componentCartItems);

            // Null keeps the product's own backorder rule. The van-sales override applies only to
            // invoice carts.
            bool? backordersAllowedOverwrite = null;
            if (_cart.GetCartDocumentType(CartName) == "Invoice" && Session.CurrentUser.IsVanSalesRep)
            {
                backordersAllowedOverwrite = Settings.CloudSettings.SettingsCatalog.VanSalesBackordersAllowedOverwrite;
            }

            var invalidQuantityMetas = _productIntegrity.GetInvalidProductQuantityMetas(quantityMetas, backordersAllowedOverwrite);
            if (invalidQuantityMetas.Any())
            {
                var message = _productIntegrity.GetErrorTextForInvalidItems(invalidQuantityMetas);
                RunInForeground(async () => await Dialog.AlertAsync(message), false);
                return;
            }

            if (!ProductStockQuantityItemViewModel.CanAddToCart)
            {
                var errorMessage = $"{AppResource.NotEnoughStocksFor} {Product.Name}.";
                RunInForeground(async () => await Dialog.AlertAsync(errorMessage), false);
                return;
            }

            // The screen closes only after a successful add. Every failed check leaves the user
            // here to correct the input.
            await AddItemToCartAsync();
            await RaisePropertyChanged(() => CurrentPurchasedValue);
            await Navigation.Close(this);
        }
        #endregion Methods
    }
}
