/*
 * Reads and updates the delivery, coupon, fee, status and sales-return data held on a named cart,
 * and adds catalog selections to it. Most public members load the cart with
 * GetCartFromLocalDatabase, read or replace one field, and write the whole cart back with
 * SaveCartIntoLocalDatabase, so each update is a separate load-change-save round trip. Private
 * helpers convert between order fee lines and cart fee methods, build a redemption coupon from
 * reward points, and rebuild the fee list with a rounding line. The quantity and price helpers
 * work over the cart's line items and use _productIntegrity for variation conversion rates and
 * dynamic prices. The catalog AddToCart splits one selection into an ordered or stock-count line
 * and a free-of-charge line, then resets the selection's quantities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.SharedLibrary.Utils;

#nullable enable
namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class CartService : ICartService
    {
        /// <summary>
        /// Updates the first shipping line.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <param name="shippingMethod">The shipping method.</param>
        public void UpdateFirstShippingLine(string cartName, WpSmFeeMethod shippingMethod)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            
            var shippingLines = new List<WpSmFeeMethod>
            {
                shippingMethod
            };

            // The cart ends up with exactly one shipping line, so any shipping lines already on
            // the cart are dropped, not just the first.
            cart.ShippingLines = shippingLines;
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Updates the type of the delivery options.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <param name="shippingMethod">The shipping method.</param>
        public void UpdateShippingMethodType(string cartName, ShippingMethodOption shippingMethod)
        {
            var cart = GetCartFromLocalDatabase(cartName);

            cart.ShippingMethodType = shippingMethod;
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Gets the cart shipping lines.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <returns></returns>
        public IList<WpSmFeeMethod> GetCartShippingLines(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.ShippingLines;
        }

        /// <summary>
        /// Gets the cart shipping method.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <returns></returns>
        public ShippingMethodOption GetCartShippingMethod(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.ShippingMethodType;
        }

        /// <summary>
        /// Updates the pickup details.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <param name="pickupDetails">The pickup details.</param>
        public void UpdatePickupDetails(string cartName, Pickup pickupDetails)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.PickupDetails = pickupDetails;
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Gets the cart pickup details.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <returns></returns>
        public Pickup GetCartPickupDetails(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.PickupDetails;
        }

        public bool? IsCartFlatRateRequirementHit(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.IsFlatRateRequirementHit;
        }

        public bool? IsCartFreeShippingRequirementHit(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.IsFreeShippingRequirementHit;
        }

        /// <summary>
        /// Returns three distinct results: an empty string when the cart has no pickup details, a
        /// "Pickup" heading followed by the details' order-note text for self pickup, and null for
        /// any other shipping method even when pickup details exist.
        /// </summary>
        private string? GetCartPickupNote(Cart cart, ShippingMethodOption shippingMethodType)
        {
            if (cart.PickupDetails == null)
            {
                return string.Empty;
            }

            if (shippingMethodType == ShippingMethodOption.SelfPickUp)
            {
                return $"Pickup\n{cart.PickupDetails.GetAsOrderNote()}";
            }

            return default;
        }

        /// <summary>
        /// Sets the coupon line items.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <param name="couponLineItems">The coupon line items.</param>
        public void SetCouponLineItems(string cartName, IList<WpCouponLineItem> couponLineItems)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.CouponLineItems = couponLineItems;
            // Unlike the other setters here, this passes false as the second argument to
            // SaveCartIntoLocalDatabase.
            SaveCartIntoLocalDatabase(cart, false);
        }

        /// <summary>
        /// Generates the redeem coupon line item.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="totalPoints">The total points.</param>
        /// <returns></returns>
        private IList<WpCouponLineItem> GenerateRedeemCouponLineItem(int customerId, decimal totalPoints)
        {
            // Converts points to a money amount by dividing by the configured redeem rate; for
            // example, 500 points at a rate of 100 give a coupon of 5.
            var couponAmount = totalPoints / _reward.RedeemPointsRate;

            // Id 0 marks the coupon as not yet stored. The code joins the literal "redemption",
            // the customer id and the current local year, month, day, hour and minute, with no
            // zero padding and no separators between the time parts, so two redemptions by one
            // customer in the same minute get the same code.
            var couponLineItem = new WpCouponLineItem
            {
                Amount = couponAmount,
                Code = $"{"redemption"}_{customerId}_{DateTime.Now.Year}{DateTime.Now.Month}{DateTime.Now.Day}{DateTime.Now.Hour}{DateTime.Now.Minute}",
                Id = 0
            };

            return new List<WpCouponLineItem>
            {
                couponLineItem
            };
        }

        /// <summary>
        /// Gets the coupon line items.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <returns></returns>
        public IList<WpCouponLineItem> GetCouponLineItems(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.CouponLineItems;
        }

        /// <summary>
        /// Removes the coupon line items.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        public void RemoveCouponLineItems(string cartName)
        {
            // Stores an empty list rather than null, so GetCouponLineItems afterwards returns an
            // empty list.
            SetCouponLineItems(cartName, new List<WpCouponLineItem>());
        }

        /// <summary>
        /// Maps order fee lines to cart fee methods one by one, keeping their order; a null or
        /// empty input gives an empty list, never null.
        /// </summary>
        private IList<WpSmFeeMethod> GetSmFeeLinesFromOrder(IList<WpOrderFeeLine> feeLines)
        {
            var smFeeLines = new List<WpSmFeeMethod>();

            if (feeLines != null && feeLines.Any())
            {
                foreach (var i in feeLines)
                {
                    smFeeLines.Add(WpSmFeeMethod.FromSmFeeMethod(i));
                }
            }

            return smFeeLines;
        }

        /// <summary>
        /// Inverse of GetSmFeeLinesFromOrder: a null or empty input gives an empty list, and
        /// otherwise each fee method becomes one order fee line, in the same order.
        /// </summary>
        private IList<WpOrderFeeLine> GetOrderFeeLinesFromCart(IList<WpSmFeeMethod> feeMethods)
        {
            var orderFeeLines = new List<WpOrderFeeLine>();

            if (feeMethods != null && feeMethods.Any())
            {
                foreach (var i in feeMethods)
                {
                    orderFeeLines.Add(WpOrderFeeLine.FromShippingLine(i));
                }
            }

            return orderFeeLines;
        }

        /// <summary>
        /// Rebuilds the fee list with at most one "Rounding Adjustment" line. All existing rounding
        /// lines are filtered out first, so repeated calls never stack them. When rounding is
        /// disabled, the result is the filtered list, which is null if cartFeeLines was null.
        /// </summary>
        private IList<WpFeeLine> GetFeeLines(decimal total, IList<WpFeeLine> cartFeeLines)
        {
            var isRoundingEnabled = _settings.CloudSettings.SettingsCart.EnableRoundingAdjustments;

            var feeLines = cartFeeLines?.Where(i => i.Title != "Rounding Adjustment")?.ToList();

            if (isRoundingEnabled)
            {
                var roundingTotal = MathUtil.RoundToFiveCents(total);
                // Only a rounding line that already has an Id is reused, so its Id can be carried
                // over and the stored line updated instead of a second one being created.
                var existingRounding = cartFeeLines?.FirstOrDefault(i => i.Title == "Rounding Adjustment" && i.Id.HasValue);
                feeLines ??= new List<WpFeeLine>();

                // The adjustment is the rounded total minus the total; for example, if
                // RoundToFiveCents turns 10.02 into 10.00, the new line's Total is -0.02.
                if (roundingTotal - total != 0)
                {
                    feeLines.Add(new WpFeeLine
                    {
                        Id = existingRounding?.Id,
                        Title = "Rounding Adjustment",
                        Total = roundingTotal - total,
                    });
                }
                else if (roundingTotal - total == 0 &&
                         existingRounding is not null)
                {
                    // With no difference to round, an already stored rounding line is kept but
                    // zeroed rather than dropped. A line without an Id is simply left out.
                    existingRounding.Total = 0;
                    feeLines.Add(existingRounding);
                }
            }

            return feeLines;
        }

        public bool GetIsShippingFeeOverwritten(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.IsShippingFeeOverwritten;
        }

        public decimal GetOverwrittenShippingFee(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.OverwrittenShippingFee;
        }

        /// <summary>
        /// Sets the original shipping fee.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <param name="isShippingFeeOverwritten">if set to <c>true</c> [is shipping fee overwritten].</param>
        /// <param name="overwrittenShippingFee">The overwritten shipping fee.</param>
        public void UpdateOriginalShippingFee(string cartName, bool isShippingFeeOverwritten, decimal overwrittenShippingFee)
        {
            // The flag and the fee are always written together, so callers that clear the override
            // should also pass the fee they want stored.
            var cart = GetCartFromLocalDatabase(cartName);
            cart.IsShippingFeeOverwritten = isShippingFeeOverwritten;
            cart.OverwrittenShippingFee = overwrittenShippingFee;

            SaveCartIntoLocalDatabase(cart);
        }

        public bool GetIsInsuranceFeeOverwritten(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.IsInsuranceFeeOverwritten;
        }

        public decimal GetOverwrittenInsuranceFee(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.OverwrittenInsuranceFee;
        }

        /// <summary>
        /// Sets the overwritten insurance fee.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <param name="isInsuranceFeeOverwritten">if set to <c>true</c> [is insurance fee overwritten].</param>
        /// <param name="overwrittenInsuranceFee">The overwritten cart's insurance fee.</param>
        public void UpdateOverwrittenInsuranceFee(string cartName, bool isInsuranceFeeOverwritten, decimal overwrittenInsuranceFee)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            // Like UpdateOriginalShippingFee, sets the override flag and the amount in one save.
            cart.IsInsuranceFeeOverwritten = isInsuranceFeeOverwritten;
            cart.OverwrittenInsuranceFee = overwrittenInsuranceFee;

            SaveCartIntoLocalDatabase(cart);
        }

        public IList<WpSmFeeMethod> GetInsuranceLines(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.InsuranceLines;
        }

        /// <summary>
        /// Updates the insurance lines.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <param name="insuranceLines">The insurance lines.</param>
        public void UpdateInsuranceLines(string cartName, IList<WpSmFeeMethod> insuranceLines)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.InsuranceLines = insuranceLines;
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Updates the points earned.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <param name="pointsEarned">The points earned.</param>
        public void UpdatePointsEarned(string cartName, decimal pointsEarned)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.PointsEarned = pointsEarned;
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Updates the status of the cart of the cart name.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="cartName">Name of the cart.</param>
        public void UpdateStatus(string status, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.StatusSlug = status;
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Gets the status slug.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <returns></returns>
        public string GetStatusSlug(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.StatusSlug;
        }

        public string GetStockCountCartName(int branchId)
        {
            // Builds a per-branch cart name; for example, branch 7 gives "StockCount.7".
            return $"{"StockCount"}.{branchId}";
        }

        /// <summary>
        /// Totals what the cart already holds of one product and attribute option, measured in the
        /// unit named by purchaseLimitValueMode. The result can be checked against a purchase limit
        /// before another line is added or changed.
        /// </summary>
        public decimal GetSimilarProductInCartCurrentPurchasedValue(int productId, string selectedVisibleAttributeOption,
            string cartName, string purchaseLimitValueMode, string cartItemId = null)
        {
            var cartItems = GetCartItems(cartName);
            
            // When cartItemId is given, that line is left out, so a line being edited does not
            // count its own old value against the limit.
            var filteredItemsByProductId = cartItemId != null 
            ? cartItems.Where(i => i.Id != cartItemId && i.Product.Id == productId && i.ProductSelectedAttributeOption == selectedVisibleAttributeOption)
            : cartItems.Where(i => i.Product.Id == productId && i.ProductSelectedAttributeOption == selectedVisibleAttributeOption);
            
            var purchasedValue = 0M;

            if (!filteredItemsByProductId.IsNullOrEmpty())
            {
                // Each line contributes its quantity times the per-unit measure. For example, in
                // "weight" mode, lines of 2 and 3 units at weight 1.5 give 7.5. An unrecognised
                // mode, or no matching lines, returns 0.
                switch (purchaseLimitValueMode)
                {
                    case "quantity": 
                        purchasedValue = filteredItemsByProductId.Sum(i => i.Quantity);
                        break;
                    case "volume":
                        purchasedValue = filteredItemsByProductId.Sum(i => (i.Quantity * i.Volume));
                        break;
                    case "weight":
                        purchasedValue = filteredItemsByProductId.Sum(i => (i.Quantity * i.Weight));
                        break;
                    case "price":
                        // The "price" mode uses the regular price, not a discounted or dynamic
                        // price.
                        purchasedValue = filteredItemsByProductId.Sum(i => (i.Quantity * i.ProductRegularPrice));     
                        break;
                }
            }
            return purchasedValue;
        }

        public IEnumerable<int> GetSelectedOrdersIds(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.SelectedOrdersIds;
        }

        public void SetSelectedOrdersIds(string cartName, IEnumerable<int> ids)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.SelectedOrdersIds = ids;
            SaveCartIntoLocalDatabase(cart);
        }

        public LocationType GetDestinationLocationType(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.DestinationLocationType;
        }

        /// <summary>
        /// Sets the type of the destination location.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <param name="type">The type.</param>
        public void SetDestinationLocationType(string cartName, LocationType type)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.DestinationLocationType = type;
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Sets the fee lines from an order.
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <param name="order">The order.</param>
        public void SetFeeLinesFromAnOrder(string cartName, WpOrder order)
        {
            // Both the shipping and insurance lines are replaced. An order with null or empty
            // lists clears them to empty lists rather than leaving the cart's old values.
            var cart = GetCartFromLocalDatabase(cartName);

            // Set shipping lines
            cart.ShippingLines = GetSmFeeLinesFromOrder(order.ShippingLines);

            // Set insurance lines
            cart.InsuranceLines = GetSmFeeLinesFromOrder(order.InsuranceLines);
            SaveCartIntoLocalDatabase(cart);
        }

        public void UpdateCouponLineItem(string cartName, WpCouponLineItem couponLineItem)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            var cartCouponLineItems = cart.CouponLineItems;
            // Matches by Id only. If the cart has no coupon list or no coupon with that Id,
            // nothing is replaced, but the cart is still saved.
            var foundCouponLineItem = cartCouponLineItems?.FirstOrDefault(i => i.Id == couponLineItem.Id);
            
            if (foundCouponLineItem is not null)
            {
                var index = cartCouponLineItems.IndexOf(foundCouponLineItem);
                if (index != -1)
                {
                    cartCouponLineItems[index] = couponLineItem;
                }
            }
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Determines whether [is sales return price available] [the specified sales return mode].
        /// </summary>
        /// <param name="salesReturnMode">The sales return mode.</param>
        /// <returns>
        ///   <c>true</c> if [is sales return price available] [the specified sales return mode]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSalesReturnPriceAvailable(Mode salesReturnMode)
        {
            // Every mode except SalesReturn reports the price as available.
            return salesReturnMode != Mode.SalesReturn;
        }

        /// <summary>
        /// Determines whether [is sales return price available] [the specified order].
        /// </summary>
        /// <param name="order">The order.</param>
        /// <param name="orderingSetting">The ordering setting.</param>
        /// <returns><c>true</c> if [is sales return price available] [the specified order]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSalesReturnPriceAvailable(WpOrder order, WpCloudOrdering orderingSetting)
        {
            // Orders that are not sales returns (status compared case-insensitively) always have
            // prices available. Sales returns show prices only under the DocumentBinding,
            // NoneWithPrice and Basic validation modes; every other mode returns false.
            if (!order.StatusSlug.EqualsIgnoreCase("sales-return"))
            {
                return true;
            }

            var salesReturnValidationMode = orderingSetting.GetSalesReturnValidationMode();

            return salesReturnValidationMode == SalesReturnValidationMode.DocumentBinding ||
                   salesReturnValidationMode == SalesReturnValidationMode.NoneWithPrice ||
                   salesReturnValidationMode == SalesReturnValidationMode.Basic;
        }

        public bool IsSalesReturnCodeModeValid(EditSalesReturnCartItemViewModel editSalesReturnCartItemViewModel)
        {
            var returnCountMode = editSalesReturnCartItemViewModel.ReturnCountMode;

            // Each return count mode needs its own identifying value: a non-zero quantity for Sku,
            // a serial number for SerialNumber, and a batch number for Batch. Any other mode
            // passes without checks.
            switch (returnCountMode)
            {
                case ReturnCountMode.Sku:
                    if (editSalesReturnCartItemViewModel.Quantity == 0) return false;
                    break;
                case ReturnCountMode.SerialNumber:
                    if (string.IsNullOrEmpty(editSalesReturnCartItemViewModel.SerialNumber)) return false;
                    break;
                case ReturnCountMode.Batch:
                    if (string.IsNullOrEmpty(editSalesReturnCartItemViewModel.BatchNumber)) return false;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Saves the last cart to local data base.
        /// This is used to override the ShouldPreventSavingCartToDatabase when boundary events happened
        /// </summary>
        public void SaveLastCartToLocalDataBase(string cartName)
        {
            // The flag is cleared and not restored, so saves after this call are no longer held
            // back by it.
            ShouldPreventSavingCartToDatabase = false;

            // The cart comes from the in-memory cache, keyed by the current supplier's subdomain
            // and the cart name, and not from the database, so whatever is cached for that key is
            // what gets persisted.
            var key = GetInMemoryCartKey(_session.Supplier.Subdomain, cartName);

            var cart = _inMemoryCarts[key];
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Merges a line into an existing one with the same SKU and selected attribute option, or
        /// adds it as a new line. Returns the result of whichever save or add path ran.
        /// </summary>
        public bool UpdateQuantityOnSameSku(CartLineItem updated, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);

            var items = cart.Items ?? new List<CartLineItem>();

            if (items.IsNullOrEmpty())
            {
                return AddToCart(updated, cartName);
            }

            // SKUs are compared case-insensitively, with null treated as empty. For example, an
            // existing "ab-1" line with quantity 2 and an update for "AB-1" with quantity 3 leave
            // one line with quantity 5. Lines without a SKU all match one another.
            var updatedSku = updated.ProductSku ?? "";

            var found = items.FirstOrDefault(i => updatedSku.Equals(i.ProductSku ?? "", StringComparison.OrdinalIgnoreCase) 
                                                  && i.ProductSelectedAttributeOption == updated.ProductSelectedAttributeOption);

            if (found is null)
            {
                return AddToCart(updated, cartName);
            }

            // Only the quantity is merged; other fields of the incoming line are ignored once a
            // match is found.
            found.Quantity += updated.Quantity;

            return SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Gets the quantity of product inside the cart in the right unit
        /// </summary>
        /// <param name="cartName">Name of the cart.</param>
        /// <param name="product">The product.</param>
        /// <param name="selectedVariation">The selected variation.</param>
        /// <returns></returns>
        public decimal GetQuantity(string cartName, WpProduct product, WpVariation selectedVariation)
        {
            // Sums the cart quantity of one product, expressed in the unit of the selected
            // variation. Returns 0 when the cart or its items are null.
            var cart = GetCartFromLocalDatabase(cartName);

            if (cart?.Items == null) return 0;

            var totalQuantity = default(decimal);

            foreach (var cartItem in cart.Items)
            {
                if (cartItem.Product.Id != product.Id) continue;

                if (product.IsVariable)
                {
                    // Each line's own variation is looked up so its quantity can be converted;
                    // lines whose variation is in a different conversion-rate group cannot be
                    // compared and are skipped.
                    var differentVariation = _productIntegrity.GetSelectedVariation(cartItem.Product, cartItem.ProductId);
                   
                    if (differentVariation.ConversionRateGroup != selectedVariation.ConversionRateGroup) continue;

                    // Converts through the conversion rates; for example, 2 of a variation with
                    // rate 12, viewed from a selected variation with rate 1, count as 24.
                    var quantity = cartItem.Quantity * differentVariation.ConversionRate / selectedVariation.ConversionRate;
                    totalQuantity += quantity;
                }
                else
                {
                    // Non-variable products add their raw quantity with no conversion, and
                    // selectedVariation is not used.
                    totalQuantity += cartItem.Quantity;
                }
            }

            return totalQuantity;
        }

        /// <summary>
        /// Works out a line's unit price after discounts, using one of two sources, and then
        /// applies the line's composite discount on top of either result.
        /// </summary>
        public decimal GetCartItemRegularPriceWithDiscounts(CartItemViewModel cartItem,
            decimal? quantity = null)
        {
            var regularPriceWithDiscounts = cartItem.ProductRegularPrice;

            if (cartItem.Discounts != null)
            {
                // Discounts apply in list order, and percentages compound on the running price.
                // For example, 100 with 10% then a unit discount of 5 gives 90 and then 85. Type
                // names are matched case-sensitively, and any other type is ignored.
                cartItem.Discounts.ForEach(discount =>
                {
                    if (discount.Type.Equals("percentage"))
                    {
                        regularPriceWithDiscounts -= regularPriceWithDiscounts * discount.Value / 100;
                    }
                    else if (discount.Type.Equals("unit"))
                    {
                        regularPriceWithDiscounts -= discount.Value;
                    }
                });
            }
            else
            {
                // Without a discount list, the price comes from the dynamic pricing instead. The
                // quantity argument is used only here and defaults to 1 for package children,
                // otherwise to the line's quantity. A missing variation is passed as id 0.
                quantity ??= cartItem.IsPackageChild ? 1 : cartItem.Quantity;
                var variationId = cartItem.SelectedVariation?.Id ?? 0;
                
                var dynamicPrice = _productIntegrity.GetDynamicPrice(cartItem.Product, variationId, 
                    quantity.GetValueOrDefault(), cartItem.TradeAgreementValidationModel, true);

                // A null dynamic price results in a price of 0.
                regularPriceWithDiscounts = dynamicPrice?.EffectiveValue ?? 0;
            }

            if (cartItem.CompositeDiscountPercentage.HasValue)
            {
                // The composite percentage is applied last; for example, 85 with a 20% composite
                // discount becomes 68.
                regularPriceWithDiscounts -= regularPriceWithDiscounts * cartItem.CompositeDiscountPercentage.Value / 100;
            }

            return regularPriceWithDiscounts;
        }

        /// <summary>
        /// Adds to cart.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="cartName">Name of the cart.</param>
        /// <param name="catalogViewModel">Used to update the displayed cart line item quantity</param>
        public void AddToCart(IBoCatalogItemViewModel item, string cartName, SelectedProductItemViewModel selectedProductItem = null, PellaDexCatalogViewModel catalogViewModel = null)
        {
            var selectedStockCountQuantity = default(decimal);
            var selectedOrderQuantity = default(decimal);
            var selectedFocQuantity = default(decimal);

            var stockAttributeName = string.Empty;
            var orderAttributeName = string.Empty;
            var focAttributeName = string.Empty;

            // Does nothing when there is no selection or it has no add-to-cart models.
            if (selectedProductItem?.AddToCartItemModels.IsNullOrEmpty() ?? true)
            {
                return;
            }

            // The type checks are independent substring tests, so one model can fill more than one
            // slot, and a later model of the same type overwrites an earlier one.
            foreach (var addToCartItemModel in selectedProductItem.AddToCartItemModels)
            {
                if (addToCartItemModel.Type.Contains("Count"))
                {
                    stockAttributeName = addToCartItemModel.SelectedStockCountVisibleAttributeOption;
                    selectedStockCountQuantity = addToCartItemModel.Quantity;
                }

                if (addToCartItemModel.Type.Contains("Order"))
                {
                    orderAttributeName = addToCartItemModel.SelectedVisibleAttributeOption;
                    selectedOrderQuantity = addToCartItemModel.Quantity;
                }

                if (addToCartItemModel.Type.Contains("FOC"))
                {
                    selectedFocQuantity = addToCartItemModel.Quantity;
                    focAttributeName = addToCartItemModel.SelectedFocVisibleAttributeOption;
                }
            }

            // Only count/order catalog items are handled; any other item type passes through with
            // no effect.
            if (item is CatalogCountOrderItemViewModel catalogOrderCountItemViewModel)
            {
                catalogOrderCountItemViewModel.StockCountQuantity = selectedStockCountQuantity;
                catalogOrderCountItemViewModel.Quantity = selectedOrderQuantity;
                catalogOrderCountItemViewModel.FocQuantity = selectedFocQuantity;
                
                if (catalogOrderCountItemViewModel.Quantity > 0 || catalogOrderCountItemViewModel.StockCountQuantity > 0)
                {
                    var cartItem = catalogOrderCountItemViewModel.ToCartItem();
                    // The view model's order quantity is cleared right after the line is built, so
                    // it does not carry into the free-of-charge line built below.
                    catalogOrderCountItemViewModel.Quantity = 0;

                    
                    if (cartItem is StockCountCartItem stockCartItem)
                    {
                        stockCartItem.ProductSelectedAttributeOption = orderAttributeName;
                        stockCartItem.StockCountSelectedAttributeOption = stockAttributeName;
                    }

                    // When no enabled "take_stock_count" task is available, the view model's stock
                    // count is cleared. The cart line was already built, so that line keeps the
                    // stock count it was created with.
                    if (!_taskRepository.GetAvailableEnabledTask().Any(i => i.TaskType == "take_stock_count"))
                    {
                        catalogOrderCountItemViewModel.StockCountQuantity = 0;
                    }

                    AddToCart(cartItem, cartName);
                }

                if (catalogOrderCountItemViewModel.FocQuantity > 0)
                {
                    // The stock count is cleared before building, and set to 0 again on the line,
                    // so the free-of-charge line never carries a stock count.
                    catalogOrderCountItemViewModel.StockCountQuantity = 0;
                    var cartItem = catalogOrderCountItemViewModel.ToCartItem();
                    // The free line's quantity and both attribute options come from the FOC slot
                    // of the selection, not from the ordered item.
                    cartItem.Quantity = catalogOrderCountItemViewModel.FocQuantity;
                    
                    cartItem.ProductSelectedAttributeOption = focAttributeName;
                    cartItem.StockCountSelectedAttributeOption = focAttributeName;
                    
                    cartItem.StockCountQuantity = 0;
                    MakeFreeOfCharge(cartItem, catalogOrderCountItemViewModel.FocQuantity, focAttributeName);

                    AddToCart(cartItem, cartName);
                    // Cleared only after the line is added, since MakeFreeOfCharge and AddToCart
                    // work from the line built above.
                    catalogOrderCountItemViewModel.FocQuantity = 0;
                }

                // update DisplayCartLineItemQuantity
                if (catalogViewModel is not null)
                {
                    // The badge count is recalculated from the full cart information after both
                    // adds, using the store's tax-inclusive display setting, which is treated as
                    // false when missing.
                    var totalLineItem = GetCartInformation(cartName,
                        _settings.SiteMeta?.Store?.Meta?.ShouldDisplayPricesInclusiveOfTax ?? false).TotalLineItem;
                    catalogViewModel.DisplayCartLineItemQuantity = GetCartBadgeItemQuantity(totalLineItem);
                }

                catalogOrderCountItemViewModel.CalculateQuantityToOrderBasedOnTradeAgreement();
                catalogOrderCountItemViewModel.UpdateAddedToCartQuantity();
                // Resets every selection model to 0 so the same selection is not added again on
                // the next call.
                foreach (var addToCartItemModel in selectedProductItem.AddToCartItemModels)
                {
                    addToCartItemModel.Quantity = 0;
                }
            }
        }
    }
}
