/*
 * Keeps the cart store's line items in step with the item view models bound to the cart screen,
 * and refreshes totals and UI state as they change. Each of the two subscribe methods, one for
 * sales return mode and one for the normal cart, listens to changes of the Items collection and to
 * a merged, throttled stream of per-item notifications, then writes item data back to the store
 * and raises property changes. Deleting an item and refreshing all line items call
 * UnsubscribeToChangesToItems around their price updates, then resubscribe with the method that
 * matches IsSalesReturnMode. Clearing the cart empties the store in the background and Items on
 * the foreground.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Collection-change subscription shared by both subscribe methods; each disposes and
        /// replaces it, so the two never stack handlers on Items.CollectionChanged.
        /// </summary>
        private IDisposable _itemsCollectionChangedSubscription;

        public void SubscribeToChangesToItemsSalesReturn()
        {
            // Without this dispose, a second call would add another handler, and one collection
            // change would run the whole sync twice.
            _itemsCollectionChangedSubscription?.Dispose();
            _itemsCollectionChangedSubscription = Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => Items.CollectionChanged += h,
                    h => Items.CollectionChanged -= h)
                .Subscribe(_ =>
                {
                    IndexItems();

                    // The event arguments are ignored, so every item is written back to the store
                    // on any add, remove or reset, not only the item that changed.
                    foreach (var item in Items)
                    {
                        UpdateItem(item);
                    }

                    SaveCartItemWithoutBatchNumber();

                    SaveCheckoutAddonThenValidateOrderViaApi();

                    UpdateCartUiState();

                    UpdateViewState();

                    // Sales return totals are recalculated only when prices are available;
                    // otherwise the previous total stays as it was.
                    if (IsPriceAvailableSalesReturn)
                    {
                        CalculateTotalSalesReturn();
                    }
                });

            // The merge is built from the items present when this runs, so items added later send
            // no notifications until the next subscribe call. Throttle passes on only the last
            // notification after 1 ms of quiet, so a burst from one edit runs the handler once.
            ItemsObserver = Items.Select(x => x.GetObservable())
               .Merge()
               .Throttle(TimeSpan.FromMilliseconds(1))
               .Subscribe(a =>
               {
                   var cartItem = a.Sender as CartItemViewModel;
                   // "is true" lets a sender that is not a CartItemViewModel (null after the cast)
                   // go on; only a burst whose last sender has price changes disabled is skipped.
                   if (cartItem?.IsPriceChangedDisabled is true)
                   {
                       return;
                   }

                   foreach (var item in Items)
                   {
                       UpdateItem(item);
                   }

                   SaveCartItemWithoutBatchNumber();

                   SaveCheckoutAddonThenValidateOrderViaApi();

                   UpdateCartUiState();

                   if (IsPriceAvailableSalesReturn)
                   {
                       CalculateTotalSalesReturn();
                   }
               });
        }

        /// <summary>
        /// Normal cart counterpart: collection changes also recalculate coupon deductions and save
        /// applied coupons, while item notifications only call Update.
        /// </summary>
        private void SubscribeToChangesToItems()
        {
            _itemsCollectionChangedSubscription?.Dispose();
            _itemsCollectionChangedSubscription = Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => Items.CollectionChanged += h,
                    h => Items.CollectionChanged -= h)
                .Subscribe(i =>
                {
                    IndexItems();

                    Update(i);

                    UpdateViewState();

                    CalculateCouponsDeductionAmount();

                    SaveAppliedCouponsToCart();

                    UpdateCartUiState();
                });

            ItemsObserver = Items.Select(x => x.GetObservable())
                .Merge()
                .Throttle(TimeSpan.FromMilliseconds(1))
                .Subscribe(i =>
                {
                    // The property pattern fails for null or other sender types, so only items
                    // with price changes disabled are ignored.
                    if (i.Sender is CartItemViewModel { IsPriceChangedDisabled: true })
                    {
                        return;
                    }

                    Update(i);
                });
        }

        /// <summary>
        /// Nothing changes unless CanClearCart is true and the user confirms; the menu is hidden
        /// before the dialog opens.
        /// </summary>
        private async Task ClearCartAsync()
        {
            if (!CanClearCart)
            {
                return;
            }

            IsMenuVisible = false;

            if (!await Dialog.ConfirmAsync(AppResource.ClearCartConfirmationMessage, AppResource.ClearCart))
            {
                return;
            }

            // Store removal of items and coupon lines runs in the background, while clearing Items
            // runs on the foreground, where its collection change reaches the handler attached
            // above.
            RunInBackground(() =>
            {
                _cart.ClearCartItems(CartName);
                _cart.RemoveCouponLineItems(CartName);
            }, false, false);

            RunInForeground(() => Items.Clear(), false);
        }

        private async Task DeleteItemAsync(CartItemViewModel item)
        {
            // The id is read before the await so removal uses the item's id as it was when the
            // delete was asked for.
            var cartItemId = item.CartItemId;

            if (!await Dialog.ConfirmAsync(
                                           string.Format(
                                                         AppResource.DeleteItemConfirmationMessage,
                                                         item.ProductDisplayName),
                                           AppResource.DeleteItem))
            {
                return;
            }

            // Checked after confirmation: in edit mode the last item cannot be deleted, and the
            // user only sees a toast.
            if (Items.Count == 1 && IsEditMode)
            {
                Dialog.ShowToast(AppResource.DeleteLastItemErrorMessage);
                return;
            }

            // When a swipe-close handler is set it runs first, and the 10 ms delay comes before
            // the store removal.
            if (OnDeleteSwipeClosed != null)
            {
                DeleteSwipeEventFunction();
                await Task.Delay(10);
            }

            _cart.RemoveFromCart(cartItemId, CartName);

            RunInForeground(() =>
            {
                Items.Remove(item);

                // Items added through a warranty in sales return skip repricing of the other
                // items, but the total after discount is still updated for every deletion.
                if (item.CartLineItem is not SalesReturnCartLineItem { IsAddedThroughWarranty: true })
                {
                    // With trade agreement V2, the remaining items are repriced with subscriptions
                    // dropped, then the subscription that matches the current mode is restored.
                    if (IsTradeAgreementV2Enabled)
                    {
                        UnsubscribeToChangesToItems();
                        UpdateProductPrice(item, Items);
                        if (IsSalesReturnMode)
                        {
                            SubscribeToChangesToItemsSalesReturn();
                        }
                        else
                        {
                            SubscribeToChangesToItems();
                        }
                    }
                    else
                    {
                        UpdateProductPrice(item, false);
                    }

                    UpdateSameSKUCartItemsPriceAsync(false, true, true);
                }

                UpdateTotalAfterDiscount(true);
            }, false);
        }

        /// <summary>
        /// Uses the given line item or loads it by CartItemId, copies the view model's values onto
        /// it, stores it, and notifies Total so bindings recompute.
        /// </summary>
        public void UpdateItem(CartItemViewModel item, CartLineItem cartItem = null)
        {
            var cart = cartItem ?? _cart.GetCartItemById(item.CartItemId, CartName);

            var updatedCart = GetUpdatedCartItemFromCartItemViewModelData(item, cart);

            item.CartLineItem = updatedCart;

            _cart.UpdateCartItem(updatedCart, CartName);

            item.RaisePropertyChanged(() => item.Total);
        }

        /// <summary>
        /// With a cart item, only its related cart items are sent for refresh, and an item with no
        /// related items sends an empty list. Without one, every cart item from GetCartItems(true)
        /// is sent. The two flags let callers skip resubscribing or unsubscribing when they manage
        /// subscriptions themselves.
        /// </summary>
        private void UpdateAllCartLineItemsInformation(
            CartItemViewModel cartItem = null,
            bool isSubscriptionDisabled = false,
            bool isUnsubscriptionDisabled = false)
        {
            if (!isUnsubscriptionDisabled)
            {
                UnsubscribeToChangesToItems();
            }

            var cartItems = new List<CartLineItem>();

            if (cartItem is not null)
            {
                // Any null along RelatedCartItems falls back to an empty list, so the store lookup
                // is skipped.
                var ids = cartItem.CartItemRelatedModel?.RelatedCartItems?.Select(i => i.CartItem.CartItemId).ToList() ??
                          new List<string>();

                if (!ids.IsNullOrEmpty())
                {
                    var relatedCarItems = _cart.GetCartItemByIds(ids, CartName);
                    cartItems.AddRange(relatedCarItems);
                }
            }
            else
            {
                var items = GetCartItems(true);
                cartItems.AddRange(items);
            }

            _cart.UpdateAllCartLineItemsInformation(Items, SelectedUser, CartName, cartItems);

            if (!isSubscriptionDisabled)
            {
                if (IsSalesReturnMode)
                {
                    SubscribeToChangesToItemsSalesReturn();
                }
                else
                {
                    SubscribeToChangesToItems();
                }
            }
        }

        /// <summary>
        /// Mutates the passed line item in place and returns that same instance.
        /// </summary>
        private CartLineItem GetUpdatedCartItemFromCartItemViewModelData(
            CartItemViewModel item,
            CartLineItem cartItem)
        {
            cartItem.Discounts = item.Discounts;
            cartItem.IsPriceEdited = item.IsPriceEdited;
            cartItem.ProductRegularPrice = item.ProductRegularPrice;
            cartItem.ProductUnitPrice = item.ProductUnitPrice;
            cartItem.Quantity = item.Quantity;
            cartItem.Product = item.Product;
            // UserId becomes null when no user is selected.
            cartItem.UserId = SelectedUser.User?.Id;
            cartItem.Status = item.Status;
            cartItem.IsPartOfMixedSkuGroup = item.Product.IsPartOfMixedSkuGroup;
            cartItem.BatchNumber = item.BatchNumber;

            if (cartItem.IsParent)
            {
                var packageChildren = cartItem.PackageChildren;

                foreach (var packageItem in item.PackageItems)
                {
                    // The child is the first whose Id contains the package item's CartItemId, so a
                    // substring match is enough and package items without a child are left
                    // untouched.
                    var child = packageChildren?.FirstOrDefault(i => i.Id.Contains(packageItem.CartItemId));

                    if (child is null)
                    {
                        continue;
                    }

                    // Child quantity scales with the parent: a parent quantity of 3 and a bundle
                    // suggested quantity of 2 give the package item 6.
                    var quantity = packageItem.IsCompositeChild
                        ? child.CompositeComponentSuggestedQuantity
                        : child.BundleComponentSuggestedQuantity;

                    packageItem.Quantity = cartItem.Quantity * quantity;

                    // Coupon discounts are left out before recomputing the child's discounts; a
                    // null or empty list becomes an empty list.
                    var discounts = packageItem.Discounts.IsNullOrEmpty()
                        ? new List<Discount>()
                        : packageItem.Discounts.Where(i => i is not CouponDiscount).ToList();

                    child.IsPriceEdited = packageItem.IsPriceEdited;
                    child.Product = packageItem.Product;
                    child.ProductRegularPrice = packageItem.ProductRegularPrice;
                    child.ProductUnitPrice = packageItem.ProductUnitPrice;

                    // Discounts are recomputed from the regular and unit prices unless the child
                    // already has a discount whose category contains "Foc"; a null category counts
                    // as no match.
                    if (!(!child.Discounts.IsNullOrEmpty() && child.Discounts.Any(i => i.DiscountCategory?.Contains("Foc") ?? false)))
                    {
                        child.Discounts = _lineItemPriceExecutor.GetDiscountBasedOnPrice(discounts, child.ProductRegularPrice, child.ProductUnitPrice);
                    }
                }
            }

            // The stock count is copied only when the line item and the view model are both of the
            // stock-count kind.
            if (cartItem is StockCountCartItem stockCountCartItem && item is OrderPromptingCartItemViewModel orderPromptingCartItemViewModel)
            {
                stockCountCartItem.StockCountQuantity = orderPromptingCartItemViewModel.StockCountQuantity;
            }

            return cartItem;
        }

        /// <summary>
        /// The first block of notifications runs for every cart; Direct B2C carts stop there, and
        /// the rest repeat some of them and add shipping, insurance, weight and coupon amounts.
        /// </summary>
        private void UpdateCartUiState()
        {
            RaisePropertyChanged(() => IsValidationFailing);

            RaisePropertyChanged(() => PlaceOrderErrorMessages);

            RaisePropertyChanged(() => DisplayErrorItemsString);

            RaisePropertyChanged(() => SubTotal);

            RaisePropertyChanged(() => HasAppliedCoupons);

            RaisePropertyChanged(() => Total);

            RaisePropertyChanged(() => TaxInclusiveTotal);

            RaisePropertyChanged(() => IsBusy);

            RaisePropertyChanged(() => ItemCount);

            RaisePropertyChanged(() => HasItem);

            RaisePropertyChanged(() => DeliveryAddress);

            RaisePropertyChanged(() => HasCustomer);

            RaisePropertyChanged(() => CanProceed);

            RaisePropertyChanged(() => ValidationResult);

            RaisePropertyChanged(() => WarningMessagePendingProduct);

            RaisePropertyChanged(() => IsWarningMessageVisible);

            RaisePropertyChanged(() => TotalRewardPoints);

            RaisePropertyChanged(()=>TotalRewardPointsText);

            RaisePropertyChanged(() => Total);

            RaisePropertyChanged(() => TotalText);

            RaisePropertyChanged(() => TaxNameAndTaxRates);

            if (IsDirectB2C)
            {
                return;
            }

            RaisePropertyChanged(() => HasCustomer);

            RaisePropertyChanged(() => DeliveryAddress);

            RaisePropertyChanged(() => SubTotal);

            RaisePropertyChanged(() => HasAppliedCoupons);

            RaisePropertyChanged(() => TaxInclusiveTotal);

            RaisePropertyChanged(() => TotalRewardPoints);

            RaisePropertyChanged(() => TotalProductWeightDisplay);

            RaisePropertyChanged(() => TotalAfterDiscount);

            RaisePropertyChanged(() => ShippingFee);

            RaisePropertyChanged(() => InsuranceFee);

            RaisePropertyChanged(() => HasShippingLineSelectionOptions);

            // Each applied coupon notifies its own deduction amount so coupon rows refresh with
            // the totals.
            AppliedCoupons.ForEach(c =>
            {
                c.RaisePropertyChanged(() => c.CouponDeductionAmount);
            });
        }
    }
}
