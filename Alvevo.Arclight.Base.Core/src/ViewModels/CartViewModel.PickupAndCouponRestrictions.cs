/*
 * Holds the cart screen logic for delivery progress, pickup details, fee edits, status changes,
 * popups and coupon discounts. UpdateShippingMethodProgressUi compares the cart total with the
 * minimum amounts of the flat-rate and free-shipping lines to fill the progress bar, its text and
 * status, and may change the selected shipping line. Coupons go through two stages.
 * ApplyAllCouponsOnCartItem attaches each applied coupon to an item that passes the coupon's
 * product and category restrictions. CalculateCouponsDeductionAmount then totals the deduction per
 * coupon, and SaveAppliedCouponsToCart writes the result back to the stored cart.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ViewState = global::Alvevo.Arclight.Base.Core.Enums.ViewState;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
	public partial class CartViewModel :
		 BasePriceViewModel<CartParameter>,
		 IAddToCartContainer,
		 IPriceEditorConsumer
	{
		private void UpdateShippingMethodProgressUi(bool isSelectedShippingOptionDisable = false)
		{
			const int progressMaxValue = 100;
			const int progressMinValue = -1;

			// Without an address or with no flat-rate or free-shipping lines, only the default
			// text is set and the percentage, visibility and status keep their previous values.
			if (DeliveryWpAddress == null || FlatRateShippingLineSelectionOptions == null || FreeShippingLineSelectionOptions == null || !FlatRateShippingLineSelectionOptions.Any() || !FreeShippingLineSelectionOptions.Any())
			{
				ProgressDescriptionText = AppResource.DeliveryDefaultProgressText;
				return;
			}

			var shippingMethodOption = SelectedShippingMethodOption;
			// Pickup orders hide the bar and reset it to zero.
			if (shippingMethodOption != ShippingMethodOption.Delivery)
			{
				ProgressDescriptionText = AppResource.SelfPickupOrderProgressText;
				ProgressPercentage = 0;
				IsProgressVisible = false;
				return;
			}

			var cartTotal = _cart.GetCartTotal(CartName);
			var linesToConsider = new List<WpSmFeeMethod>(FlatRateShippingLineSelectionOptions);
			linesToConsider.AddRange(FreeShippingLineSelectionOptions);
			var freeShippingMinimumAmount = _feeService.GetFreeShippingMethodMinimumAmount(linesToConsider);
			var flatRateShippingMinimumAmount = _feeService.GetFirstFlatRateShippingMethodMinimumAmount(linesToConsider);
			var isFreeShippingMethodUnlocked = freeShippingMinimumAmount.HasValue ? cartTotal >= freeShippingMinimumAmount : (bool?)null;
			var isFlatShippingRateMethodUnlocked = flatRateShippingMinimumAmount.HasValue ? cartTotal >= flatRateShippingMinimumAmount : (bool?)null;
			// The target amount depends on the selected line, address and whether the flat-rate
			// minimum is reached. When there is no target, the bar is set to -1.
			var virtualCartTotal = _feeService.GetMinAmountForOrder(linesToConsider, SelectedShippingLineOption, DeliveryWpAddress, shippingMethodOption, isFlatShippingRateMethodUnlocked);
			// When a target exists, a total at or above it gives 100. Otherwise the share is
			// scaled to 100; for example, a total of 30 against a target of 60 gives 50.
			var testOne = !virtualCartTotal.HasValue ? progressMaxValue : (cartTotal >= virtualCartTotal ? progressMaxValue : cartTotal / virtualCartTotal * progressMaxValue);
			var percentage = !virtualCartTotal.HasValue ? progressMinValue : testOne;

			ProgressPercentage = percentage.Value;
			// The bar shows when at least one of the two minimums is configured.
			IsProgressVisible = isFlatShippingRateMethodUnlocked.HasValue || isFreeShippingMethodUnlocked.HasValue;

			// With both minimums known, free-shipping text appears only once the flat-rate minimum
			// is met; until then the minimum order text shows with Pending.
			if (isFlatShippingRateMethodUnlocked.HasValue)
			{
				if (!isFreeShippingMethodUnlocked.HasValue)
				{
					ProgressDescriptionText = string.Format(AppResource.DeliveryMinimumOrderProgressText, virtualCartTotal);
					ProgressStatus = isFlatShippingRateMethodUnlocked.Value ? CartProgressStatus.Success : CartProgressStatus.Pending;
				}
				else if (isFlatShippingRateMethodUnlocked == true)
				{
					ProgressDescriptionText = string.Format(AppResource.DeliveryFreeShippingProgressText, virtualCartTotal);
					ProgressStatus = isFreeShippingMethodUnlocked.Value ? CartProgressStatus.Success : CartProgressStatus.Warning;
				}
				else
				{
					ProgressDescriptionText = string.Format(AppResource.DeliveryMinimumOrderProgressText, virtualCartTotal);
					ProgressStatus = CartProgressStatus.Pending;
				}
			}
			else if (isFreeShippingMethodUnlocked.HasValue)
			{
				ProgressDescriptionText = string.Format(AppResource.DeliveryFreeShippingProgressText, virtualCartTotal);
				ProgressStatus = isFreeShippingMethodUnlocked.Value ? CartProgressStatus.Success : CartProgressStatus.Warning;
			}
			else
			{
				ProgressDescriptionText = AppResource.DeliveryDefaultProgressText;
			}

			// Unless the caller opts out, the selected line follows the unlocked tier. Nothing
			// changes when no line is selected.
			if (!isSelectedShippingOptionDisable)
			{
				if (isFreeShippingMethodUnlocked.HasValue && isFreeShippingMethodUnlocked == true)
				{
					// Once free shipping is unlocked, the first option that is free_shipping or
					// flagged free is picked, falling back to the first option.
					if (SelectedShippingLineOption != null && (SelectedShippingLineOption.MethodId != "free_shipping" || SelectedShippingLineOption.IsFreeShippingMethod))
					{
						SelectedShippingLineOption = ShippingLineSelectionOptions.FirstOrDefault(i => i.MethodId == "free_shipping" || i.IsFreeShippingMethod);
						if (SelectedShippingLineOption == null)
						{
							SelectedShippingLineOption = ShippingLineSelectionOptions.FirstOrDefault();
						}
					}
				}
				else if (isFlatShippingRateMethodUnlocked.HasValue && isFlatShippingRateMethodUnlocked == true)
				{
					// When only flat rate is unlocked, a non-flat_rate or free selection is
					// replaced with the first option that is not free, falling back to the first
					// option.
					if (SelectedShippingLineOption != null && (SelectedShippingLineOption.MethodId != "flat_rate" || SelectedShippingLineOption.MethodId == "free_shipping" || SelectedShippingLineOption.IsFreeShippingMethod))
					{
						SelectedShippingLineOption = ShippingLineSelectionOptions.FirstOrDefault(i => i.MethodId != "free_shipping" && !i.IsFreeShippingMethod);
						if (SelectedShippingLineOption == null)
						{
							SelectedShippingLineOption = ShippingLineSelectionOptions.FirstOrDefault();
						}
					}
				}
			}
		}

		private async Task SelectPickupTimeAsync()
		{
			// The date comes from the existing pickup time or the minimum, so the prompt changes
			// only the time of day.
			var preferredPickupDateTime = CartPickupDetails.PickupDateTime ?? MinimumPickupDateTime;
			var timePromptResult = await Dialog.TimePromptAsync(null, preferredPickupDateTime.TimeOfDay);
			var date = preferredPickupDateTime.Date;
			var timeOfSelectedDay = timePromptResult.Value;

			var selectedDateTime = new DateTime(date.Year, date.Month, date.Day) + timeOfSelectedDay;

			// On cancel the selection is discarded. A confirmed time earlier than the minimum
			// pickup time is rejected with an alert.
			if (!timePromptResult.Ok)
			{
				// On cancel, nothing is validated or stored.
				return;
			}

			if (selectedDateTime < MinimumPickupDateTime)
			{
				Dialog.Alert(AppResource.SelectedDateMustBeInFuture, AppResource.InvalidDate, null);
				return;
			}

			var branch = CartPickupDetails.Store;
			if (branch != null)
			{
				var opensAtStr = branch.OpensAt;
				var closesAtStr = branch.ClosesAt;
				if (opensAtStr != null && closesAtStr != null)
				{
					// Store hours are parsed as TimeSpan strings such as "08:30". Both bounds are
					// inclusive, so a time exactly at closing is accepted.
					var opensAt = TimeSpan.Parse(opensAtStr);
					var closesAt = TimeSpan.Parse(closesAtStr);
					if (timeOfSelectedDay < opensAt || timeOfSelectedDay > closesAt)
					{
						Dialog.Alert(AppResource.PickupTimeErrorMessage, AppResource.InvalidTime, null);
						return;
					}
				}
			}

			// The time is stored only after every check passes, then the displayed pickup details
			// are refreshed.
			CartPickupDetails.PickupDateTime = selectedDateTime;
			UpdatePickupDetails();
		}

		private void SelectPickupLocation()
		{
			RunInBackground(async () =>
			{
				// EnsureSingleNavigationAsync wraps the navigation so the location picker is not
				// stacked by repeated taps.
				await EnsureSingleNavigationAsync(async () =>
				{
					var pickupLocation = await Navigation.Navigate<PickupLocationViewModel, WpBranch>();
					if (pickupLocation != null)
					{
						CartPickupDetails.Store = pickupLocation;
						// The old pickup time is cleared, so a time must be chosen again against
						// the new store's hours.
						CartPickupDetails.PickupDateTime = null;
						UpdatePickupDetails();
						await RaisePropertyChanged(() => PickupDelayHoursLabel);
					}
				});
			});
		}

		private async Task EditShippingOrInsuranceFeeCommandAsync(FeeLinesType feeLinesType)
		{
			// Cart fees are edited with the in-memory cart and shipping lines. Insurance fees are
			// edited without a cart, using the insurance lines.
			if (feeLinesType == FeeLinesType.Cart)
			{
				var cart = GetCartFromRam();
				await _feeExecutor.EditFeeRequestAsync(cart, CartShippingLines, CartName, feeLinesType);
			}
			else
			{
				await _feeExecutor.EditFeeRequestAsync(null, InsuranceLines, CartName, feeLinesType);
			}

			// After the edit, the shipping and insurance details are written back to the stored
			// cart before the view refreshes.
			_cart.UpdateAllShippingAndInsuranceRelatedDetails(CartName,
					 DeliveryWpAddress,
					 SelectedShippingMethodOption,
					 CartShippingLines,
					 InsuranceLines);

			Update<System.EventArgs>(null);
		}

		private void ChangeCartStatus()
		{
			if (!CanChangeCartStatus)
			{
				return;
			}

			RunInBackground(async () =>
			{
				// Only transitions allowed from the initial status slug are offered, shown by name
				// in an action sheet.
				var statuses = _workflowService.GetPossibleTransitionStatuses(InitialCartStatusSlug);
				var statusName = await Dialog.ActionSheetAsync(AppResource.ChangeStatusTo,
					 AppResource.Cancel,
					 null,
					 null,
					 statuses.Select(c => c.Name).ToArray());

				if (statusName == AppResource.Cancel)
				{
					return;
				}

				var status = statuses.FirstOrDefault(e => e.Name == statusName);

				// Choosing the status already shown ends without asking for confirmation.
				if (status.Name == CartStatus)
				{
					return;
				}

				var confirmStatusChange = await Dialog.ConfirmAsync(string.Format(AppResource.ChangeStatusToQuestion, status.Name));
				if (!confirmStatusChange)
				{
					return;
				}

				// The slug is saved to the cart, and the displayed name is derived back from that
				// slug.
				_cart.UpdateCartStatus(CartName, status.Slug);
				CartStatus = _orderIntegrity.GetStatusName(status.Slug);
			});
		}

		private bool ShowUserDetails()
		{
			// In direct mode, a successful SwitchUser ends here without opening the popup. Every
			// path returns true.
			if (AppConfiguration.IsDirect)
			{
				var dataCaptured = SwitchUser();
				if (dataCaptured)
				{
					return dataCaptured;
				}
			}

			CurrentBottomPopup = PopupType.CustomerDetails;
			IsPopupVisible = true;
			return true;
		}

		private void ToggleErrorDetails()
		{
			CurrentBottomPopup = PopupType.ErrorDetails;
			// The popup type is switched before toggling, so if another popup is open this call
			// hides it.
			IsPopupVisible = !IsPopupVisible;
		}

		private void UpdateViewState()
		{
			ViewState = Items.Any() ? ViewState.None : ViewState.Empty;
		}

		private void ApplyCouponsIfNeeded(CartItemViewModel item)
		{
			if (AppliedCoupons.IsNullOrEmpty())
			{
				return;
			}

			// Order matters: coupons are attached to the item first, deductions are recomputed
			// from those attachments, and then the result is persisted.
			ApplyAllCouponsOnCartItem(item);
			CalculateCouponsDeductionAmount();
			SaveAppliedCouponsToCart();
		}

		public void CalculateCouponsDeductionAmount()
		{
			// Totals are refreshed first, because the minimum amount check below reads
			// TotalTaxInclusiveAfterRoundingAdjustment.
			UpdateTotalAfterDiscount(true);

			foreach (var couponItem in AppliedCoupons)
			{
				// A document-level coupon deducts its fixed amount, or zero when its minimum
				// amount is not met, and its discount item is updated in both cases.
				if (couponItem.IsOnDocumentLevel)
				{
					if (couponItem.CouponHasUsageRestrictions && !IsMinimumAmountRestrictionPassed(couponItem, TotalTaxInclusiveAfterRoundingAdjustment))
					{
						couponItem.CouponDeductionAmount = 0m;
						UpdateAbsoluteCouponInDiscountItems(couponItem);
						continue;
					}

					couponItem.CouponDeductionAmount = couponItem.Coupon.Amount;
					UpdateAbsoluteCouponInDiscountItems(couponItem);
					continue;
				}

				// An item-level coupon's deduction is rebuilt from zero as the sum over all items.
				// Package parents add their children's discounts instead of their own.
				couponItem.CouponDeductionAmount = 0m;
				foreach (var cartItem in Items)
				{
					if (cartItem.IsPackageParent)
					{
						couponItem.CouponDeductionAmount += cartItem.PackageItems.Sum(childCartItem => GetCouponDiscount(childCartItem, couponItem.Coupon.Code));
						continue;
					}

					couponItem.CouponDeductionAmount += GetCouponDiscount(cartItem, couponItem.Coupon.Code);
				}
			}
		}

		private decimal GetCouponDiscount(CartItemViewModel cartItem, string couponCode)
		{
			// The service returns a per-unit discount. For non-parent items shown with tax, it is
			// converted to a tax-inclusive amount using the product's tax class.
			var discountAmount = _productPriceHistoryService.GetCouponDiscountAmount(cartItem, couponCode);

			if (cartItem.ShouldDisplayPriceInclusiveOfTax && !cartItem.IsPackageParent)
			{
				var taxClass = cartItem.Product.TaxClass;
				discountAmount = _tax.GetTaxInclusivePrice(discountAmount, taxClass);
			}

			// For example, a unit discount of 2.00 on a quantity of 3 gives 6.00.
			return discountAmount * cartItem.Quantity;
		}

		private void ApplyAllCouponsOnCartItem(CartItemViewModel cartItem)
		{
			// Clearing first means a coupon removed from the cart no longer stays on the item.
			cartItem.AppliedCoupons.Clear();
			AppliedCoupons.ForEach(coupon => ApplyCouponOnCartLineItem(coupon, cartItem));
		}

		private void ApplyCouponOnCartLineItem(CouponItemViewModel coupon, CartItemViewModel cartItem, bool isInitializing = false)
		{
			var couponRestriction = GetCouponRestrictions(coupon);
			var cartItemsBasedOnRestriction = GetCartItemsBasedOnRestriction(coupon, cartItem);

			// A coupon with restrictions is attached only when the item passes them, and it
			// receives the list of eligible cart items. An unrestricted coupon is attached without
			// that list.
			if (coupon.CouponHasUsageRestrictions)
			{
				if (!IsCartItemRestriced(couponRestriction, coupon, cartItem))
				{
					ApplyCouponOnCartItem(coupon,
							 cartItem,
							 isInitializing,
							 cartItemsBasedOnRestriction);
				}
			}
			else
			{
				ApplyCouponOnCartItem(coupon, cartItem, isInitializing);
			}
		}

		private List<CartItemViewModel> GetCartItemsBasedOnRestriction(CouponItemViewModel couponVm, CartItemViewModel cartItem)
		{
			var items = new List<CartItemViewModel>();
			// Package children get an empty eligibility list.
			if (cartItem.IsPackageChild)
			{
				return items;
			}

			var couponRestriction = GetCouponRestrictions(couponVm);
			// Package parents always end up in the list, because IsCartItemRestriced never
			// restricts them.
			foreach (var item in Items)
			{
				if (!IsCartItemRestriced(couponRestriction, couponVm, item))
				{
					items.Add(item);
				}
			}

			return items;
		}

		private List<CouponRestriction> GetCouponRestrictions(CouponItemViewModel couponVm)
		{
			// The restrictions are collected in a fixed order from the coupon's flags. A coupon
			// without flags yields an empty list.
			var couponRestriction = new List<CouponRestriction>();

			if (couponVm.CouponHasProductsInclusions)
			{
				couponRestriction.Add(CouponRestriction.ProductInclusion);
			}

			if (couponVm.CouponHasProductsExclusions)
			{
				couponRestriction.Add(CouponRestriction.ProductExclusion);
			}

			if (couponVm.CouponHasCategoriesInclusions)
			{
				couponRestriction.Add(CouponRestriction.CategoryInclusion);
			}

			if (couponVm.CouponHasCategoriesExclusions)
			{
				couponRestriction.Add(CouponRestriction.CategoryExclusion);
			}

			if (couponVm.CouponHasMinimumAmountRestrictions)
			{
				couponRestriction.Add(CouponRestriction.MinimumAmount);
			}

			return couponRestriction;
		}

		private bool IsCartItemRestriced(IList<CouponRestriction> couponRestriction, CouponItemViewModel couponVm, CartItemViewModel cartItem)
		{
			// Package parents are never restricted here. Their children are checked on their own.
			if (cartItem.IsPackageParent)
			{
				return false;
			}

			if (IsCouponRestrictionBypass(couponRestriction))
			{
				return false;
			}

			// An item is restricted as soon as any one restriction fails. An empty list restricts
			// nothing.
			foreach (var item in couponRestriction)
			{
				if (!IsCartItemCouponRestrictionPassed(item, couponVm, cartItem))
				{
					return true;
				}
			}

			return false;
		}

		private bool IsCouponRestrictionBypass(IList<CouponRestriction> couponRestriction)
		{
			if (couponRestriction.IsNullOrEmpty())
			{
				return false;
			}

			// Only a lone MinimumAmount restriction counts as a bypass. It is not an item-level
			// rule, and for document-level coupons it is checked in
			// CalculateCouponsDeductionAmount.
			if (couponRestriction.Count == 1)
			{
				return couponRestriction.Any(i => i == CouponRestriction.MinimumAmount);
			}

			return false;
		}

		private bool IsCartItemCouponRestrictionPassed(CouponRestriction couponRestriction, CouponItemViewModel couponVm, CartItemViewModel cartItem)
		{
			var variationId = GetProductVariationId(cartItem);

			switch (couponRestriction)
			{
				case CouponRestriction.ProductInclusion:
					var productIdsForPasssing = couponVm.Coupon.ProductIds;
					// Product rules match either the product id or the variation id, so a coupon
					// can target a single variation.
					return productIdsForPasssing.Contains(cartItem.Product.Id) || productIdsForPasssing.Contains(variationId);

				case CouponRestriction.ProductExclusion:
					var productIdsForException = couponVm.Coupon.ExcludedProductIds;
					return !(productIdsForException.Contains(cartItem.Product.Id) || productIdsForException.Contains(variationId));

				case CouponRestriction.CategoryInclusion:
					// Categories are compared with the product's ancestor ids. For example, a
					// coupon on category 5 passes a product whose ancestors are 5 and 12.
					return couponVm.Coupon.ProductCategoryIds.Any(id => cartItem.Product.CategoryAncestorIds.Contains(id));

				case CouponRestriction.CategoryExclusion:
					return !couponVm.Coupon.ExcludedProductCategoryIds.Any(id => cartItem.Product.CategoryAncestorIds.Contains(id));

				default:
					// MinimumAmount and any other restriction pass at item level.
					return true;
			}
		}

		private int GetProductVariationId(CartItemViewModel cartItem)
		{
			var isPackageProduct = cartItem.IsPackageParent;
			// -1 marks an item with no selected variation.
			var variationId = cartItem?.SelectedVariation?.Id ?? -1;

			if (isPackageProduct)
			{
				var packageItems = cartItem.PackageItems;
				if (!packageItems.IsNullOrEmpty())
				{
					// For a package, the first child whose composite discount is not 100 supplies
					// the variation id. If that child has no variation, the parent's value is
					// kept.
					var optionalChildCartItem = packageItems.FirstOrDefault(i => i.CompositeDiscountPercentage != 100);
					if (optionalChildCartItem != null)
					{
						variationId = optionalChildCartItem?.SelectedVariation?.Id ?? variationId;
					}
				}
			}
			return variationId;
		}

		private void SaveAppliedCouponsToCart()
		{
			// Every applied coupon, document-level or not, is converted to a line item and handed
			// to the cart under CartName.
			var couponLineItems = AppliedCoupons.Select(_coupon.ToCouponLineItem).ToList();
			_cart.SetCouponLineItems(CartName, couponLineItems);
		}
	}
}
