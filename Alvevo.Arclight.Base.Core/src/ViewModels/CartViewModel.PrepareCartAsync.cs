/*
 * Prepares the cart screen by first deciding whether initialization is held back for restored
 * orders and refreshing customer, invoice, stock and license data, then following one of two
 * paths. The regular path loads document type, customer, items, payments, delivery, checkout
 * add-ons, coupons, shipping and insurance into view-model state in a fixed order. It then
 * subscribes to property changes that write back to the cart store, recompute shipping and
 * revalidate the order. The sales-return path sets the document type or initial status, loads
 * return items and totals, and subscribes to fewer changes. Both paths end by wiring add-on
 * observables, applying branch data for the document type and saving the cart locally as the last
 * cart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using FFImageLoading;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using Alvevo.Arclight.Base.Core.Models;
using Humanizer;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Syncfusion.SfChart.XForms;
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using Polly;
using PhoneNumbers;
using Newtonsoft.Json;
using PhoneNumber = PhoneNumbers.PhoneNumber;
using Xamarin.Forms;
using LiteDB;
using MoreLinq;
using Plugin.BLE.Abstractions;
using Syncfusion.XForms.Buttons;
using Alvevo.Arclight.Base.Core.Constants;
using Application = Xamarin.Forms.Application;
using Analytics = Microsoft.AppCenter.Analytics.Analytics;
using Alvevo.SharedLibrary.Services;
using Alvevo.SharedLibrary.Utils;
using ReactiveUI;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel :
        BasePriceViewModel<CartParameter>,
        IAddToCartContainer,
        IPriceEditorConsumer
    {
        /// <summary>
        /// CartName, InitialParameter and SelectedUser must be set before this runs, because every
        /// cart store call below is keyed by the captured name or reads the selected user.
        /// </summary>
        async Task PrepareCartAsync()
        {
            // The name is captured once, so every later lookup and every subscription closure
            // targets the same cart.
            var cartName = CartName;
            // A restored order always holds back initialization; otherwise the local check below
            // may still set the flag.
            ShouldPreventInitialize = InitialParameter.IsFromRestoreOrder;

            // The check only runs when a customer is selected and unchanged. An empty cart leaves
            // the flag false, and a cart with any restore line item sets it true.
            if (!ShouldPreventInitialize && SelectedUser.User != null && !IsSelectedUserChanged)
            {
                var cart = _cart.GetCartFromLocalDatabase(cartName); 
                if (cart.Items.Count > 0)
                    ShouldPreventInitialize = cart.Items.Any(i => i.IsRestoreLineItem);
            }

            FetchAndCacheOutstandingInvoicesForSelectedUser();
            RefreshLatestSelectedCustomerData();                          
            // Stock quantities and product licenses are awaited here so they are loaded before
            // items are rebuilt further down.
            await UpdateStockQuantityAsync();   
            await InitializeAvailableProductLicensesAsync();
            SelectedDocumentType = _cart.GetCartDocumentType(cartName);

            if (!IsSalesReturnMode)
            {
                // Document type selection is offered only for plain new orders; edit, redeem and
                // submission modes hide the selector.
                if (!IsEditMode && !IsRedeemMode && !IsSubmissionMode)
                {
                    InitializeDocumentTypeSelection();
                }
                else
                    ShouldShowDocumentType = false;

                var cartCustomer = _cart.GetCartCustomer(cartName);
                // In edit mode the customer stored with the cart wins: its license data is
                // annotated and it becomes the session's selected customer.
                if (IsEditMode)
                {
                    await AnnotateEditModeCustomerProductLicensesDataAsync(cartCustomer);
                    Session.SetSelectedCustomer(cartCustomer);
                }                        
                // Outside edit mode the selected user wins, and the cart customer is overwritten
                // when the ids differ. When both sides are null, the ids compare equal and nothing
                // is written.
                if (!IsEditMode && SelectedUser.User?.Id != cartCustomer?.Id)
                {
                    FetchAndCacheOutstandingInvoicesForSelectedUser(); 
                    _cart.UpdateCartCustomer(SelectedUser.User, cartName, true);
                }

                // A missing link anywhere in the settings chain counts as disabled, because null
                // never equals true.
                var isAvantPetCustomizationEnabled = Settings.CloudSettings?.Site?.MobileCustomization?.IsAvantPetCustomizationEnabled == true;

                UpdateItems(IsRebuildForced, true, isAvantPetCustomizationEnabled);
                UpdateAllCartLineItemsInformation();
                InitializeMultiPaymentMethods();
                UpdatePaymentMethodAndMultiPaymentMethods();
                InitializeDeliveryAddress();
                // Add-ons depend on the document type, so SelectedDocumentType must be assigned
                // before this line.
                CheckoutAddOns = _checkoutAddonService.InitializeForCart(cartName, InitialCartStatusSlug, SelectedDocumentType);
                HasCheckoutAddOns = CheckoutAddOns.Any();
                InitializePdfTemplateSelectedTermsConditions(); 
                InitializePreferredDeliveryDate();
                // Shipping insurance details are fetched only when a customer exists.
                if (HasCustomer)
                {
                    await UpdateShippingInsuranceRelatedDetailsAsync();
                }
                InitializeMixedGroupVolumePricing();
                InitializeDiscountItems();
                // The coupon deduction is computed after the applied coupons are initialized, and
                // only when coupons are enabled.
                if (IsCouponEnabled)
                {
                    InitializeAppliedCouponsAsync();
                    CalculateCouponsDeductionAmount();
                }
                // Shipping lines are computed, saved together with insurance details, and then the
                // selected lines are updated. Insurance lines are read back from the cart after
                // that, so the totals that follow see the saved values.
                await UpdateCartShippingLinesAsync();
                UpdateShippingMethodProgressUi();               
                await SaveAllShippingAndInsuranceRelatedDetailsToCartAsync();
                await UpdateSelectedShippingLinesAsync();
                InsuranceLines = _cart.GetInsuranceLines(cartName);
                UpdateTotalAfterDiscount();
                CalculatePaymentNeededToPayAndExceededAmount();
                SaveCheckoutAddonThenValidateOrderViaApi();
                UpdateCartUiState();
                await RaisePropertyChanged(() => HasRoundingAdjustment);

                // WhenAnyValue emits the current value on subscribe, so each handler below runs
                // once immediately as well as on every later change. A new total reloads the
                // delivery address and recomputes shipping lines through the debounced call.
                this.WhenAnyValue(x => x.TotalAfterDiscount).Subscribe(x => {
                    InitializeDeliveryAddress();
                    UpdateCartShippingLinesDebounce();
                });

                this.WhenAnyValue(x => x.PaymentMethod, x => x.PaymentValueDate).Subscribe(x =>
                {
                    SaveCheckoutAddonThenValidateOrderViaApi();
                    UpdateCartShippingLinesDebounce();
                });

                this.WhenAnyValue(x => x.DeliveryWpAddress).Subscribe(x =>
                {
                    UpdateShippingInsuranceRelatedDetailsDebounce();
                    SaveCheckoutAddonThenValidateOrderViaApi();
                });

                // A new shipping option refreshes the progress UI, pickup details and insurance
                // UI, revalidates the order and then updates the selected lines through the
                // debounced call.
                this.WhenAnyValue(x => x.SelectedShippingLineOption).Subscribe(x =>
                {
                    UpdateShippingMethodProgressUi();
                    SaveCheckoutAddonThenValidateOrderViaApi();
                    UpdatePickupDetails();
                    UpdateInsuranceRelatedProgressUi();
                    UpdateInsuranceRelatedProgressUi();
                    UpdateSelectedShippingLinesDebounce();
                });

                // The chosen terms are stored on the cart for later PDF generation.
                this.WhenAnyValue(x => x.SelectedTermsConditions).Subscribe(x => 
                { 
                    _cart.UpdateTermsConditionsForPdfGeneration(cartName, SelectedTermsConditions);
                });


                SubscribeCheckoutUiStateChanges();
                SubscribeUpdatePickupDetailsAndOrderNote();
                SubscribeOrderNoteChanges();
                SubscribeProceedButtonUiStateChanges();
                this.WhenAnyValue(x => x.SelectedDocumentType).Subscribe(x =>
                {
                    RefreshLatestSelectedCustomerData();
                }
                );
                // Every status change is written to the cart. When the session customer is the
                // user themself, Draft or Json is then overwritten with AwaitingPayment, so a
                // Draft status ends up stored as AwaitingPayment, while any other status is
                // written a second time unchanged.
                this.WhenAnyValue(x => x.CartStatus).Subscribe(x =>
                {
                    _cart.UpdateCartStatus(cartName, x);
                    if (RoleUtil.IsCustomerIsMe(Session))
                    {
                        switch (x)
                        {
                            case Wordpress.OrderStatus.Draft:
                                _cart.UpdateCartStatus(cartName, Wordpress.OrderStatus.AwaitingPayment);
                                break;
                            case Wordpress.OrderStatus.Json:
                                _cart.UpdateCartStatus(cartName, Wordpress.OrderStatus.AwaitingPayment);
                                break;
                            default:
                                _cart.UpdateCartStatus(cartName, x);
                                break;
                        }
                    }
                });
                this.WhenAnyValue(x => x.AppliedCoupons).Subscribe(x =>
                {
                    _cart.UpdateCartAppliedCoupons(cartName, x);
                });

                // A change of selected user writes it to the cart as customer and reloads that
                // user's delivery addresses.
                this.WhenAnyValue(x => x.SelectedUser).Subscribe(x =>
                {
                   _cart.UpdateCartCustomer(SelectedUser.User, cartName, false);

                    AssignCurrentSelectedUserDeliveryAddresses();

                });
            }
            else
            {
                var existingCartDocumentType = _cart.GetCartDocumentType(cartName);

                // When the configured initial sales-return status is one of the
                // credit-note-related slugs, the document type becomes Credit Note in both the
                // cart and the view model; otherwise the cart gets its initial order status.
                if (Settings.CloudSettings.Ordering.GetSalesReturnInitialOrderStatus()
                    .IsInEnumerable(WpOrderStatuses.SalesReturnCreditNoteRelatedStatusSlugs))
                {
                    _cart.UpdateCartDocumentType("Credit Note", cartName);
                    SelectedDocumentType = "Credit Note";
                }
                else
                {
                    _cart.SetInitialOrderStatus(cartName);
                }

                ShouldShowDocumentType = false;    
                UpdatePaymentMethodAndMultiPaymentMethods();
                // Outside edit mode the selected user is always written as cart customer, with no
                // id comparison as on the regular path.
                if (!IsEditMode)
                {
                    FetchAndCacheOutstandingInvoicesForSelectedUser();
                    _cart.UpdateCartCustomer(SelectedUser.User, cartName);
                }
                InitializeForToLocations();
                UpdateItemsSalesReturn(true);
                UpdateAllCartLineItemsInformation();
                InitializeDeliveryAddress();
                // Add-ons here use the status slug read back from the cart, which the branch above
                // may just have set, instead of InitialCartStatusSlug.
                var statusSlug = _cart.GetStatusSlug(cartName);
                CheckoutAddOns = _checkoutAddonService.InitializeForCart(cartName, statusSlug, SelectedDocumentType); 
                HasCheckoutAddOns = CheckoutAddOns.Any();
                SaveCheckoutAddonThenValidateOrderViaApi();
                UpdateCartUiState();
                // Sales-return totals are calculated only when prices are available.
                if (IsPriceAvailableSalesReturn)
                {
                    CalculateTotalSalesReturn();
                }

                this.WhenAnyValue(x => x.SelectedUser).Subscribe(x =>
                {
                    _cart.UpdateCartCustomer(SelectedUser.User, cartName);
                    AssignCurrentSelectedUserDeliveryAddresses();
                });


                // In sales-return mode a change of delivery address applies the selected delivery
                // option to the cart instead of recomputing shipping.
                this.WhenAnyValue(x => x.DeliveryWpAddress).Subscribe(x =>
                {
                   ApplySelectedDeliveryOptionToCart(); 
                });
            }

            // Runs on both paths, after the subscriptions are in place.
            AssignCurrentSelectedUserDeliveryAddresses();

            // Each add-on's observable is flattened into one stream, so an emission from any
            // add-on recomputes shipping lines through the debounced call and revalidates the
            // order.
            if(HasCheckoutAddOns)
                CheckoutAddOns.ToObservable()
                .SelectMany(x => x.GetObservable())
                .Subscribe(x =>
                {
                    UpdateCartShippingLinesDebounce();
                    SaveCheckoutAddonThenValidateOrderViaApi();
                });

            // Branch data follows the final document type, and the cart is saved last so that the
            // stored copy holds every change made above.
            GetFromBranch(SelectedDocumentType);
            _cart.SaveLastCartToLocalDataBase(CartName);
        }
    }

}
