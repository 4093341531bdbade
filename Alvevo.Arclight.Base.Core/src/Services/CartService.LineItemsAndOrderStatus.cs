/*
 * Turns a cart into the pieces of an order payload: it sets the cart's initial status slug, stamps
 * required custom fields, and converts each cart line into a WpLineItem with its metadata.
 * GetLineItems is the main path. For each CartLineItem it copies quantities, totals and pricing,
 * calls GetLineItemMeta for attribute, UOM, remark and count metadata, then applies overrides for
 * sales-return, document-transfer, raw-material and finished-good lines, and finally expands
 * parent lines with their children. AnnotateCart sets CustomFields and StatusSlug on the cart;
 * SetInitialOrderStatus runs only the status step and saves the cart back to the local database.
 * Static helpers compute redeem point totals and a line's tax class, while instance methods read
 * supplier, user and ordering settings from the injected session, settings and repositories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Humanizer;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class CartService : ICartService
    {
        /// <summary>
        /// Multiplies the unit redeem points by the quantity.
        /// <br/>When used for posting orders, the total is divided by the tier multiplier.
        /// </summary>
        public static decimal GetTotalRedeemPoints(IRedeemPointItem item, bool isForPostingOrders, WpPointConfiguration pointConfiguration)
        {
            var unitRedeemPoints = item.UnitRedeemPoints;
            // Example: quantity 3 at 50 points each gives 150; when posting with a TierMultiplier
            // of 2 the result becomes 75.
            var totalRedeemPoints = item.Quantity * unitRedeemPoints;

            // The division applies only when posting with a configuration present; in every other
            // case the full quantity × unit total is returned.
            if (isForPostingOrders && pointConfiguration != null)
            {
                var tierMultiplier = pointConfiguration.TierMultiplier;
                // A zero multiplier is treated as 1, because decimal division by zero would throw
                // DivideByZeroException.
                tierMultiplier = tierMultiplier == 0 ? 1 : tierMultiplier;

                totalRedeemPoints = totalRedeemPoints / tierMultiplier;
            }

            return totalRedeemPoints;
        }

        public static string GetTaxClassForCartItem(bool? shouldExemptTax, SalesReturnValidationMode salesReturnValidationMode,
            CartLineItem cartItem, WpProduct rebuildProduct = null)
        {
            // Precedence: an exempt line gets an empty tax class unless it is a document-bound
            // return line that does not bypass binding. Such a line always keeps its own TaxClass.
            // Any other line takes the rebuild product's class, falling back to the cart
            // product's.
            if (shouldExemptTax == true)
            {
                // A document-bound line that is not bypassing keeps the tax class of the bound
                // document, so exemption is not applied to it here. It falls through to the next
                // check instead.
                var shouldSkipIfNotBypassingDocumentBinding = salesReturnValidationMode == SalesReturnValidationMode.DocumentBinding
                                                              && !cartItem.IsBypassingDocumentBinding;
                if (!shouldSkipIfNotBypassingDocumentBinding)
                {
                    // If it should, empty string is necessary to get the POS to exclude tax! (even for credit notes)
                    return string.Empty;
                }
            }

            if (salesReturnValidationMode == SalesReturnValidationMode.DocumentBinding && !cartItem.IsBypassingDocumentBinding)
            {
                return cartItem.TaxClass;
            }

            // If rebuildProduct is given but its TaxClass is null, the cart product's TaxClass is
            // used instead.
            return rebuildProduct?.TaxClass ?? cartItem.Product.TaxClass;
        }

        private void AnnotateSmFeeLinesId(IList<WpSmFeeMethod> oldFeeLines, WpSmFeeMethod targetFeeLine, bool isEditMode = false)
        {
            // Only in edit mode, and only the first old fee line is consulted. A null or empty Id
            // leaves targetFeeLine.Id unchanged, as does non-edit mode.
            if (isEditMode && oldFeeLines != null && oldFeeLines.Any())
            {
                var previousPowerSoftFeeLine = oldFeeLines.FirstOrDefault();
                if (previousPowerSoftFeeLine != null && !string.IsNullOrEmpty(previousPowerSoftFeeLine.Id))
                {
                    targetFeeLine.Id = previousPowerSoftFeeLine.Id;
                }
            }
        }

        private Pickup GetPickupDetailsFromOrderCreditNote(string note)
        {
            // The note is parsed into a summary; when it yields no store name, an empty Pickup
            // with neither store nor time is returned.
            var pickupSummary = PickupSummary.GetPickupFromPickupOrderNote(note);
            var pickup = new Pickup();

            if (!string.IsNullOrEmpty(pickupSummary.StoreName))
            {
                // Match the branch by its store name
                var branches = _branchRepository.GetBranches(_session.Supplier, false);
                // Branches are compared by their ToString text and the first match wins. If none
                // matches, Store stays unset but the pickup time is still copied.
                foreach (var branch in branches)
                {
                    if (branch.ToString() == pickupSummary.StoreName)
                    {
                        pickup.Store = branch;
                        break;
                    }
                }

                pickup.PickupDateTime = pickupSummary.PickupDateTime;
            }

            return pickup;
        }

        private IDictionary<string, string> GetCustomFields(Cart cart)
        {
            // A new dictionary is built, so later changes to the returned map do not touch
            // cart.CustomFields. Indexer assignment means a repeated key keeps the last value
            // instead of throwing.
            var result = new Dictionary<string, string>();
            foreach (var pair in cart.CustomFields)
            {
                result[pair.Key] = pair.Value;
            }

            return result;
        }

        private void AnnotateCart(Cart cart)
        {
            // Custom fields are stamped before the status is chosen; both steps write straight
            // onto the cart.
            AddRequiredCustomFields(cart);
            SetOrderStatus(cart);
        }

        /// <summary>
        /// Only used when submitting a new 'order type' cart. If the cart already has a status (e.g. it is an
        /// 'order edit' cart), just reuse the existing one.
        /// </summary>
        public void SetInitialOrderStatus(string cartName)
        {
            // The cart is loaded by name, given a status and written back, so callers see the
            // status only after this save.
            var cart = GetCartFromLocalDatabase(cartName);

            SetOrderStatus(cart);
            SaveCartIntoLocalDatabase(cart, true);
        }

        /// <summary>
        /// We set the order statuses manually instead of letting the server auto-calculate them, to work around the limitations of Woocommerce
        /// e.g. you cannot create an 'on-hold' order from the Woocommerce.
        /// </summary>
        private void SetOrderStatus(Cart cart)
        {
            // A null CartName becomes empty so Contains and EndsWith do not throw. An empty or
            // unrecognised name matches no branch and leaves StatusSlug unchanged.
            var statusSlug = cart.CartName ?? "";

            // The first matching branch wins, so order matters. For example, "VanSalesReturn_Edit"
            // hits the VanSalesReturn check before the _Edit check and gets "sales-return".
            // Likewise "VanStockIn" is caught before the generic StockIn check. Only the
            // DocumentTransfer test ignores case.
            if (statusSlug == "MainCart"
                || statusSlug.Contains("OrderPrompt")
                || statusSlug.Contains("DocumentTransfer", StringComparison.OrdinalIgnoreCase))
            {
                var paymentMethod = GetCartPaymentMethod(cart);
                var documentType = cart.DocumentType;

                // Quotation, Cash Sales and Invoice take precedence over forced pending. A Goods
                // Received Note is tested after it, so a GRN whose payment method forces pending
                // becomes "pending".
                if (documentType == "Quotation")
                {
                    cart.StatusSlug = "quotation";
                }
                else if (documentType == "Cash Sales")
                {
                    cart.StatusSlug = "cash-sale";
                }
                else if (documentType == "Invoice")
                {
                    cart.StatusSlug = _settings.CloudSettings.Ordering.GetInvoiceInitialOrderStatus();
                }
                else if (_orderIntegrity.ShouldForcePendingStatus(paymentMethod))
                {
                    cart.StatusSlug = "pending";
                }
                else if (documentType == "Goods Received Note")
                {
                    cart.StatusSlug = "goods-received";
                }
                else
                {
                    // For new carts the workflow default is taken for the current session user;
                    // the edit branch below uses the cart's customer instead.
                    cart.StatusSlug = _orderIntegrity.GetDefaultStatusSlugForOrderingFromWorkflow(_session.CurrentUser);
                }
            }
            else if (statusSlug == "SalesReturn")
            {
                cart.StatusSlug = _settings.CloudSettings.Ordering.GetSalesReturnInitialOrderStatus();
            }
            else if (statusSlug == "VanSalesReport")
            {
                cart.StatusSlug = "sales-report";
            }
            else if (statusSlug.Contains("VanSalesReturn"))
            {
                cart.StatusSlug = "sales-return";
            }
            else if (statusSlug.Contains("VanStockIn"))
            {
                cart.StatusSlug = "transfer-received";
            }
            else if (statusSlug.Contains("VanStockOut"))
            {
                cart.StatusSlug = "transfer-note";
            }
            else if (statusSlug == "VanTransferRequest")
            {
                cart.StatusSlug = "temporary-transfer-request";
            }
            else if (statusSlug.EndsWith("_Edit"))
            {
                // Edit carts keep whatever status they already carry; a status is chosen only when
                // none is set yet.
                if (cart.StatusSlug == null)
                {
                    var paymentMethod = GetCartPaymentMethod(cart);
                    if (_orderIntegrity.ShouldForcePendingStatus(paymentMethod))
                    {
                        cart.StatusSlug = "pending";
                    }
                    else
                    {
                        cart.StatusSlug = _orderIntegrity.GetDefaultStatusSlugForOrderingFromWorkflow(cart.Customer);
                    }
                }
            }
            else if (statusSlug.Contains("StockIn") || statusSlug.Contains("StockOut"))
            {
                // The web server will assign orders to status based on naming
            }
            else if (statusSlug == "RewardsCart")
            {
                // Cart names that match none of these branches leave StatusSlug as it was.
                cart.StatusSlug = "redemption";
            }
            else if (statusSlug == "SubmissionCart")
            {
                cart.StatusSlug = "submission";
            }
        }

        private void AddRequiredCustomFields(Cart cart)
        {
            // These three keys always overwrite existing entries. A missing branch id is stored as
            // a null value rather than being skipped.
            var requiredMetadata = new Dictionary<string, string>
            {
                { "From Branch", cart.FromBranchId?.ToString() },
                { "To Branch", cart.ToBranchId?.ToString() },
                { "Created By", WpOrder.GetCreatedByString(_session.CurrentUser) },
            };

            foreach (var pair in requiredMetadata)
            {
                cart.CustomFields[pair.Key] = pair.Value;
            }
        }

        protected virtual IList<WpLineItem> GetLineItems(Cart cart, bool isRedeemMode = false)
        {
            var result = new List<WpLineItem>();
            // The cart name is passed on to GetLineItemMeta, where it selects the take-count
            // metadata; the empty-string fallback keeps that Contains call from throwing.
            var statusSlug = cart.CartName ?? "";
            var documentType = cart.DocumentType;

            // Evaluated once per cart and reused for every line.
            var isTradeAgreementValidationEnabled = _tradeAgreement.IsTradeAgreementValidationEnabled(documentType);

            foreach (var item in cart.Items)
            {
                string productSku = item.ProductSku;

                var sourceProduct = item.Product;

                if (sourceProduct != null)
                {
                    var selectedProductId = item.ProductId;
                    
                    // SKU choice: a variable product uses the selected variation's SKU, or "" when
                    // no variation matches. A simple product uses its own SKU. A line with no
                    // product keeps item.ProductSku.
                    productSku = sourceProduct.IsVariable
                        ? _productIntegrity.GetSelectedVariation(sourceProduct, selectedProductId)?.Sku ?? ""
                        : sourceProduct.Sku;
                }

                // Weight is the whole line's weight, for example 0.5 per unit × 4 units = 2.
                // Zero-valued discounts are dropped, and a null discount list becomes an empty
                // one.
                var lineItem = new WpLineItem
                {
                    ProductId = item.ProductId,
                    Name = item.ProductDisplayName,
                    Sku = productSku,
                    Quantity = item.Quantity,
                    Subtotal = item.GetSubtotal(),
                    SubtotalTax = item.GetSubtotalTax(),
                    Total = item.GetTotal(),
                    TotalTax = item.GetTotalTax(),
                    Product = sourceProduct,
                    UnitPrice = item.ProductUnitPrice,
                    Meta = GetLineItemMeta(item, statusSlug),
                    Discounts = item.Discounts?.Where(d => d.Value != 0).Select(d => d.ToWpDiscount()).ToList() ?? new List<WpDiscount>(),
                    TaxClass = item.TaxClass,
                    TaxRate = item.TaxRate,
                    UnitRedeemPoints = item.UnitRedeemPoints,
                    ShippingAddress = item.ShippingAddress, //CSHOP-246,
                    Weight = item.Weight * item.Quantity,
                    UnitPriceIsOverwritten = item.IsPriceEdited,
                    UneditedQuantity = item.UneditedQuantity,
                    IsProductNotVisible = item.IsProductNotVisible,       //Added in Version 4.13.0
                };

                // Price approval details are added to every line; incoterms only when trade
                // agreement validation is on for this document type.
                AnnotatePriceApprovalDetails(lineItem, item);
                if (isTradeAgreementValidationEnabled)
                {
                    AnnotateIncotermDetails(lineItem, item);
                }

                SalesReturnValidationMode salesReturnValidationMode = _settings.CloudSettings.Ordering.GetSalesReturnValidationMode();

                // Only the first matching type branch applies to a line. A sales-return line
                // counts only under DocumentBinding mode; otherwise it falls through to the later
                // checks.
                if (item is SalesReturnCartLineItem salesReturnItem
                    && salesReturnValidationMode == SalesReturnValidationMode.DocumentBinding)
                {
                    lineItem.UnitPrice = salesReturnItem.UnitPriceBasedOnDocument;
                    // The total is recomputed from the document price, for example 12.5 × 2 = 25.
                    // Discounts are set to null rather than an empty list.
                    lineItem.Total = salesReturnItem.UnitPriceBasedOnDocument * salesReturnItem.Quantity;
                    lineItem.Discounts = null;
                    lineItem.DocumentBindingLineItemIndex = salesReturnItem.LineItemIndexOnDocument;
                    lineItem.IsBypassingDocumentBinding = salesReturnItem.IsBypassingDocumentBinding;

                    lineItem.TransferredFrom = new WcTransferredFrom
                    {
                        DocumentNumber = salesReturnItem.DocumentNumber,
                        LineItemId = salesReturnItem.LineItemIdBasedOnDocument,
                        OrderId = salesReturnItem.OrderIdBasedOnDocument
                    };
                }
                else if (item is DocumentTransferCartLineItem transferItem)
                {
                    // Transfer lines record how much of the source line is still untransferred and
                    // link back to it. A null source line id becomes 0.
                    lineItem.NullableUntransferredQuantity = transferItem.UntransferredQuantity;

                    lineItem.TransferredFrom = new WcTransferredFrom
                    {
                        DocumentNumber = transferItem.DocumentNumber,
                        DocumentType = transferItem.DocumentTypeBasedOnDocument,
                        LineItemId = transferItem.LineItemIdBasedOnDocument ?? default,
                        OrderId = transferItem.OrderIdBasedOnDocument,
                        LineItemSequence = transferItem.LineItemSequenceOnDocument
                    };
                }
                else if (item is RawMaterialCartLineItem rawMaterialItem)
                {
                    var uom = rawMaterialItem.Uom;

                    var location = rawMaterialItem.LocationBatch;
                    var supplier = _session.Supplier;
                    // Product resolution order: a non-positive ProductId means lookup by SKU or
                    // variation SKU. Otherwise the attached product is used, and only then a
                    // repository lookup by id.
                    if (lineItem.ProductId <= 0)
                    {
                        var sku = rawMaterialItem.ProductSku;
                        sourceProduct = _productRepository.GetProductBySkuOrVariationSku(supplier, sku, true);
                    }
                    else if (lineItem.Product != null)
                    {
                        sourceProduct = lineItem.Product;
                    }
                    else
                    {
                        sourceProduct = _productRepository.GetProduct(supplier, lineItem.ProductId, null);
                    }

                    // The rate stays 1 when neither the product nor a variation for the UOM is
                    // found; Sku is replaced only when a variation is found.
                    var conversionRate = 1m;
                    if (sourceProduct != null)
                    {
                        // Id and Name are overwritten from the resolved product, so a line created
                        // by SKU alone gets a real product id.
                        lineItem.ProductId = sourceProduct.Id;
                        lineItem.Name = sourceProduct.ProductDisplayName;

                        // conversion Rate may not be the same as the cart line item's because the
                        // UOM may have been updated on the server side
                        var variation = _productIntegrity.GetSelectedVariation(sourceProduct, "uom", uom);
                        if (variation != null)
                        {
                            conversionRate = variation.ConversionRate;
                            lineItem.Sku = variation.Sku;
                        }

                    }

                    var metaData = lineItem.Meta;
                    if (metaData == null)
                    {
                        metaData = new List<WpLineItemMeta>();
                    }
                    // Meta built earlier by GetLineItemMeta is cleared, so a raw-material line
                    // carries only pa_uom, uom_conversion_rate, batch_id and from_branch.
                    metaData.Clear();

                    var uomMeta = new WpLineItemMeta
                    {
                        Key = "pa_uom",
                        Label = "uom".ToUpper(),
                        Value = uom
                    };
                    metaData.Add(uomMeta);

                    var conversionRateMeta = new WpLineItemMeta
                    {
                        Key = "uom_conversion_rate",
                        Label = "uom_conversion_rate",
                        Value = conversionRate.ToString()
                    };
                    metaData.Add(conversionRateMeta);

                    // Without a location batch the batch id is sent as an empty string.
                    var batchCode = (location?.Code) ?? "";
                    var batchMeta = new WpLineItemMeta
                    {
                        Key = "batch_id",
                        Label = "batch_id",
                        Value = batchCode
                    };
                    metaData.Add(batchMeta);

                    var deliveryBranch = rawMaterialItem?.Location;
                    // Interpolation yields an empty string when there is no location or id.
                    string branchId = $"{deliveryBranch?.Id}";
                    var fromBranchMeta = new WpLineItemMeta
                    {
                        Key = "from_branch",
                        Label = "from_branch",
                        Value = branchId
                    };
                    metaData.Add(fromBranchMeta);
                }
                else if (item.Status == LineItemStatus.FinishGood)
                {
                    var wpMeta = lineItem.Meta;
                    if (wpMeta == null)
                    {
                        wpMeta = new List<WpLineItemMeta>();
                    }

                    // Finished-good lines keep their existing meta and append a conversion rate
                    // looked up from the UOM attribute, defaulting to 1, followed by a
                    // default-constructed meta entry.
                    var conversionRate = 1m;
                    var uom = lineItem.GetGenericProductAttributeUom();
                    var variation = _productIntegrity.GetSelectedVariation(sourceProduct, "uom", uom);
                    if (variation != null)
                    {
                        conversionRate = variation.ConversionRate;
                    }

                    var conversionRateMeta = new WpLineItemMeta
                    {
                        Key = "uom_conversion_rate",
                        Label = "uom_conversion_rate",
                        Value = conversionRate.ToString()
                    };
                    wpMeta.Add(conversionRateMeta);

                    var batchMeta = new WpLineItemMeta();
                    wpMeta.Add(batchMeta);
                }

                // Only lines that already have an id carry it, so new lines go out without one.
                if (item.LineItemId.HasValue)
                {
                    lineItem.LineItemId = item.LineItemId;
                }

                // Redeemed line items carry no monetary total
                if (isRedeemMode)
                {
                    // Only Total is zeroed for redemption; Subtotal and the tax fields keep the
                    // values copied from the cart line.
                    lineItem.Total = 0;
                }

                result.Add(lineItem);

                if (item.IsParent)
                {
                    // The list is replaced by what GetLineItemsWithChildren returns, so the
                    // children are located afterwards by the parent's position in it.
                    result = GetLineItemsWithChildren(item, lineItem, result);
                    // extra annotations for parent/child pairs, based on the CartLineItem type
                    switch (item)
                    {
                        case DocumentTransferCartLineItem transferItem:
                            // Every non-parent entry after this parent is given the parent's
                            // transfer link. Each child keeps its own LineItemId, or 0 when it has
                            // none.
                            foreach (var childItem in result.Skip(result.IndexOf(lineItem) + 1))
                            {
                                // Only the lines after this parent, which are its children, get
                                // this parent's transfer link.
                                if (!childItem.IsParent)
                                {
                                    childItem.TransferredFrom = new WcTransferredFrom
                                    {
                                        DocumentNumber = transferItem.DocumentNumber,
                                        DocumentType = transferItem.DocumentTypeBasedOnDocument,
                                        LineItemId = childItem.LineItemId ?? default,
                                        OrderId = transferItem.OrderIdBasedOnDocument,
                                        LineItemSequence = transferItem.LineItemSequenceOnDocument
                                    };
                                }
                            }
                            break;
                    }
                    
                    // For individually priced bundles the parent line's UnitPrice, Total and
                    // Subtotal are zeroed, while its tax fields are left as copied.
                    if (sourceProduct.IsPricedIndividually)
                    {
                        lineItem.UnitPrice = 0;
                        lineItem.Total = 0;
                        lineItem.Subtotal = 0;
                    }
                }
            }

            return result;
        }


        private void AnnotateIncotermDetails(WpLineItem lineItem, CartLineItem cartLineItem)
        {
            // Each incoterm is copied independently by name; a missing selection leaves that
            // property on the line unset.
            IncotermSelectionItemViewModel incotermTypeViewModel = cartLineItem.SelectedIncotermType;
            IncotermSelectionItemViewModel incotermFromViewModel = cartLineItem.SelectedIncotermFrom;
            IncotermSelectionItemViewModel incotermToViewModel = cartLineItem.SelectedIncotermTo;

            // check if IncotermSelectionItemViewModel is null as incoterm viewmodel is by a trade argeement request.

            if (incotermTypeViewModel != null)
            {
                lineItem.IncotermType = incotermTypeViewModel.Name;
            }

            if (incotermFromViewModel != null)
            {
                lineItem.IncotermFrom = incotermFromViewModel.Name;
            }

            if (incotermToViewModel != null)
            {
                lineItem.IncotermTo = incotermToViewModel.Name;
            }
        }

        protected IList<WpLineItemMeta> GetLineItemMeta(CartLineItem item, string cartName)
        {
            var result = new List<WpLineItemMeta>();

            //Logic to isVariable is because even if Wholesale flag is added, services without variable might still needs to be handle using old UOM logic
            var product = item.Product;
            // Only a product that is both wholesale and variable takes the attribute path; any
            // other product, including a null one, takes the UOM path below.
            var isWholesaleCapable = product?.IsWholesale == true;

            var isVariable = product?.IsVariable == true;

            if (isWholesaleCapable && isVariable)
            {
                var variation = _productIntegrity.GetSelectedVariation(product, item.ProductId);

                if (variation?.Attributes != null)
                {
                    foreach (var attribute in variation.Attributes)
                    {
                        if (string.IsNullOrWhiteSpace(attribute?.Name))
                        {
                            continue;
                        }

                        // An attribute is skipped when an entry already added has a Label matching
                        // its name via EqualsIgnoreCase. Blank names are skipped before this
                        // check.
                        var exists = result.Any(meta => meta.Label.EqualsIgnoreCase(attribute.Name));

                        if (exists)
                        {
                            continue;
                        }

                        // Each attribute adds two entries that differ only in the boolean flag.
                        var valMeta = new WpLineItemMeta(attribute.Name, attribute.Option, true);
                        result.Add(valMeta);

                        var tagsMeta = new WpLineItemMeta(attribute.Name, attribute.Option, false);
                        result.Add(tagsMeta);
                    }
                }
            }
            else
            {
                // A rate of 0 means no matching variation was found, and the conversion-rate entry
                // is then omitted. The "0.####" format keeps up to four decimals, for example 12 →
                // "12" and 0.08333333 → "0.0833".
                var conversionRate = GetConversionRate(item);

                if (conversionRate > 0)
                {
                    var numberDisplayFormat = "0.####";
                    var conversionRateMeta = new WpLineItemMeta("uom_conversion_rate", conversionRate.ToString(numberDisplayFormat), false);
                    result.Add(conversionRateMeta);
                }

                var valMeta = new WpLineItemMeta(item.ProductAttributeOptionName, item.ProductSelectedAttributeOption, true);
                result.Add(valMeta);

                var tagsMeta = new WpLineItemMeta(item.ProductAttributeOptionName, item.ProductSelectedAttributeOption, false);
                result.Add(tagsMeta);
            }

            // Interpolating first turns a null remark into "", so null and whitespace-only remarks
            // add nothing.
            var remark = $"{item.Remark}".Trim();
            if (!string.IsNullOrEmpty(remark))
            {
                var remarkMeta = new WpLineItemMeta("remark", remark, false);
                result.Add(remarkMeta);
            }

            if (!string.IsNullOrEmpty(item.ReturnReason))
            {
                var remarkMeta = new WpLineItemMeta("return_reason", item.ReturnReason, false);
                result.Add(remarkMeta);
            }

            // ToLocation is compared against the default pair (key 0, null value); any other pair
            // adds to_branch with its key.
            if (!item.ToLocation.Equals(default(KeyValuePair<int, string>)))
            {
                var toLocationMeta = new WpLineItemMeta("to_branch", item.ToLocation.Key.ToString(), false);
                result.Add(toLocationMeta);
            }

            if (!item.SerialNumbers.IsNullOrEmpty())
            {
                var serialNumberMeta = new WpLineItemMeta("serial_numbers", item.SerialNumbers, false);
                result.Add(serialNumberMeta);
            }

            if (!string.IsNullOrWhiteSpace(item.BatchNumber))
            {
                result.Add(new WpLineItemMeta("batch_id", item.BatchNumber, false));
            }

            // A stock-count line always sends its count quantity and selected option. Other lines
            // send count data only when the cart name contains take_count_take_order, ignoring
            // case; in that case count_uom is a single space.
            if (item is StockCountCartItem stockCountItem)
            {
                var countQuantityMeta = new WpLineItemMeta("count_quantity", stockCountItem.StockCountQuantity.ToString(), false);
                result.Add(countQuantityMeta);


                var countTypeMeta = new WpLineItemMeta("count_uom", stockCountItem.StockCountSelectedAttributeOption, false);
                result.Add(countTypeMeta);
            }
            else if (item != null)
            {
                var cartItem = item;

                // cartName must not be null here; GetLineItems always passes a non-null name.
                if (cartName.Contains("take_count_take_order", StringComparison.OrdinalIgnoreCase))
                {
                    var countQuantityMeta = new WpLineItemMeta("count_quantity", cartItem.StockCountQuantity.ToString(), false);
                    result.Add(countQuantityMeta);

                    var countTypeMeta = new WpLineItemMeta("count_uom", " ", false);
                    result.Add(countTypeMeta);
                }
            }

            // The status entry is skipped for default-status lines and for minimum price approval
            // lines. Humanizer's Kebaberize turns a name such as FinishGood into "finish-good".
            if (item.Status != LineItemStatus.Default && item.PriceApprovalType != PriceApprovalType.MinimumPriceApproval)
            {
                result.Add(new WpLineItemMeta("status", item.Status.ToString().Kebaberize(), false));
            }

            return result;
        }

        private decimal GetConversionRate(CartLineItem item)
        {
            var product = item.Product;

            // Returns 0 when no variation matches the line's attribute option, which
            // GetLineItemMeta treats as "send no rate".
            return _productIntegrity.GetSelectedVariation(product, item.ProductAttributeOptionName, item.ProductSelectedAttributeOption)?.ConversionRate
                   ?? 0;
        }
    }
}
