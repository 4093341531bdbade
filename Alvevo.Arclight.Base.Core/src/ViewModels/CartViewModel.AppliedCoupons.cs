/*
 * Handles the cart's coupons: it loads the coupons saved with the cart, checks and applies a typed
 * code, removes a coupon after the user confirms, and shows the result as a notification that
 * hides itself. Fixed-cart coupons become a discount row in DiscountItems. Every other coupon type
 * is applied to each line item: the item's unit price is rebuilt from the product price history
 * service and recorded in the item's AppliedCoupons. Applying a code runs in the background, while
 * changes to the bound collections go through RunInForeground. After a change, the UI state is
 * refreshed and the coupon list is saved back to the cart under CartName. Back navigation, view
 * appearing and the filter popup toggle are handled here too.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Engagement;
using Alvevo.Arclight.Base.Core.Models.Alvevo.ProductPriceHistory;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.ProductPriceHistory;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Rebuilds AppliedCoupons from the coupon line items stored in the cart. The new list is
        /// built first and swapped in with Clear and then AddRange, so the bound collection is
        /// never seen half-filled. Each coupon goes through ApplyCouponOnAllCartItems with the
        /// initializing flag set. That call returns at once for fixed-cart coupons, so here those
        /// are only listed and no discount row is made for them. The method runs synchronously
        /// despite its name.
        /// </summary>
        private void InitializeAppliedCouponsAsync()
        {
            var appliedCoupons = new ObservableCollection<CouponItemViewModel>();

            IList<WpCouponLineItem> coupons = _cart.GetCouponLineItems(CartName);

            if (coupons != null && coupons.Any())
            {
                foreach (var coupon in coupons)
                {
                    // Expired coupons are skipped entirely: they are neither applied to items nor
                    // put back into AppliedCoupons.
                    if (_coupon.IsCouponExpired(coupon.Coupon))
                    {
                        continue;
                    }

                    CouponItemViewModel couponItem = _coupon.ToCouponItemViewModel(coupon, CurrencySymbol, ShippingFee);
                    ApplyCouponOnAllCartItems(couponItem, true);
                    appliedCoupons.Add(couponItem);
                }
            }

            AppliedCoupons.Clear();
            AppliedCoupons.AddRange(appliedCoupons);
        }

        /// <summary>
        /// True only for the FixedCart discount type; every other type counts as per-item.
        /// </summary>
        private bool isAbsoluteCouponDiscountType(WpCouponLineItem coupon)
        {
            if (_coupon.GetCouponDiscountType(coupon.Coupon) == CouponDiscountType.FixedCart)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the success flag and the message, then shows the notification unless this is a
        /// minimum-stock-holding cart. After a five-second delay it hides the notification again,
        /// whether or not it was shown.
        /// </summary>
        private async Task DisplayCouponNotificationAsToasterAsync(bool isCouponApplied, string applyingCouponMessage)
        {
            IsCouponApplied = isCouponApplied;
            ApplyingCouponMessage = applyingCouponMessage;
            IsCouponNotificationVisible = !IsMinimumStockHoldingCart;
            await Task.Delay(5000);
            HideCouponNotificationCode();
        }

        /// <summary>
        /// Trims the typed code, fetches the current supplier's coupons and picks the matching one.
        /// The coupon service then checks it against the coupons already applied, the full coupon
        /// list and the selected customer. A rejected code changes nothing in the cart and only
        /// shows a failure notification.
        /// </summary>
        private void ApplyCouponCode()
        {
            RunInBackground(async () =>
            {
                var couponCode = CouponCode.Trim();

                IList<WpCoupon> coupons = await _fetch.GetCouponsAsync(CurrentSupplier);
                WpCoupon coupon = _coupon.GetCouponFromList(coupons, couponCode);
                string validationMessage = _coupon.GetCouponValidationMessage(coupon, AppliedCoupons, coupons, Session.SelectedCustomer);

                // An empty message means the code was accepted. Any other value, null included,
                // counts as a rejection and is shown as the notification text.
                if (!string.Empty.Equals(validationMessage))
                {
                    DisplayCouponNotificationAsToasterAsync(false, validationMessage);
                    return;
                }

                var couponVm = new CouponItemViewModel
                {
                    Coupon = coupon, CurrencySymbol = CurrencySymbol, ShippingFees = ShippingFee
                };

                // A fixed-cart coupon deducts its Amount once, as a document-level discount row.
                // Every other type is applied price by price to the line items.
                if (_coupon.GetCouponDiscountType(coupon) == CouponDiscountType.FixedCart)
                {
                    couponVm.CouponDeductionAmount = coupon.Amount;
                    ApplyAbsoluteCouponOnDocumentLevel(couponVm);
                }
                else
                    ApplyCouponOnAllCartItems(couponVm);

                // The coupon is added on the UI thread, and the price history is updated only
                // after it is in AppliedCoupons.
                RunInForeground(() =>
                {
                    AppliedCoupons.Add(couponVm);
                    UpdateCouponPriceHistory();
                }, false);

                // Refreshes the UI, saves the coupon list, clears the input and shows the code in
                // upper case, so "save10" appears as "SAVE10".
                UpdateCartUiState();
                SaveAppliedCouponsToCart();
                CouponCode = string.Empty;

                var message = string.Format(AppResource.CouponDiscountApplied, coupon.Code.ToUpper());
                DisplayCouponNotificationAsToasterAsync(true, message);
            });
        }

        /// <summary>
        /// Inserts the coupon's row at an index equal to the number of rows already marked
        /// IsFromCoupon. For example, with rows [coupon A, manual discount] the count is 1, so the
        /// new row lands between A and the manual discount. This keeps coupon rows grouped ahead of
        /// other rows for as long as they start grouped that way.
        /// </summary>
        private void ApplyAbsoluteCouponOnDocumentLevel(CouponItemViewModel couponVm, bool isInitializingCoupons = false)
        {
            RunInForeground(() =>
            {
                var discountCount = DiscountItems?.Where(i => i.IsFromCoupon)?.Count() ?? 0;
                var firstAbsoluteCoupon = ToOrderDiscountItemViewModel(couponVm);

                // When a usage restriction applies and the cart total after rounding is below the
                // coupon's minimum, the row is still added, but with a zero value.
                if (couponVm.CouponHasUsageRestrictions && !IsMinimumAmountRestrictionPassed(couponVm, TotalTaxInclusiveAfterRoundingAdjustment))
                    firstAbsoluteCoupon.DiscountValue = decimal.Zero;

                DiscountItems.Insert(discountCount, firstAbsoluteCoupon);
                UpdateTotalAfterDiscount();
            }, false);
        }

        /// <summary>
        /// Finds the coupon's row by coupon code and sets its value to the coupon's current
        /// deduction amount, then recomputes the total. It does nothing if there are no rows or no
        /// row matches. The index comes from a copied list, which has the same order, and is then
        /// used on DiscountItems itself.
        /// </summary>
        private void UpdateAbsoluteCouponInDiscountItems(CouponItemViewModel couponVm)
        {
            var discounts = DiscountItems.ToList();

            if (discounts.IsNullOrEmpty())
                return;

            var index = discounts.FindIndex(i => i.CouponItem != null && i.CouponItem.CouponCode.Equals(couponVm.CouponCode));

            if (index == -1)
                return;

            DiscountItems[index].DiscountValue = couponVm.CouponDeductionAmount;
            UpdateTotalAfterDiscount();
        }

        /// <summary>
        /// Builds a fixed discount row of type "total" that cannot be added to, deleted or edited,
        /// and links it back to the coupon and to this view model.
        /// </summary>
        private OrderDiscountItemViewModel ToOrderDiscountItemViewModel(CouponItemViewModel couponVm)
        {
            var discountItem = new OrderDiscountItemViewModel
            {
                CanAdd = false,
                CanDelete = false,
                CurrencySymbol = CurrencySymbol,
                DiscountType = "total",
                DiscountValue = couponVm.CouponDeductionAmount,
                CouponItem = couponVm,
                IsFromCoupon = true,
                IsEditable = false,
                ParentViewModel = this
            };

            // This count runs before the new row is inserted, so zero means the row being built
            // will be the first coupon row. That row takes the ToShowTotal flag from the first
            // non-coupon row that had it. It also gets an OnChanged call on Total whose action
            // copies TaxInclusiveTotal into the row.
            if ((DiscountItems?.Where(i => i.IsFromCoupon)?.Count() ?? 0) == 0)
            {
                var orderDiscount = DiscountItems?.FirstOrDefault(i => !i.IsFromCoupon && i.ToShowTotal);
                if (orderDiscount != null)
                    orderDiscount.ToShowTotal = false;

                discountItem.ToShowTotal = true;
                OnChanged(this, () => Total, () => discountItem.TaxInclusiveTotal = TaxInclusiveTotal, true);
            }

            return discountItem;
        }

        /// <summary>
        /// Nothing happens if the user declines. Otherwise the coupon is taken out of
        /// AppliedCoupons and out of the price history before either path runs. A document-level
        /// coupon only loses its discount row. A line-item coupon triggers a full recalculation of
        /// the items from the coupons that remain.
        /// </summary>
        private async Task RemoveAppliedCouponAsync(CouponItemViewModel couponVm)
        {
            if (!(await Dialog.ConfirmAsync(message: AppResource.RemoveCouponMessage, title: AppResource.DeleteCoupon)))
            {
                return;
            }

            AppliedCoupons.Remove(couponVm);
            RemoveCouponFromPriceHistory(couponVm);

            if (couponVm.IsOnDocumentLevel)
            {
                SaveAppliedCouponsToCart();
                UpdateCartUiState();
                HideCouponNotificationCode();
                await RaisePropertyChanged(() => AppliedCoupons);

                // Saving, the UI refresh and the property notification have already run, so an
                // early return here still leaves those done.
                if (DiscountItems.IsNullOrEmpty())
                    return;

                var couponCode = couponVm.CouponCode;
                var discountItem = DiscountItems.FirstOrDefault(i => i.CouponItem != null && i.CouponItem.CouponCode.Equals(couponCode));

                if (discountItem == null)
                    return;

                DeleteDiscountItem(discountItem);
                AssignDiscountItemTotal();
                return;
            }
            else
            {
                // UpdateItems runs first, then each remaining coupon is applied again in list
                // order, so the item prices reflect only the coupons still applied.
                UpdateItems();
                foreach (var coupon in AppliedCoupons)
                    ApplyCouponOnAllCartItems(coupon);

                // Once no coupons remain, each price-edited item that has discounts keeps only its
                // non-coupon discounts. Its unit price is then recomputed from the regular price
                // with those discounts. IsPriceChangedDisabled is set to true around the
                // assignment and cleared afterwards.
                if (AppliedCoupons.IsNullOrEmpty())
                    foreach (var cartItem in Items)
                    {
                        if (cartItem.IsPriceEdited && !cartItem.Discounts.IsNullOrEmpty())
                        {
                            cartItem.IsPriceChangedDisabled = true;

                            var discounts = cartItem.Discounts.Where(i => !(i is CouponDiscount)).ToList();
                            cartItem.Discounts = discounts.ToList();

                            var originalPrice = _lineItemDiscountService.GetProductUnitPriceAfterDiscount(
                                cartItem.ProductRegularPrice,
                                discounts,
                                cartItem.Product,
                                ShouldDisplayPriceInclusiveOfTax,
                                cartItem.TaxRate,
                                CurrencySymbol,
                                true,
                                cartItem.Quantity);

                            cartItem.ProductUnitPrice = originalPrice;
                            cartItem.IsPriceChangedDisabled = false;
                        }
                    }

                UpdateTotalAfterDiscount();
                SaveAppliedCouponsToCart();
                UpdateCartUiState();
                HideCouponNotificationCode();
                await RaisePropertyChanged(() => AppliedCoupons);
            }
        }

        /// <summary>
        /// Makes sure one row shows the total. If none does, the first row takes the flag and gets
        /// the same OnChanged hook on Total. It does nothing when some row already shows the total
        /// or when the list is empty.
        /// </summary>
        private void AssignDiscountItemTotal()
        {
            if (DiscountItems.Any(i => i.ToShowTotal))
                return;

            var firstDiscountItem = DiscountItems.FirstOrDefault();

            if (firstDiscountItem == null)
                return;

            firstDiscountItem.ToShowTotal = true;
            OnChanged(this, () => Total, () => firstDiscountItem.TaxInclusiveTotal = TaxInclusiveTotal, true);
        }

        private void HideCouponNotificationCode()
        {
            IsCouponNotificationVisible = false;
        }

        /// <summary>
        /// Fixed-cart coupons are ignored here. Every other coupon is passed to
        /// ApplyCouponOnCartLineItem for each cart item, along with the initializing flag.
        /// </summary>
        private void ApplyCouponOnAllCartItems(CouponItemViewModel coupon, bool isInitializingCoupons = false)
        {
            if (_coupon.GetCouponDiscountType(coupon.Coupon) == CouponDiscountType.FixedCart)
            {
                return;
            }

            Items.ForEach(cartItem => ApplyCouponOnCartLineItem(coupon, cartItem, isInitializingCoupons));
        }

        /// <summary>
        /// Applies one coupon to one item. A package parent gets its price from its children: if
        /// one child costs 4.00 with quantity 2 and another costs 3.00 with quantity 1, the
        /// parent's unit price becomes 11.00. A package child is priced only outside
        /// initialization. Afterwards a child's price is written back into the parent's stored
        /// package children, while any other item goes through UpdateItem.
        /// </summary>
        private void ApplyCouponOnCartItem(
            CouponItemViewModel couponVm,
            CartItemViewModel item,
            bool isInitializing = false,
            List<CartItemViewModel> cartItemsBasedOnRestriction = null)
        {
            if (_coupon.GetCouponDiscountType(couponVm.Coupon) == CouponDiscountType.FixedCart)
            {
                return;
            }

            //coupon.Coupon.ToExcludeNettPriceProducts - Exclude “cus_products_on_sale” coupon restriction
            if (couponVm.Coupon.ToExcludeNettPriceProducts)
            {
                if (item.Product.SalePrice.HasValue)
                    return;
            }

            if (couponVm.Coupon != null)
            {
                if (item.IsPackageParent)
                {
                    item.ProductUnitPriceBeforeApplyingLastCoupon = item.ProductUnitPrice;
                    item.PackageItems.ForEach(child => ApplyCouponOnCartLineItem(couponVm, child, isInitializing));
                    item.ProductUnitPrice = item.PackageItems.Sum(child => child.ProductUnitPrice * child.CartLineItem.Quantity);
                    item.ProductUnitPriceAfterApplyingAllCoupons = item.ProductUnitPrice;
                    item.Discounts = item.GetPackageParentDiscount();
                    item.RaisePropertyChanged(() => item.Total);
                }
                else
                {
                    var itemPrice = _coupon.GetCouponDiscountType(couponVm.Coupon) == CouponDiscountType.PercentProduct
                        ? GetCartItemUnitPrice(item)
                        : item.ProductUnitPrice;

                    // package child to be applied after parent for bundling
                    if ((item.IsPackageChild && !isInitializing) || !item.IsPackageChild)
                    {
                        // The restriction check is made once, from this item. Its result then
                        // applies to every item in cartItemsBasedOnRestriction when that list is
                        // given, and otherwise to this item alone.
                        if (couponVm.CouponHasUsageRestrictions)
                        {
                            bool isMinimumAmountRestrictionPassed = IsMinimumAmountRestrictionPassed(couponVm, item);

                            if (!cartItemsBasedOnRestriction.IsNullOrEmpty())
                                foreach (var cartItem in cartItemsBasedOnRestriction)
                                {
                                    UpdateCartItemCouponDeductionAmount(
                                        couponVm,
                                        cartItem,
                                        isMinimumAmountRestrictionPassed);
                                    cartItem.RaisePropertyChanged(() => cartItem.Total);
                                }
                            else
                                UpdateCartItemCouponDeductionAmount(
                                    couponVm,
                                    item,
                                    isMinimumAmountRestrictionPassed);
                        }
                        else
                        {
                            UpdateCartItemCouponDeductionAmount(couponVm, item);
                        }
                    }
                }
            }

            // While initializing, a package child only records its current price as the price
            // before the last coupon. The stored cart is not updated.
            if (item.IsPackageChild)
            {
                var cartPackageParentItem = _cart.GetCartItemById(item.CartLineItem.PackageParentId, CartName);
                var packageChildItem = cartPackageParentItem.PackageChildren.First(child => child.Id == item.CartItemId);

                if (isInitializing)
                {
                    item.ProductUnitPriceBeforeApplyingLastCoupon = item.ProductUnitPrice;
                }
                else
                {
                    packageChildItem.ProductUnitPrice = item.ProductUnitPrice;
                    _cart.UpdateCartItem(cartPackageParentItem, CartName);
                }
            }
            else
            {
                UpdateItem(item);
            }
        }

        /// <summary>
        /// Counts as enabled only when the minimum is above zero. A null coupon or a missing
        /// minimum is treated as zero, so the restriction is off.
        /// </summary>
        private bool IsMinimumAmountRestrictionEnabled(CouponItemViewModel couponVm)
        {
            return (couponVm.Coupon?.MinimumAmount ?? decimal.Zero) > decimal.Zero;
        }

        /// <summary>
        /// Package parents are skipped, since their price is summed from their children. If the
        /// minimum is met, the coupon is added to the item's price history. If not, it is removed
        /// from the history and from the coupon discounts. The three unit prices are then read back
        /// from the history, and the item's AppliedCoupons entry for this code is refreshed.
        /// </summary>
        private void UpdateCartItemCouponDeductionAmount(CouponItemViewModel couponVm, CartItemViewModel item, bool isMinimumAmountRestrictionPassed = true)
        {
            if (item.IsPackageParent)
                return;

            if (!isMinimumAmountRestrictionPassed)
            {
                RemoveCouponFromPriceHistory(couponVm, item);
                _productPriceHistoryService.RemoveCouponDiscount(item, couponVm);
            }
            else
            {
                AddCouponToPriceHistory(couponVm, item);
            }

            // The after-discount price of the latest coupon in the item's history, or zero if
            // there is none. When the minimum is met, this becomes both the current unit price and
            // the price after all coupons.
            var priorCouponDiscount = _productPriceHistoryService.GetLatestCoupon(item)?.ProductPriceAfterCouponDiscount ?? decimal.Zero;

            var mostPriorProductPrice = _productPriceHistoryService.GetMostPriorProductPrice(item);

            var applyingCouponList = new List<CouponItemViewModel>() { couponVm };
            // The same lookup, but limited to the coupon being applied. When the minimum fails,
            // its before and after prices are used, falling back to zero or to the most prior
            // product price if no entry remains.
            var applyingCouponDiscount = _productPriceHistoryService.GetLatestCoupon(item, applyingCouponList);

            var priceBeforeCouponApplied = applyingCouponDiscount?.ProductPriceBeforeCouponDiscount ?? decimal.Zero;
            var priceAfterCouponApplied = applyingCouponDiscount?.ProductPriceAfterCouponDiscount ?? decimal.Zero;

            item.ProductUnitPriceBeforeApplyingLastCoupon = isMinimumAmountRestrictionPassed
                ? mostPriorProductPrice
                : priceBeforeCouponApplied;

            item.ProductUnitPrice = isMinimumAmountRestrictionPassed
                ? priorCouponDiscount
                : applyingCouponDiscount != null
                    ? priceAfterCouponApplied
                    : mostPriorProductPrice;

            item.ProductUnitPriceAfterApplyingAllCoupons = isMinimumAmountRestrictionPassed
                ? priorCouponDiscount
                : priceAfterCouponApplied;

            AddOrUpdateAppliedCoupon(item, couponVm.Coupon.Code);
        }

        /// <summary>
        /// Checks the minimum against the item total that
        /// GetLineItemTotalBasedOnCouponUsageRestriction computes for this coupon.
        /// </summary>
        private bool IsMinimumAmountRestrictionPassed(CouponItemViewModel couponVm, CartItemViewModel item)
        {
            decimal lineItemTotal = GetLineItemTotalBasedOnCouponUsageRestriction(couponVm, item);
            return IsMinimumAmountRestrictionPassed(couponVm, lineItemTotal);
        }

        /// <summary>
        /// The comparison is inclusive: with a minimum of 50, a total of 50 passes and 49.99 fails.
        /// </summary>
        private bool IsMinimumAmountRestrictionPassed(CouponItemViewModel couponVm, decimal totalAmount)
        {
            // wordpress api returns minimum_amount as an empty string and convert to decimal value as zero
            if (couponVm.Coupon.MinimumAmount == decimal.Zero)
            {
                return true;
            }

            if (couponVm.Coupon.MinimumAmount <= totalAmount)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Line totals are unit price times quantity. With an after price of 8.00, a before price
        /// of 10.00 and quantity 3, the totals are 24.00 and 30.00.
        /// </summary>
        private void AddOrUpdateAppliedCoupon(CartItemViewModel cartItem, string couponCode)
        {
            var appliedCoupon =  new AppliedCoupon()
            {
                CouponCode = couponCode,
                LineItemTotalAfterCouponDiscount = cartItem.ProductUnitPriceAfterApplyingAllCoupons * cartItem.Quantity,
                LineItemTotalBeforeCouponDiscount = cartItem.ProductUnitPriceBeforeApplyingLastCoupon * cartItem.Quantity
            };

            // Entries are keyed by coupon code, so applying the same coupon again updates the
            // existing entry instead of adding a second one.
            var itemCoupon = cartItem.AppliedCoupons.FirstOrDefault(x => x.CouponCode == appliedCoupon.CouponCode);

            if (itemCoupon == null)
            {
                cartItem.AppliedCoupons.Add(appliedCoupon);
                return;
            }

            itemCoupon.LineItemTotalAfterCouponDiscount = appliedCoupon.LineItemTotalAfterCouponDiscount;
            itemCoupon.LineItemTotalBeforeCouponDiscount = appliedCoupon.LineItemTotalBeforeCouponDiscount;
        }

        /// <summary>
        /// A zero price before the last coupon means no coupon has touched the item yet, so the
        /// cart's regular price with discounts is used. Otherwise the current, already reduced unit
        /// price is used.
        /// </summary>
        private decimal GetCartItemUnitPrice(CartItemViewModel cartItem)
        {
            var cartItemRegularPrice = _cart.GetCartItemRegularPriceWithDiscounts(cartItem);

            return cartItem.ProductUnitPriceBeforeApplyingLastCoupon == decimal.Zero ? cartItemRegularPrice : cartItem.ProductUnitPrice;
        }

        /// <summary>
        /// An open popup is closed first and the back press counts as handled. In edit mode the
        /// method returns true at once and asks in the background whether to discard the edits; the
        /// view closes only if the user confirms. Otherwise it returns false.
        /// </summary>
        public override bool OnBack()
        {
            if (IsPopupVisible)
            {
                IsPopupVisible = false;
                return true;
            }

            if (IsEditMode)
            {
                RunInBackground(async () =>
                {
                    if (await Dialog.ConfirmAsync(AppResource.DiscardAllEditsMessage, AppResource.DiscardAllEdits))
                    {
                        await Navigation.Close(this);
                    }
                });
                return true;
            }

            return false;
        }

        public override void ViewAppearing()
        {
            // The cart service's flag is set before the base handler runs.
            _cart.ShouldPreventSavingCartToDatabase = true;
            base.ViewAppearing();
        }

        /// <summary>
        /// Each read of this property creates a new Command.
        /// </summary>
        public ICommand ShowFilterCommand => new Command(ShowFilter);

        /// <summary>
        /// Selects the filters popup and toggles visibility, so a second call while it is open
        /// hides it again.
        /// </summary>
        private void ShowFilter()
        {
            CurrentBottomPopup = PopupType.Filters;
            IsPopupVisible = !IsPopupVisible;
        }
    }
}
