/*
 * Handles a tap on an order row in a background run. It rejects rows without a product, turns the
 * row into a line item, and opens either the inventory forecast or the product details page. The
 * details page's onSelected callback carries the edit back: generic rows are replaced or removed
 * in Items, and a deletion goes to SelectProductDetailsCommand. Otherwise the page is popped, the
 * row's fields are copied from the edited item, and the order is re-placed, finished as a bundle
 * selection, or only re-totalled, depending on OrderId.
 */
using Alvevo.Arclight.Base.Core.Comparers;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Polly;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    // Left out of the build (Compile Remove): the direct version's own row-details flow, written
    // for another framework (SelectionProductDetailsPageViewModel, ViewModelNavigationManager,
    // _eventBroker, PerformancePrice, CartItem.FromLineItem). In the build, SelectItem in
    // OrderViewModelDirect.LineItemsPrintAndPlaceOrder.cs opens the row through OrderViewModel.OnSelectingItem instead.
    public partial class OrderViewModelDirect
    {
        private void SelectItem(LineItemViewModel item)
        {
            RunInBackground(async () =>
            {
                if (item.Product == null)
                {
                    // A row without a product is reported and nothing opens.
                    HandleExceptionAsync(new Exception(AppResource.LineItemIsInvalid), true);
                    return;
                }

                // Working copy of the row; the redeem and weight adjustments below change this
                // copy before it goes to the details page.
                var cartItem = item.ToLineItem(_orderRepository);

                if (item.IsRedeemPointVisible)
                {
                    cartItem.QuantityDecimalPlaces = cartItem.ToWpLineItem().RedeemPointsQuantityDecimalPlaces();
                }

                if (item.IsWeightVisible)
                {
                    cartItem.Weight = cartItem.AssumableProductWeight;
                }

                // Schedulable rows open the forecast page and stop here, before
                // _shouldShowProductDetails is checked.
                if (item.IsSchedulableQuantityVisible)
                {
                    await ViewModelNavigationManager.NavigateToInventoryForecastPageAsync(item.Product);
                    return;
                }

                // With details turned off the tap ends here, and the adjusted cartItem is dropped
                // because it is only a local.
                if (!_shouldShowProductDetails)
                {
                    return;
                }

                // Read before navigating, so the flag written to the row reflects the mode at tap
                // time even if Mode changes while the details page is open.
                bool isItemRedeemable = Mode == Mode.Redeem;
                var orderItem = CartItem.FromLineItem(cartItem);
                var performancePrice = new PerformancePrice(Settings.CloudSettings.SettingsPerformance);

                orderItem.BundleItems = performancePrice.CalculateBundleProductPerformancePriceAndUpdatePriceLabel(orderItem);

                // Used only for the isBundleProductItem flag passed to the details page.
                var originalLineItem = OrderLineItem.ToLineItem(_orderRepository);

                await Navigation.NavigateToPageAsync(new SelectionProductDetailsPageViewModel(_eventBroker, item.CurrencySymbol, cartItem, onSelected: async (newlyCreatedCartItem) =>
                {
                    // Generic rows are located by inventory id rather than by reference, then
                    // removed or rebuilt in Items. Only an order that already has an id (OrderId >
                    // 0) also sends the change through _lineItemManageExecutor.
                    if (cartItem.IsGenericProduct)
                    {
                        var index = Items.IndexOf(item, l => l.Product.GetInventoryId() == cartItem.Product.GetInventoryId());

                        if (newlyCreatedCartItem.IsDeleted)
                        {
                            Items.RemoveAt(index);

                            if (OrderId > 0)
                            {
                                await _lineItemManageExecutor.ManageLineItemAsync(newlyCreatedCartItem.ToLineItem(_orderRepository));
                            }
                        }
                        else
                        {
                            var orderItem = newlyCreatedCartItem.ToLineItem(_orderRepository);
                            var lineItem = ToLineItemViewModel(orderItem, InitialParameter.CartMode);

                            Items[index] = lineItem;

                            if (OrderId > 0)
                            {
                                await _lineItemManageExecutor.ManageLineItemAsync(orderItem);
                            }
                        }

                        RaisePropertyChanged(() => Items);
                        UpdateTotalExecutor(Items);
                    }

                    // dynamic because two anonymous shapes with different members are assigned
                    // below; SelectProductDetailsCommand receives whichever one was built.
                    dynamic orderLineItems;

                    var newOrderLineItem = newlyCreatedCartItem.ToLineItem(_orderRepository);

                    if (_productIntegrity.CheckIsParentProduct(item.Product))
                    {
                        // For a parent product the new line item is built with the extra flag and
                        // keeps the existing unit price. For example, 12.50 on the order stays
                        // 12.50 even if the details page returned 10.00.
                        var existingOrderLineItem = OrderLineItem.ToLineItem(_orderRepository);

                        newOrderLineItem = newlyCreatedCartItem.ToLineItem(_orderRepository, true);
                        newOrderLineItem.UnitPrice = existingOrderLineItem.UnitPrice;

                        orderLineItems = new
                        {
                            isDeleted = newlyCreatedCartItem.IsDeleted,
                            existingOrderLineItem,
                            newOrderLineItem
                        };
                    }
                    else
                    {
                        orderLineItems = new
                        {
                            isDeleted = newlyCreatedCartItem.IsDeleted,
                            orderLineItem = newOrderLineItem
                        };
                    }

                    // A deletion is handed on in full and skips the row update below; the details
                    // page is not popped here.
                    if (newlyCreatedCartItem.IsDeleted)
                    {
                        SelectProductDetailsCommand(orderLineItems);
                        return;
                    }

                    // The row fields are changed only after the details page has been popped and a
                    // further 200 ms has passed.
                    await Navigation.PopAsync();
                    await Task.Delay(200);

                    item.Quantity = newOrderLineItem.Quantity;
                    item.ProductRegularPrice = newOrderLineItem.GetUnitPriceBeforeDiscount();
                    item.ProductTaxInclusiveRegularPrice = newOrderLineItem.GetTaxInclusiveUnitPriceBeforeDiscount();
                    item.DateOfDelivery = newlyCreatedCartItem.DateOfDelivery;
                    item.Remark = newOrderLineItem.GetLineItemRemark();

                    // Generic products keep their batch number. Other products take the batch
                    // picked on the details page if they are batch-tracked by product id, and the
                    // product's own batch number if not.
                    if(!newOrderLineItem.IsGenericProduct())
                    {
                        item.BatchNumber = OrderLineItem.IsBatchProductByProductId ? newlyCreatedCartItem.BatchItem?.BatchNumber : item.Product.BatchNumber;
                    }

                    // Serial-tracked products take the picked serials (null when none were
                    // picked); all others get an empty list.
                    item.SerialNumbers = OrderLineItem.IsSerialProductByProductId ? newlyCreatedCartItem.SerialItems?.Select(i => i.SerialNumber).ToList() : new List<string>();
                    item.IsPackageParent = OrderLineItem.IsPackageParentByProductId;
                    item.DeliveryAddress = newlyCreatedCartItem.Address;
                    item.UnitRedeemPoints = newOrderLineItem.UnitRedeemPoints;
                    item.IsRedeemMode = isItemRedeemable;
                    item.CountQuantity = newlyCreatedCartItem.ToWpLineItem().GetMetaValueBasedOnKey("count_quantity");
                    item.CountUom = newlyCreatedCartItem.ToWpLineItem().GetMetaValueBasedOnKey("count_uom");

                    // A saved order re-places itself through PlaceOrderExecutor, except bundle
                    // rows, which end in BundleSelectionCompleted instead. An unsaved order only
                    // recomputes its totals.
                    if (OrderId > 0)
                    {
                        if (item.Product.IsBundle)
                        {
                            BundleSelectionCompleted();
                            return;
                        }

                        PlaceOrderExecutor();
                    }
                    else
                    {
                        UpdateTotal();
                    }
                }, productSelectedQuantity: item.Quantity, isBundleProductItem: originalLineItem.IsBundleItem));
            }, false);
        }
    }
}
