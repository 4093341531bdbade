/*
 * Runs the steps around placing or reopening a document: it warns when an order would push a
 * customer past their credit limit, builds early-payment discount rows, switches between the
 * discount and post-document-type popups, and copies the current order into a new invoice. The
 * popups share three flags (IsPopupVisible, IsEarlyPaymentDiscountVisible,
 * IsPostDocumentOptionVisible), which ShowEarlyPaymentDiscount and ShowPostDocument set and OnBack
 * and OnPopupVisibilityChanged clear. Post-document choices flow from
 * InitializeOrderAgainPostDocumentOptions through PostDocumentSelection to
 * ConfirmPostDocumentSelectionChange, which either posts an invoice or calls RestoreToCart.
 * Results returned by the EPOD pages go through HandleUpdatingOrderResultAsync, and the
 * congratulation-page buttons open SuccessfulOrder or clear the cache and go home.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using AppResource = Alvevo.Arclight.Base.Core.Resources.AppResource;
using System.Collections;
using DynamicData;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using MvvmCross;
using MvvmCross.ViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModelDirect : OrderViewModel, IAddToCartContainer, ICongratulationPageConsumer
    {
        /// <summary>
        /// Shows a credit warning only if all these hold: the order's status is not on the exempt
        /// list, the cloud credit-control action is exactly "warn", and the order has a user. The
        /// user comes from the server, or from the local cache when that fetch throws. If no user
        /// is found, nothing is shown.
        /// </summary>
        private async Task CheckCreditLimitAsync(WpOrder order)
        {
            if (WpOrderStatuses.StatusSlugsThatDoNotRequireCreditLimitChecking.Contains(order.StatusSlug))
            {
                return;
            }

            // The match is exact and case-sensitive, so any other configured action, including
            // null, skips the alert here.
            if (Settings.CloudSettings.SettingsCreditControl.UserCreditLimitExceededAction
                != "warn")
            {
                return;
            }

            if (!order.UserId.HasValue)
            {
                return;
            }

            WpUser user;

            try
            {
                user = await _userRepository.FetchAndCacheUserAsync(CurrentSupplier, order.UserId.Value);
            }
            catch (Exception e)
            {
                //Fetch from cached if offline
                user = _userRepository.GetUser(CurrentSupplier, order.UserId.Value);
            }

            // A cache miss after a failed fetch lands here, and the method leaves without a
            // warning.
            if (user == null)
            {
                return;
            }

            var before = user.Outstanding;
            var orderTotal = order.GetTotal();
            var creditLimit = user.CreditLimit;
            // The comparison is strict. With an outstanding balance of 800, an order total of 200
            // and a limit of 1000, the sum is 1000, which is not exceeded; an order total of 201
            // gives 1001, which is.
            var isLimitExceeded = (before + orderTotal > creditLimit);
            var isConsumer = user.IsConsumer;
            var isExceedLimit = isLimitExceeded && !isConsumer;

            // A user-level CreditWarning flag forces the alert even within the limit and even for
            // consumers, whose limit breaches are otherwise ignored.
            if (user.CreditWarning || isExceedLimit)
            {
                // The alert is not awaited, so the caller carries on while the dialog is open.
                Dialog.Alert(GetCreditLimitExceededWarningMessage(),
                    AppResource.Warning, null);
            }
        }

        /// <summary>
        /// Falls back to the bundled resource text when the configured message is null, empty or
        /// only whitespace.
        /// </summary>
        private string GetCreditLimitExceededWarningMessage()
        {
            var creditLimitExceededWarningMessage
                = Settings.CloudSettings.SettingsCreditControl.UserCreditLimitExceededWarnMessage;

            return (string.IsNullOrWhiteSpace(creditLimitExceededWarningMessage))
                ? AppResource.CreditLimitExceededWarningMessage
                : creditLimitExceededWarningMessage;
        }

        /// <summary>
        /// Creates one view model per discount item returned for the customer's price tags and the
        /// order's document date. An empty source gives an empty list. Each row keeps the full
        /// document total next to the reduced amount.
        /// </summary>
        private IList<EarlyPaymentDiscountItemViewModel> ToEarlyPaymentDiscountItems(IList<string> customerPriceTags, WpOrder order)
        {
            var result = new List<EarlyPaymentDiscountItemViewModel>();
            var documentTotal = order.DocumentTotal;

            var earlyPaymentDiscountItems = _invoicePayment.GetEarlyPaymentDiscountItems(customerPriceTags, order.GetDocumentDate());

            if (earlyPaymentDiscountItems.Any())
            {
                foreach (var earlyPaymentDiscountItem in earlyPaymentDiscountItems)
                {
                    var earlyPaymentDiscountItemViewModel = new EarlyPaymentDiscountItemViewModel
                    {
                        DocumentTotal = documentTotal,
                        PayBeforeDateTime = earlyPaymentDiscountItem.PayBeforeDateTime,
                        DiscountedPaymentAmount = documentTotal * ((100 - earlyPaymentDiscountItem.DiscountValue) / 100),
                        DiscountPercentage = earlyPaymentDiscountItem.DiscountValue,
                        CurrencySymbol = CurrencySymbol,
                        IsApplied = earlyPaymentDiscountItem.IsApplied,
                        IsValid = earlyPaymentDiscountItem.IsValid
                    };
                    result.Add(earlyPaymentDiscountItemViewModel);
                }

            }
            return result;
        }

        private void ShowEarlyPaymentDiscount()
        {
            // The popup flag is set before the panel flags because OnPopupVisibilityChanged clears
            // both panels. If that hook runs on this change, setting the panels first would leave
            // them hidden.
            IsPopupVisible = true;
            IsEarlyPaymentDiscountVisible = true;
            IsPostDocumentOptionVisible = false;
        }

        private void ShowPostDocument()
        {
            // The type picker appears only when there is a real choice. With zero or one option,
            // the order goes straight back to the cart.
            if (PostDocumentOptions.IsNullOrEmpty() == false && PostDocumentOptions.Count > 1)
            {
                IsPopupVisible = true;
                IsEarlyPaymentDiscountVisible = false;
                IsPostDocumentOptionVisible = true;
                return;
            }
            RestoreToCart();
        }

        /// <summary>
        /// While a popup is open, Back closes it and its panels and returns true, so the page
        /// itself stays open. Otherwise it returns false and normal back handling proceeds.
        /// </summary>
        public override bool OnBack()
        {
            if (IsPopupVisible)
            {
                IsPopupVisible = false;

                if (IsEarlyPaymentDiscountVisible)
                {
                    IsEarlyPaymentDiscountVisible = false;
                }

                if (IsPostDocumentOptionVisible)
                {
                    IsPostDocumentOptionVisible = false;
                }

                return true; // set true to disable close the edit page
            }
            return false;
        }

        /// <summary>
        /// Both panels are cleared on every visibility change, whether the popup is opening or
        /// closing, so callers must set a panel flag after the popup flag.
        /// </summary>
        protected override void OnPopupVisibilityChanged(bool isPopupVisible)
        {
            if (IsEarlyPaymentDiscountVisible)
            {
                IsEarlyPaymentDiscountVisible = false;
            }

            if (IsPostDocumentOptionVisible)
            {
                IsPostDocumentOptionVisible = false;
            }
        }

        /// <summary>
        /// Opens the EPOD terms page when the terms setting is on, and otherwise the partial-edit
        /// page in Epod mode. A null result means nothing is handled. The terms path takes the cart
        /// name from InitialParameter, while the edit path uses the CartName property.
        /// </summary>
        private async Task GoToEpodAttachmentsPageAsync()
        {
            OrderUpdatingResult updateResult;

            if (Settings.CloudSettings.Ordering.IsEpodTermsAndConditionsEnabled)
            {
                updateResult = await Navigation.Navigate<EpodTermsConditionsViewModel, EpodTermsAndConditionsParameter, OrderUpdatingResult>(new EpodTermsAndConditionsParameter
                {
                    CartName = InitialParameter.CartName,
                    Order = InitialParameter.Order,
                });
            }
            else
            {
                updateResult = await Navigation.Navigate<PartialEditOrderViewModel, PartialEditOrderParameter, OrderUpdatingResult>(new PartialEditOrderParameter()
                {
                    CartName = CartName,
                    Order = InitialParameter.Order,
                    Mode = PartialEditOrderMode.Epod
                });
            }

            if (updateResult != null)
            {
                await HandleUpdatingOrderResultAsync(updateResult);
            }
        }

        /// <summary>
        /// Runs inside EnsureSingleNavigationAsync so repeated taps cannot stack payment pages.
        /// Nothing happens when the order has no user id.
        /// </summary>
        private async Task GoToPaymentPageAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var currentOrderCustomerId = InitialParameter.Order.UserId;

                if (currentOrderCustomerId != null)
                {
                    // The payment page works from the session's selected customer, so that
                    // customer is switched to the order's customer, taken from the cache, before
                    // navigating.
                    if (Session.SelectedCustomer?.Id != currentOrderCustomerId.Value)
                    {
                        var orderCustomer = _userRepository.GetUser(Session.Supplier, currentOrderCustomerId.Value);
                        Session.SetSelectedCustomer(orderCustomer);
                    }

                    await Navigation.Navigate<PaymentViewModel, PaymentParameter>(new PaymentParameter()
                    {
                        OrderId = InitialParameter?.Order.Id,
                        ClosePaymentPageAfterPlacingPayment = true
                    });

                    // Runs only after the payment navigation task completes, so this page is
                    // removed from the stack behind the payment page.
                    await Navigation.Close(this);
                }
                return;
            });
        }

        private async Task HandleUpdatingOrderResultAsync(OrderUpdatingResult updateResult)
        {
            // NothingUpdated and any other unlisted value are ignored. Success shows a toast,
            // opens the updated order's detail page and closes this page. Failure shows a toast
            // and leaves the page open.
            if (updateResult.UpdatingResult != OrderUpdatingResultEnum.NothingUpdated)
            {
                if (updateResult.UpdatingResult == OrderUpdatingResultEnum.OrderUpdatedSuccessfully)
                {
                    Dialog.ShowToast(AppResource.OrderUpdatedSuccessful);

                    await Navigation.GoToOrderDetailPageAsync(updateResult.UpdatedOrder, new List<DocumentItemViewModel>());

                    // close the page
                    await Navigation.Close(this);
                }
                else if (updateResult.UpdatingResult == OrderUpdatingResultEnum.OrderUpdatedFailed)
                {
                    Dialog.ShowToast(AppResource.FailedChangingOrderStatusMessage);
                }
            }
        }

        /// <summary>
        /// Offers "Sales Order" unless the supplier IsClickee, "Quotation" when quotation creation
        /// is enabled, and "Invoice" when the user can create invoices. The number of entries
        /// decides whether ShowPostDocument shows the picker, and
        /// ConfirmPostDocumentSelectionChange matches the "Invoice" string exactly.
        /// </summary>
        private void InitializeOrderAgainPostDocumentOptions()
        {
            var newPostDocumentItems = new List<PostDocumentTypeSelectionItemViewModel>();
            if (!Session.Supplier.IsClickee)
            {
                newPostDocumentItems.Add(new PostDocumentTypeSelectionItemViewModel()
                {
                    DocumentType = "Sales Order"
                });
            }

            if (Settings.CloudSettings.Ordering.EnableQuotationCreate)
            {
                newPostDocumentItems.Add(new PostDocumentTypeSelectionItemViewModel()
                {
                    DocumentType = "Quotation"
                });
            }

            if (Session.CurrentUser.Can("create_invoices"))
            {
                newPostDocumentItems.Add(new PostDocumentTypeSelectionItemViewModel()
                {
                    DocumentType = "Invoice"
                });
            }

            PostDocumentOptions = newPostDocumentItems.ToObservableCollection();
        }

        private void ConfirmPostDocumentSelectionChange()
        {
            // Only the "Invoice" choice posts a new document. Every other choice, including none,
            // returns to the cart.
            if (SelectedPostDocumentOption == "Invoice")
            {
                PostInvoiceDocument();
                return;
            }

            RestoreToCart();
        }

        private void PostDocumentSelection(PostDocumentTypeSelectionItemViewModel item)
        {
            // Every option is cleared before the chosen one is marked, so at most one stays
            // selected.
            foreach (var documentType in PostDocumentOptions)
            {
                documentType.IsSelected = false;
            }

            SelectedPostDocumentOption = item.DocumentType;
            item.IsSelected = true;
        }

        private void PostInvoiceDocument()
        {
            // Asks for confirmation, then builds the invoice from a clone. The original order
            // stays untouched and is read later for the transferred-from links.
            RunInBackground(async () =>
            {
                var postInvoiceConfirmation = await Dialog.ConfirmAsync(AppResource.PostDocumentAsInvoiceMessage, AppResource.Confirm);

                if (!postInvoiceConfirmation)
                {
                    return;
                }

                var oldOrder = InitialParameter.Order;
                var newInvoiceDocument = InitialParameter.Order.Clone();

                var lineItems = newInvoiceDocument.LineItems;
                // make thing null to create new one
                newInvoiceDocument.Id = 0;
                // The clone gets a fresh random reference and an empty non-custom reference so it
                // is not confused with the source order.
                newInvoiceDocument.GenerateUniqueReferenceRandomly();
                newInvoiceDocument.NonCustomFieldReference = string.Empty;

                string invoiceNo = string.Empty;

                try
                {
                    // If the invoice number cannot be obtained, the user is alerted and the method
                    // returns before anything is placed.
                    invoiceNo = await _invoicePayment.GetDocumentNumberAsync(CurrentSupplier, Session.CurrentUser, PaymentRelatedDocumentType.Invoice);
                }
                catch
                {
                    Dialog.Alert(AppResource.UnablePlaceOfflineDocumentMessage, AppResource.UnableToPlaceOfflineDocument);
                    return;
                }

                newInvoiceDocument.InvoiceId = invoiceNo;
                newInvoiceDocument.DocumentNumber = invoiceNo;

                // Shipping-line ids are cleared so those lines are created fresh on the invoice.
                foreach (var fee in newInvoiceDocument.ShippingLines)
                {
                    fee.Id = null;
                }

                newInvoiceDocument.StatusSlug = "invoice";
                newInvoiceDocument.Status = string.Empty;
                newInvoiceDocument.DocumentTypeSlug = "Invoice";
                newInvoiceDocument.PaymentDetails = null;
                // A new invoice starts fully unpaid, so both outstanding fields equal the document
                // total.
                newInvoiceDocument.CustomFieldOutstanding = newInvoiceDocument.DocumentTotal;
                newInvoiceDocument.OutstandingFromOfflineLocal = newInvoiceDocument.DocumentTotal;
                newInvoiceDocument.Terms = newInvoiceDocument.User.CreditTerms;
                // Each new line points back to the source line at the same index. This relies on
                // the clone keeping the lines' order and count, and because of .Value every source
                // line must have a LineItemId.
                for (var index = 0; index < newInvoiceDocument.LineItems.Count; index++)
                {
                    var lineItem = lineItems[index];
                    // make line item null
                    lineItem.LineItemId = null;
                    var newInvoiceDocumentLineItem = newInvoiceDocument.LineItems[index];
                    newInvoiceDocumentLineItem.TransferredFrom = new WcTransferredFrom()
                    {
                        LineItemId = oldOrder.LineItems[index].LineItemId.Value,
                        OrderId = oldOrder.Id,
                        DocumentNumber = string.IsNullOrEmpty(oldOrder.DocumentNumbersString) ?
                            oldOrder.DocumentNumber : oldOrder.DocumentNumbersString,
                        DocumentType = newInvoiceDocument.DocumentTypeSlug,
                        LineItemSequence = newInvoiceDocumentLineItem.Sequence
                    };
                }

                // The placement result goes to HandleTransactionResultAsync along with the
                // success, offline-failure and created messages shown for invoices.
                var transactionResult = await _transaction.PlaceOrderAsync(order: newInvoiceDocument);
                await HandleTransactionResultAsync(
                    newInvoiceDocument,
                    transactionResult,
                    AppResource.InvoiceSuccessfullyCreated,
                    AppResource.InvoiceCreationFailedDueToInternetMessage,
                    AppResource.InvoiceCreated);
            });

        }

        /// <summary>
        /// Prices are hidden for direct B2C and for submission orders. Otherwise they show for an
        /// existing order (OrderId &gt; 0) or when the base rule allows.
        /// </summary>
        public override bool CanViewPrice
        {
            get
            {
                if (IsDirectB2C)
                {
                    return false;
                }
                if (IsSubmissionOrder)
                {
                    return false;
                }

                return (OrderId > 0 || base.CanViewPrice);
            }
        }

        public bool IsSubmissionOrder
        {
            get
            {
                return OrderIntegrityService.IsSubmission(InitialParameter?.Order);
            }
        }
        public string PlaceOrderButtonText
        {
            get
            {
                // A minimum-stock-holding cart shows "Confirm" on the button, and every other cart
                // shows "Place Order".
                return BaseCatalogProductItemViewModel.IsMinimumStockHoldingCart(this)
                    ? AppResource.Confirm
                    : AppResource.PlaceOrder;
            }
        }
        public string AddToCartIcon => BaseCatalogProductItemViewModel.GetAddToCartIcon(this);
        /// <summary>
        /// Each read of these properties creates a new Command instance.
        /// </summary>
        public Command ButtonOneCommand => new Command(() => OnClickButtonOneInCongratulationPage());
        public Command ButtonTwoCommand => new Command(() => ClearCacheAndGoToNewHomePageInBackground());

        private void ClearCacheAndGoToNewHomePageInBackground()
        {
            // The cache is cleared before navigating, and the home navigation clears the stack so
            // this page cannot be returned to.
            RunInBackground(async () =>
            {
                await ClearCacheForB2CAsync();
                await Navigation.GoToNewHomePageAndClearNavigationStackAsync(AppConfiguration.Type);
            });
        }

        private async Task ClearCacheForB2CAsync()
        {
            try
            {
                // B2B sessions keep their local data. Any exception raised during tracking or
                // clearing goes to HandleExceptionAsync instead of escaping.
                if (IsB2B) return;

                Analytics.TrackClearCache();

                DataClearance.ClearSafeLocalData();
            }
            catch (Exception e)
            {
                await HandleExceptionAsync(e, true);
            }
        }

        public string ButtonOneText => AppResource.ViewDetails;

        public string ButtonTwoText => AppResource.Done;

        private WpOrder _successfulOrder;
        private WpOrder SuccessfulOrder
        {
            get => _successfulOrder;
            set
            {
                // A change is raised only when Equals reports a different order, so assigning the
                // same order again does not refresh the bindings.
                if (Equals(_successfulOrder, value))
                {
                    return;
                }

                _successfulOrder = value;
                RaisePropertyChanged(() => SuccessfulOrder);
            }
        }

        private bool IsAttachmentRemarksVisible
        {
            get
            {
                var editableOrder = InitialParameter?.Order;
                // Remarks stay visible when the order is null or not a submission, because null !=
                // true is true.
                return editableOrder?.IsSubmission != true;
            }
        }

        /// <summary>
        /// Offline orders are created only outside direct B2C and only for carts that are not
        /// submission carts.
        /// </summary>
        public bool ShouldCreateOfflineOrder
        {
            get
            {
                if (IsDirectB2C)
                {
                    return false;
                }
                return !this.IsSubmissionCart();
            }
        }

        public NorroVoEnum Source
        {
            // Direct B2C reports the submission page as its source, and every other mode reports
            // None.
            get
            {
                if (IsDirectB2C)
                {
                    return NorroVoEnum.SubmissionPage;
                }
                return NorroVoEnum.None;
            }
        }

        private void OnClickButtonOneInCongratulationPage()
        {
            RunInBackground(async () =>
            {
                // Unlike the update path, this opens the detail page without closing the current
                // page.
                await Navigation.GoToOrderDetailPageAsync(SuccessfulOrder, new List<DocumentItemViewModel>());
            });
        }

    }

}
