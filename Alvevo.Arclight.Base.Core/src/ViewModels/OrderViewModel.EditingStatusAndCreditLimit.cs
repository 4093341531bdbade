/*
 * Carries out the actions a user can take on an order that is already shown: transferring it to
 * another document, editing it fully or partly, changing its status, calling the driver, tracking
 * it, viewing notes and attachments, and warning about credit limits. Everything starts from
 * InitialParameter.Order. Transfer and full edit copy order data into a named cart through _cart,
 * and most of those cart updates are wrapped in WaitOne/ReleaseMutex on the shared _mutex. Edits
 * and status changes finish by navigating away and closing this page, while transfer and
 * post-document choices only set popup flags that the page reacts to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModel : BasePriceWithResultViewModel<OrderParameter, bool>, IAddToCartContainer
    {
        /// <summary>
        /// Fills the cart named "DocumentTransfer" with this order's data, then decides what the
        /// popup shows. The cart is updated before the supported check runs, so even a declined
        /// transfer leaves the cart changed.
        /// </summary>
        void TransferItemCommandFunction()
        {
            WpOrder order = InitialParameter.Order;

            // Pending orders stop here with a decline message, before any cart update.
            if (order.IsPendingOrder)
            {
                DocumentTransferDeclinedTitle = AppResource.TransferDeclined;
                DocumentTransferDeclinedMessage = AppResource.PendingOrderIsNotSupported;
                IsFullyTransferVisible = true;
                IsPopupWindowVisible = true;
                return;
            }

            // Drivers also copy the order's original agent code and name into the transfer cart,
            // each update under its own lock.
            if (Session.CurrentUser.IsDriver)
            {
                _mutex.WaitOne();
                _cart.UpdateCartOriginalDocumentAgentCode(InitialParameter.Order.AgentCode, "DocumentTransfer");
                _mutex.ReleaseMutex();
                _mutex.WaitOne();
                _cart.UpdateCartOriginalDocumentAgentName(InitialParameter.Order.AgentName, "DocumentTransfer");
                _mutex.ReleaseMutex();
            }

            _mutex.WaitOne();
            _checkoutAddonService.SetCheckoutAddOns("DocumentTransfer", InitialParameter.Order.CheckoutAddOns);
            _mutex.ReleaseMutex();

            // A sales order transfers into an "Invoice" and a purchase order into a "Goods
            // Received Note".
            if (IsSalesOrder)
            {
                _cart.UpdateCartDocumentType("Invoice","DocumentTransfer");
            }

            if (IsPurchaseOrder)
            {
                _mutex.WaitOne();
                _cart.UpdateCartDocumentType("Goods Received Note", "DocumentTransfer");
                _mutex.ReleaseMutex();
            }

            if (IsSalesOrder)
            {
                _cart.UpdateCartFromBranchId(InitialParameter.Order.FromBranchId, "DocumentTransfer");
            }

            _mutex.WaitOne();
            // Falls back to the session's selected customer when the order has no User.
            _cart.UpdateCartCustomer(InitialParameter.Order?.User ?? Session.SelectedCustomer, "DocumentTransfer", true, false, true);
            _mutex.ReleaseMutex();

            if (IsPurchaseOrder)
            {
                _mutex.WaitOne();
                _cart.UpdateCartToBranchId(InitialParameter.Order.ToBranchId, "DocumentTransfer");
                _mutex.ReleaseMutex();
            }

            // True when every item has zero untransferred quantity. With no items the count is 0
            // == 0, so this is also true.
            bool hasTransferredAll = Items.Count(i => i.UntransferredQuantity == decimal.Zero) == Items.Count;

            bool transferSupported = false;
            bool canFullyTransfer = false;

            // Status matching uses a case-insensitive substring test, so any slug containing
            // "processing" allows a sales transfer, and any containing "completed" marks the order
            // as already fully transferable.
            if (IsSalesOrder)
            {
                transferSupported = order.StatusSlug.Contains("processing", StringComparison.OrdinalIgnoreCase);
                canFullyTransfer = order.StatusSlug.Contains("completed", StringComparison.OrdinalIgnoreCase);
            }

            if (IsPurchaseOrder)
            {
                transferSupported = order.StatusSlug.Contains("purchase-order", StringComparison.OrdinalIgnoreCase);
            }

            // Example: a sales order with slug "processing" and one item still holding 2
            // untransferred gives transferSupported true, canFullyTransfer false and
            // hasTransferredAll false, so the else branch hides the decline message. The same
            // order with every item at zero shows TransferDeclinedMessage instead.
            if (!transferSupported && !canFullyTransfer)
            {
                DocumentTransferDeclinedTitle = AppResource.TransferDeclined;
                DocumentTransferDeclinedMessage = AppResource.TransferNotSupportedMessage;
                IsFullyTransferVisible = true;
            }
            else if (hasTransferredAll || canFullyTransfer)
            {
                DocumentTransferDeclinedTitle = AppResource.TransferDeclined;
                DocumentTransferDeclinedMessage = AppResource.TransferDeclinedMessage;
                IsFullyTransferVisible = true;
            }
            else
            {
                IsFullyTransferVisible = false;
            }

            IsPopupWindowVisible = true;
        }

        /// <summary>
        /// Copies the order into its own edit cart and opens the cart page in edit mode. Example:
        /// order Id 1234 gives the cart name "1234_Edit", which is reset first so data from an
        /// earlier edit of the same order is cleared.
        /// </summary>
        async Task EditOrderFullyAsync()
        {
            try
            {
                Dialog.ShowLoading();

                WpOrder order = InitialParameter.Order;

                string orderEditCartName = $"{order.Id}{"_Edit"}";
                _cart.ResetCart(orderEditCartName);

                // Items are built against CartName and then written into the edit cart.
                // Unavailable items are listed one per line in an alert, but editing still
                // continues with the items that were available.
                CartItemsAndErrorMessage cartItemsAndErrorMessage = _cart.GetCartFromOrder(order, CartName);
                if (cartItemsAndErrorMessage.UnavailableItems.Any())
                {
                    string listOfUnavailableItems = string.Join("\n", cartItemsAndErrorMessage.UnavailableItems);
                    await Dialog.AlertAsync(AppResource.ItemNotAvailableToAddToCart+"\n\n"+listOfUnavailableItems);
                }

                // Records each line's original quantity before the items enter the cart, so the
                // quantity from the order stays known after the user edits it.
                InitializeUneditedLineItemQuantity(cartItemsAndErrorMessage.CartItems);
                _cart.ReplaceCartItems(cartItemsAndErrorMessage.CartItems, orderEditCartName);

                _cart.SaveOrderAdditionalFieldsToCart(order, orderEditCartName, true);

                if (order.DeliveryDate.HasValue)
                {
                    _cart.SetPreferredDeliveryDate(orderEditCartName, order.DeliveryDate.Value);
                }


                // A chosen post-document option overrides the order's own document type slug.
                _mutex.WaitOne();
                if (SelectedPostDocumentOption.IsNullOrEmpty())
                {
                    _cart.UpdateCartDocumentTypeFromSlug(order.DocumentTypeSlug, orderEditCartName);
                }

                else
                {
                    _cart.UpdateCartDocumentType(SelectedPostDocumentOption, orderEditCartName);
                }
                _mutex.ReleaseMutex();

                if (order.PdfTemplateSelectedContents is not null)
                {
                    // Every section content is marked selected before the template is stored on
                    // the edit cart.
                    AnnotatePdfTemplateSelectedContent(order.PdfTemplateSelectedContents);

                    _mutex.WaitOne();
                    _cart.UpdatePdfTemplateSelectedContents(order.PdfTemplateSelectedContents, orderEditCartName);
                    _mutex.ReleaseMutex();
                }

                await InvokeOnMainThreadAsync(async () => {
                    await Navigation.Navigate<CartViewModel, CartParameter>(new CartParameter(Mode.Edit)
                    {
                        CartName = orderEditCartName,
                        EditingOrderId = order.Id,
                        FromBranchId = order.FromBranchId,
                        PendingOrderReference = order.Reference
                    });
                });

                // The edit cart page is pushed first and this page is then closed. The finally
                // block hides the loading dialog even if an exception escapes.
                await Navigation.Close(this);
            }
            finally
            {
                Dialog.HideLoading();
            }
        }

        /// <summary>
        /// Sets UneditedQuantity on the order's own line items, then opens the partial edit page
        /// and waits for its OrderUpdatingResult.
        /// </summary>
        async Task EditOrderPartiallyAsync()
        {
            WpOrder order = InitialParameter.Order;

            InitializeUneditedLineItemQuantity(order);

            await this.RunInForegroundAsync(async () => {
                OrderUpdatingResult result = await Navigation.Navigate<PartialEditOrderViewModel, PartialEditOrderParameter, OrderUpdatingResult>(new PartialEditOrderParameter()
                {
                    Order = order,
                    CartName = CartName,
                    InitialParameterFromOrderViewModel = InitialParameter,
                });

                // A null result or NothingUpdated leaves this page open with no message.
                if (result is null || result.UpdatingResult == OrderUpdatingResultEnum.NothingUpdated)
                {
                    return;
                }

                if (result.UpdatingResult == OrderUpdatingResultEnum.OrderUpdatedSuccessfully)
                {
                    Dialog.ShowToast(AppResource.OrderUpdatedSuccessful);
                    // The one-second pause lets the success toast appear before this page closes.
                    await Task.Delay(1000);
                    await Navigation.Close(this);
                }
                else if (result.UpdatingResult == OrderUpdatingResultEnum.FailedDueToInternetIssue)
                {
                    await Dialog.AlertAsync(AppResource.OrderPlacingFailedDueToInternetMessage);
                }
                else
                {
                    // Any other failure shows the result's own error message as a toast.
                    Dialog.ShowToast(result.UpdateFailedErrorMessage);
                }
            });
        }

        void InitializeUneditedLineItemQuantity(WpOrder order)
        {
            foreach (WpLineItem wpLineItem in order.LineItems)
            {
                wpLineItem.UneditedQuantity = wpLineItem.Quantity;
            }
        }

        void InitializeUneditedLineItemQuantity(IList<CartLineItem> cartLineItems)
        {
            foreach (var cartLineItem in cartLineItems)
            {
                cartLineItem.UneditedQuantity = cartLineItem.Quantity;
            }
        }

        /// <summary>
        /// Splits payment items into new payments and existing documents, and folds the existing
        /// ones into one summary row. Example: INV1 with 100 outstanding and INV2 with 50 give one
        /// row with 150, the details "INV1,INV2" and INV1's currency symbol. That row is appended
        /// after the new payments. MultiPaymentMethodItems keeps the full unfolded list.
        /// </summary>
        void UpdateMultiPaymentMethods()
        {
            if (InitialParameter.PaymentMethodItems.IsNullOrEmpty())
                return;

            List<DocumentItemViewModel> deconstructedDocuments = InitialParameter.PaymentMethodItems.Where(i => !i.IsNewPayment).ToList();
            List<DocumentItemViewModel> newDocuments = InitialParameter.PaymentMethodItems.Where(i => i.IsNewPayment).ToList();

            if (!deconstructedDocuments.IsNullOrEmpty())
            {
                DocumentItemViewModel deconstructedComplexDocument = new()
                {
                    CurrencySymbol = deconstructedDocuments.First().CurrencySymbol,
                    OutstandingAmount = deconstructedDocuments.Sum(i => i.OutstandingAmount),
                    DisplayDocumentDetails = string.Join(",", deconstructedDocuments.Select(i => i.DocumentNumber)),
                    IsHaveDocument = true
                };

                newDocuments.Add(deconstructedComplexDocument);
            }

            MultiPaymentMethodItems = InitialParameter.PaymentMethodItems.ToList();
            DisplayMultiPaymentMethodItems = newDocuments.ToObservableCollection();
        }

        void AnnotatePdfTemplateSelectedContent(WpCloudPdfTemplate selectedContents)
        {
            foreach (WpCloudPdfTemplateSection section in selectedContents.Sections)
            {
                foreach (WpCloudPdfTemplateSectionContent content in section.Contents)
                {
                    content.IsSelected = true;
                }
            }
        }

        void ChangeOrderStatus()
        {
            // Lists the statuses allowed from the current one, lets the user choose and confirm,
            // then submits the chosen slug. Choosing Cancel or declining the confirmation ends it
            // without any request.
            if (!CanChangeOrderStatus) return;

            RunInBackground(async () =>
            {
                IList<WpSpCustomOrderStatus> statuses = GetPossibleStatusesToChangeTo();

                string[] statusNames = statuses.Select(c => c.Name).ToArray();
                string statusName = await Dialog.ActionSheetAsync(AppResource.ChangeStatusTo, AppResource.Cancel, null, null, statusNames);

                if (statusName == AppResource.Cancel) return;

                // The chosen name is matched back to a status by name, so if two statuses share a
                // name the first one is used.
                WpSpCustomOrderStatus status = statuses.FirstOrDefault(e => e.Name == statusName);

                if(!await Dialog.ConfirmAsync(string.Format(AppResource.ChangeStatusToQuestion, status.Name)))
                {
                    return;
                }

                await UpdateOrderStatusAsync(status.Slug);
            });
        }

        /// <summary>
        /// Changes the slug on the result of Clone, not on InitialParameter.Order, and only after
        /// checking that the stored order still has the status that is shown.
        /// </summary>
        async Task UpdateOrderStatusAsync(string statusSlug)
        {
            WpOrder order = InitialParameter.Order.Clone();

            WpOrder latestOrder = await _orderRepository.FetchAndCacheOrderAsync(CurrentSupplier, order.Id);

            // When the fetched status differs, nothing is submitted. The user is told, the detail
            // page is reopened with the latest order, and this page is closed.
            if (latestOrder.StatusSlug != order.StatusSlug)
            {
                string statusChangedErrorMessage = string.Format(AppResource.FailedChangingOrderStatusMessage, OrderStatus);
                await Dialog.AlertAsync(statusChangedErrorMessage, AppResource.Oops);

                // Ensure the navigation stack is fresh and latest order is displayed 
                await EnsureSingleNavigationAsync(async () => {
                    await Navigation.GoToOrderDetailPageAsync(new OrderParameter(latestOrder));
                });
                await Navigation.Close(this);
                return;
            }

            order.StatusSlug = statusSlug;

            // The status change is sent as a full order placement. Success and failure are then
            // reported by the shared result handler with the given messages.
            TransactionResult<WpOrder> result = await _transaction.PlaceOrderAsync(order);

            await HandleTransactionResultAsync(order, result, AppResource.SuccessfullyChangedStatus, AppResource.OrderPlacingFailedDueToInternetMessage);
        }

        /// <summary>
        /// Keeps the workflow constraints that have a To list, start from the current status and
        /// apply to the current user. Their target slugs are then merged and de-duplicated, and
        /// matched to the portal's custom statuses. Slugs with no matching status are dropped, and
        /// the rest are sorted by name. Example: constraints with To [x,y] and [y,z], where z is
        /// unknown, give the statuses for x and y.
        /// </summary>
        IList<WpSpCustomOrderStatus> GetPossibleStatusesToChangeTo()
        {
            IList<WpSpCustomOrderStatus> allStatuses = Settings.SettingsPortal.CustomOrderStatuses;

            WpUser currentUser = Session.CurrentUser;
            string fromStatusSlug = InitialParameter.Order.StatusSlug;
            return Settings.CloudSettings.Ordering.WorkflowConstraints
            .Where(c => c?.OrderStatuses?.To is not null && c.IsFrom(fromStatusSlug) && c.IsFor(currentUser))
            .SelectMany(c => c.OrderStatuses.To)
            .Distinct()
            .Select((statusSlug) => allStatuses.FirstOrDefault(status => status.Slug == statusSlug))
            .Where(status => status is not null)
            .OrderBy(status => status.Name)
            .ToList();
        }

        void SetPickupDetailsBasedFromNote(string note)
        {
            PickupSummary pickupSummary = PickupSummary.GetPickupFromPickupOrderNote(note);
            // A note without a store name gives an empty pickup branch rather than null.
            PickupBranch = pickupSummary.StoreName ?? string.Empty;
            PickupDateTime = pickupSummary.PickupDateTime;

        }

        /// <summary>
        /// Does nothing without a driver number. A device without a dialer gets the unsupported
        /// toast, and any other exception is reported as an invalid number that includes the
        /// number.
        /// </summary>
        void CallDriver()
        {
            if (!HasDriverPhoneNumber) return;

            try
            {
                _phoneDialer.Open(DriverPhoneNumber);
            }
            catch (FeatureNotSupportedException)
            {
                Dialog.ShowToast(AppResource.CallingPhoneIsNotSupportedOnThisDevice);
            }
            catch 
            {
                Dialog.ShowToast(String.Format(AppResource.PhoneIsNotValid, DriverPhoneNumber));
            }
            
        }

        void TrackOrder()
        {
            if (!HasTrackingUrl) return;
            // The browser task is not awaited, so this returns before the page opens.
            _browser.OpenAsync(TrackingUrl);
        }

        /// <summary>
        /// The command argument is ignored, and every current order note is passed to the notes
        /// page.
        /// </summary>
        async void ViewAllNotesAsync(object obj) 
        {
            await Navigation.Navigate<OrderNotesViewModel, OrderNotesParameter>(new OrderNotesParameter(OrderNotes));
        }

        /// <summary>
        /// Opens an attachment by kind: PDFs in the PDF viewer, images on the image page, and
        /// anything else in the browser. Empty attachment strings are ignored.
        /// </summary>
        async Task ViewAttachmentAsync(OrderNoteItemViewModel item)
        {
            if (string.IsNullOrEmpty(item.NoteAttachment))
                return;

            await EnsureSingleNavigationAsync(async () =>
            {
                if (item.IsPdf)
                {
                    await _pdfExecutor.ViewAsync(AppResource.PreviewPDF, item.NoteAttachment);
                }
                else if (item.IsImage)
                {
                    await Navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter>(new ViewImageAttachmentParameter()
                    {
                        ImageUrlAttachment = item.NoteAttachment
                    });
                }
                else
                {
                    await _browser.OpenAsync(item.NoteAttachment);
                }
            });
        }

        /// <summary>
        /// Warns only when the status slug is not exempt, the credit-control action is exactly
        /// "warn" and the order has a user. Example: 800 outstanding plus a 300 total against a
        /// limit of 1000 gives 1100 &gt; 1000, so the warning shows. A total that exactly reaches
        /// the limit does not trigger it, but the user's CreditWarning flag alone does.
        /// </summary>
        async Task CheckCreditLimitAsync(WpOrder order)
        {
            if (WpOrderStatuses.StatusSlugsThatDoNotRequireCreditLimitChecking.Contains(order.StatusSlug))
                return;

            if (Settings.CloudSettings.SettingsCreditControl.UserCreditLimitExceededAction != "warn")
                return;

            if (order.UserId != null)
            {
                WpUser user = await TryGetLatestUserDataAsync(order.UserId.Value);

                if (user != null)
                {
                    bool isExceedingCreditLimit = user.Outstanding + order.GetTotal() > user.CreditLimit;

                    if (user.CreditWarning || isExceedingCreditLimit)
                    {
                        await Dialog.AlertAsync(GetCreditLimitExceededWarningMessage(), AppResource.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Tries the server first and falls back on any exception to the locally stored user, which
        /// may be null. CheckCreditLimitAsync then skips the warning.
        /// </summary>
        async Task<WpUser> TryGetLatestUserDataAsync(int userId)
        {
            try
            {
                return await _userRepository.FetchAndCacheUserAsync(CurrentSupplier, userId);
            }
            catch
            {
                return _userRepository.GetUser(CurrentSupplier, userId);
            }
        }

        string GetCreditLimitExceededWarningMessage()
        {
            string message = Settings.CloudSettings.SettingsCreditControl.UserCreditLimitExceededWarnMessage;

            // A null or whitespace configured message falls back to the built-in warning text.
            if (string.IsNullOrWhiteSpace(message))
            {
                return AppResource.CreditLimitExceededWarningMessage;
            }

            return message;
        }

        /// <summary>
        /// Builds one row per early payment discount for the order's document date. Example: a
        /// total of 200 with a 5 percent discount gives 200 × 95 / 100 = 190. With no discounts the
        /// list is empty.
        /// </summary>
        IList<EarlyPaymentDiscountItemViewModel> ToEarlyPaymentDiscountItems(IList<string> customerPriceTags, WpOrder order)
        {
            List<EarlyPaymentDiscountItemViewModel> earlyPaymentDiscountItemViewModel = new();
            var amount = order.DocumentTotal;
            var discountItems = _invoicePayment.GetEarlyPaymentDiscountItems(customerPriceTags, order.GetDocumentDate());

            if (discountItems.Any())
            {
                foreach (var item in discountItems)
                {
                    EarlyPaymentDiscountItemViewModel itemViewModel = new()
                    {
                        DocumentTotal = amount,
                        PayBeforeDateTime = item.PayBeforeDateTime,
                        DiscountedPaymentAmount = amount * ((new decimal(100) - item.DiscountValue) / (new decimal(100))),
                        DiscountPercentage = item.DiscountValue,
                        CurrencySymbol = CurrencySymbol,
                        IsApplied = item.IsApplied,
                        IsValid = item.IsValid
                    };

                    earlyPaymentDiscountItemViewModel.Add(itemViewModel);
                }
            }

            return earlyPaymentDiscountItemViewModel;
        }

        void ShowPostDocument()
        {
            // The choice popup opens only when there are at least two post-document options. With
            // zero or one option the order goes straight to RestoreToCart with null.
            if (!PostDocumentOptions.IsNullOrEmpty() && PostDocumentOptions.Count > 1)
            {
                OpenBottomPopup(OrderViewModelBottomPopup.PostDocumentOptions);
            }
            else
            {
                RestoreToCart(null);
            }
        }

        /// <summary>
        /// Returning true consumes the back press: an open popup is closed instead of leaving the
        /// page.
        /// </summary>
        public override bool OnBack()
        {
            if (IsPopupVisible)
            {
                IsPopupVisible = false;
                return true;
            }

            return false;
        }
    }
}
