/*
 * Manages the cart's discount rows, per-item batch numbers, shipping choice and the final save of
 * an edited order. InitializeDiscountItems builds DiscountItems from the discounts stored in the
 * cart. It subscribes to each row's changes so that any edit runs UpdateTotalAfterDiscount. That
 * method recomputes the discounted and rounded totals, writes the non-empty rows back to the cart
 * and then validates the order. Batch numbers picked through the batches page are flattened into
 * cart line items by SaveCartItemBatchesToCart. SaveOrderAsync validates, asks for confirmation,
 * saves all cart data, places the order and reports the outcome through
 * HandleTransactionResultAsync.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.SharedLibrary.Utils;
using FFImageLoading;
using Humanizer;
using MvvmCross;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using Stormlion.PhotoBrowser;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Adds a blank percentage row directly after the given row, so rows can be chained in the
        /// order the user builds them. A row not found in the list gives IndexOf -1, and the new
        /// row is then inserted at index 0.
        /// </summary>
        public void AddDiscountItem(OrderDiscountItemViewModel discountItem)
        {
            var currentIndex = DiscountItems.IndexOf(discountItem);

            var newDiscountItem = new OrderDiscountItemViewModel
            {
                CanAdd = true,
                CanDelete = true,
                CurrencySymbol = CurrencySymbol,
                DiscountType = "percentage",
                ParentViewModel = this,
            };
            DiscountItems.Insert(currentIndex + 1, newDiscountItem);
            // Without these subscriptions, edits to the new row would not reach the totals or the
            // stored cart discounts.
            this.OnChanged(newDiscountItem, () => newDiscountItem.DiscountType, () => UpdateTotalAfterDiscountWithValidation());
            this.OnChanged(newDiscountItem, () => newDiscountItem.DiscountValue, () => UpdateTotalAfterDiscountWithValidation());
        }

        /// <summary>
        /// Recomputes with validation on, because the parameter defaults to true. The removed row
        /// is dropped from the discounts saved back to the cart.
        /// </summary>
        public void DeleteDiscountItem(OrderDiscountItemViewModel discountItem)
        {
            DiscountItems.Remove(discountItem);
            UpdateTotalAfterDiscount();
        }

        /// <summary>
        /// Builds the rows with manual discounts first and then inserts coupon rows at indexes
        /// 0..n-1, so coupons come first in their stored order. For example, manual [A, B] with
        /// coupons [C1, C2] gives [C1, C2, A, B]. Only one row, the first coupon or else the first
        /// manual row, is set to show the total.
        /// </summary>
        private void InitializeDiscountItems()
        {
            var discountItemViewModels = new List<OrderDiscountItemViewModel>();
            var discountItems = _cart.GetCartDiscounts(CartName) ?? new List<Discount>();
            var nonCouponDiscount = discountItems?.Where(i => i.IsFromCoupon is false)?.ToList() ?? new List<Discount>();
            var hasCoupon = discountItems?.Any(i => i.IsFromCoupon is true) ?? false;

            // if there is no manual discount then we need to initialize a blank discount item
            if (nonCouponDiscount?.Any() is false)
            {
                // Gives the user one editable row even when the cart holds only coupons or no
                // discounts. Blank rows are not saved back, because UpdateTotalAfterDiscount keeps
                // only non-zero values and coupons.
                nonCouponDiscount.Add(new Discount());
            }

            for (int i = 0; i < nonCouponDiscount.Count; i++)
            {
                var discount = nonCouponDiscount[i];
                var discountItem = new OrderDiscountItemViewModel
                {
                    CanAdd = true,
                    CurrencySymbol = CurrencySymbol,
                    DiscountLevel = discount?.Level ?? 0,
                    DiscountName = discount?.Name ?? string.Empty,
                    DiscountType = discount?.Type ?? "percentage",
                    DiscountValue = discount?.Value ?? decimal.Zero,
                    ParentViewModel = this,
                };

                // if there is no coupon applied, then the first item shows the total and the others can be deleted.
                if (hasCoupon is false)
                {
                    // The first manual row cannot be deleted, so at least one manual row always
                    // stays. Its TaxInclusiveTotal is refreshed each time Total changes.
                    if (i is 0)
                    {
                        discountItem.ToShowTotal = true;
                        this.OnChanged(this, () => Total, () =>
                        {
                            discountItem.TaxInclusiveTotal = TaxInclusiveTotal;
                        }, true);
                    }
                    else
                    {
                        // When a coupon exists, this branch is skipped and no manual row is marked
                        // deletable.
                        discountItem.CanDelete = true;
                    }
                }

                discountItemViewModels.Add(discountItem);
                this.OnChanged(discountItem, () => discountItem.DiscountType, () => UpdateTotalAfterDiscountWithValidation());
                this.OnChanged(discountItem, () => discountItem.DiscountValue, () => UpdateTotalAfterDiscountWithValidation(), TimeSpan.FromMilliseconds(1));
                // These subscriptions are made once per row, here at initialisation and in
                // AddDiscountItem. They are not removed when a row is deleted.
                this.OnChanged(discountItem, () => discountItem.TaxInclusiveTotal, () => UpdateTotalAfterDiscountWithValidation());
            }

            // This loop places the coupon discounts at the top of the list
            var couponDiscountItems = discountItems?.Where(i => i.IsFromCoupon is true)?.ToList() ?? new List<Discount>();
            for (int i = 0; i < couponDiscountItems.Count; i++)
            {
                var coupon = couponDiscountItems[i];
                var discountItem = ToOrderDiscountItemViewModel(coupon, isCouponRelated: true);
                // Inserting at i rather than 0 keeps the coupons in their stored order above the
                // manual rows.
                discountItemViewModels.Insert(i, discountItem);

                // The first coupon row takes the total display, because it now sits at the top of
                // the list.
                if (i is 0)
                {
                    discountItem.ToShowTotal = true;
                    this.OnChanged(this, () => Total, () =>
                    {
                        discountItem.TaxInclusiveTotal = TaxInclusiveTotal;
                    }, true);
                }
            }

            DiscountItems = discountItemViewModels.ToObservableCollection();
        }

        /// <summary>
        /// Maps a stored discount to a row, falling back to level 0, an empty name, "percentage"
        /// and zero. Coupon rows are locked against adding, deleting and editing, so their values
        /// come only from the coupon.
        /// </summary>
        private OrderDiscountItemViewModel ToOrderDiscountItemViewModel(Discount discount, bool isCouponRelated = false)
        {
            var discountItem = new OrderDiscountItemViewModel
            {
                CanAdd = true,
                CurrencySymbol = CurrencySymbol,
                DiscountLevel = discount?.Level ?? 0,
                DiscountName = discount?.Name ?? string.Empty,
                DiscountType = discount?.Type ?? "percentage",
                DiscountValue = discount?.Value ?? decimal.Zero,
                ParentViewModel = this,
                CouponItem = discount.Coupon,
                IsFromCoupon = discount.IsFromCoupon,
            };

            if (isCouponRelated is true)
            {
                discountItem.CanAdd = false;
                discountItem.CanDelete = false;
                discountItem.IsEditable = false;
            }

            return discountItem;
        }

        /// <summary>
        /// These toggles flip visibility rather than setting it. If a popup is already visible, the
        /// call hides it even when it selects a different popup type.
        /// </summary>
        private void ToggleEditDiscount()
        {
            CurrentBottomPopup = PopupType.Discount;
            IsPopupVisible = !IsPopupVisible;
        }

        private void ToggleEditSalesReturnMainViewBottomPopup()
        {
            CurrentBottomPopup = PopupType.SalesReturnMainView;
            IsPopupVisible = !IsPopupVisible;
        }

        private void ToggleEditCartItemMainViewBottomPopup()
        {
            CurrentBottomPopup = PopupType.CartItemMainView;
            IsPopupVisible = !IsPopupVisible;
        }

        private void UpdateTotalAfterDiscountWithValidation()
        {
            UpdateTotalAfterDiscount(true);
        }

        /// <summary>
        /// Applies the rows top to bottom on a running total, so percentages compound. For example,
        /// a total of 200 with [10 percentage, 15 total] gives 200 - 20 = 180, then 180 - 15 = 165.
        /// Rows whose type is neither "percentage" nor "total" are ignored. The rounding difference
        /// on the undiscounted total is then added to the discounted result.
        /// </summary>
        private void UpdateTotalAfterDiscount(bool isOrderValidationEnabled = true)
        {
            // If redeem mode is enabled, then the no UI Updates will be sent
            if (IsRedeemMode || DiscountItems.IsNullOrEmpty())
            {
                return;
            }

            // Setting the first item's total top because it should be same as the original total (i.e. before any discount, coupon, or rounding adjustment is applied)
            DiscountItems.First().TaxInclusiveTotal = TaxInclusiveTotal;

            // Starts from the undiscounted tax-inclusive total, so the first row's percentage
            // applies to the full amount.
            var runningTotal = DiscountItems.First().TaxInclusiveTotal;

            foreach (var discountItem in DiscountItems)
            {
                if (discountItem.DiscountType == "percentage")
                {
                    var percentage = discountItem.DiscountValue;
                    var percentageValue = runningTotal * percentage / 100;
                    runningTotal -= percentageValue;
                }
                else if (discountItem.DiscountType == "total")
                {
                    var totalDiscountValue = discountItem.DiscountValue;
                    runningTotal -= totalDiscountValue;
                }
            }

            TotalTaxInclusiveAfterRoundingAdjustment = EnableRoundingAdjustments ? MathUtil.RoundToFiveCents(TaxInclusiveTotal) : TaxInclusiveTotal;
            TotalTaxExclusiveAfterRoundingAdjustment = EnableRoundingAdjustments ? MathUtil.RoundToFiveCents(Total) : Total;
            // Adjustment is the rounded minus the unrounded tax-inclusive total. It is zero when
            // rounding is disabled. For example, 200.03 rounding to 200.05 gives +0.02, turning
            // 165 into 165.02.
            RoundingAdjustment = TotalTaxInclusiveAfterRoundingAdjustment - TaxInclusiveTotal;

            // this is the final total after rounding adjustment
            // basically, we applied the discount on the original tax inclusive total and then apply the total of the rounding adjustment
            TaxInclusiveTotalAfterDiscount = runningTotal + RoundingAdjustment;
            // Both after-discount totals receive the same tax-inclusive figure. The tax-exclusive
            // rounded total computed above does not feed into them.
            TotalAfterDiscount = runningTotal + RoundingAdjustment;

            // Save the Discounts to cart
            var currentDiscounts = DiscountItems.Where(i => i.DiscountValue != decimal.Zero || i.IsFromCoupon is true).Select(item => ToDiscount(item)).ToList();

            _cart.UpdateCartDiscounts(currentDiscounts, CartName);

            // Validate order
            if (isOrderValidationEnabled is true)
            {
                // Validation runs after the discounts are saved, so it sees the updated cart. The
                // UI state is refreshed only when errors come back.
                SaveCheckoutAddonThenValidateOrderViaApi();
                if (PlaceOrderErrorMessages.Any())
                {
                    UpdateCartUiState();
                }
            }

            RaisePropertyChanged(() => HasRoundingAdjustment);
        }

        private Discount ToDiscount(OrderDiscountItemViewModel discountItem)
        {
            var value = new Discount(discountItem.DiscountLevel, discountItem.DiscountName, discountItem.DiscountType, discountItem.DiscountValue)
            {
                Coupon = discountItem.CouponItem,
                IsFromCoupon = discountItem.IsFromCoupon,
            };

            return value;
        }

        /// <summary>
        /// Chooses the branch whose stock applies to this cart. Carts whose name contains "_Edit"
        /// use the branch from the navigation parameter. Otherwise a stored from-branch of 0 stands
        /// for the current branch and falls back to the to-branch id. For example, from 0 and to 7
        /// gives 7, while from 3 gives 3.
        /// </summary>
        private int GetBranchId()
        {
            // When the CartName contains "_Edit", it denotes that the cart is from existing sales order
            // For ViewOrder, we only allow users to view the FromBranchId
            if (CartName.Contains("_Edit"))
            {
                return InitialParameter.FromBranchId;
            }
            else
            {
                if (_cart.HasFromBranch(CartName))
                {
                    var fromBranchId = _cart.GetCartFromBranchId(CartName);

                    // in this case the cart contains a branch to be fulfilled but that branch is actually the current branch, so we need to get the toBranch id.
                    if (fromBranchId is 0)
                    {
                        return _cart.GetCartToBranchId(CartName);
                    }
                    else
                    {
                        return fromBranchId;
                    }
                }
                else
                {
                    return _cart.GetCartToBranchId(CartName);
                }
            }
        }

        /// <summary>
        /// Always reads "MainCart", whatever CartName is. Unlike GetBranchId, it returns a stored
        /// from-branch id as is, even when it is 0.
        /// </summary>
        private int GetBranchIdFromMainCart()
        {
            if (_cart.HasFromBranch("MainCart") is false)
            {
                return _cart.GetCartToBranchId("MainCart");
            }
            else
            {
                return _cart.GetCartFromBranchId("MainCart");
            }
        }

        /// <summary>
        /// Runs in the background and rejects non-variable products with an alert before
        /// navigating. The batch list is built for the item's selected variation at the branch from
        /// GetBranchId.
        /// </summary>
        private void SelectItemBatch(CartItemViewModel item)
        {
            RunInBackground(async () =>
            {
                if (item.Product.IsVariable is false)
                {
                    await Dialog.AlertAsync(AppResource.OnlyVariableProductIsSupportedNow);
                    return;
                }

                var branchId = GetBranchId();
                var variation = item.SelectedVariation;

                await EnsureSingleNavigationAsync(async () =>
                {
                    var result = await Navigation.Navigate<BatchesViewModel, BatchesParameter, BatchesResult>(new BatchesParameter
                    {
                        PossibleBatchNumbers = _productIntegrity.GetPossibleBatchNumbers(variation, branchId),
                        SelectedBatchNumber = item.BatchNumber,
                    });

                    // A null result means the page closed without a choice, so the current batch
                    // number is kept.
                    if (result is null)
                    {
                        return;
                    }

                    item.BatchNumber = result.BatchNumber;
                });
            });
        }

        /// <summary>
        /// Flattens items into cart line items, adding each package child after its parent with
        /// PackageParentId set to the parent's CartItemId. Nothing is written when batches cannot
        /// be selected.
        /// </summary>
        private void SaveCartItemBatchesToCart()
        {
            if (CanSelectBatches is false)
            {
                return;
            }

            var cartLineItems = new List<CartLineItem>();
            foreach (var item in Items)
            {
                cartLineItems.Add(new CartLineItem { Id = item.CartItemId, BatchNumber = item.BatchNumber });
                if (item.IsPackageParent)
                {
                    foreach (var packageItem in item.PackageItems)
                    {
                        cartLineItems.Add(new CartLineItem { Id = packageItem.CartItemId, PackageParentId = item.CartItemId, BatchNumber = packageItem.BatchNumber });
                    }
                }
            }

            _cart.AddOrUpdateCartItemsBatchNumber(cartLineItems, CartName);
        }

        /// <summary>
        /// Products are de-duplicated by Id before the selected terms are expanded into full
        /// contents. A missing user passes a null id.
        /// </summary>
        private void InitializePdfTemplateSelectedTermsConditions()
        {
            var cartProducts = Items.Select(i => i.Product).DistinctBy(p => p.Id).ToList();
            var selectedList = _cart.GetPdfTemplateSelectedContents(CartName);
            var pdfTemplate = _termConditionsService.GetFullSelectedTermConditionsContents(selectedList, SelectedUser.User?.Id, cartProducts);
            SelectedTermsConditions = pdfTemplate;
        }

        private async Task GoToTermsAndConditionsAsync()
        {
            var result = await Navigation.Navigate<TermsConditionsViewModel, TermsConditionsParameter, WpCloudPdfTemplate>(new TermsConditionsParameter
            {
                PdfTemplate = SelectedTermsConditions,
            });

            // A null result keeps the previous selection.
            if (result != null)
            {
                SelectedTermsConditions = result;
            }
        }

        /// <summary>
        /// Order of checks: CanProceed, then API validation, then the confirmation dialog. Any
        /// validation error refreshes the UI and stops before the user is asked.
        /// </summary>
        private async Task SaveOrderAsync()
        {
            if (CanProceed is false)
            {
                return;
            }

            SaveCheckoutAddonThenValidateOrderViaApi();

            // Guards the following Any() call, which would throw on a null collection.
            if (PlaceOrderErrorMessages == null)
            {
                PlaceOrderErrorMessages = new ObservableCollection<string>();
            }

            if (PlaceOrderErrorMessages.Any())
            {
                UpdateCartUiState();
                return;
            }

            var isConfirmed = await Dialog.ConfirmAsync(AppResource.SaveAllEditsMessage, AppResource.SaveAllEdits);

            if (isConfirmed is false)
            {
                return;
            }

            RunInBackground(async () =>
            {
                // Saves all cart information first, so that GetCartFromRam builds the order from
                // the latest state.
                await SaveAllCartInformationAsync();
                var wpOrder = GetCartFromRam();
                wpOrder.ToOverwriteLineItems = ToOverwriteLineItemsInEditMode;
                // CreatedBy is cleared before sending. IsEditMode selects updating the existing
                // order.
                wpOrder.CreatedBy = null;
                var result = await _transaction.PlaceOrderAsync(wpOrder, isExistingOrderUpdateEnabled: IsEditMode, cartParameter: InitialParameter);
                await HandleTransactionResultAsync(result, AppResource.OrderUpdatedSuccessful, AppResource.OrderPlacingFailedDueToInternetMessage);
            });
        }

        /// <summary>
        /// Success and internet failure both send "ShouldCloseViewsAfterPlacingOrder". Other
        /// failures keep the views open, show the exception message and record an analytics error.
        /// The success message is formatted with the order id as its first argument. A result with
        /// none of the three flags set does nothing.
        /// </summary>
        private async Task HandleTransactionResultAsync(TransactionResult<WpOrder> result, string successfulMessage, string failMessage)
        {
            if (result.IsSuccessful)
            {
                var wpOrder = result.Value;
                MessagingCenter.Send<object>(this, "ShouldCloseViewsAfterPlacingOrder");
                successfulMessage = string.Format(successfulMessage, wpOrder.Id);
                Dialog.ShowToast(successfulMessage);
            }
            else if (result.IsFailedDueToInternet)
            {
                MessagingCenter.Send<object>(this, "ShouldCloseViewsAfterPlacingOrder");
                await Dialog.AlertAsync(failMessage, AppResource.NoInternet);
            }
            else if (result.IsFailed)
            {
                var exception = result.Exception;
                await Dialog.AlertAsync(exception.Message, AppResource.Oops);
                AnalyticsServiceUtil.TrackError(Analytics, InvalidOrderKey, exception.Message);
            }
        }

        /// <summary>
        /// Delivery is always offered. Self pickup is added only when the fee service allows it,
        /// and each label is humanised and upper-cased.
        /// </summary>
        private void SelectShippingMethodOption()
        {
            var actionSheetConfig = new ActionSheetConfig();

            actionSheetConfig
            .SetTitle(AppResource.ChooseShippingMethod)
            .SetCancel(AppResource.Cancel)
            .Add(ShippingMethodOption.Delivery.Humanize().ToUpper(), () =>
            {
                SelectedShippingMethodOption = ShippingMethodOption.Delivery;
            });

            if (_feeService.IsPickupAllowed())
            {
                actionSheetConfig.Add(ShippingMethodOption.SelfPickUp.Humanize().ToUpper(), () =>
                {
                    SelectedShippingMethodOption = ShippingMethodOption.SelfPickUp;
                });
            }
            Dialog.ActionSheet(actionSheetConfig);
        }

        /// <summary>
        /// Shipping lines are refreshed first, so CartShippingLines is current when stored.
        /// Delivery passes the delivery address and the selected line option, while self pickup
        /// passes no address and no option. InsuranceLines is then reloaded from the cart, so the
        /// view model holds what the cart stored.
        /// </summary>
        private async Task SaveAllShippingAndInsuranceRelatedDetailsToCartAsync()
        {
            await UpdateSelectedShippingLinesAsync();

            if (SelectedShippingMethodOption is ShippingMethodOption.Delivery)
            {
                _cart.UpdateAllShippingAndInsuranceRelatedDetails(
                    CartName,
                    DeliveryWpAddress,
                    ShippingMethodOption.Delivery,
                    CartShippingLines,
                    InsuranceLines,
                    null,
                    IsEditMode,
                    SelectedShippingLineOption);
            }
            else
            {
                _cart.UpdateAllShippingAndInsuranceRelatedDetails(
                    CartName,
                    null,
                    ShippingMethodOption.SelfPickUp,
                    CartShippingLines,
                    InsuranceLines,
                    null,
                    IsEditMode);
            }

            InsuranceLines = _cart.GetInsuranceLines(CartName);
        }
    }
}
