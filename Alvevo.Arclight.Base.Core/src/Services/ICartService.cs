/*
 * Declares the cart contract the rest of the app works through. Almost every member takes a
 * cartName string, so several named carts are addressed side by side. Members cover line items and
 * totals, plus customer, branch, shipping, insurance, coupon, payment and document fields. Others
 * convert a cart to a WpOrder and back, annotate orders, and refresh CartItemViewModel state.
 * Persistence is split between an in-memory cart and a local database copy.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ICartService
    {
        #region Cart Level

        /// <summary>
        /// Takes only a cart name. SaveCartIntoLocalDatabase instead takes a Cart object and
        /// reports success as a bool.
        /// </summary>
        void SaveLastCartToLocalDataBase(string cartName);
        /// <summary>
        /// A settable flag on the service itself rather than per cart name, so it applies to every
        /// caller that holds this service.
        /// </summary>
        bool ShouldPreventSavingCartToDatabase { get; set; }

        /// <summary>
        /// Plain and tax-inclusive totals are separate calls. GetCartInformation chooses a tax
        /// treatment with its isInclusiveOfTax flag.
        /// </summary>
        decimal GetCartTotal(string cartName);
        /// <summary>
        /// Takes a quantity rather than a cart name, so the caller computes the quantity first.
        /// </summary>
        string GetCartBadgeItemQuantity(decimal cartQuantity);
        decimal GetCartTotalRedeemPoints(string cartName);
        decimal GetCartTaxInclusiveTotal(string cartName);
        CartInformation GetCartInformation(string cartName, bool isInclusiveOfTax);
        /// <summary>
        /// The single-item overload returns a bool and the list overload returns nothing, so only
        /// the single form reports its outcome.
        /// </summary>
        bool AddToCart(CartLineItem item, string cartName);
        void AddToCart(IList<CartLineItem> items, string cartName);
        void AddOrMergeToCart(CartLineItem item, string cartName);
        /// <summary>
        /// A line can be removed by the CartLineItem itself or by its id string.
        /// </summary>
        void RemoveFromCart(CartLineItem item, string cartName);
        void RemoveFromCart(string cartItemId, string cartName);
        bool UpdateCartItem(CartLineItem item, string cartName);
        void ReplaceCartItems(IList<CartLineItem> items, string cartName);
        IEnumerable<CartLineItem> GetCartItems(string cartName);
        void ClearCartItems(string cartName);
        /// <summary>
        /// The overload without isClearingCheckoutAddon leaves that choice to the implementation.
        /// </summary>
        void ClearCartItems(string cartName, bool isClearingCheckoutAddon);
        /// <summary>
        /// retainCustomerAndBranch defaults to true, so a caller must pass false explicitly to
        /// reset those fields.
        /// </summary>
        void ResetCart(string cartName, bool retainCustomerAndBranch = true);
        void RemoveCart(string cartName);
        void UpdateShippingAddress(WpAddress address, string cartName);
        WpAddress GetCartShippingAddress(string cartName);
        /// <summary>
        /// resetBranch and forceSetCustomer default to false, and
        /// forceUpdateAllShippingAndInsuranceRelatedDetails defaults to true.
        /// </summary>
        void UpdateCartCustomer(WpUser user, string cartName, bool resetBranch = false, bool forceSetCustomer = false, bool forceUpdateAllShippingAndInsuranceRelatedDetails = true);

        Cart GetCartFromLocalDatabase(string cartName);

        /// <summary>
        /// isSavingToLocalDatabase defaults to true. The bool result lets the caller detect a save
        /// that did not happen.
        /// </summary>
        bool SaveCartIntoLocalDatabase(Cart cart, bool isSavingToLocalDatabase = true);

        /// <summary>
        /// Custom fields are string key/value pairs, addressed by key and cart name in both this
        /// call and GetCustomFieldValue.
        /// </summary>
        void AddOrUpdateCustomField(string key, string value, string cartName);

        string GetCustomFieldValue(string key, string cartName);

        // Order Logic
        WpOrder GetCartAsB2bOrder(string cartName, bool isRedeemMode = false);

        /// <summary>
        /// Async and takes an order rather than a cart name, so it works on an order already built,
        /// for example by GetCartAsB2bOrder.
        /// </summary>
        Task AnnotateOfflineDocumentNumberAsync(WpOrder order);

        IList<WpStockCountEventItem> GetCartItemsAsStockCountEventItems(string cartName);

        /// <summary>
        /// cartName defaults to null and both copy flags default to false. The result type carries
        /// cart items together with an error message.
        /// </summary>
        CartItemsAndErrorMessage GetCartFromOrder(WpOrder order, string cartName = null, bool shouldCopyPrices = false, bool shouldCopyAll = false);

        /// <summary>
        /// Per-line counterpart for one WpLineItem and its WpProduct. userId is nullable, and the
        /// copy flags have the same names and defaults as in GetCartFromOrder.
        /// </summary>
        CartLineItem GetCartItemFromLineItem(WpLineItem lineItem, WpProduct product, int? userId, string cartName, bool shouldCopyPrices = false, bool shouldCopyAll = false);

        /// <summary>
        /// isEditMode defaults to false.
        /// </summary>
        void SaveOrderAdditionalFieldsToCart(WpOrder order, string cartName, bool isEditMode = false);

        CartPaymentInformation GetCartPaymentInformation(string cartName);

        void SetInitialOrderStatus(string cartName);

        void AddOrUpdateCartItemsBatchNumber(IEnumerable<CartLineItem> cartItems, string cartName);

        /// <summary>
        /// Unlike the batch number variant, this one takes isSavingToLocalDatabase, with no
        /// default.
        /// </summary>
        void AddOrUpdateCartItemsWithoutBatchNumber(IEnumerable<CartLineItem> cartItems, string cartName, bool isSavingToLocalDatabase);

        /// <summary>
        /// Lookup by a list of ids returns a list, and lookup by one id returns a single
        /// CartLineItem.
        /// </summary>
        IList<CartLineItem> GetCartItemByIds(IList<string> ids, string cartName);

        CartLineItem GetCartItemById(string id, string cartName);

        /// <summary>
        /// paymentValueDate is nullable, so a payment method can be set without a value date.
        /// </summary>
        void UpdateCartPaymentMethod(IList<DocumentItem> paymentMethods, IPaymentMethod paymentMethod, DateTime? paymentValueDate, string cartName);

        IList<DocumentItem> GetCartMultiPaymentMethods(string cartName);

        WpUser GetCartCustomer(string cartName);

        IList<Discount> GetCartDiscounts(string cartName);

        void UpdateCartDiscounts(IList<Discount> discounts, string cartName);

        /// <summary>
        /// Branch ids are plain ints. HasFromBranch and HasToBranch give a bool test for each.
        /// </summary>
        int GetCartFromBranchId(string cartName);

        void UpdateCartFromBranchId(int fromBranchId, string cartName);

        int GetCartToBranchId(string cartName);

        void UpdateCartToBranchId(int fromBranchId, string cartName);

        string GetCartOriginalDocumentAgentCode(string cartName);

        void UpdateCartOriginalDocumentAgentCode(string originalDocumentAgentCode, string cartName);

        string GetCartOriginalDocumentAgentName(string cartName);

        void UpdateCartOriginalDocumentAgentName(string originalDocumentAgentName, string cartName);

        bool HasFromBranch(string cartName);

        bool HasToBranch(string cartName);

        bool IsPaymentSupported(string cartName);

        void UpdatePdfTemplateSelectedContents(WpCloudPdfTemplate selectedContents, string cartName);

        WpCloudPdfTemplate GetPdfTemplateSelectedContents(string cartName);

        bool GetCartIsFromLocationChangedOnce(string cartName);

        void UpdateCartIsFromLocationChangedOnce(string cartName, bool isFromLocationChangedOnce);

        /// <summary>
        /// Same signature as ICartIntegrityService.GetCartDocumentType.
        /// </summary>
        string GetCartDocumentType(string cartName);

        void UpdateCartDocumentType(string documentType, string cartName);

        /// <summary>
        /// The document type can be set either from its value or from a slug.
        /// </summary>
        void UpdateCartDocumentTypeFromSlug(string documentTypeSlug, string cartName);

        void UpdateCartStatus(string cartName, string status);

        /// <summary>
        /// priceApprovalStatus and priceApprovalType are optional and default to null. The two
        /// approval flags are required.
        /// </summary>
        void UpdateCartItemStatus(Enums.LineItemStatus status, bool isPricedApprovalNeeded, bool isPurchaseLimitApprovalNeeded, string cartItemId, string cartName, PriceApprovalStatusModel priceApprovalStatus = null, Enums.PriceApprovalType? priceApprovalType = null);

        /// <summary>
        /// The getter returns a nullable DateTime, so an unset date is representable, while the
        /// setter takes a non-nullable DateTime.
        /// </summary>
        DateTime? GetPreferredDeliveryDate(string cartName);

        void SetPreferredDeliveryDate(string cartName, DateTime preferredDeliveryDate);

        /// <summary>
        /// Takes address, method option, shipping lines and insurance lines in one call. orderNote
        /// and selectedShippingMethod default to null, and isEditMode defaults to false.
        /// </summary>
        void UpdateAllShippingAndInsuranceRelatedDetails(string cartName, WpAddress address, Enums.ShippingMethodOption shippingMethodOption, IList<WpSmFeeMethod> shippingLines, IList<WpSmFeeMethod> insuranceLines, string orderNote = null, bool isEditMode = false, WpSmFeeMethod selectedShippingMethod = null);

        /// <summary>
        /// UpdateShippingLines takes a list, while UpdateFirstShippingLine takes a single
        /// WpSmFeeMethod.
        /// </summary>
        void UpdateShippingLines(string cartName, IList<WpSmFeeMethod> shippingMethod);

        void UpdateFirstShippingLine(string cartName, WpSmFeeMethod shippingMethod);

        void UpdateShippingMethodType(string cartName, Enums.ShippingMethodOption shippingMethod);

        IList<WpSmFeeMethod> GetCartShippingLines(string cartName);

        Enums.ShippingMethodOption GetCartShippingMethod(string cartName);

        void UpdatePickupDetails(string cartName, Pickup pickupDetails);

        Pickup GetCartPickupDetails(string cartName);

        /// <summary>
        /// These return bool? rather than bool, so callers must handle null as well as true and
        /// false.
        /// </summary>
        bool? IsCartFlatRateRequirementHit(string cartName);

        bool? IsCartFreeShippingRequirementHit(string cartName);

        /// <summary>
        /// Coupon lines are read and set as a list, updated one at a time, or removed for the whole
        /// cart.
        /// </summary>
        IList<WpCouponLineItem> GetCouponLineItems(string cartName);

        void SetCouponLineItems(string cartName, IList<WpCouponLineItem> couponLineItems);

        void UpdateCouponLineItem(string cartName, WpCouponLineItem couponLineItem);

        void RemoveCouponLineItems(string cartName);

        /// <summary>
        /// An overwritten shipping fee is read as a flag and an amount through two getters and
        /// written together by UpdateOriginalShippingFee. The insurance fee uses the same pair with
        /// UpdateOverwrittenInsuranceFee.
        /// </summary>
        bool GetIsShippingFeeOverwritten(string cartName);

        decimal GetOverwrittenShippingFee(string cartName);

        void UpdateOriginalShippingFee(string cartName, bool isShippingFeeOverwritten, decimal overwrittenShippingFee);

        bool UpdateQuantityOnSameSku(CartLineItem cartItem, string cartName);

        bool GetIsInsuranceFeeOverwritten(string cartName);

        decimal GetOverwrittenInsuranceFee(string cartName);

        void UpdateOverwrittenInsuranceFee(string cartName, bool isInsuranceFeeOverwritten, decimal overwrittenInsuranceFee);

        IList<WpSmFeeMethod> GetInsuranceLines(string cartName);

        void UpdateInsuranceLines(string cartName, IList<WpSmFeeMethod> insuranceLines);

        void UpdatePointsEarned(string cartName, decimal pointsEarned);

        string GetStatusSlug(string cartName);

        /// <summary>
        /// Maps a branch id to a cart name, so stock count carts go through the same name-based
        /// calls.
        /// </summary>
        string GetStockCountCartName(int branchId);

        /// <summary>
        /// cartItemId defaults to null. It is used together with the product id, visible attribute
        /// option and purchaseLimitValueMode when computing the returned decimal.
        /// </summary>
        decimal GetSimilarProductInCartCurrentPurchasedValue(int productId, string selectedVisibleAttributeOption, string cartName, string purchaseLimitValueMode, string cartItemId = null);

        /// <summary>
        /// Takes no cart name, unlike RemoveCart and ResetCart.
        /// </summary>
        void ClearInMemoryCart();

        IEnumerable<int> GetSelectedOrdersIds(string cartName);

        void SetSelectedOrdersIds(string cartName, IEnumerable<int> ids);

        Enums.LocationType GetDestinationLocationType(string cartName);

        void SetDestinationLocationType(string cartName, Enums.LocationType type);

        void SetFeeLinesFromAnOrder(string cartName, WpOrder order);

        #endregion Cart Level

        #region Item Level

        /// <summary>
        /// One overload decides from a sales return Mode alone. The other uses an order together
        /// with WpCloudOrdering settings.
        /// </summary>
        bool IsSalesReturnPriceAvailable(Enums.Mode salesReturnMode);

        bool IsSalesReturnPriceAvailable(WpOrder order, WpCloudOrdering orderingSetting);

        bool IsSalesReturnCodeModeValid(EditSalesReturnCartItemViewModel editSalesReturnCartItemViewModel);

        decimal GetQuantity(string cartName, WpProduct product, WpVariation selectedVariation);

        /// <summary>
        /// quantity is nullable and defaults to null.
        /// </summary>
        decimal GetCartItemRegularPriceWithDiscounts(CartItemViewModel cartItem, decimal? quantity = null);

        #endregion Item Level

        /// <summary>
        /// Takes an array and returns a bool, unlike the list form of AddToCart.
        /// </summary>
        bool UpdateCartItems(CartLineItem[] items, string cartName);

        /// <summary>
        /// Catalog overload of AddToCart. selectedProductItem and catalogViewModel default to null.
        /// </summary>
        void AddToCart(IBoCatalogItemViewModel item, string cartName, SelectedProductItemViewModel selectedProductItem = null, PellaDexCatalogViewModel catalogViewModel = null);

        CartLineItem CatalogCountOrderItemToCartItem(ItemViewModels.CatalogItemViewModels.CatalogCountOrderItemViewModel catalogCountOrderItem);

        void UpdateCartIncoterm(string cartName, IncotermModel incotermModel);

        #region Order Annotation

        void AnnotateActionOwner(WpOrder order);

        /// <summary>
        /// isAnnotateDocumentDateRefused defaults to false.
        /// </summary>
        void AnnotateDocumentDate(WpOrder order, bool isAnnotateDocumentDateRefused = false);

        /// <summary>
        /// shouldReturnFalseWhenFailed defaults to true. The bool result is the caller's signal of
        /// the outcome.
        /// </summary>
        Task<bool> AnnotateLongtitudeAndLatitudeAsync(WpOrder order, bool shouldReturnFalseWhenFailed = true);

        #endregion Order Annotation

        #region CartItemViewModel

        /// <summary>
        /// Takes both the view model and the stored CartLineItem plus the selected user, and
        /// returns a CartLineItem.
        /// </summary>
        CartLineItem GetUpdatedCartItemFromCartItemViewModelData(CartItemViewModel item, CartLineItem cartItem, SelectedUserItemViewModel selectedUser);

        /// <summary>
        /// isCurrentCartItemIncluded defaults to true here and in UpdateProductPrice.
        /// </summary>
        RelatedVolumePricingCartItemModel GetRelatedVolumePricingCartItems(CartItemViewModel cartItemViewModel, bool isCurrentCartItemIncluded = true);

        /// <summary>
        /// allCartLineItems is optional and defaults to null.
        /// </summary>
        void UpdateAllCartLineItemsInformation(IList<CartItemViewModel> allCartItems, SelectedUserItemViewModel selectedUser, string cartName, IList<CartLineItem> allCartLineItems = null);

        /// <summary>
        /// relatedUpdatedCartItemIds defaults to null.
        /// </summary>
        void UpdateProductPrice(CartItemViewModel cartItemViewModel, IList<CartItemViewModel> allCartItems, IList<string> relatedUpdatedCartItemIds = null, bool isCurrentCartItemIncluded = true);

        void UpdateCartItemProductBarcode(CartItemViewModel cartItemViewModel);

        /// <summary>
        /// cartDetails is optional and defaults to null.
        /// </summary>
        void UpdateCartItemProductStockQuantity(CartItemViewModel cartItemViewModel, WpUser currentUser, Cart cartDetails = null);

        void UpdateCartItemPurchaseLimitStatus(CartItemViewModel cartItem);

        #endregion CartItemViewModel

        /// <summary>
        /// Takes one cart item and the list of product ids that are not visible.
        /// </summary>
        void AnnotateCartItemProductVisibility(CartLineItem cartItem, IList<int> notVisibleProductIds);
    }
}
