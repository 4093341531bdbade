/*
 * Keeps the cart's shipping lines and same-SKU prices in step with the cart service `_cart`, for a
 * cart view model that is split across several files. Shipping options come from the fee service's
 * enabled zones, filtered by the delivery address and grouped into flat-rate, free and table-rate
 * lists. The chosen option is sent through a cloud table-rate fee calculation and written back to
 * `_cart`. Pickup details are read from the stored cart. Repricing sums the quantity of every line
 * that shares a variation, or reprices mixed-group lines by tag, unless trade agreement V2 is
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;

namespace  Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Calculate table rate shipping fee for user created Shipping Fee Lines (which are added manually)
        /// </summary>
        private async Task<IList<WpSmFeeMethod>> CalculateTableRateShippingFeeFromCloudAsync(IList<WpSmFeeMethod> cartShippingLines)
        {
            // Cloud table-rate pricing runs only when the setting is on and the user has not
            // overwritten the shipping fee for this cart.
            var isTableRateFeeEnabled = Settings.CloudSettings.SettingsShipping.EnableShippingTableRatesFeeCalculation;
            var isShippingFeeOverwritten = _cart.GetIsShippingFeeOverwritten(CartName);
            var shippingLinesMatchingAddress = _cart.GetCartShippingLines(CartName);

            // Any `table_rate` line triggers the call, but only the first line is sent. The single
            // result, or an empty list when the service returns null, replaces the whole list.
            if (isTableRateFeeEnabled && !isShippingFeeOverwritten && cartShippingLines.Any(i => i.MethodId == "table_rate"))
            {
                var cart = GetCartFromRam();
                var result = await _feeService.CalculateShippingFeeFromCloudAsync(cart, cartShippingLines.First());
                cartShippingLines = result == null ? new List<WpSmFeeMethod>() : new List<WpSmFeeMethod>{ result };
            }
            else if (!shippingLinesMatchingAddress.IsNullOrEmpty() && !cartShippingLines.IsNullOrEmpty() && isShippingFeeOverwritten && shippingLinesMatchingAddress.First().Id == cartShippingLines.First().Id)
            {
                cartShippingLines.First().Cost = shippingLinesMatchingAddress.First().Cost;
            }

            return cartShippingLines;
        }
        
        /// <summary>
        /// Builds the order from the in-memory cart. Redeem mode requests the return document type,
        /// and a null `CartName` is read as an empty name.
        /// </summary>
        private WpOrder GetCartFromRam()
        {
            var isReturnType = IsRedeemMode;
            var cartName = CartName ?? "";
            var data = _cart.GetCartAsB2bOrder(cartName, isReturnType);
            // Submission carts also need fulfiller fields. The fulfiller name is the customer
            // add-on's selected text, or empty when there is no such add-on.
            if (UiUtils.IsSubmissionCart(this))
            {
                var first = GetFirstCustomerCheckoutAddon();
                var fulfillerId = GetFulfillerId(first);
                CartService.SetRequiredFieldsForSubmission(data, PointConguration, fulfillerId);
                data.FulfillerName = first?.SelectedText ?? string.Empty;
            }
            // This has a side effect: each call refreshes `CreatedBy` from the built order.
            CreatedBy = data.GetDisplayCreatedBy();
            return data;
        }
        
        public CheckoutAddonCustomerItemViewModel GetFirstCustomerCheckoutAddon()
        {
            // Creates the collection on demand so later code can enumerate it. The method still
            // returns null when no customer add-on exists.
            if (CheckoutAddOns == null)
                CheckoutAddOns = new ObservableCollection<BaseCheckoutAddonItemViewModel>();

            var result = CheckoutAddOns.FirstOrDefault(i =>
                i is CheckoutAddonCustomerItemViewModel)as CheckoutAddonCustomerItemViewModel;
            return result;
        }
        
        private int GetFulfillerId(CheckoutAddonCustomerItemViewModel first)
        {
            if (IsDirectB2C)
            {
                // Order of lookup: the add-on's selected customer, then the session's selected
                // customer, then 0. For example, with no add-on and no session customer the result
                // is 0.
                return first != null ? first.SelectedCustomerId : Session.SelectedCustomer?.Id ?? 0;
            }

            if (IsB2B)
            {
                // B2B carts fulfil as the signed-in user. Modes that are neither direct B2C nor
                // B2B yield 0.
                return Session.CurrentUser?.Id ?? 0;
            }
            return 0;
        }

        /// <summary>
        /// Inintialize shipping lines controls
        /// </summary>
        private void InitializeSelectedShippingLines()
        {
            // Pickup orders have no shipping line, so the selection is left untouched.
            if (!IsPickupMethodSelected)
            {
                var cartShippingLine = CartShippingLines?.FirstOrDefault();
                if (!ShippingLineSelectionOptions.IsNullOrEmpty() && cartShippingLine != null)
                {
                    // Matches the saved line by Title and falls back to the first option. The
                    // matched option object is then mutated in place.
                    SelectedShippingLineOption = ShippingLineSelectionOptions.FirstOrDefault(m => m.Title == cartShippingLine.Title) 
                        ?? ShippingLineSelectionOptions.FirstOrDefault();
                    // A null cost on the saved line becomes 0. The Id is copied only in edit mode,
                    // so the line keeps pointing at the existing order line.
                    SelectedShippingLineOption.Cost = cartShippingLine.Cost.GetValueOrDefault();
                    if(IsEditMode)
                        SelectedShippingLineOption.Id = cartShippingLine.Id;
                }
                else
                {
                    // With no saved line or no options, the view falls back to flat-rate options.
                    // The selection is null if there are none.
                    ShippingLineSelectionOptions = FlatRateShippingLineSelectionOptions;
                    SelectedShippingLineOption = FlatRateShippingLineSelectionOptions?.FirstOrDefault();
                }
            }
        }
        
         /// <summary>
         /// Get shipping fee for ble shipping methods added manually by user
         /// </summary>
        private async Task UpdateSelectedShippingLinesAsync()
        {
            if (!IsPickupMethodSelected && SelectedShippingLineOption != null)
            {
                // The selected option is wrapped in a one-item list, may be repriced from the
                // cloud, and is then stored both on the view model and in `_cart`.
                var list = new List<WpSmFeeMethod> { SelectedShippingLineOption };
                CartShippingLines = await CalculateTableRateShippingFeeFromCloudAsync(list);
                _cart.UpdateShippingLines(CartName, CartShippingLines);
            }
            else if (!IsPickupMethodSelected && ShippingLineSelectionOptions.IsNullOrEmpty())
            {
                // When no options exist, the cart's shipping lines are cleared so no stale fee
                // remains.
                CartShippingLines = new List<WpSmFeeMethod>();
                _cart.UpdateShippingLines(CartName, CartShippingLines);
            }
        }
        
        private void InitializeShippingLinesOptions(bool isForced = false)
        {
            var options = new List<WpSmFeeMethod>();
            // Lookups run only when forced or when any list is still null. Inside that check, each
            // list is rebuilt only if it is forced or null, so lists that are already populated
            // are kept.
            if (isForced || FlatRateShippingLineSelectionOptions == null ||
                FreeShippingLineSelectionOptions == null || TableRateShippingLineSelectionOptions == null)
            {
                var zones = _feeService.GetSortedEnabledZones(FeeLinesType.Shipping);
                // Without zones or a delivery address, `methods` is null. Any list rebuilt here
                // then becomes null and adds nothing to the options.
                var methods = zones != null && DeliveryWpAddress != null
                    ? _feeService.GetPossibleShippingMethods(zones, DeliveryWpAddress)
                    : null;
                if (isForced || FlatRateShippingLineSelectionOptions == null)
                    FlatRateShippingLineSelectionOptions = methods?.Where(m => m.MethodId == "flat_rate" && !m.IsFreeShippingMethod)
                        .ToList();
                if (isForced || FreeShippingLineSelectionOptions == null)
                {
                    FreeShippingLineSelectionOptions =
                        methods?.Where(m => m.MethodId == "free_shipping").ToList();
                    if (Session.Supplier.IsOnCloud2)
                    {
                        // On Cloud 2, free shipping is identified by the method's flag rather than
                        // its `free_shipping` MethodId, and this replaces the list built just
                        // above.
                        FreeShippingLineSelectionOptions =
                            methods?.Where(m => m.IsFreeShippingMethod).ToList();
                    }
                }
                
                if (isForced || TableRateShippingLineSelectionOptions == null)
                    TableRateShippingLineSelectionOptions =
                        methods?.Where(m => m.MethodId == "table_rate").ToList();
            }

            if (!FlatRateShippingLineSelectionOptions.IsNullOrEmpty())
            {
                options.AddRange(FlatRateShippingLineSelectionOptions);
            }

            if (!FreeShippingLineSelectionOptions.IsNullOrEmpty())
            {
                options.AddRange(FreeShippingLineSelectionOptions);
            }

            if (!TableRateShippingLineSelectionOptions.IsNullOrEmpty())
            {
                options.AddRange(TableRateShippingLineSelectionOptions);
            }

            // Options are ordered flat rate, then free, then table rate. The initializer's
            // fallback to the first option depends on this order.
            ShippingLineSelectionOptions = options;
        }

        /// <summary>
        /// will get the cart pickup date and store branch
        /// </summary>
        private Pickup GetPickupDateTime()
        {
            // Always returns an object. Store and date are filled only for pickup when stored
            // pickup details exist.
            var pickup = new Pickup();
            if (IsPickupMethodSelected)
            {
                var cartPickup = _cart.GetCartPickupDetails(CartName);
                if (cartPickup != null)
                {
                    pickup.Store = cartPickup.Store;
                    pickup.PickupDateTime = cartPickup?.PickupDateTime;
                }
            }
            else
            {
                pickup.PickupDateTime = null;
            }

            return pickup;
        }

        private void InitializeMixedGroupVolumePricing()
        {
            // Trade agreement V2 prices mixed groups elsewhere, so this legacy path is skipped.
            if (IsTradeAgreementV2Enabled)
                return;
            var mixedGroupItems = Items.Where(i => i.IsPartOfMixedSkuGroup && !i.MixedGroupTagIds.IsNullOrEmpty()).ToList();
            if (!mixedGroupItems.IsNullOrEmpty())
            {
                var tagIds = _tradeAgreement.GetMixedGroupTagIds(CurrentSupplier, SelectedUser.User);
                // The pricing rules are fetched once for all tags. Then, for each tag, the lines
                // carrying that tag are repriced against the full list of mixed-group lines.
                MixedGroupTagIds = tagIds.Distinct().ToList();

                if (!tagIds.IsNullOrEmpty())
                {
                    MixedSkuVolumePricingRules = _tradeAgreement.GetMixedGroupProductTradeAgreementPricings(
                        CurrentSupplier, 
                        tagIds, 
                        SelectedUser.User);
                        
                    foreach (var tagId in tagIds)
                    {
                        if (!mixedGroupItems.IsNullOrEmpty())
                        {
                            var cartItems = mixedGroupItems.Where(i => i.MixedGroupTagIds.Contains(tagId)).ToList();
                            CalculateAndUpdateMixedGroupPrices(mixedGroupItems, cartItems, tagId);
                        }
                    }
                }
            }
        }

        public async Task UpdateSameSKUCartItemsPriceAsync(
            bool isPriceAndTradeAgreementInfoChecked = false,
            bool isPriceChangeDisabledEnabled = false,
            bool isCouponChecked = false)
        {
            // Same V2 guard as the mixed-group initializer. No repricing happens here when it is
            // on.
            if (IsTradeAgreementV2Enabled)
                return;
            // Waits briefly before repricing, presumably so pending quantity changes land in Items
            // first.
            await Task.Delay(200);
            
            foreach (var item in Items)
            {
                // Lines returned under warranty and lines whose price was edited by hand keep
                // their price.
                if (item.CartLineItem is SalesReturnCartLineItem scli && scli.IsAddedThroughWarranty)
                    continue;
                if (item.IsPriceEdited) continue;
                // The flag is raised for the duration of the update and cleared after
                // `UpdateItem`, so price changes made during repricing are marked as not user
                // driven.
                if (isPriceChangeDisabledEnabled)
                    item.IsPriceChangedDisabled = true;
                if (item.IsPartOfMixedSkuGroup)
                {
                    UpdateMixedGroupCartItemsPrice(item);
                }
                else
                {
                    // Each line reprices its whole same-variation group. A variation held on three
                    // lines is therefore repriced three times, each time with the same total.
                    UpdateSameSKULineItemsPrice(item, isPriceAndTradeAgreementInfoChecked, isPriceChangeDisabledEnabled,
                        isCouponChecked);
                }
                UpdateItem(item);
                if (isPriceChangeDisabledEnabled)
                    item.IsPriceChangedDisabled = false;
            }
        }
        private void UpdateSameSKULineItemsPrice(
            CartItemViewModel cartItem, 
            bool isPriceAndTradeAgreementInfoChecked = false,
            bool isPriceChangeDisabledEnabled = false,
            bool isCouponChecked = false)
        {
            // Lines are grouped by variation Id. If the trigger line has no variation, the group
            // is empty and nothing changes.
            var results = Items.Where(i =>
                i.SelectedVariation != null && cartItem.SelectedVariation != null &&
                i.SelectedVariation.Id == cartItem.SelectedVariation.Id).ToList();
            
            var documentType = _cart.GetCartDocumentType(CartName);
            // The group is narrowed to lines with a matching incoterm for the cart's document
            // type, so lines with different terms are not summed together.
            results =  _tradeAgreement.GetCartItemViewModelFilteredByIncoterm(results, cartItem, documentType);
            if (results.IsNullOrEmpty()) return;

            // Each line is priced at the group's total quantity. For example, lines of 2 and 3
            // units are both priced at the 5-unit tier.
            var totalSameSkuQuantity = results.Sum(i => i.Quantity);
            foreach (var item in results)
            {
                if (item.IsPriceEdited) continue;
                if (isPriceChangeDisabledEnabled)
                    item.IsPriceChangedDisabled =  true;
                // When checking is on, the trade agreement is looked up for the trigger line at
                // the group total. The price is rewritten only if that agreement differs from the
                // current one. When checking is off, every line is rewritten with null agreement
                // info.
                var newTradeAgreementInfo = isPriceAndTradeAgreementInfoChecked
                    ? GetPriceAndTradeAgreementInfo(cartItem, false, totalSameSkuQuantity)
                    : null;

                var isTradeAgreementChanged = 
                    isPriceAndTradeAgreementInfoChecked ? IsTradeAgreementChanged(cartItem, newTradeAgreementInfo) : true;
                
                if (!isPriceAndTradeAgreementInfoChecked || isTradeAgreementChanged)
                {
                    _lineItemPriceExecutor.UpdateProductPrice(item, false, null, null, false, false,
                        totalSameSkuQuantity, false, newTradeAgreementInfo, null);
                    
                    if (isCouponChecked)
                        ApplyCouponsIfNeeded(item);
                    
                    if (isPriceChangeDisabledEnabled)
                        item.IsPriceChangedDisabled =  false;
                }
            }
        }
    }
}
