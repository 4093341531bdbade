/*
 * Reads and updates named carts kept in a local database. Nearly every public method loads the
 * cart by name with GetCartFromLocalDatabase, reads or changes one part of it (line item batch
 * numbers and details, payment, discounts, branches, agent, PDF template, document type, status,
 * price approval, delivery date, shipping), then writes the whole cart back with
 * SaveCartIntoLocalDatabase. Each update is therefore a separate load-modify-save on the named
 * cart. The cart name also decides which branch fields apply and whether payment is offered.
 * GetLineItemsWithChildren flattens a bundle or composite parent's package children into the
 * outgoing WpLineItem list, placing them right after the parent and linking them with temporary
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Utils;
using Newtonsoft.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class CartService : ICartService
    {
        /// <summary>
        /// Copies only BatchNumber from each incoming item onto the matching stored item. An
        /// incoming item with PackageParentId is looked up among that parent's PackageChildren; any
        /// other item is looked up among the top-level items.
        /// </summary>
        public void AddOrUpdateCartItemsBatchNumber(IEnumerable<CartLineItem> cartItems, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);

            // A missing or empty cart returns early and nothing is saved.
            if (cart is null || !cart.Items.Any()) return;
            
            foreach (var item in cartItems)
            {
                // If the parent id matches no top-level item, the ?. yields null and the incoming
                // item is skipped.
                var cartItem = item.PackageParentId is not null
                    ? cart.Items.FirstOrDefault(i => i.Id == item.PackageParentId)?.PackageChildren
                        .FirstOrDefault(i => i.Id == item.Id)
                    : cart.Items.FirstOrDefault(i => i.Id == item.Id);
                // Unmatched incoming items are ignored, so this never adds new items to the cart.
                if (cartItem is not null)
                    cartItem.BatchNumber = item.BatchNumber;
            }

            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Uses the same parent/child matching as the batch number method, but copies remark,
        /// return reason, destination location, serial numbers, shipping address and the three
        /// incoterm selections. isSavingToLocalDatabase is passed straight through to
        /// SaveCartIntoLocalDatabase.
        /// </summary>
        public void AddOrUpdateCartItemsWithoutBatchNumber(IEnumerable<CartLineItem> cartItems, string cartName, bool isSavingToLocalDatabase)
        {
            Cart cart = GetCartFromLocalDatabase(cartName);
            // Read once before the loop and reused for every item's incoterm validation; it is
            // null when the cart is null.
            string documentType = cart?.DocumentType;

            if (cart is not null && cart.Items.Any())
            {
                foreach (var item in cartItems)
                {
                    var cartItem = item.PackageParentId is not null
                        ? cart.Items.FirstOrDefault(i => i.Id == item.PackageParentId)?.PackageChildren
                            .FirstOrDefault(i => i.Id == item.Id)
                        : cart.Items.FirstOrDefault(i => i.Id == item.Id);
                    if (cartItem is not null)
                    {
                        cartItem.Remark = item.Remark;
                        cartItem.ReturnReason = item.ReturnReason;
                        cartItem.ToLocation = item.ToLocation;
                        cartItem.SerialNumbers = item.SerialNumbers;
                        cartItem.ShippingAddress = item.ShippingAddress;
                        cartItem.SelectedIncotermType = item.SelectedIncotermType;
                        cartItem.SelectedIncotermFrom = item.SelectedIncotermFrom;
                        cartItem.SelectedIncotermTo = item.SelectedIncotermTo;
                        // Runs after the incoterm fields are copied, so the validation sees the
                        // new values; it runs once per matched item.
                        _tradeAgreement.UpsertTradeAgreementIncotermValidationForLineItem(cartItem, cartName, documentType);
                    }
                }

                // Saving happens only when the cart existed and had items.
                SaveCartIntoLocalDatabase(cart, isSavingToLocalDatabase);
            }
        }

        /// <summary>
        /// Gives the parent a fresh temporary id one above the current maximum and inserts one
        /// WpLineItem per package child directly after it, with consecutive ids. Example: max
        /// TemporaryId 3 and two children gives parent 4, children 5 and 6, the parent's child-id
        /// array [5, 6], and each child's parent id 4. The list passed in is modified in place and
        /// also returned.
        /// </summary>
        private List<WpLineItem> GetLineItemsWithChildren(CartLineItem parentCartItem, WpLineItem parentLineItem, List<WpLineItem> lineItems)
        {
            // An empty list yields 0, so the parent gets 1. The maximum includes the parent's own
            // old TemporaryId if the parent is already in the list.
            var maxTempId = (lineItems is null or { Count: 0 } ? 0 : lineItems.Max(i => i.TemporaryId)) + 1;
            parentLineItem.TemporaryId = maxTempId;

            // IndexOf returns -1 when the parent is not in the list, which puts the children at
            // index 0 onward.
            int currentParentIndex = lineItems.IndexOf(parentLineItem);
            int numberOfChildren = parentCartItem.PackageChildren.Count();

            // A parent that is neither a bundle nor a composite still gets its new temporary id
            // but no children are inserted.
            if (parentCartItem.IsBundleParent)
            {
                parentLineItem.TemporaryBundleChildrenLineItemIds = Enumerable.Range(maxTempId + 1, numberOfChildren).ToArray();
                for (int i = 0; i < numberOfChildren; i++)
                {
                    CartLineItem cartLineItemChild = parentCartItem.PackageChildren.ElementAt(i);
                    
                    var sku = cartLineItemChild.ProductSku;
                    if (cartLineItemChild.Product != null)
                    {
                        // A variable product uses the selected variation's SKU and falls back to
                        // the product SKU. A child without a Product keeps its own ProductSku.
                        sku = cartLineItemChild.Product.IsVariable
                            ? _productIntegrity.GetSelectedVariation(cartLineItemChild.Product, cartLineItemChild.ProductId)?.Sku ?? cartLineItemChild.Product.Sku
                            : cartLineItemChild.Product.Sku;
                    }

                    // Bundle child quantity is parent quantity times the suggested component
                    // quantity, for example 3 × 2 = 6. Amounts come from the child's getters
                    // called with false, scaled by the parent quantity.
                    WpLineItem lineItem = new WpLineItem
                    {
                        ProductId = cartLineItemChild.ProductId,
                        Quantity = parentCartItem.Quantity * cartLineItemChild.BundleComponentSuggestedQuantity,
                        TemporaryId = maxTempId + 1 + i,
                        Name = cartLineItemChild.ProductDisplayName,
                        Sku = sku,
                        Product = cartLineItemChild.Product,
                        TemporaryBundleParentLineItemId = maxTempId,
                        Subtotal = cartLineItemChild.GetSubtotal(false) * parentCartItem.Quantity,
                        SubtotalTax = cartLineItemChild.GetSubtotalTax(false) * parentCartItem.Quantity,
                        Total = cartLineItemChild.GetTotal(false) * parentCartItem.Quantity,
                        TotalTax = cartLineItemChild.GetTotalTax(false) * parentCartItem.Quantity,
                        UnitPrice = cartLineItemChild.ProductUnitPrice,
                        Meta = new List<WpLineItemMeta>
                        {
                            new (cartLineItemChild.ProductAttributeOptionName, cartLineItemChild.ProductSelectedAttributeOption, true),
                            new ("remark", cartLineItemChild.Remark, false)
                        },
                        TaxClass = cartLineItemChild.TaxClass,
                        TaxRate = cartLineItemChild.TaxRate,
                        UnitPriceIsOverwritten = cartLineItemChild.IsPriceEdited
                    };

                    // Batch meta is added only for a non-blank batch number.
                    if (!string.IsNullOrWhiteSpace(cartLineItemChild.BatchNumber))
                        lineItem.Meta.Add(new WpLineItemMeta("batch_id", cartLineItemChild.BatchNumber, false));

                    // An existing LineItemId is carried over only when present; otherwise the new
                    // item leaves it unset.
                    if (cartLineItemChild.LineItemId.HasValue)
                        lineItem.LineItemId = cartLineItemChild.LineItemId;
                    
                    // Inserting at parent index + 1 + i keeps children in their original order
                    // right after the parent. Example: a parent at index 2 puts its children at 3
                    // and 4.
                    lineItems.Insert(currentParentIndex + 1 + i, lineItem);
                }
            }
            else if (parentCartItem.IsCompositeParent)
            {
                parentLineItem.TemporaryCompositeChildrenLineItemIds = Enumerable.Range(maxTempId + 1, numberOfChildren).ToArray();
                for (int i = 0; i < numberOfChildren; i++)
                {
                    CartLineItem cartLineItemChild = parentCartItem.PackageChildren.ElementAt(i);
                    
                    var sku = cartLineItemChild.ProductSku;
                    if (cartLineItemChild.Product != null)
                    {
                        sku = cartLineItemChild.Product.IsVariable
                            ? _productIntegrity.GetSelectedVariation(cartLineItemChild.Product, cartLineItemChild.ProductId)?.Sku ?? cartLineItemChild.Product.Sku
                            : cartLineItemChild.Product.Sku;
                    }

                    // Each child discount is converted with ToWpDiscount. A null or empty discount
                    // list leaves an empty list rather than null.
                    var discountsAsList = cartLineItemChild.Discounts;
                    List<WpDiscount> discounts = new List<WpDiscount>();
                    if (!discountsAsList.IsNullOrEmpty())
                        foreach (var item in discountsAsList)
                            discounts.Add(item.ToWpDiscount());
                    
                    // Unlike bundle children, composite children use
                    // CompositeComponentSuggestedQuantity, call the amount getters with true,
                    // carry discounts and fixed-price fields, and get no Name.
                    WpLineItem lineItem = new WpLineItem
                    {
                        Discounts = discounts,
                        ProductId = cartLineItemChild.ProductId,
                        Product = cartLineItemChild.Product,
                        Quantity = parentCartItem.Quantity * cartLineItemChild.CompositeComponentSuggestedQuantity,
                        TemporaryId = maxTempId + 1 + i,
                        TemporaryCompositeParentLineItemId = maxTempId,
                        Sku = sku,
                        Subtotal = cartLineItemChild.GetSubtotal(true) * parentCartItem.Quantity,
                        SubtotalTax = cartLineItemChild.GetSubtotalTax(true) * parentCartItem.Quantity,
                        Total = cartLineItemChild.GetTotal(true) * parentCartItem.Quantity,
                        TotalTax = cartLineItemChild.GetTotalTax(true) * parentCartItem.Quantity,
                        UnitPrice = cartLineItemChild.ProductUnitPrice,
                        Meta = new List<WpLineItemMeta>
                        {
                            new (cartLineItemChild.ProductAttributeOptionName, cartLineItemChild.ProductSelectedAttributeOption, true),
                            new ("remark", cartLineItemChild.Remark, false)
                        },
                        TaxClass = cartLineItemChild.TaxClass,
                        TaxRate = cartLineItemChild.TaxRate,
                        UnitPriceIsOverwritten = cartLineItemChild.IsPriceEdited,
                        CompositeComponentFixedPrice = cartLineItemChild.CompositeComponentFixedPrice,
                        IsCompositeComponentFixedPriceProvided = cartLineItemChild.IsCompositeComponentFixedPriceProvided
                    };

                    if (!string.IsNullOrWhiteSpace(cartLineItemChild.BatchNumber))
                        lineItem.Meta.Add(new WpLineItemMeta("batch_id", cartLineItemChild.BatchNumber, false));

                    if (cartLineItemChild.LineItemId.HasValue)
                        lineItem.LineItemId = cartLineItemChild.LineItemId;
                    
                    lineItems.Insert(currentParentIndex + 1 + i, lineItem);
                }
            }

            // The same list instance that was passed in, now including the children.
            return lineItems;
        }

        #region CART PAYMENT RELATED

        /// <summary>
        /// Combines the payment method resolved from the stored slug and customer with the stored
        /// payment value date.
        /// </summary>
        public CartPaymentInformation GetCartPaymentInformation(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            var paymentMethod = GetCartPaymentMethod(cart);
            var paymentValueDate = cart.PaymentValueDate;

            return new CartPaymentInformation
            {
                PaymentMethod = paymentMethod,
                PaymentValueDate = paymentValueDate
            };
        }

        private IPaymentMethod GetCartPaymentMethod(Cart cart)
        {
            // The factory resolves the method from both the slug and the cart's customer.
            return _paymentMethodFactory.GetPaymentMethodFromSlug(cart.PaymentMethodSlug, cart.Customer);
        }

        /// <summary>
        /// Overwrites the slug, value date and multi-payment list together. A null paymentMethod
        /// clears the slug.
        /// </summary>
        public void UpdateCartPaymentMethod(IList<DocumentItem> paymentMethods, IPaymentMethod paymentMethod, DateTime? paymentValueDate, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.PaymentMethodSlug = paymentMethod?.Slug;
            cart.PaymentValueDate = paymentValueDate;
            cart.MultiPaymentMethods = paymentMethods;
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Returns the list stored on the cart without copying it.
        /// </summary>
        public IList<DocumentItem> GetCartMultiPaymentMethods(string cartName) => GetCartFromLocalDatabase(cartName)
            .MultiPaymentMethods;

        #endregion

        #region CART ITEMS RELATED

        /// <summary>
        /// Returns matching top-level items in the order of ids; package children are not searched.
        /// Ids with no match are skipped, and a repeated id adds the item again. Null or empty ids
        /// give an empty list, while any exception is logged and gives null.
        /// </summary>
        public IList<CartLineItem> GetCartItemByIds(IList<string> ids, string cartName)
        {
            try
            {
                if (ids.IsNullOrEmpty())
                    return new List<CartLineItem>();

                var cartItems = GetCartFromLocalDatabase(cartName).Items;
                List<CartLineItem> res = new List<CartLineItem>();
                foreach (var id in ids)
                    cartItems.FirstOrDefault(item => item.Id == id)?.Apply(item => res.Add(item));

                return res;
            }
            catch (Exception e)
            {
                DebugUtils.PrintDebugInfo(e);
                return null;
            }
        }

        /// <summary>
        /// Searches only top-level items. It returns null both when nothing matches and when an
        /// exception is logged.
        /// </summary>
        public CartLineItem GetCartItemById(string id, string cartName)
        {
            try
            {
                var cartItems = GetCartFromLocalDatabase(cartName).Items;
                return cartItems.FirstOrDefault(item => item.Id == id);
            }
            catch (Exception e)
            {
                DebugUtils.PrintDebugInfo(e);
                return null;
            }
        }

        #endregion

        #region CART CUSTOMER RELATED

        /// <summary>
        /// Returns the customer stored on the cart.
        /// </summary>
        public WpUser GetCartCustomer(string cartName) => GetCartFromLocalDatabase(cartName)
            .Customer;

        #endregion

        #region CART DISCOUNT RELATED

        /// <summary>
        /// Returns the discount list stored on the cart.
        /// </summary>
        public IList<Discount> GetCartDiscounts(string cartName) => GetCartFromLocalDatabase(cartName)
            .Discounts;

        /// <summary>
        /// Replaces the whole discount list rather than merging with it.
        /// </summary>
        public void UpdateCartDiscounts(IList<Discount> discounts, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.Discounts = discounts;
            SaveCartIntoLocalDatabase(cart);
        }

        #endregion

        #region BRANCH RELATED

        /// <summary>
        /// Yields 0 when no from-branch is stored.
        /// </summary>
        public int GetCartFromBranchId(string cartName) => GetCartFromLocalDatabase(cartName)
            .FromBranchId ??
            default;

        /// <summary>
        /// Stores the given id, so passing 0 stores 0 rather than clearing the value.
        /// </summary>
        public void UpdateCartFromBranchId(int fromBranchId, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.FromBranchId = fromBranchId;
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Yields 0 when no to-branch is stored.
        /// </summary>
        public int GetCartToBranchId(string cartName) => GetCartFromLocalDatabase(cartName)
            .ToBranchId ??
            default;

        /// <summary>
        /// Overwrites any earlier to-branch id.
        /// </summary>
        public void UpdateCartToBranchId(int toBranchId, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.ToBranchId = toBranchId;
            SaveCartIntoLocalDatabase(cart);
        }
        
        /// <summary>
        /// Yields an empty string when no agent code is stored.
        /// </summary>
        public string GetCartOriginalDocumentAgentCode(string cartName) => GetCartFromLocalDatabase(cartName)
            .OriginalDocumentAgentCode ??
            string.Empty;

        /// <summary>
        /// Stores the value as given, including null.
        /// </summary>
        public void UpdateCartOriginalDocumentAgentCode(string originalDocumentAgentCode, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.OriginalDocumentAgentCode = originalDocumentAgentCode;
            SaveCartIntoLocalDatabase(cart);
        }
        
        /// <summary>
        /// Yields an empty string when no agent name is stored.
        /// </summary>
        public string GetCartOriginalDocumentAgentName(string cartName) => GetCartFromLocalDatabase(cartName)
            .OriginalDocumentAgentName ??
            string.Empty;

        /// <summary>
        /// Stores the value as given, including null.
        /// </summary>
        public void UpdateCartOriginalDocumentAgentName(string originalDocumentAgentName, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.OriginalDocumentAgentName = originalDocumentAgentName;
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Mixes three kinds of match: exact names, case-sensitive Contains, and a case-insensitive
        /// search only for VanStockOut. For example, "vanstockout2" matches but "mainCart" does
        /// not.
        /// </summary>
        public bool HasFromBranch(string cartName) =>
            cartName == "MainCart" ||
            cartName.Contains("OrderPrompt") ||
            cartName == "VanSalesReport" ||
            cartName.Contains("StockCount") ||
            cartName == "StockOut" ||
            cartName.IndexOf("VanStockOut", StringComparison.OrdinalIgnoreCase) >= 0 ||
            cartName == "DocumentTransfer" ||
            cartName.Contains("take_count_take_order");

        /// <summary>
        /// Matches only these three exact, case-sensitive names.
        /// </summary>
        public bool HasToBranch(string cartName) =>
            cartName == "SalesReturn" ||
            cartName == "StockIn" ||
            cartName == "VanSalesReturn";

        /// <summary>
        /// Both conditions must hold. The document type must not be Invoice, Credit Note or
        /// Quotation, and the cart name must be MainCart, VanSalesReport, or contain OrderPrompt.
        /// For example, MainCart with a Quotation document type gives false.
        /// </summary>
        public bool IsPaymentSupported(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            var documentType = cart.DocumentType;
            return !(documentType is "Invoice" or "Credit Note" or "Quotation") &&
                   (cartName == "MainCart" ||
                    cartName.Contains("OrderPrompt") ||
                    cartName == "VanSalesReport");
        }

        #endregion

        #region PDF RELATED

        /// <summary>
        /// Replaces the stored template selection wholesale.
        /// </summary>
        public void UpdatePdfTemplateSelectedContents(WpCloudPdfTemplate selectedContents, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.PdfTemplate = selectedContents;
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Returns the template selection stored on the cart.
        /// </summary>
        public WpCloudPdfTemplate GetPdfTemplateSelectedContents(string cartName) => GetCartFromLocalDatabase(cartName)
            .PdfTemplate;

        #endregion

        #region DOCUMENT TYPE RELATED

        /// <summary>
        /// Returns the stored document type name, not a slug.
        /// </summary>
        public string GetCartDocumentType(string cartName) => GetCartFromLocalDatabase(cartName)
            .DocumentType;

        /// <summary>
        /// Private helpers that delegate the name/slug conversion to DocumentTypeUtil.
        /// </summary>
        private string GetCartDocumentTypeSlugFromName(string documentTypeName) => DocumentTypeUtil
            .GetDocumentTypeSlugFromName(documentTypeName);

        private string GetCartDocumentTypeNameFromSlug(string documentTypeSlug) => DocumentTypeUtil
            .GetDocumentTypeNameFromSlug(documentTypeSlug);

        /// <summary>
        /// Returns the stored flag as is.
        /// </summary>
        public bool GetCartIsFromLocationChangedOnce(string cartName) => GetCartFromLocalDatabase(cartName)
            .IsFromLocationChangedOnce;

        /// <summary>
        /// SetOrderStatus runs after the new type is set and before saving, so the stored status
        /// follows the new document type.
        /// </summary>
        public void UpdateCartDocumentType(string documentType, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.DocumentType = documentType;
            SetOrderStatus(cart);
            SaveCartIntoLocalDatabase(cart);
        }

        /// <summary>
        /// Converts the slug to a name before storing it. Unlike UpdateCartDocumentType, this does
        /// not call SetOrderStatus.
        /// </summary>
        public void UpdateCartDocumentTypeFromSlug(string documentType, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.DocumentType = GetCartDocumentTypeNameFromSlug(documentType);
            SaveCartIntoLocalDatabase(cart);
        }

        #endregion

        #region ORDER STATUS RELATED

        /// <summary>
        /// Stores the slug as given, with no mapping.
        /// </summary>
        public void UpdateCartStatus(string cartName, string status)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.StatusSlug = status;
            SaveCartIntoLocalDatabase(cart);
        }

        #endregion

        #region ORDER PROMPT RELATED

        /// <summary>
        /// Overwrites the flag with the given value.
        /// </summary>
        public void UpdateCartIsFromLocationChangedOnce(string cartName, bool isFromLocationChangedOnce)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.IsFromLocationChangedOnce = isFromLocationChangedOnce;
            SaveCartIntoLocalDatabase(cart);
        }

        #endregion

        #region PRICE APPROVAL RELATED

        /// <summary>
        /// Only top-level items are searched, and the cart is saved only when one matches.
        /// PriceApprovalStatus is always overwritten, with null when omitted, whereas
        /// PriceApprovalType changes only when a value is passed.
        /// </summary>
        public void UpdateCartItemStatus(LineItemStatus status, bool isPriceApprovalNeeded, bool isPurchaseLimitApprovalNeeded, string cartItemId, string cartName, PriceApprovalStatusModel priceApprovalStatus = default, PriceApprovalType? priceApprovalType = default)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            if (cart is not null && cart.Items.Any())
            {
                var cartItem = cart.Items.FirstOrDefault(item => item.Id == cartItemId);
                if (cartItem is not null)
                {
                    cartItem.Status = status;
                    cartItem.IsPriceApprovalNeeded = isPriceApprovalNeeded;
                    cartItem.IsPurchaseLimitApprovalNeeded = isPurchaseLimitApprovalNeeded;
                    cartItem.PriceApprovalStatus = priceApprovalStatus;
                    if (priceApprovalType.HasValue)
                        cartItem.PriceApprovalType = priceApprovalType.Value;
                    SaveCartIntoLocalDatabase(cart);
                }
            }
        }

        #endregion

        #region PREFERRED DELIVERY DATE RELATED

        /// <summary>
        /// Returns the stored nullable date; null when unset.
        /// </summary>
        public DateTime? GetPreferredDeliveryDate(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            return cart.PreferredDeliveryDate == null ? null : cart.PreferredDeliveryDate.Value;
        }

        /// <summary>
        /// Always stores a concrete date, so this cannot clear the value.
        /// </summary>
        public void SetPreferredDeliveryDate(string cartName, DateTime preferredDeliveryDate)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.PreferredDeliveryDate = preferredDeliveryDate;
            SaveCartIntoLocalDatabase(cart);
        }

        #endregion

        #region SHIPPING RELATED

        /// <summary>
        /// Self pick-up clears the address and records pickup details. Delivery with an address
        /// records delivery details and then stores the address. Delivery without an address clears
        /// both the address and the shipping lines. Insurance is then annotated in every case from
        /// the first shipping line, and it is given the passed address even for pick-up.
        /// </summary>
        public void UpdateAllShippingAndInsuranceRelatedDetails(string cartName,
            WpAddress address,
            ShippingMethodOption shippingMethodOption,
            IList<WpSmFeeMethod> shippingLines,
            IList<WpSmFeeMethod> insuranceLines,
            string orderNote = default,
            bool isEditMode = default,
            WpSmFeeMethod selectedShippingMethod = default)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            if (shippingMethodOption == ShippingMethodOption.SelfPickUp)
            {
                // The pickup annotation below runs after the address is cleared.
                cart.ShippingMethodType = ShippingMethodOption.SelfPickUp;
                cart.ShippingAddress = null; // set shipping address to null

                AnnotatePickupRelatedInformation(cart, orderNote, isEditMode);
            }
            else
            {
                cart.ShippingMethodType = ShippingMethodOption.Delivery;
                
                if (address is not null)
                {
                    // Called before the new address is assigned, so while it runs the cart still
                    // holds the previous address.
                    AnnotateDeliveryRelatedInformation(cart, address, shippingLines, isEditMode, selectedShippingMethod);
                    cart.ShippingAddress = address;
                }
                else
                {
                    cart.ShippingAddress = null;
                    cart.ShippingLines = new List<WpSmFeeMethod>();
                }
            }
            
            // Null when shipping lines are null or empty.
            var selectedShippingFeeMethod = cart.ShippingLines?.FirstOrDefault() ?? default;
            AnnotateInsuranceLines(cart, address, selectedShippingFeeMethod, insuranceLines, isEditMode);

            // Passes false as the second argument, as UpdateShippingLines does, unlike the
            // single-argument saves elsewhere here.
            SaveCartIntoLocalDatabase(cart, false);
        }

        /// <summary>
        /// Replaces the shipping lines wholesale and leaves the address and insurance untouched.
        /// </summary>
        public void UpdateShippingLines(string cartName, IList<WpSmFeeMethod> shippingMethods)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.ShippingLines = shippingMethods;
            SaveCartIntoLocalDatabase(cart, false);
        }

        #endregion
    }
}
