using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary;
using Alvevo.SharedLibrary.ExtensionMethods;
using Force.DeepCloner;
using MoreLinq;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

using Plugin.Media;
using Plugin.Media.Abstractions;
using Humanizer;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Stormlion.PhotoBrowser;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        public delegate void DeleteSwipeClosed();

        /// <summary>
        /// Builds the order from the current cart and opens the order detail page; the close-views
        /// message is sent after the guarded navigation has finished.
        /// </summary>
        public async Task GoToOrderPage()
        {
            WpOrder order = await _cart.GetOrderFromCart();

            await base.EnsureSingleNavigationAsync(async () =>
            {
                if (this.Session.Supplier.IsFfm)
                {
                    // For this supplier type the order is flagged as being created unless the cart
                    // was opened to edit an existing order.
                    order.IsCreating = InitialParameter.Mode != Mode.Edit;
                }

                OrderParameter p = new OrderParameter(order) { CartName = CartName };

                await Navigation.GoToOrderDetailPageAsync(p, true);
            });


            MessagingCenter.Send<object>(this, "ShouldCloseViewsAfterPlacingOrder");
        }

        /// <summary>
        /// Opens item details on deep clones of the product and cart line, so edits made there
        /// reach the cart only through the returned update; a null result leaves the line
        /// unchanged.
        /// </summary>
        public async Task ItemSelected(CartItemViewModel originalCartItem)
        {
            await base.EnsureSingleNavigationAsync(async () =>
            {
                Dialog.ShowLoading();
                Mode salesReturnMode = Mode.DefaultView;

                // Each sales return validation mode maps to its own item details mode; outside
                // sales return mode the default view is passed.
                if (IsSalesReturnMode)
                {
                    switch (SalesReturnValidationMode)
                    {
                        case SalesReturnValidationMode.None:
                        case SalesReturnValidationMode.Basic:
                            salesReturnMode = Mode.SalesReturn;
                            break;
                        case SalesReturnValidationMode.NoneWithPrice:
                            salesReturnMode = Mode.SalesReturnNoneWithPrice;
                            break;
                        case SalesReturnValidationMode.DocumentBinding:
                            salesReturnMode = Mode.SalesReturnDocumentBinding;
                            break;
                    }
                }

                var updatedCartLineItem = await Navigation.Navigate<ItemDetailsViewModel, ItemDetailsParameter, CartLineItemUpdate>(new ItemDetailsParameter()
                {
                    CartName = CartName,
                    Product = originalCartItem.Product.DeepClone(),
                    Mode = Mode.Edit,
                    SalesReturnMode = salesReturnMode,
                    CartLineItem = originalCartItem.CartLineItem.DeepClone()
                });

                if (updatedCartLineItem != null)
                {
                    var cartLineItem = updatedCartLineItem.CartLineItem;

                    if (updatedCartLineItem.IsDeleted)
                    {
                        // When editing, the last remaining line cannot be deleted, so the order
                        // always keeps at least one line.
                        if(Items.Count == 1 && IsEditMode)
                        {
                            Dialog.ShowToast(AppResource.DeleteLastItemErrorMessage);
                            return;
                        }

                        this._cart.RemoveFromCart(originalCartItem.CartItemId, CartName);
                        this.Items.Remove(originalCartItem);
                    }
                    else
                    {
                        // These values are copied from the line as shown in the cart, so whatever
                        // item details returned for them is replaced by the cart's values.
                        cartLineItem.BatchNumber = originalCartItem.BatchNumber;
                        cartLineItem.Remark = originalCartItem.Remark;
                        cartLineItem.ReturnReason = originalCartItem.ReturnReason;
                        cartLineItem.ToLocation = originalCartItem.ToLocation;
                        cartLineItem.SerialNumbers = originalCartItem.SerialNumbers;
                        cartLineItem.ShippingAddress = originalCartItem.ShippingAddress;
                        cartLineItem.SelectedIncotermType = originalCartItem.SelectedIncotermType;
                        cartLineItem.SelectedIncotermFrom = originalCartItem.SelectedIncotermFrom;
                        cartLineItem.SelectedIncotermTo = originalCartItem.SelectedIncotermTo;
                        cartLineItem.TradeAgreementValidationModel = originalCartItem.TradeAgreementValidationModel;

                        if (cartLineItem.IsChild)
                        {
                            // A package child takes its quantity from the matching child entry
                            // stored on its parent line; this expects the parent line to be
                            // present in Items.
                            var parent = Items.FirstOrDefault(x => x.CartLineItem.Id == cartLineItem.PackageParentId).CartLineItem.PackageChildren.FirstOrDefault(c => c.Id == cartLineItem.Id);
                            cartLineItem.Quantity = parent.Quantity;
                        }

                        _cart.UpdateCartItem(cartLineItem, CartName);

                        var customer = this.Session.SelectedCustomer;
                        var branchId = GetBranchId();

                        var newCartItemViewModel = this.ToCartItemViewModel(cartLineItem, customer, branchId, false, null, isUpdatingExchangeRate: false);

                        this.ApplyAllCouponsOnCartItem(newCartItemViewModel);

                        // The new view model replaces the old one by cart item id, so the line
                        // keeps its position in the list.
                        this.Items.Replace(i => i.CartItemId == newCartItemViewModel.CartItemId, newCartItemViewModel);


                        if (cartLineItem.IsParent)
                        {
                            // Child view models are matched to the old ones by index, which
                            // assumes the package keeps the same children in the same order.
                            var oldCartItemViewModel = Items.First(i => i.CartItemId == newCartItemViewModel.CartItemId || i.PackageItems.Any(child => child.CartItemId == newCartItemViewModel.CartItemId));
                            for (int index = 0; index < newCartItemViewModel.PackageItems.Count; index++)
                            {
                                var oldChildCartItemViewModel = oldCartItemViewModel.PackageItems[index];
                                var newChildCartItemViewModel = newCartItemViewModel.PackageItems[index];
                                // A child's shown quantity is its per-package quantity times the
                                // parent quantity, e.g. 2 per package with 3 packages shows 6.
                                newChildCartItemViewModel.Quantity *= cartLineItem.Quantity;
                                this.Items.Replace(i => i.CartItemId == oldChildCartItemViewModel.CartItemId, newChildCartItemViewModel);
                            }
                        }

                        // An individually priced child changes the package total, so the parent's
                        // prices are rebuilt as the sum of child price times quantity and marked
                        // as edited.
                        if (cartLineItem.IsChild && cartLineItem.IsPricedIndividually)
                        {
                            var cartItem = _cart.GetCartItemById(newCartItemViewModel.CartLineItem.PackageParentId, this.CartName);

                            // Example: children at 5 x 2 and 10 x 1 give a parent regular price of
                            // 20.
                            cartItem.ProductRegularPrice = cartItem.PackageChildren.Sum(p => p.ProductRegularPrice * p.Quantity);
                            cartItem.ProductUnitPrice = cartItem.PackageChildren.Sum(p => p.ProductUnitPrice * p.Quantity);
                            cartItem.IsPriceEdited = true;
                            _cart.UpdateCartItem(cartItem, this.CartName);
                            var parentCartItemViewModel = this.ToCartItemViewModel(cartItem, customer, branchId);

                            this.Items.Replace(i => i.CartItemId == parentCartItemViewModel.CartItemId, parentCartItemViewModel);
                        }

                        // Subscriptions are dropped and set up again so that the replaced view
                        // models are watched and the removed ones are not.
                        UnsubscribeToChangesToItems();

                        if (IsSalesReturnMode)
                        {
                            SubscribeToChangesToItemsSalesReturn();
                        }
                        else
                        {
                            SubscribeToChangesToItems();
                        }

                        PrintingService.PrintDebugInfo("todo: debug: cart: on select");

                        Update();
                    }
                }
            });
        }

        /// <summary>
        /// The chosen date keeps the current pickup time of day, or the minimum pickup time when
        /// none is set; pickup dates cannot fall before the minimum pickup time and delivery dates
        /// cannot fall before today.
        /// </summary>
        public async Task SelectPickupOrDeliveryDate()
        {
            var minDate = this.IsPickupMethodSelected ? this.MinimumPickupDateTime : DateTime.Today;
            var store = this.CartPickupDetails.Store;
            var dateResult = await this.Dialog.GetDateAsync(this.IsPickupMethodSelected ? this.CartPickupDetails.PickupDateTime : this.PreferredDeliveryDate, minDate);
            if (dateResult.IsSuccessful)
            {
                if (this.IsPickupMethodSelected)
                {
                    var time = this.CartPickupDetails?.PickupDateTime?.TimeOfDay ?? this.MinimumPickupDateTime.TimeOfDay;
                    var date = dateResult.Value.Date;
                    var dateWithTime = new DateTime(date.Year, date.Month, date.Day) + time;
                    if (dateResult.IsSuccessful)
                    {
                        if (store?.ClosesOn != null)
                        {
                            // Closed days are matched by searching each ClosesOn entry for the
                            // English day name, ignoring case, so an entry such as "Sunday" blocks
                            // every Sunday.
                            var dayOfWeekString = date.DayOfWeek.ToString();
                            if (store?.ClosesOn?.Any(i => i.Contains(dayOfWeekString, StringComparison.OrdinalIgnoreCase)) == true)
                            {
                                // On a closed day the alert is shown and the pickup date stays as
                                // it was.
                                this.Dialog.Alert(AppResource.PickupDateErrorMessage, AppResource.InvalidDate, null);
                                return;
                            }
                        }

                        this.CartPickupDetails.PickupDateTime = dateWithTime;
                        this.UpdatePickupDetails();
                    }
                }
                else
                {
                    if (dateResult.IsSuccessful)
                    {
                        this.PreferredDeliveryDate = dateResult.Value.Date;
                    }
                }
            }
        }
    }
}
