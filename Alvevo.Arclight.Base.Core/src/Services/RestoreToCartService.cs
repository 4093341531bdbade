/*
 * Rebuilds a named cart from an existing order so that it can be edited or placed again. Callers
 * use the public RestoreToCartAsync, which stores the cart name, order, supplier and document type
 * through SetState. The private overload then checks that state and asks before overwriting a cart
 * that already has items. It then writes the document type, resolves the source branch and calls
 * PrepareCartAsync. PrepareCartAsync copies the order's items, coupons, customer, shipping,
 * discounts, add-ons and payment into the cart through ICartService, alerts about lines it could
 * not restore and saves the cart locally. The result pairs a success flag with the resolved
 * branch's name, or null.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class RestoreToCartService : IRestoreToCartService
    {
        private readonly IUserDialogs _dialog;
        private readonly ICartService _cart;
        private readonly ICheckoutAddonService _checkoutAddonService;
        private readonly IPaymentMethodFactory _paymentMethodFactory;
        private readonly IOrderRepository _orderRepository;
        private readonly IBranchRepository _branchRepository;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly IAnalyticsService _analytics;
        private readonly IDeviceService _deviceService;
        private readonly IFetchService _fetchService;
        private readonly ICouponService _couponService;
        private readonly IUserRepository _userRepository;

        /// <summary>
        /// Cache of the target cart's items, filled by GetCartItems. Once it is non-empty, it is
        /// returned as is unless a reload is requested.
        /// </summary>
        private readonly List<CartLineItem> _cartItems = new List<CartLineItem>();

        /// <summary>
        /// Set by SetState and read by every later step. IsReady requires this field, the order and
        /// the supplier to be non-null.
        /// </summary>
        private string _cartName;
        private WpOrder _initialOrder;
        private Supplier _currentSupplier;

        /// <summary>
        /// Either the override passed to SetState or a name derived from the order's slug. It
        /// drives the cart's document type and the sales-order branch rule.
        /// </summary>
        private string _orderDocumentType;
        private bool _isRestoringDraftOrder;

        public RestoreToCartService(
            ICartService cart,
            ICheckoutAddonService checkoutAddonService,
            IPaymentMethodFactory paymentMethodFactory,
            IOrderRepository orderRepository,
            IBranchRepository branchRepository,
            ISessionService session,
            IUserDialogs dialog,
            ISettingsService setting,
            IAnalyticsService analytics,
            IDeviceService deviceService,
            IFetchService fetchService,
            ICouponService couponService,
            IUserRepository userRepository)
        {
            _cart = cart;
            _checkoutAddonService = checkoutAddonService;
            _paymentMethodFactory = paymentMethodFactory;
            _orderRepository = orderRepository;
            _branchRepository = branchRepository;
            _session = session;
            _dialog = dialog;
            _settings = setting;
            _analytics = analytics;
            _deviceService = deviceService;
            _fetchService = fetchService;
            _couponService = couponService;
            _userRepository = userRepository;
        }

        /// <summary>
        /// When any of these is null, the private restore returns (false, null) before any dialog
        /// or cart change.
        /// </summary>
        private bool IsReady => _cartName != null && _initialOrder != null && _currentSupplier != null && _cart != null;

        public bool ShouldRestoreToMainCart(string documentStatus)
        {
            // The literal "quotation" is the receiver of Contains, so a status matches when it
            // occurs inside that word. Sales order and invoice statuses match by membership in
            // their slug lists.
            return "quotation".Contains(documentStatus) ||
                              WpOrderStatuses.SalesOrderStatusSlugs.Contains(documentStatus) ||
                              WpOrderStatuses.InvoiceStatusSlugs.Contains(documentStatus);
        }

        public void SetState(string cartName, bool isRestoringDraftOrder, WpOrder initialOrder, Supplier currentSupplier, string overwriteDocumentType)
        {
            _cartName = cartName;
            _initialOrder = initialOrder;
            _currentSupplier = currentSupplier;
            _isRestoringDraftOrder = isRestoringDraftOrder;
            // A null override falls back to the name derived from the order's DocumentTypeSlug,
            // with a null slug passed as an empty string. For that reason initialOrder must not be
            // null here.
            _orderDocumentType = overwriteDocumentType ?? DocumentTypeUtil.GetDocumentTypeNameFromSlug(initialOrder.DocumentTypeSlug ?? "");
        }

        public async Task<(bool Result, string FromBranchId)> RestoreToCartAsync(string cartName, bool isRestoringDraftOrder, WpOrder initialOrder, Supplier currentSupplier, string overwriteDocumentType = null)
        {
            SetState(cartName, isRestoringDraftOrder, initialOrder, currentSupplier, overwriteDocumentType);
            // The string in the result is the branch name returned by GetFromBranch, not a numeric
            // id.
            return await RestoreToCartAsync(initialOrder);
        }

        private async Task<(bool Result, string FromBranchId)> RestoreToCartAsync(WpOrder initialOrder)
        {
            if (!IsReady)
            {
                return (false, null);
            }

            // Items already in the target cart will be replaced. The user must confirm, and
            // declining returns (false, null) with the cart unchanged.
            if (GetCartItems(false).Any())
            {
                if (!await _dialog.ConfirmAsync(AppResource.ItemsExistAndResetCartMessage, AppResource.ItemsExistInCart))
                {
                    return (false, null);
                }
            }

            // The loading indicator is hidden in the finally block, so it closes on success and on
            // failure alike.
            _dialog.ShowLoading(string.Empty);
            // The document type is written to the target cart, and this happens before the
            // branch is resolved, which reads the cart's state.
            _cart.UpdateCartDocumentType(_orderDocumentType, _cartName);
            // Because forceSaveToLocalDb is true, the resolved branch id is written back to the
            // cart before the rebuild starts.
            var fromBranchId = GetFromBranch(_orderDocumentType, true);

            try
            {
                // A failure while rebuilding is logged and the method returns false, and the
                // draft is then not deleted because that call comes after the rebuild.
                await PrepareCartAsync();

                DeleteDraftOrder(initialOrder);
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);
                return (false, fromBranchId);
            }
            finally
            {
                _dialog.HideLoading();
            }

            GC.Collect();

            return (true, fromBranchId);
        }

        private bool DeleteDraftOrder(WpOrder order)
        {
            // Only drafts are deleted from the repository. The return value tells whether a
            // deletion was requested.
            if (order.IsDraftOrder)
            {
                var reference = order.Reference;

                _orderRepository.DeleteOrder(_currentSupplier, reference);

                return true;
            }
            else
            {
                return false;
            }
        }

        private async Task PrepareCartAsync()
        {
            var cartName = _cartName;
            var order = _initialOrder;

            // Analytics for placing an order again are recorded only when the restore is not of a
            // draft.
            if (_isRestoringDraftOrder == false)
            {
                AnalyticsServiceUtil.TrackPlacingOrderAgain(_analytics, order, _deviceService.GetId());
            }

            // Builds cart lines from the order, together with the names of items and
            // price-approval items that could not be restored.
            var restoreResult = _cart.GetCartFromOrder(order, cartName);

            //Reset Approved Price Units before the cart items are replaced by the current logic
            if (order.CouponLineItems.Any())
            {
                //Approved Coupon WpOrders Retrieved contains no data filling up the property Coupon in WpCouponLineItem. Have to retrieve and apply to the couponLineItems in such cases.
                await InitializeWpCoupon(_session.Supplier, order.CouponLineItems);

                // CartItems, UnavailableItems and UnavailablePriceApprovalItems are copied into
                // the new result.
                var cartItemsAndErrorMessageCloned = new CartItemsAndErrorMessage { CartItems = restoreResult.CartItems, UnavailableItems = restoreResult.UnavailableItems, UnavailablePriceApprovalItems = restoreResult.UnavailablePriceApprovalItems };
                cartItemsAndErrorMessageCloned.CartItems.ForEach(item =>
                {
                    // The unit price is recomputed from the line subtotal, and the edited flag is
                    // cleared. For example, a line with subtotal 30 and quantity 3 gets a unit
                    // price of 10.
                    item.ProductUnitPrice = item.GetSubtotal(false) / item.Quantity;
                    item.IsPriceEdited = false;
                });
                restoreResult = cartItemsAndErrorMessageCloned;

                // The coupon line items are stored on the cart only after InitializeWpCoupon has
                // filled their Coupon objects.
                _cart.SetCouponLineItems(cartName, order.CouponLineItems);
            }

            _cart.ReplaceCartItems(restoreResult.CartItems, cartName);

            // Licence data is annotated on the order's user before that user becomes the selected
            // customer and the cart customer.
            await AnnotateEditModeCustomerProductLicensesDataAsync(_currentSupplier, order.User);
            _session.SetSelectedCustomer(order.User);

            _cart.UpdateCartCustomer(order.User, cartName, true);
            _cart.UpdateShippingAddress(order.ShippingAddress, cartName);

            // Only the exact text "Click and pick" selects self pick-up. Any other value,
            // including null, selects delivery.
            var method = order.ShippingMethod == "Click and pick" ? ShippingMethodOption.SelfPickUp : ShippingMethodOption.Delivery;

            _cart.UpdateAllShippingAndInsuranceRelatedDetails(cartName, order.ShippingAddress, method, null, null);

            // A null discount list leaves the cart's discounts as they were. Each order discount
            // is converted with ToDiscount.
            if (order.Discounts != null)
            {
                var discounts = order.Discounts.Select(d => d.ToDiscount()).ToList();
                _cart.UpdateCartDiscounts(discounts, cartName);
            }

            // The document type is applied again after the rebuild. When the stored name is empty,
            // the order's own slug is used instead.
            if (_orderDocumentType.IsNullOrEmpty())
            {
                _cart.UpdateCartDocumentTypeFromSlug(order.DocumentTypeSlug, cartName);
            }
            else
            {
                _cart.UpdateCartDocumentType(_orderDocumentType, cartName);
            }

            _checkoutAddonService.SetCheckoutAddOns(cartName, order.CheckoutAddOns);

            // The payment method is resolved for the order's user, and the order's payment value
            // date is kept.
            var paymentMethod = _paymentMethodFactory.GetPaymentMethodFromSlug(order.PaymentMethodSlug, order.User);
            var set = order.PaymentValueDate;

            _cart.UpdateCartPaymentMethod(null, paymentMethod, set, cartName);

            // Unrestorable product names are shown one per line under the resource message.
            if (restoreResult.UnavailableItems != null && restoreResult.UnavailableItems.Any())
            {
                var unavailableProductNames = string.Join("\n", restoreResult.UnavailableItems);

                await _dialog.AlertAsync(AppResource.ItemNotAvailableToAddToCart + "\n\n" + unavailableProductNames);
            }


            if (!restoreResult.UnavailablePriceApprovalItems.IsNullOrEmpty())
            {
                var unavailableProductNames = string.Join("\n", restoreResult.UnavailablePriceApprovalItems);

                await _dialog.AlertAsync(AppResource.PriceApprovalItemNotAvailableToAddToCart + "\n" + AppResource.AsNeededAddThoseProductsBackForPriceApproval + "\n\n" + unavailableProductNames);
            }

            // A restored draft is also removed from the offline "Draft" store. A
            // "DraftOrderRemoved" message carrying the order is sent so that subscribers can
            // react.
            if (order.IsDraftOrder)
            {
                _orderRepository.RemoveOfflineOrder(_session.Supplier, "Draft", order.Reference);

                MessagingCenter.Send<object, WpOrder>(this, "DraftOrderRemoved", order);
            }

            // Saving the cart to the local database is the last step, after every cart update
            // above.
            _cart.SaveLastCartToLocalDataBase(_cartName);
        }

        private async Task InitializeWpCoupon(Supplier supplier, IList<WpCouponLineItem> couponLineItems)
        {
            // All coupons are fetched once for the supplier. Each line is then matched by its
            // code, and the line's Coupon is set to whatever GetCouponFromList returns.
            var allCoupons = await _fetchService.GetCouponsAsync(supplier);

            foreach (var item in couponLineItems)
            {
                var coupon = _couponService.GetCouponFromList(allCoupons, item.Code);
                item.Coupon = coupon;
            }
        }

        private List<CartLineItem> GetCartItems(bool isReloading = false)
        {
            // A cached non-empty list is returned without asking the cart. With isReloading true,
            // or an empty cache, the cache is refilled from the cart.
            if (isReloading == false && !_cartItems.IsNullOrEmpty())
            {
                return _cartItems;
            }

            var items = _cart.GetCartItems(_cartName);

            _cartItems.Clear();

            _cartItems.AddRange(items);

            return _cartItems;
        }

        /// <summary>
        /// The branch rule depends on the cart name. "_Edit" carts use the order's branch. The main
        /// cart for a van sales rep restoring an order with a customer, whose location was never changed,
        /// uses the customer's branch for sales orders when that setting is off, and the rep's own
        /// branch otherwise.
        /// </summary>
        private string GetFromBranch(string selectedDocumentType, bool forceSaveToLocalDb = false)
        {
            var fromBranchId = -1;

            // The cart's stored branch is the default that every later case starts from or
            // overrides.
            fromBranchId = _cart.GetCartFromBranchId(_cartName);

            // If a name contains both "_Edit" and "MainCart", the main-cart block below runs later
            // and sets the final value.
            if (_cartName.Contains("_Edit", StringComparison.OrdinalIgnoreCase))
            {
                fromBranchId = _initialOrder.FromBranchId;
            }

            if (_cartName.Contains("DocumentTransfer", StringComparison.OrdinalIgnoreCase))
            {
                fromBranchId = _cart.GetCartFromBranchId(_cartName);
            }

            bool isMainCart = _cartName.Contains("MainCart", StringComparison.OrdinalIgnoreCase);

            // For example, a van sales rep restores a sales order for a customer with BranchId 5.
            // The setting is off and the location was never changed, so fromBranchId becomes 5,
            // and branch 5's name is returned and saved to the cart.
            if (isMainCart)
            {
                var IsSalesOrder = selectedDocumentType.Contains("Sales Order", StringComparison.OrdinalIgnoreCase);

                var isVanSalesRep = _session.CurrentUser.IsVanSalesRep;

                fromBranchId = _cart.GetCartFromBranchId(_cartName);

                var IsFromLocationChangedOnce = _cart.GetCartIsFromLocationChangedOnce(_cartName);

                if (isMainCart && IsFromLocationChangedOnce == false && isVanSalesRep && _initialOrder.User != null)
                {
                    if (_settings.CloudSettings.SettingsStock.ShouldSalesOrderFromBranchDefaultToVanBranch == false && IsSalesOrder)
                        fromBranchId = _initialOrder.User.BranchId;
                    else
                        fromBranchId = _session.CurrentUser.BranchId;
                }
            }

            // A zero or negative id, or an id with no branch in the repository, gives null, and
            // nothing is written back to the cart.
            if (fromBranchId <= 0)
            {
                return null;
            }

            var selectedBranch = _branchRepository.GetBranch(_currentSupplier, fromBranchId);

            if (selectedBranch == null)
            {
                return null;
            }

            if (forceSaveToLocalDb)
            {
                // This runs only after a branch was found, so selectedBranch is non-null here.
                _cart.UpdateCartFromBranchId((int)selectedBranch?.Id, _cartName);
            }

            return selectedBranch?.Name;
        }

        public async Task AnnotateEditModeCustomerProductLicensesDataAsync(Supplier supplier, WpUser cartCustomer)
        {
            // Delegates to the user repository for the given supplier and customer.
            await _userRepository.AnnotateEditModeCustomerProductLicensesData(supplier, cartCustomer);
        }
    }
}
