/*
 * Converts between a locally stored cart and a WpOrder, in both directions. GetCartAsB2bOrder
 * loads the cart by name and gathers its line items, custom fields, add-ons, payment method, fee
 * lines and agent into a new order. AnnotateNecessaryCustomFields then sets the document total and
 * the outstanding or unapplied amounts. AnnotateOfflineDocumentNumberAsync is a separate public
 * step that stamps document numbers by status slug. GetCartFromOrder goes the other way: it
 * rebuilds cart items from order lines, regroups bundle and composite children under their parent
 * and rolls their prices up. All of these read the current user and supplier from _session and
 * feature flags from _settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class CartService : ICartService
    {
        /// <summary>
        /// Throws ArgumentNullException for a null name. documentType is captured before
        /// AnnotateCart runs, so the trade agreement check further down uses the document type as
        /// it was loaded from the local database.
        /// </summary>
        public virtual WpOrder GetCartAsB2bOrder(string cartName, bool isRedeemMode = false)
        {
            if (cartName == null)
                throw new ArgumentNullException(nameof(cartName));

            var cart = GetCartFromLocalDatabase(cartName);
            string documentType = cart.DocumentType;
            AnnotateCart(cart);
            IList<WpLineItem> wpLineItemsCart = GetLineItems(cart, isRedeemMode);
            IDictionary<string, string> customFieldsCart = GetCustomFields(cart);
            IDictionary<string, WpCheckoutAddOn> checkoutAddOnsCart = GetCheckoutAddOns(cart);
            IPaymentMethod cartPaymentMethod = GetCartPaymentMethod(cart);
            string cartPickupNote = GetCartPickupNote(cart, cart.ShippingMethodType);
            // The match is a case-insensitive substring test, so any cart name containing
            // "ConsumerSalesOrderCart" counts. The flag later overrides the status slug and sets
            // FulfillerId.
            bool isConsumerSalesOrder = cartName.Contains("ConsumerSalesOrderCart", StringComparison.OrdinalIgnoreCase);
            // Both lists start empty so the order never carries null shipping or insurance lines,
            // even when fees are skipped; the redeem-mode ForEach calls below can then run on them
            // safely.
            IList<WpOrderFeeLine> shippingLines = new List<WpOrderFeeLine>();
            IList<WpOrderFeeLine> insuruanceLines = new List<WpOrderFeeLine>();
            // Only Sales Order Cart, Temporary Sales Order Cart, Pre-Order Cart, Sales Invoice Cart, Temporary Sales Invoice Cart, Credit Note Cart and Temporary Credit Note Cart require the extra fees (Delivery Fee / Insurance Cost) which defined under JSON discount / fee lines
            if (cartName != "StockIn" && cartName != "StockOut" && cartName != "SalesReturn" &&
                !WpOrderStatuses.SalesReturnCreditNoteRelatedStatusSlugs.Contains(cart.StatusSlug))
            {
                // Fee lines are copied only when the cart name is none of StockIn, StockOut or
                // SalesReturn and the status is not in the credit-note-related slug set.
                shippingLines = GetOrderFeeLinesFromCart(cart.ShippingLines);
                insuruanceLines = GetOrderFeeLinesFromCart(cart.InsuranceLines);
            }
            var itemSubtotal = cart.Items.Sum(i => i.GetSubtotal(false));
            var documentTypeSlug = GetCartDocumentTypeSlugFromName(cart.DocumentType);
            var agent = GetAgent();
            // Takes the first agent code; the result is null when there is no agent or the agent
            // has no codes.
            string agentCode = agent?.AgentCodes?.FirstOrDefault();
            string agentFullname = agent?.GetFullName();
            // This means the original agent was a driver
            if (_session.CurrentUser.IsDriver && cartName.Contains("DocumentTransfer", StringComparison.OrdinalIgnoreCase))
            {
                agentCode = cart.OriginalDocumentAgentCode;
                agentFullname = cart.OriginalDocumentAgentName;
            }
            // For consumer sales orders the status becomes "delivery-processing" for Delivery,
            // "pickup-processing" for SelfPickUp, and otherwise the cart's status. Null discount
            // entries are dropped and each remaining one is copied into a new WpDiscount;
            // Discounts stays null when the cart has none.
            var order = new WpOrder()
            {
                UserId = cart.Customer?.Id ?? 0,
                User = cart.Customer,
                StatusSlug = isConsumerSalesOrder
                    ? cart.ShippingMethodType == ShippingMethodOption.Delivery
                        ? "delivery-processing"
                        : cart.ShippingMethodType == ShippingMethodOption.SelfPickUp
                            ? "pickup-processing"
                            : cart.StatusSlug
                    : cart.StatusSlug,
                LineItems = wpLineItemsCart,
                BillingAddress = cart.Customer?.BillingAddress,
                ShippingAddress = cart.ShippingAddress,
                CustomFields = customFieldsCart,
                CheckoutAddOns = checkoutAddOnsCart,
                FeeLines = new List<WpFeeLine>(),
                ShippingLines = shippingLines,
                InsuranceLines = insuruanceLines,
                PaymentMethodName = AppResourceUtil.TranslateToAmericanEnglishIfPossible(cartPaymentMethod?.Name),
                PaymentMethodSlug = cartPaymentMethod?.Slug,
                PaymentValueDate = cart.PaymentValueDate,
                ActionOwner = _session?.CurrentUser?.Email,
                Discounts = cart.Discounts?.Where(d => d != null)?.Select(d => new WpDiscount() { Level = d.Level, Name = d.Name, Type = d.Type, Value = d.Value })?.ToList(),
                PdfTemplateSelectedContents = _termConditionsService.FilterOnlySelectedTermConditionsContents(cart.PdfTemplate),
                DeliveryDate = cart.PreferredDeliveryDate,
                ShippingMethodType = cart.ShippingMethodType,
                Note = cartPickupNote,
                PickupDetails = cart.PickupDetails,
                CouponLineItems = GetCouponLineItems(cartName),
                PointsEarned = cart.PointsEarned,
                AgentCode = agentCode,
                AgentName = agentFullname,
                Reference = cart.Reference,
                DocumentTypeSlug = documentTypeSlug,
            };
            // The fulfiller of a consumer sales order is the signed-in user.
            if (isConsumerSalesOrder)
                order.FulfillerId = _session.CurrentUser.Id;
            // Currency is set only on cloud version 2. It uses the customer's code when a customer
            // exists and that code is not empty, and the settings default otherwise.
            if (_settings.IsCloudVersion2(_settings.CloudSettings))
                order.CurrencyCode = (cart.Customer != null && !cart.Customer.CurrencyCode.IsNullOrEmpty())
                    ? cart.Customer.CurrencyCode
                    : _settings.CurrencyCode;
            // Incoterms are copied only when trade agreement validation is on for the document
            // type captured before annotation.
            if (_tradeAgreement.IsTradeAgreementValidationEnabled(documentType))
            {
                order.IncotermType = cart.IncotermType;
                order.IncotermFrom = cart.IncotermFrom;
                order.IncotermTo = cart.IncotermTo;
            }
            if (isRedeemMode)
            {
                // Total points are the sum of UnitRedeemPoints × Quantity; for example 50 points ×
                // 3 plus 10 points × 1 gives 160. Shipping and insurance totals are then zeroed,
                // and the coupon items are replaced by one generated from the customer id (0 when
                // there is no customer) and that total.
                var totalRedeemPoints = cart.Items.Sum(i => i.UnitRedeemPoints * i.Quantity);
                order.PointsRedeemed = totalRedeemPoints;
                // General principles when creating redeem cart:
                // Remove all COUPON and REFUNDABLE FEE if any
                // Remove all the delivery and insurance fees if any
                order.ShippingLines.ForEach(i => i.Total = 0);
                order.InsuranceLines.ForEach(i => i.Total = 0);
                order.CouponLineItems = GenerateRedeemCouponLineItem(cart.Customer?.Id ?? 0, totalRedeemPoints);
            }
            // Price approval status is taken from the line items built earlier, not from the cart
            // items.
            order.PriceApprovalStatus = _lineItemPriceExecutor.GetPriceApprovalStatus(wpLineItemsCart);
            // The total is read after the redeem-mode changes above and rounded to 2 decimals, so
            // 123.456 becomes 123.46. FeeLines keeps its empty list unless GetFeeLines returns
            // entries.
            IList<WpFeeLine> fees = GetFeeLines(Math.Round(order.GetTotalAfterDiscount(), 2), cart.FeeLines);
            if (!fees.IsNullOrEmpty())
                order.FeeLines = fees;
            // This runs after FeeLines is assigned, so the document total it computes is read from
            // the finished order.
            AnnotateNecessaryCustomFields(order);
            // The Id is set only for carts linked to an existing order; a new order keeps the
            // default Id.
            if (cart.OrderId != null)
                order.Id = cart.OrderId.Value;
            return order;
        }

        /// <summary>
        /// Sets DocumentTotal to the total after discount, rounded to 2 decimals (for example
        /// 10.456 becomes 10.46). Invoice statuses copy that total into both outstanding fields and
        /// take Terms from the customer's credit terms, or 0 with no customer. Credit-note statuses
        /// copy it into both unapplied-amount fields. Every other status gets only DocumentTotal.
        /// </summary>
        private void AnnotateNecessaryCustomFields(WpOrder order)
        {
            order.DocumentTotal = Math.Round(order.GetTotalAfterDiscount(), 2);
            switch (order.StatusSlug)
            {
                case "invoice":
                case "temporary-invoice":
                    order.CustomFieldOutstanding = order.DocumentTotal;
                    order.OutstandingFromOfflineLocal = order.DocumentTotal;
                    order.Terms = order.User?.CreditTerms ?? 0;
                    break;
                case "credit-note":
                case "temporary-credit-note":
                    order.CustomFieldUnappliedAmount = order.DocumentTotal;
                    order.UnappliedAmountFromOfflineLocal = order.DocumentTotal;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each status family follows the same pattern. It starts from the number generation format
        /// as a fallback and tries to fetch the real number. It writes the result to the matching
        /// id field, and to DocumentNumber only when app number generation is on.
        /// TemporaryReceiptNumber is also set when both cloud-level and user-level temporary-number
        /// conditions hold. Statuses other than processing, invoice and credit note are left
        /// unchanged.
        /// </summary>
        public async Task AnnotateOfflineDocumentNumberAsync(WpOrder order)
        {
            // Since this value is required during the upsert order, regardless COD paid or not, we need to annotate it now. 
            Supplier supplier = _session.Supplier;
            WpUser currentUser = _session.CurrentUser;
            bool isDelayedUploadDocumentsEnabled = _settings.CloudSettings.SettingsCart?.EnableDelayedUploadDocuments ?? false;
            bool isCloudVersion2 = _settings.IsCloudVersion2(_settings.CloudSettings);
            // Both conditions must hold: cloud version 2 and delayed uploads enabled. A missing
            // SettingsCart counts as disabled.
            bool isBasedOnLastDocumentNumber = isCloudVersion2 && isDelayedUploadDocumentsEnabled;
            switch (order.StatusSlug)
            {
                case "processing":
                    var salesOrderNumberFormat = _invoicePayment.GetDocumentNumberGenerationFormat(PaymentRelatedDocumentType.SalesOrder);
                    // If fetching the number fails, the exception is only printed, and the format
                    // fetched above remains the value used.
                    try
                    {
                        salesOrderNumberFormat = await _invoicePayment.GetDocumentNumberAsync(supplier, currentUser, PaymentRelatedDocumentType.SalesOrder);
                    }
                    catch (Exception ex)
                    {
                        DebugUtils.PrintDebugInfo(ex);
                    }
                    order.SalesOrderId = salesOrderNumberFormat;
                    if (_settings?.CloudSettings?.SettingsPayment?.EnableAppDocumentNumberGeneration ?? false)
                    {
                        order.DocumentNumber = salesOrderNumberFormat;
                        if (isBasedOnLastDocumentNumber && currentUser.IsSalesOrderTemporaryNumberEnabled)
                            order.TemporaryReceiptNumber = salesOrderNumberFormat;
                    }
                    break;
                case "invoice":
                case "temporary-invoice":
                    // Invoice and temporary invoice share one numbering sequence, which is keyed
                    // by PaymentRelatedDocumentType.Invoice.
                    var invoiceNumberFormat = _invoicePayment.GetDocumentNumberGenerationFormat(PaymentRelatedDocumentType.Invoice);
                    try
                    {
                        invoiceNumberFormat = await _invoicePayment.GetDocumentNumberAsync(supplier, currentUser, PaymentRelatedDocumentType.Invoice);
                    }
                    catch (Exception ex)
                    {
                        DebugUtils.PrintDebugInfo(ex);
                    }
                    order.InvoiceId = invoiceNumberFormat;
                    if (_settings.CloudSettings.SettingsPayment.EnableAppDocumentNumberGeneration)
                    {
                        order.DocumentNumber = invoiceNumberFormat;
                        if (isBasedOnLastDocumentNumber && currentUser.IsInvoiceTemporaryNumberEnabled)
                            order.TemporaryReceiptNumber = invoiceNumberFormat;
                    }
                    break;
                case "credit-note":
                case "temporary-credit-note":
                    // Credit note and temporary credit note share the CreditNote numbering
                    // sequence, and the result goes to CreditNoteId.
                    var creditNoteNumberFormat = _invoicePayment.GetDocumentNumberGenerationFormat(PaymentRelatedDocumentType.CreditNote);
                    try
                    {
                        creditNoteNumberFormat = await _invoicePayment.GetDocumentNumberAsync(supplier, currentUser, PaymentRelatedDocumentType.CreditNote);
                    }
                    catch (Exception ex)
                    {
                        DebugUtils.PrintDebugInfo(ex);
                    }
                    order.CreditNoteId = creditNoteNumberFormat;
                    if (_settings.CloudSettings.SettingsPayment.EnableAppDocumentNumberGeneration)
                    {
                        order.DocumentNumber = creditNoteNumberFormat;
                        if (isBasedOnLastDocumentNumber && currentUser.IsCreditNoteTemporaryNumberEnabled)
                            order.TemporaryReceiptNumber = creditNoteNumberFormat;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// For direct or white-label configurations the agent is the current user's representative,
        /// looked up with RepresentativeId or 0 when it is unset. Otherwise the agent is the
        /// current user.
        /// </summary>
        private WpUser GetAgent()
        {
            if (_appConfiguration.IsDirectOrWhiteLabel)
            {
                return _userRepository.GetRepresentative(_session.Supplier, _session.CurrentUser.RepresentativeId.GetValueOrDefault());
            }
            return _session.CurrentUser;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null name, then passes the cart items, supplier and
        /// current user id to the stock count service, with 0 as the final argument.
        /// </summary>
        public IList<WpStockCountEventItem> GetCartItemsAsStockCountEventItems(string cartName)
        {
            if (cartName == null)
                throw new ArgumentNullException(nameof(cartName));

            var cart = GetCartFromLocalDatabase(cartName);
            var cartItems = cart.Items;
            var supplier = _session.Supplier;
            var user = _session.CurrentUser;
            return _stockCount.GetStockCountEventItemsFromCartItems(supplier, cartItems, user.Id, 0);
        }

        /// <summary>
        /// Rebuilds cart items from an order. itemIndex is 1-based and counts every line, children
        /// included, so messages read like "(3) Widget". Lines awaiting price approval are reported
        /// rather than converted. Child lines are skipped at the top level because they are rebuilt
        /// through their parent. Names of products that cannot be converted are collected once
        /// each.
        /// </summary>
        public CartItemsAndErrorMessage GetCartFromOrder(WpOrder order, string cartName = null, bool shouldCopyPrices = false, bool shouldCopyAll = false)
        {
            var finalResults = new CartItemsAndErrorMessage();
            var cartItems = new List<CartLineItem>();
            var unavailableItems = new List<string>();
            string documentType = GetCartDocumentType(cartName);
            var unavailablePriceApprovalItems = new List<string>();
            bool isTradeAgreementValidationEnabled = _tradeAgreement.IsTradeAgreementValidationEnabled(documentType);
            int itemIndex = 0;
            foreach (var lineItem in order.LineItems)
            {
                itemIndex++;

                // The approval check comes before the child check, so a child line that needs
                // approval is also reported under its own index.
                if (lineItem.PriceApprovalStatus != null && !_lineItemPriceExecutor.IsPriceApprovalNotRequired(lineItem.PriceApprovalStatus))
                {
                    string errorMessage = lineItem.Name;
                    var sb = new System.Text.StringBuilder();
                    sb.Append($"({itemIndex}) ");
                    sb.Append(errorMessage);
                    unavailablePriceApprovalItems.Add(sb.ToString());
                }
                else if (!lineItem.IsChild)
                {
                    var product = _productRepository.GetProduct(_session.Supplier, lineItem.ProductId);
                    // Composite-child lines always keep their copied prices, whatever
                    // shouldCopyPrices is.
                    var item = GetCartItemFromLineItem(lineItem, product, order.UserId, cartName, shouldCopyPrices || lineItem.IsCompositeChild, shouldCopyAll);
                    if (item == null)
                    {
                        var name = lineItem.Name;
                        if (!unavailableItems.Contains(name))
                            unavailableItems.Add(name);
                    }
                    else
                    {
                        if (lineItem.IsParent)
                        {
                            var packageChildren = new List<CartLineItem>();
                            decimal itemRegularPrice = 0;
                            decimal itemUnitPrice = 0;
                            // Bundle children are paired with bundle products by position: the
                            // i-th child id goes with the i-th bundle product. Persisted ids are
                            // used when present, and temporary ids otherwise. First() throws when
                            // no line in the order has the given id.
                            if (product.IsBundle)
                            {
                                var bundleProducts = product.BundleProductDetails.BundleProducts;
                                int[] bundleChildrenIds = lineItem.BundleChildrenLineItemIds ?? lineItem.TemporaryBundleChildrenLineItemIds;
                                for (int childIndex = 0; childIndex < bundleChildrenIds.Count(); childIndex++)
                                {
                                    int childId = bundleChildrenIds[childIndex];
                                    WpLineItem childLineItem = lineItem.BundleChildrenLineItemIds == null
                                        ? order.LineItems.Where(i => i.TemporaryId == childId).First()
                                        : order.LineItems.Where(i => i.LineItemId == childId).First();
                                    var bundleChildProduct = bundleProducts.ElementAt(childIndex);
                                    if (bundleChildProduct == null)
                                        continue;
                                    // The price roll-up for bundles weights each child by the
                                    // bundle product's MinimumQuantity (0 when unset), not by the
                                    // child's rebuilt quantity.
                                    decimal quantity = bundleChildProduct.MinimumQuantity ?? 0;
                                    var childItem = GetCartItemFromLineItem(childLineItem, bundleChildProduct.Product, order.UserId.Value, cartName, shouldCopyPrices, shouldCopyAll);
                                    // Quantity is per single parent: a child line of 6 under a
                                    // parent of 2 becomes 3.
                                    childItem.Quantity = childLineItem.Quantity / lineItem.Quantity;
                                    childItem.BundleComponentSuggestedQuantity = childItem.Quantity;
                                    if (product.IsPricedIndividually)
                                    {
                                        childItem.IsPricedIndividually = true;
                                        if (!shouldCopyAll && !shouldCopyPrices)
                                        {
                                            // Prices are recomputed only when not copying. The
                                            // regular price is the fixed price if one is set, and
                                            // the base price of the first allowed variation
                                            // otherwise. The unit price is the fixed price, or the
                                            // regular price reduced by DiscountPercentage.
                                            childItem.ProductRegularPrice = bundleChildProduct.FixedPrice ?? _productIntegrity.GetBasePrice(bundleChildProduct.Product, bundleChildProduct.Product.AllowedVariationsId.FirstOrDefault());
                                            childItem.ProductUnitPrice = bundleChildProduct.FixedPrice ?? (childItem.ProductRegularPrice * (decimal)((100 - (bundleChildProduct.DiscountPercentage ?? 0)) / 100));
                                        }
                                        // For example, children with regular prices 10 and 5 and
                                        // minimum quantities 2 and 1 add 25 to the parent's
                                        // regular price.
                                        itemRegularPrice += childItem.ProductRegularPrice * quantity;
                                        itemUnitPrice += childItem.ProductUnitPrice * quantity;
                                    }
                                    childItem.PackageParentId = item.Id;
                                    packageChildren.Add(childItem);
                                }
                            }
                            else // IsComposite
                            {
                                // Flexi matching applies only when the product is flexi for this
                                // customer and currently valid. Zero-total child lines then match
                                // only free components, and paid lines match only non-free ones.
                                bool doCalculateFlexi = product.IsFlexiCompositeBasedOnCustomer(order.UserId.GetValueOrDefault()) && product.IsValidNow();
                                var compositeComponents = product.CompositeProductDetails.CompositeComponents.ToList();
                                int[] compositeChildrenIds = lineItem.CompositeChildrenLineItemIds ?? lineItem.TemporaryCompositeChildrenLineItemIds;
                                List<int> processedProductIds = new List<int>();
                                // For each child id, components are scanned in order, and the
                                // child is attached to the first one that lists its product or
                                // variation id; the break after adding it stops the scan.
                                foreach (int childId in compositeChildrenIds)
                                {
                                    // Always fetch the first match only
                                    WpLineItem childLineItem = lineItem.CompositeChildrenLineItemIds == null ? order.LineItems.Where(i => i.TemporaryId == childId).First() : order.LineItems.Where(i => i.LineItemId == childId).First();
                                    for (int compositeComponentIndex = 0; compositeComponentIndex < compositeComponents.Count(); compositeComponentIndex++)
                                    {
                                        if (doCalculateFlexi && childLineItem.Total == 0 && !compositeComponents[compositeComponentIndex].IsComponentFree())
                                            continue;
                                        else if (doCalculateFlexi && childLineItem.Total != 0 && compositeComponents[compositeComponentIndex].IsComponentFree())
                                            continue;
                                        var childProduct = compositeComponents[compositeComponentIndex].Products.Where(product => product.ContainsProductOrVariationId(childLineItem.ProductId ?? 0)).FirstOrDefault();
                                        if (childProduct == null)
                                            continue;
                                        // New feature: Design for supporting multiple quantity of components (Note: this EXCLUDES Flexi Composite)
                                        // - Based on the order of the "Composite Components" and also "CompositeChildrenLineItemIds", we use an list to track how many times the product ID appeared, then decide whether support translation or not
                                        // - e.g. (Component A, 5x) Apple, (Component B, 2x) Apple, (Component B, 5x) Orange
                                        if (processedProductIds.Count(c => c == childProduct.Id) > compositeComponentIndex)
                                        {
                                            if ((compositeComponents[compositeComponentIndex].DifferentSkuFreeQuantity ?? 0) == 0)
                                                continue;
                                        }
                                        var childItem = GetCartItemFromLineItem(childLineItem, childProduct, order.UserId.Value, cartName, shouldCopyPrices, shouldCopyAll);
                                        childItem.Quantity = childLineItem.Quantity / lineItem.Quantity;
                                        childItem.CompositeComponentSuggestedQuantity = childItem.Quantity;
                                        // Only set product regular unit price and product unit price when a product is configured to be priced individually.
                                        if (product.IsPricedIndividually)
                                        {
                                            childItem.IsPricedIndividually = true;
                                            // Prices are recomputed from the component's fixed
                                            // price, or from the base and discounted price, only
                                            // for children not flagged as composite children and
                                            // only when not copying. Otherwise the prices from
                                            // GetCartItemFromLineItem stay.
                                            if (!childItem.IsCompositeChild)
                                            {
                                                // Retain the price allow uses manually set on the line item when copying / editing the price
                                                if (!shouldCopyAll && !shouldCopyPrices)
                                                {
                                                    decimal compositeComponentDiscountPercentage = compositeComponents[compositeComponentIndex].DiscountPercentage ?? 0;
                                                    childItem.ProductRegularPrice = compositeComponents[compositeComponentIndex].FixedPrice ?? _productIntegrity.GetBasePrice(childProduct, childProduct.AllowedVariation.Id);
                                                    childItem.ProductUnitPrice = compositeComponents[compositeComponentIndex].FixedPrice ?? _productIntegrity.GetDiscountedCompositeChildrenPrice(childProduct, compositeComponents[compositeComponentIndex].DiscountOnRegularPrice ?? false, compositeComponentDiscountPercentage, compositeComponents[compositeComponentIndex].DiscountAmount);
                                                }
                                            }
                                            // Unlike bundles, composite roll-up weights each child
                                            // by its rebuilt per-parent quantity.
                                            itemRegularPrice += childItem.ProductRegularPrice * childItem.Quantity;
                                            itemUnitPrice += childItem.ProductUnitPrice * childItem.Quantity;
                                        }
                                        processedProductIds.Add(childProduct.Id);
                                        childItem.PackageParentId = item.Id;
                                        packageChildren.Add(childItem);
                                        break;
                                    }
                                }
                            }
                            // A priced-individually parent takes the summed child prices. In every
                            // case the parent's attribute option fields are cleared and the
                            // rebuilt children are attached.
                            if (product.IsPricedIndividually)
                            {
                                item.IsPricedIndividually = true;
                                item.ProductRegularPrice = itemRegularPrice;
                                item.ProductUnitPrice = itemUnitPrice;
                            }
                            item.ProductAttributeOptionName = string.Empty;
                            item.ProductSelectedAttributeOption = string.Empty;
                            item.PackageChildren = packageChildren;
                        }
                        item.Remark = lineItem.GetLineItemRemark();
                        // Convert to product level
                        item.Weight = Math.Round(item.Weight / Math.Max(1, item.Quantity), 4); 
                        // Incoterms come from the line item, and validation is then upserted for
                        // the rebuilt item under this cart and document type.
                        if (isTradeAgreementValidationEnabled)
                        {
                            item.SelectedIncotermType = lineItem.GetLineItemIncoterm(IncotermMode.Type);
                            item.SelectedIncotermFrom = lineItem.GetLineItemIncoterm(IncotermMode.From);
                            item.SelectedIncotermTo = lineItem.GetLineItemIncoterm(IncotermMode.To);
                            _tradeAgreement.UpsertTradeAgreementIncotermValidationForLineItem(item, cartName, documentType);
                        }
                        cartItems.Add(item);
                    }
                }
            }
            // Price-approval failures are returned separately from unavailable products so callers
            // can report them differently.
            finalResults.CartItems = cartItems;
            finalResults.UnavailableItems = unavailableItems;
            finalResults.UnavailablePriceApprovalItems = unavailablePriceApprovalItems;
            return finalResults;
        }
    }
}
