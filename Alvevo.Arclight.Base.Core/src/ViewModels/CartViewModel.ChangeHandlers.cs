/*
 * Reacts to changes of cart-related view model properties (payment amounts, document type,
 * customer, delivery address, shipping lines and methods, terms and checkout add-ons) by writing
 * the new value into the cart store through _cart, keyed by CartName, and then recomputing
 * whatever depends on it. Most handlers end with SaveCheckoutAddonThenValidateOrderViaApi, often
 * followed by UpdateCartUiState, so the saved add-ons, order validation and UI flags follow every
 * edit. Several handlers are async void, so callers cannot await them and their later steps finish
 * after the property change has returned.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using MoreLinq.Extensions;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models;
using Microsoft.AppCenter.Crashes;
using Task = System.Threading.Tasks.Task;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer,
        IPriceEditorConsumer
    {
        private void OnPaymentAmountsChanged()
        {
            CalculatePaymentNeededToPayAndExceededAmount();
        }

        /// <summary>
        /// The document type is written to the cart before the status slug is read back, so the
        /// slug, status name and checkout add-ons are derived from the cart with the new type; the
        /// cart is persisted locally only after all of these updates.
        /// </summary>
        private void OnDocumentTypeChanged()
        {
            _cart.UpdateCartDocumentType(SelectedDocumentType, CartName);
            UpdatePaymentMethodAndMultiPaymentMethods();

            var cartInitialStatusSlug = _cart.GetStatusSlug(CartName);
            InitialCartStatusSlug = cartInitialStatusSlug;
            CartStatus = _orderIntegrity.GetStatusName(InitialCartStatusSlug);
            CheckoutAddOns = _checkoutAddonService.InitializeForCart(CartName, InitialCartStatusSlug, SelectedDocumentType);
            GetFromBranch(SelectedDocumentType);
            UpdateItems();
            SaveCheckoutAddonThenValidateOrderViaApi();
            UpdateCartUiState();
            GetFromBranch(SelectedDocumentType);
            RaisePropertyChanged(() => IsMultiPaymentMethodsEnabled);
            RaisePropertyChanged(() => IsInvoiceCartMode);
            RaisePropertyChanged(() => IsNormalCartMode);
            RaisePropertyChanged(() => HasPaymentMethod);
            _cart.SaveLastCartToLocalDataBase(CartName);
            RefreshLatestSelectedCustomerData();
            RaisePropertyChanged(() => SelectedUser);
        }

        private void OnShippingAmountChanged()
        {
            SaveCheckoutAddonThenValidateOrderViaApi();
        }

        private void OnInsurancePercentageChanged()
        {
            SaveCheckoutAddonThenValidateOrderViaApi();
        }

        private void OnPaymentMethodChanged()
        {
            // Passing null for the multiple-method list stores this as a single payment method
            // together with its value date.
            RaisePropertyChanged(() => HasPaymentMethod);

            // single payment method
            _cart.UpdateCartPaymentMethod(paymentMethods: null, paymentMethod: PaymentMethod, paymentValueDate: PaymentValueDate,
                cartName: CartName);
            SaveCheckoutAddonThenValidateOrderViaApi();
        }

        private void OnTermsConditionsChanged()
        {
            RaisePropertyChanged(() => HasTermsConditions);
            RaisePropertyChanged(() => SelectedTermConditionsCount);
            RaisePropertyChanged(() => TermsAndConditionsText);
            // The chosen terms are stored as the cart's PDF template contents after the count and
            // text notifications are raised.
            _cart.UpdatePdfTemplateSelectedContents(SelectedTermsConditions, CartName);
        }

        private async void OnSelectedUserChanged()
        {
            // The popup is hidden first, before any awaited step, so it closes as soon as a
            // customer is picked.
            IsPopupVisible = false;

            // In edit mode the cart keeps its existing customer and no invoices are fetched, but
            // items, pricing, payment, addresses and coupons are still rebuilt for the selected
            // user.
            if (!IsEditMode)
            {
                FetchAndCacheOutstandingInvoicesForSelectedUser();
                // SelectedUser?.User passes null when no user is selected; forceSetCustomer makes
                // the cart take this value.
                _cart.UpdateCartCustomer(user: SelectedUser?.User, cartName: CartName, forceSetCustomer: true);
            }

            InitializeDefaultIncoterm();
            RefreshLatestSelectedCustomerData();

            // UpdateItems runs under _updateLock so it cannot overlap other code holding the same
            // lock; the awaited price update comes after the lock block because await is not
            // allowed inside a lock.
            lock (_updateLock)
            {
                UpdateItems(forceRebuild: IsRebuildForced);
            }

            await UpdateSameSKUCartItemsPriceAsync(false, false, false);
            InitializeMixedGroupVolumePricing();
            UpdateCartItemsBasedOnCartItemRelatedModel(true);
            InitializeMultiPaymentMethods();
            UpdatePaymentMethodAndMultiPaymentMethods();
            if (!ShouldPreventInitialize) InitializeDeliveryAddress();
            AssignCurrentSelectedUserDeliveryAddresses();
            // Every applied coupon is applied again across all items, because the items and their
            // prices were just rebuilt for the new customer; the result is then saved to the cart.
            foreach (var coupon in AppliedCoupons)
            {
                ApplyCouponOnAllCartItems(coupon, false);
            }

            SaveAppliedCouponsToCart();
            await UpdateShippingInsuranceRelatedDetailsAsync();
            UpdateTotalAfterDiscount();
            UpdateShippingMethodProgressUi();
            SaveCheckoutAddonThenValidateOrderViaApi();
            UpdateCartUiState();
            SubscribeToChangesToItems();
            // IsLoading is cleared only here, after every awaited step has completed.
            IsLoading = false;
        }

        private async void OnSelectedUserChanged2()
        {
            if (!IsEditMode)
            {
                FetchAndCacheOutstandingInvoicesForSelectedUser();
                _cart.UpdateCartCustomer(user: SelectedUser.User, cartName: CartName, forceSetCustomer: true);
            }

            // This variant rebuilds items through the sales-return path and skips the pricing,
            // coupon and delivery steps of the main customer handler.
            UpdateItemsSalesReturn(false);
            SaveCheckoutAddonThenValidateOrderViaApi();
            UpdateCartUiState();
        }

        private void OnDeliveryAddressChanged()
        {
            // Only the address is stored here; the handler below also rebuilds shipping lines and
            // insurance for a new address.
            _cart.UpdateShippingAddress(DeliveryWpAddress, CartName);

            SaveCheckoutAddonThenValidateOrderViaApi();
            UpdateCartUiState();
        }

        private async void OnDeliveryAddressShippingChanged()
        {
            // Shipping line options are rebuilt for the new address first, so the selected lines
            // and the shipping and insurance details written to the cart match that address.
            InitializeShippingLinesOptions(true);
            InitializeSelectedShippingLines();
            await UpdateSelectedShippingLinesAsync();
            _cart.UpdateShippingAddress(DeliveryWpAddress, CartName);
            _cart.UpdateAllShippingAndInsuranceRelatedDetails(cartName: CartName,
                address: DeliveryWpAddress,
                shippingMethodOption: SelectedShippingMethodOption,
                shippingLines: CartShippingLines,
                insuranceLines: InsuranceLines);
            await UpdateShippingInsuranceRelatedDetailsAsync();
            UpdateTotalAfterDiscount();
            UpdateShippingMethodProgressUi();
            SaveCheckoutAddonThenValidateOrderViaApi();
            UpdateCartUiState();
            // The pressed flag is reset only after all awaited updates have finished.
            IsSelectedDeliveryAddressPressed = false;
        }

        private async void OnShippingLinesChanged()
        {
            await UpdateCartShippingLinesAsync();
        }

        private async void OnSelectedShippingLineChanged()
        {
            // handle check for pickup
            await RaisePropertyChanged(() => IsPickupMethodSelected);
            CartShippingLines =
                new List<WpSmFeeMethod>(); // need make sure that when change methods, the shipping line is always correct

            // RunInBackground is not awaited, so the insurance lines read from the cart and the
            // totals computed below do not wait for this save to finish.
            RunInBackground(async () =>
            {
                await SaveAllShippingAndInsuranceRelatedDetailsToCartAsync();
                await UpdateShippingInsuranceRelatedDetailsAsync();
            });
            InsuranceLines = _cart.GetInsuranceLines(CartName);
            UpdateShippingMethodProgressUi();
            UpdateTotalAfterDiscount();
            SaveCheckoutAddonThenValidateOrderViaApi();
            UpdateCartUiState();
        }

        private async void OnShippingMethodOptionChanged()
        {
            _cart.UpdateShippingAddress(DeliveryWpAddress, CartName);
            // The cart receives the address, the new option and the current lines before the
            // selected lines are refreshed, and pickup details and insurance lines are then read
            // back for the new option.
            _cart.UpdateAllShippingAndInsuranceRelatedDetails(cartName: CartName,
                address: DeliveryWpAddress,
                shippingMethodOption: SelectedShippingMethodOption,
                shippingLines: CartShippingLines,
                insuranceLines: InsuranceLines);
            await UpdateSelectedShippingLinesAsync();
            CartPickupDetails = GetPickupDateTime();
            InsuranceLines = _cart.GetInsuranceLines(CartName);
            UpdateTotalAfterDiscount();
            UpdateShippingMethodProgressUi();
            SaveCheckoutAddonThenValidateOrderViaApi();
            UpdateCartUiState();
        }

        private void OnCheckoutAddonChanged(BaseCheckoutAddonItemViewModel addon)
        {
            // Each add-on change triggers a save and validation off the calling thread, so editing
            // an add-on does not wait for the API.
            RunInBackground(SaveCheckoutAddonThenValidateOrderViaApi);
        }
    }
}
