/*
 * Converts stored order line items into cart line items and copies order-level data into a locally
 * saved cart, then recalculates shipping and insurance fee lines. GetCartItemFromLineItem resolves
 * the product variation and selected attribute option, then builds a CartLineItem whose prices and
 * extra fields depend on the copy flags. SaveOrderAdditionalFieldsToCart loads a cart by name,
 * overwrites its address, customer and fee data from the order, and saves it. It then hands the
 * cart name to UpdateAllShippingAndInsuranceRelatedDetails. The private pickup, delivery and
 * insurance helpers change a Cart in place: they pick methods from subtotal thresholds, set costs
 * while honouring the seller-overwrite flags, and pass the cart's earlier lines to
 * AnnotateSmFeeLinesId. The static helpers write redeem-point totals onto line items before
 * submission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using DynamicData;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class CartService : ICartService
    {
        /// <summary>
        /// Returns null when the line item has no product id, when the product is null, or when the
        /// product is variable and no variation was resolved. shouldCopyPrices copies the order's
        /// unit prices. shouldCopyAll also copies the line item id, batch number and remark, and
        /// copies incoterms when trade agreement validation is enabled.
        /// </summary>
        public CartLineItem GetCartItemFromLineItem(WpLineItem lineItem, WpProduct product, int? userId, string cartName, bool shouldCopyPrices = false, bool shouldCopyAll = false)
        {
            // Attribute resolution runs only when the line item's option label maps to a meta key.
            // Otherwise selectedAttribute stays empty and productOptions stays null.
            var productAttributeOption = Models.WordPress.WpLineItemMeta.GetMetaKeyFromLabel(lineItem.ProductAttributeOptionName, true);
            IList<string> productOptions = null;
            string selectedAttribute = string.Empty;
            string selectedAttributeOptionName = string.Empty;
            WpVariation selectedProductVariation = null;
            var cartDocumentType = GetCartDocumentType(cartName);
            // A null cartName gives false, and string.Equals is ordinal and case-sensitive. A
            // transferring cart keeps the original LineItemId even without shouldCopyAll.
            var isTransferring = cartName?.Equals("DocumentTransfer") ?? false;

            if (productAttributeOption != null)
            {
                //Remove variation from the label, and get the selected options only.
                var selectedProductAttribute = lineItem.GetLineItemMetaBasedOnKey(productAttributeOption);
                
                selectedAttribute = selectedProductAttribute?.Label;
                selectedAttributeOptionName = selectedProductAttribute?.Value;

                // These fallbacks run only when the line item has no meta under the key. Child
                // items take the product's AllowedVariation and the first option of the first
                // visible attribute, and productOptions is left null.
                if (lineItem.IsChild && product != null && selectedProductAttribute == null)
                {

                    var firstVisibleAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product, true);
                    if (firstVisibleAttribute != null)
                    {
                        selectedProductVariation = product.AllowedVariation;

                        selectedAttributeOptionName = firstVisibleAttribute.Options.FirstOrDefault();
                        selectedAttribute = firstVisibleAttribute?.Name;
                    }
                }
                else if (product != null && selectedProductAttribute == null)
                {
                    var firstVisibleAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product, false);
                    if (firstVisibleAttribute != null)
                    {
                        // The variation is looked up first by the line item's product id. If that
                        // fails, it is looked up by the attribute name and the value stored under
                        // that label on the line item.
                        selectedProductVariation = _productIntegrity.GetSelectedVariation(product, lineItem.ProductId.GetValueOrDefault())
                                    ?? _productIntegrity.GetSelectedVariation(product, firstVisibleAttribute.Name, lineItem.GetMetaValueBasedOnLabel(firstVisibleAttribute.Name));

                        var variationAttribute = selectedProductVariation?.Attributes?.FirstOrDefault(attribute => attribute.Id == firstVisibleAttribute.Id);
                        selectedAttribute = variationAttribute?.Name;
                        selectedAttributeOptionName = variationAttribute?.Option;
                        // Only this branch fills productOptions, so child items and items resolved
                        // from meta reach the cart with a null option list.
                        productOptions = firstVisibleAttribute?.Options?.ToList();
                    }
                }
            }
            // A generic product that lacks either the attribute name or the option falls back to
            // its unit of measure for both.
            if (lineItem.IsGenericProduct() && (string.IsNullOrEmpty(selectedAttribute) || string.IsNullOrEmpty(selectedAttributeOptionName)))
            {
                selectedAttribute = lineItem.GetGenericProductUom();
                selectedAttributeOptionName = lineItem.GetGenericProductUom();
            }

            // When the attribute came from meta, selectedProductVariation is never set on that
            // path, so a variable product returns null there too.
            if (!lineItem.ProductId.HasValue || product == null || (selectedProductVariation == null && product.IsVariable))
            {
                // This shouldn't happen
                return null;
            }

            // The variation id wins over the line item's id. For example, line item product id 100
            // with resolved variation 105 gives ProductId 105, and that id is also used for the
            // mixed-group check below.
            var productID = selectedProductVariation?.Id ?? lineItem.ProductId.GetValueOrDefault();

            // IsPriceEdited starts as shouldCopyPrices and may be recalculated further down.
            // IsRestoreLineItem is always set to true.
            var cartItem = new CartLineItem
            {
                Quantity = lineItem.Quantity,
                ProductId = productID,
                ProductAttributeOptions = productOptions,
                ProductAttributeOptionName = selectedAttribute,
                ProductSelectedAttributeOption = selectedAttributeOptionName,

                ImageUrl = product?.GetSmallThumbnailImageUrl(),
                ProductDisplayName = lineItem.Name ?? product.ProductDisplayName,
                ProductSku = lineItem.Sku ?? product.Sku,
                Product = product,
                UserId = userId,
                IsPriceEdited = shouldCopyPrices,

                Discounts = lineItem.Discounts?.Select(d => d.ToDiscount()).ToList(),
                TaxClass = product.TaxClass,
                TaxRate = _tax.GetTaxRate(product.TaxClass),
                Status = lineItem.GetLineItemStatus(),
                IsBundleParent = lineItem.IsBundleParent,
                IsBundleChild = lineItem.IsBundleChild,
                IsCompositeParent = lineItem.IsCompositeParent,
                IsCompositeChild = lineItem.IsCompositeChild,
                ShippingAddress = lineItem.ShippingAddress,
                LineItemId = (shouldCopyAll || isTransferring) ? lineItem.LineItemId : null,
                Weight = lineItem.Weight,
                Volume = lineItem.Volume,
                IsPartOfMixedSkuGroup = _tradeAgreement.IsVariationPartOfMixedGroup(product, productID),
                MixedGroupTagIds = product.TradeAgreementPricings?.Where(t => t.IsMixedGroup && t.GroupTagId.HasValue)?.Select(s => s.GroupTagId.GetValueOrDefault())?.ToList() ?? new List<int>(),
                IsRestoreLineItem = true,
                PriceApprovalStatus = lineItem.PriceApprovalStatus,
                PriceApprovalType = _orderIntegrity.GetLineItemPriceApprovalType(lineItem),
            };
            // This reduces to: non-child items always get prices, and child items get them only
            // when copying. A child item that isn't copied keeps CartLineItem's default prices.
            if (!lineItem.IsChild || (lineItem.IsChild && (shouldCopyAll || shouldCopyPrices)))
            {
                // Without copying, the catalog sale price is used, then the regular price, then
                // zero. For example, SalePrice null and RegularPrice 12.5 give a unit price and
                // regular price of 12.5.
                cartItem.ProductUnitPrice = (shouldCopyAll || shouldCopyPrices) ? lineItem.GetUnitPriceAfterDiscount() : product.SalePrice ?? product.RegularPrice ?? decimal.Zero;
                cartItem.ProductRegularPrice = (shouldCopyAll || shouldCopyPrices) ? lineItem.GetUnitPriceBeforeDiscount() : product.RegularPrice ?? decimal.Zero;
            }

            if (shouldCopyAll)
            {
                cartItem.LineItemId = lineItem.LineItemId;
                cartItem.BatchNumber = lineItem.GetBatchNumber();
                cartItem.Remark = lineItem.GetLineItemRemark();
                // The document type is derived from cartName. The upsert runs after all three
                // incoterm fields are set, so the validation sees the full set.
                if (_tradeAgreement.IsTradeAgreementValidationEnabled(cartDocumentType))
                {
                    cartItem.SelectedIncotermType = lineItem.GetLineItemIncoterm(IncotermMode.Type);
                    cartItem.SelectedIncotermFrom = lineItem.GetLineItemIncoterm(IncotermMode.From);
                    cartItem.SelectedIncotermTo = lineItem.GetLineItemIncoterm(IncotermMode.To);
                    _tradeAgreement.UpsertTradeAgreementIncotermValidationForLineItem(cartItem, cartName, cartDocumentType);
                }
            }

            // IsPriceEdited is true only for a variable product whose variation sale price differs
            // from the copied unit price. For example, variation SalePrice 10 and copied unit
            // price 9 give true. A non-variable product always gets false, which replaces the
            // initial true.
            if (shouldCopyPrices)
            {
                if (selectedProductVariation != null && product.IsVariable)
                {
                    cartItem.IsPriceEdited = selectedProductVariation.SalePrice != cartItem.ProductUnitPrice;
                }
                else
                {
                    cartItem.IsPriceEdited = false;
                }
            }
            return cartItem;
        }

        /// <summary>
        /// The cart is saved before the shipping and insurance update, which receives the cart name
        /// rather than the cart object.
        /// </summary>
        public void SaveOrderAdditionalFieldsToCart(WpOrder order, string cartName, bool isEditMode = false)
        {
            var cart = GetCartFromLocalDatabase(cartName);

            cart.ShippingAddress = order.ShippingAddress;
            cart.Customer = order.User;
            cart.StatusSlug = order.StatusSlug;
            cart.OrderId = order.Id;
            cart.ShippingLines = GetSmFeeLinesFromOrder(order.ShippingLines);
            cart.InsuranceLines = GetSmFeeLinesFromOrder(order.InsuranceLines);
            cart.FeeLines = order.FeeLines;

            // Add-ons and custom fields are copied into new dictionaries only when the order has
            // entries. A null or empty map leaves the cart's existing value as it is.
            if (order.CheckoutAddOns != null && order.CheckoutAddOns.Any())
            {
                cart.CheckoutAddOns = new Dictionary<string, WpCheckoutAddOn>(order.CheckoutAddOns);
            }

            if (order.CustomFields != null && order.CustomFields.Any())
            {
                cart.CustomFields = new Dictionary<string, string>(order.CustomFields);
            }

            // Only an exact, case-sensitive match selects self pickup. Any other value, including
            // null, means delivery.
            var isFreeShippingOrder = order.ShippingMethod == "Click and pick";
            var shippingMethod = isFreeShippingOrder ? ShippingMethodOption.SelfPickUp : ShippingMethodOption.Delivery;

            SaveCartIntoLocalDatabase(cart, true);

            UpdateAllShippingAndInsuranceRelatedDetails(cartName, order.ShippingAddress, shippingMethod, cart.ShippingLines, cart.InsuranceLines, order.Note, isEditMode);
        }

        /// <summary>
        /// The threshold flags are set to null because subtotal minimums don't apply to pickup. If
        /// no pickup method exists, the cart's existing shipping lines and overwritten fee stay as
        /// they were.
        /// </summary>
        private void AnnotatePickupRelatedInformation(Cart cart, string note, bool isEditMode = false)
        {
            cart.PickupDetails = GetPickupDetailsFromOrderCreditNote(note);
            cart.ShippingMethodType = ShippingMethodOption.SelfPickUp;
            cart.IsFreeShippingRequirementHit = null;
            cart.IsFlatRateRequirementHit = null;

            // The previous lines are captured before ShippingLines is replaced, so
            // AnnotateSmFeeLinesId can compare the new method against what the cart held before.
            var selectedShippingLines = cart.ShippingLines;
            var selectedShippingMethod = _feeService.GetPickupShippingMethod();
            if (selectedShippingMethod != null)
            {
                var shippingMethods = new List<WpSmFeeMethod>
                {
                    selectedShippingMethod
                };

                foreach (var shippingMethod in shippingMethods)
                {
                    AnnotateSmFeeLinesId(selectedShippingLines, shippingMethod, isEditMode);
                }

                cart.IsShippingFeeOverwritten = false;
                cart.OverwrittenShippingFee = decimal.Zero;
                cart.ShippingLines = shippingMethods;
            }
        }

        /// <summary>
        /// cart.Items is enumerated without a null check here, so it must be non-null. The
        /// thresholds come from the methods that the enabled zones offer for shippingAddress.
        /// </summary>
        private void AnnotateDeliveryRelatedInformation(Cart cart, WpAddress shippingAddress, IList<WpSmFeeMethod> shippingLines, bool isEditMode = false, WpSmFeeMethod selectedShippingMethod = null)
        {
            decimal shippingFeeCost = default;
            var selectedShippingLines = cart.ShippingLines;
            var enabledShippingZones = _feeService.GetSortedEnabledZones(FeeLinesType.Shipping);
            var shippingMethods = enabledShippingZones != null ? _feeService.GetPossibleShippingMethods(enabledShippingZones, shippingAddress) : null;

            var freeShippingMethodMinimumAmount = shippingMethods != null ? _feeService.GetFreeShippingMethodMinimumAmount(shippingMethods) : null;
            var flatRateMinimumAmount = shippingMethods != null ? _feeService.GetFirstFlatRateShippingMethodMinimumAmount(shippingMethods) : null;

            var cartSubtotal = default(decimal);
            foreach (var item in cart.Items)
            {
                var subtotal = item.GetTotal();
                cartSubtotal += subtotal;
            }

            // For example, a free-shipping minimum of 100 and a subtotal of 120 give true. When no
            // minimum is found the flag is null, meaning not applicable, which differs from false.
            cart.IsFreeShippingRequirementHit = freeShippingMethodMinimumAmount.HasValue ? cartSubtotal >= freeShippingMethodMinimumAmount.GetValueOrDefault() : (bool?)null;
            cart.IsFlatRateRequirementHit = flatRateMinimumAmount.HasValue ? cartSubtotal >= flatRateMinimumAmount.GetValueOrDefault() : (bool?)null;

            // With no incoming lines, the method is chosen fresh: free shipping if its threshold
            // is hit, else flat rate if its threshold is hit, else the first method that isn't
            // free shipping. This overrides any selectedShippingMethod argument.
            if (shippingLines == null || !shippingLines.Any())
            {
                shippingLines = new List<WpSmFeeMethod>();

                if (cart.IsFreeShippingRequirementHit.HasValue && cart.IsFreeShippingRequirementHit.GetValueOrDefault() == true)
                {
                    selectedShippingMethod = shippingMethods?.FirstOrDefault(m => m.MethodId == "free_shipping");
                }
                else if (cart.IsFlatRateRequirementHit.HasValue && cart.IsFlatRateRequirementHit.GetValueOrDefault() == true)
                {
                    selectedShippingMethod = shippingMethods?.FirstOrDefault(m => m.MethodId == "flat_rate");
                }
                else
                {
                    selectedShippingMethod = shippingMethods?.FirstOrDefault(m => m.MethodId != "free_shipping");
                }

                if (selectedShippingMethod != null)
                {
                    shippingLines.Add(selectedShippingMethod);
                }

                // Reset seller overwritten amount
                shippingFeeCost = default;
                cart.OverwrittenShippingFee = default;
                cart.IsShippingFeeOverwritten = false;
            }
            else
            {
                // Only the first incoming line is considered and replaced. Its cost is kept in
                // shippingFeeCost so a seller-overwritten amount can be restored below.
                var firstShippingMethod = shippingLines?.FirstOrDefault();
                var newSelectedMethod = default(WpSmFeeMethod);
                shippingFeeCost = firstShippingMethod?.Cost ?? default;

                // When the first line is free_shipping without the IsFreeShippingMethod flag, it
                // is kept. In every other case a free-shipping method is looked up again.
                if (cart.IsFreeShippingRequirementHit.HasValue && cart.IsFreeShippingRequirementHit.GetValueOrDefault() == true)
                {
                    // User selected Flat rate + checkout hit the free shipping
                    newSelectedMethod = firstShippingMethod != null && (firstShippingMethod.MethodId != "free_shipping" || firstShippingMethod.IsFreeShippingMethod)
                                            ? shippingMethods?.FirstOrDefault(m => m.MethodId == "free_shipping" || m.IsFreeShippingMethod)
                                            : firstShippingMethod;
                }
                else if (cart.IsFlatRateRequirementHit.HasValue && cart.IsFlatRateRequirementHit.GetValueOrDefault() == true)
                {
                    // User selected Free shipping + the total is now below the minimum hit of free shipping
                    newSelectedMethod = shippingMethods?.FirstOrDefault(m => m.MethodId == "flat_rate");
                }
                else
                {
                    // Keep the original shipping method
                    if (selectedShippingMethod != null)
                    {
                        newSelectedMethod = selectedShippingMethod;
                    }
                    else if (firstShippingMethod != null)
                    {
                        newSelectedMethod = firstShippingMethod;
                    }
                }

                if (newSelectedMethod != null)
                {
                    // The replacement is done in place, so the caller's shippingLines list is
                    // changed as well.
                    ListEx.Replace(shippingLines, firstShippingMethod, newSelectedMethod);
                }
            }

            // If the fee is overwritten, the earlier cost is kept. Otherwise the calculated cost
            // is used: zero for free shipping, and the fee service result for flat rate. Other
            // method ids keep their existing Cost. OverwrittenShippingFee always receives the
            // calculated cost.
            if (!shippingLines.IsNullOrEmpty())
            {
                foreach (var shippingLine in shippingLines)
                {
                    if (shippingLine != null)
                    {
                        var cost = default(decimal);
                        if (shippingLine.MethodId == "free_shipping")
                        {
                            shippingLine.Cost = cart.IsShippingFeeOverwritten ? shippingFeeCost : cost;
                            cart.OverwrittenShippingFee = cost;
                        }
                        else if (shippingLine.MethodId == "flat_rate")
                        {
                            var items = cart.Items ?? new List<CartLineItem>();

                            cost = _feeService.CalculateCostFeeAndGetUpdatedFeeMethod(shippingLine, items.ToList(), FeeLinesType.Shipping).Cost ?? default;

                            shippingLine.Cost = cart.IsShippingFeeOverwritten ? shippingFeeCost : cost;
                            cart.OverwrittenShippingFee = cost;
                        }
                    }

                    // This runs for every line, including null entries, against the lines the cart
                    // held on entry.
                    AnnotateSmFeeLinesId(selectedShippingLines, shippingLine, isEditMode);
                }

                cart.ShippingLines = shippingLines;
            }
        }

        /// <summary>
        /// Without a shipping line, insurance is cleared. Otherwise the incoming insurance lines
        /// are replaced by at most one method, chosen from the shipping method's title, the enabled
        /// zones, the address and the items subtotal.
        /// </summary>
        private void AnnotateInsuranceLines(Cart cart, WpAddress shippingAddress, WpSmFeeMethod shippingLine, IList<WpSmFeeMethod> insuranceLines, bool isEditMode = false)
        {
            if (shippingLine == null)
            {
                cart.InsuranceLines = null;
                return;
            }

            var selectedInsuranceLines = insuranceLines;
            // The incoming costs are summed before the list is replaced, so an overwritten
            // insurance amount survives the change of method.
            var totalOverwritenInsuranceCost = insuranceLines != null ? insuranceLines.Sum(i => i.Cost.GetValueOrDefault()) : decimal.Zero;
            var enabledInsuranceZones = _feeService.GetSortedEnabledZones(FeeLinesType.Insurance);

            // Sum is called on cart.Items directly, so the cart must have a non-null item list
            // here.
            var itemsSubTotal = cart.Items.Sum(l => l.GetTotal(false));
            var shippingMethodTitle = shippingLine.Title;
            var insuranceMethod = enabledInsuranceZones != null ? _feeService.GetInsuranceMethod(shippingMethodTitle, enabledInsuranceZones, shippingAddress, itemsSubTotal) : null;

            insuranceLines = new List<WpSmFeeMethod>();
            if (insuranceMethod != null)
            {
                insuranceLines.Add(insuranceMethod);
            }

            // In edit mode, clearing the flag makes the calculated insurance cost replace any
            // seller-entered total.
            if (isEditMode)
            {
                // Reset the seller overwritten whenever we re-select the shipping address
                cart.IsInsuranceFeeOverwritten = false;
            }

            if (!insuranceLines.IsNullOrEmpty())
            {
                foreach (var insuranceLine in insuranceLines)
                {
                    if (insuranceLine != null)
                    {
                        var cost = default(decimal);
                        if (insuranceLine.MethodId == "insurance_free")
                        {
                            // For example, with incoming lines of 5 and 3 and the overwrite flag
                            // set, the line cost becomes 8.
                            insuranceLine.Cost = cart.IsInsuranceFeeOverwritten ? totalOverwritenInsuranceCost : cost;
                        }
                        else if (insuranceLine.MethodId == "insurance_flat_rate")
                        {
                            var items = cart.Items ?? new List<CartLineItem>();
                            cost = _feeService.CalculateCostFeeAndGetUpdatedFeeMethod(insuranceLine, items, FeeLinesType.Insurance).Cost ?? default;
                            insuranceLine.Cost = cart.IsInsuranceFeeOverwritten ? totalOverwritenInsuranceCost : cost;
                        }

                        // For method ids other than the two handled above, cost stays zero. In the
                        // flat-rate case with the flag set, the line keeps 8 while
                        // OverwrittenInsuranceFee receives the calculated cost, for example 7.
                        cart.OverwrittenInsuranceFee = cost;
                    }

                    // The comparison uses the insurance lines passed in, captured before the
                    // parameter was reassigned.
                    AnnotateSmFeeLinesId(selectedInsuranceLines, insuranceLine, isEditMode);
                }
            }
            cart.InsuranceLines = insuranceLines;
        }

        /// <summary>
        /// Sets the fulfiller id and performs some cleaning up for submission purposes.
        /// </summary>
        internal static void SetRequiredFieldsForSubmission(WpOrder updated, WpPointConfiguration pointConfiguration, int fulfillerId)
        {
            updated.FulfillerId = fulfillerId;

            // Submission always uses posting mode, so redeem points are calculated with the
            // supplied point configuration.
            SetTotalAndSubtotalInOrderItemsForSubmission(updated.LineItems, isForPostingOrders: true, pointConfiguration);
        }

        /// <summary>
        /// Subtotal and Total both receive the same redeem-point value from GetTotalRedeemPoints. A
        /// null list becomes an empty one, so nothing is changed and no exception is raised.
        /// </summary>
        internal static void SetTotalAndSubtotalInOrderItemsForSubmission<T>(IList<T> lineItems, bool isForPostingOrders, WpPointConfiguration pointConfiguration = null)
            where T : IRedeemPointItem
        {
            if (lineItems == null)
            {
                lineItems = new List<T>();
            }

            foreach (var lineItem in lineItems)
            {
                var redeemPoint = GetTotalRedeemPoints(lineItem, isForPostingOrders, pointConfiguration);
                lineItem.Subtotal = redeemPoint;
                lineItem.Total = redeemPoint;
            }
        }
    }
}
