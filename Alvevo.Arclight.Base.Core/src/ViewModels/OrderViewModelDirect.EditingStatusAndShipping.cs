/*
 * Builds carts from a stored order, starts full or partial order editing, changes order status,
 * and formats shipment history, payment rows, pickup details and note attachments for the order
 * detail screen. PrepareCartAsync copies the order into the cart named by CartName: items,
 * coupons, customer, shipping, discounts, document type, add-ons and payment. RestoreOrderToEdit
 * either loads the order into a separate "_Edit" cart and opens the cart screen in edit mode, or
 * opens the partial edit screen. ChangeOrderStatus offers only statuses allowed by the workflow
 * constraints, then UpdateOrderStatusAsync re-fetches the order and aborts if its status changed
 * meanwhile. The shipment helpers turn partial order records into per-shipment rows plus a totals
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModelDirect : OrderViewModel, IAddToCartContainer, ICongratulationPageConsumer
    {
        /// <summary>
        /// Fills the cart named by CartName from InitialParameter.Order, warns about items that
        /// could not be added, removes the order from offline drafts if it was one, and saves the
        /// cart locally.
        /// </summary>
        private async Task PrepareCartAsync()
        {
            string cartName = CartName;
            WpOrder order = InitialParameter.Order;

            // The place-again analytics event is sent only when the restore-draft option is not
            // shown.
            if (!IsRestoreDraftOrderVisible)
            {
                AnalyticsServiceUtil.TrackPlacingOrderAgain(Analytics, order, _deviceService.GetId());
            }

            CartItemsAndErrorMessage  cartItemsAndErrorMessage= _cart.GetCartFromOrder(order, CartName);

            // With coupons, the result is rebuilt with only CartItems, so UnavailableItems becomes
            // null and the alert further down is skipped. Each unit price is reset to subtotal
            // divided by quantity, e.g. subtotal 90 and quantity 3 give 30, and the item is marked
            // as not price-edited.
            if (order.CouponLineItems.Any())
            {
                cartItemsAndErrorMessage = new CartItemsAndErrorMessage
                {
                    CartItems = cartItemsAndErrorMessage.CartItems
                };

                cartItemsAndErrorMessage.CartItems.ForEach(item =>
                {
                    item.ProductUnitPrice = item.GetSubtotal() / item.Quantity;
                    item.IsPriceEdited = false;
                });

                _cart.SetCouponLineItems(cartName, order.CouponLineItems);
            }
            _cart.ReplaceCartItems(cartItemsAndErrorMessage.CartItems, cartName);
            Session.SetSelectedCustomer(order.User);
            _cart.UpdateCartCustomer(order.User, cartName, true, false, true);
            _cart.UpdateShippingAddress(order.ShippingAddress, cartName);

            // Only the exact text "Click and pick" selects self pick-up; any other value,
            // including null, selects delivery.
            var shippingMethodOption = order.ShippingMethod == "Click and pick"
                ? ShippingMethodOption.SelfPickUp
                : ShippingMethodOption.Delivery;

            // The cart's current shipping and insurance lines are passed back in together with the
            // order's address and the chosen method.
            _cart.UpdateAllShippingAndInsuranceRelatedDetails(cartName: cartName, order.ShippingAddress,
                shippingMethodOption, _cart.GetCartShippingLines(cartName), _cart.GetInsuranceLines(cartName));

            // Discounts are converted and applied only when the order carries a discount list.
            if (order.Discounts != null)
            {
                var discounts = order.Discounts.Select(d => d.ToDiscount())
                    .ToList();
                _cart.UpdateCartDiscounts(discounts, cartName);
            }

            // A document type picked on this screen wins over the document type slug stored on the
            // order.
            if (SelectedPostDocumentOption.IsNullOrEmpty())
            {
                _cart.UpdateCartDocumentTypeFromSlug(order.DocumentTypeSlug, cartName);
            }
            else
            {
                _cart.UpdateCartDocumentType(SelectedPostDocumentOption, cartName);
            }

            _checkoutAddonService.SetCheckoutAddOns(cartName, order.CheckoutAddOns);

            // The payment method is resolved from the order's slug and customer; its value date is
            // carried over to the cart as well.
            IPaymentMethod paymentMethodFromSlug = _paymentMethodFactory.GetPaymentMethodFromSlug(order.PaymentMethodSlug, order.User);
            DateTime? paymentValueDate = order.PaymentValueDate;
            _cart.UpdateCartPaymentMethod(null, paymentMethodFromSlug, paymentValueDate, cartName);
            // The alert comes after the cart is fully set up, listing each unavailable item on its
            // own line.
            if (cartItemsAndErrorMessage.UnavailableItems != null &&
                cartItemsAndErrorMessage.UnavailableItems.Any())
            {
                string unavailableItemsText =
                    string.Join("\n", cartItemsAndErrorMessage.UnavailableItems);
                await Dialog.AlertAsync(AppResource.ItemNotAvailableToAddToCart + "\n\n" + unavailableItemsText);
            }

            // A draft order is deleted from the offline "Draft" store by its reference, and
            // "DraftOrderRemoved" is broadcast with the order so subscribers can react.
            if (order.IsDraftOrder)
            {
                _orderRepository.RemoveOfflineOrder(Session.Supplier, "Draft",
                    order.Reference);
                MessagingCenter.Send<object, WpOrder>(this, "DraftOrderRemoved", order);
            }

            _cart.SaveLastCartToLocalDataBase(CartName);
        }

        /// <summary>
        /// Full editing requires both an editable order and the "update_documents" permission;
        /// otherwise only the partial edit screen is offered.
        /// </summary>
        private void RestoreOrderToEdit()
        {
            RunInBackground(async () =>
            {
                if (IsOrderEditable && Session.CurrentUser.Can("update_documents"))
                {
                    await EditOrderFullyAsync();
                }
                else
                {
                    await EditOrderPartiallyAsync();
                }
            });
        }

        /// <summary>
        /// Loads the order into its own cart so the regular cart is left as it is, then opens the
        /// cart screen in edit mode and closes this page.
        /// </summary>
        private async Task EditOrderFullyAsync()
        {
            try
            {
                Dialog.ShowLoading(string.Empty);

                WpOrder order = InitialParameter.Order;

                // The edit cart name is the order id followed by "_Edit", e.g. order 42 gives
                // "42_Edit".
                string orderEditCartName = $"{order.Id}{"_Edit"}";

                // The edit cart is reset first so leftovers from an earlier edit of the same order
                // are cleared before items are replaced.
                _cart.ResetCart(orderEditCartName, false);

                CartItemsAndErrorMessage cartItemsAndErrorMessage =
                    _cart.GetCartFromOrder(order, CartName, shouldCopyPrices: true, shouldCopyAll: true);

                // Suppliers flagged IsClickee are not warned about unavailable items.
                if (cartItemsAndErrorMessage.UnavailableItems.Any() && !Session.Supplier.IsClickee)
                {
                    string unavailableItemsText =
                        string.Join("\n", cartItemsAndErrorMessage.UnavailableItems);
                    await Dialog.AlertAsync(AppResource.ItemNotAvailableToAddToCart + "\n\n" +
                                            unavailableItemsText);
                }

                _cart.ReplaceCartItems(cartItemsAndErrorMessage.CartItems, orderEditCartName);
                _cart.SaveOrderAdditionalFieldsToCart(order, orderEditCartName, true);
                
                if (SelectedPostDocumentOption.IsNullOrEmpty())
                {
                    _cart.UpdateCartDocumentTypeFromSlug(order.DocumentTypeSlug, orderEditCartName);
                }
                else
                {
                    _cart.UpdateCartDocumentType(SelectedPostDocumentOption, orderEditCartName);
                }

                // Every content entry of the stored PDF template is marked selected before the
                // template is put into the edit cart.
                if (order.PdfTemplateSelectedContents != null)
                {
                    AnnotatePdfTemplateSelectedContent(order.PdfTemplateSelectedContents);
                    _cart.UpdatePdfTemplateSelectedContents(order.PdfTemplateSelectedContents, orderEditCartName);
                }

                // Navigation runs on the main thread; the parameter carries the edit cart name,
                // order id and reference so the cart screen can update this order.
                await InvokeOnMainThreadAsync(async () =>
                    await Navigation.Navigate<CartViewModel, CartParameter>(new CartParameter(Mode.Edit)
                    {
                        CartName = orderEditCartName,
                        EditingOrderId = order.Id,
                        PendingOrderReference = order.Reference,
                    }), true);

                await Navigation.Close(this);
            }
            finally
            {
                // The loading indicator is hidden in finally, so it is removed even when reading
                // the order or navigating throws.
                Dialog.HideLoading();
            }
        }

        /// <summary>
        /// Opens the partial edit screen and waits for its result: a null result or NothingUpdated
        /// does nothing, success shows a toast and closes this page after one second, an internet
        /// failure shows an alert, and any other outcome shows a failure toast.
        /// </summary>
        private async Task EditOrderPartiallyAsync()
        {
            await RunInForegroundAsync(async () =>
            {
                OrderUpdatingResult result = await Navigation.Navigate<PartialEditOrderViewModel, PartialEditOrderParameter, OrderUpdatingResult>(
                    new PartialEditOrderParameter
                    {
                        Order = InitialParameter.Order,
                        CartName = CartName,
                    });

                if (result == null || result.UpdatingResult == OrderUpdatingResultEnum.NothingUpdated)
                {
                    return;
                }

                if (result.UpdatingResult == OrderUpdatingResultEnum.OrderUpdatedSuccessfully)
                {
                    Dialog.ShowToast(AppResource.OrderUpdatedSuccessful);
                    await Task.Delay(1000);
                    await Navigation.Close(this);
                }
                else if (result.UpdatingResult == OrderUpdatingResultEnum.FailedDueToInternetIssue)
                {
                    await Dialog.AlertAsync(AppResource.OrderPlacingFailedDueToInternetMessage);
                }
                else
                {
                    Dialog.ShowToast(AppResource.FailedChangingOrderStatusMessage);
                }
            }, false);
        }

        /// <summary>
        /// Splits the payment items into new payments and existing documents, and merges all
        /// existing documents into a single summary row appended after the new payments.
        /// </summary>
        private void UpdateMultiPaymentMethods()
        {
            if (InitialParameter.PaymentMethodItems.IsNullOrEmpty())
            {
                return;
            }

            List<DocumentItemViewModel> paymentDocuments = InitialParameter.PaymentMethodItems
                .Where(i => i.IsNewPayment == false)
                .ToList();

            List<DocumentItemViewModel> paymentMethodItems = InitialParameter.PaymentMethodItems
                .Where(i => i.IsNewPayment)
                .ToList();

            if (!paymentDocuments.IsNullOrEmpty())
            {
                // Example: documents A1 with 100 outstanding and A2 with 50 become one row with
                // outstanding 150 and details "A1,A2", using the first document's currency symbol.
                var paymentDocument = new DocumentItemViewModel
                {
                    CurrencySymbol = paymentDocuments.First().CurrencySymbol,
                    OutstandingAmount = paymentDocuments.Sum(i => i.OutstandingAmount),
                    DisplayDocumentDetails = string.Join(",",
                        paymentDocuments.Select(i => i.DocumentNumber)),
                    IsHaveDocument = true,
                };

                paymentMethodItems.Add(paymentDocument);
            }

            // MultiPaymentMethodItems keeps every original item, while the displayed collection
            // holds the new payments plus the summary row.
            MultiPaymentMethodItems = InitialParameter.PaymentMethodItems.ToList();
            DisplayMultiPaymentMethodItems = paymentMethodItems.ToObservableCollection();
        }

        /// <summary>
        /// Marks every content entry in every section as selected, changing the passed template in
        /// place.
        /// </summary>
        private void AnnotatePdfTemplateSelectedContent(WpCloudPdfTemplate selectedContents)
        {
            foreach (WpCloudPdfTemplateSection section in selectedContents.Sections)
            {
                foreach (WpCloudPdfTemplateSectionContent content in section.Contents)
                {
                    content.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Does nothing unless CanChangeOrderStatus; otherwise lets the user pick a target status,
        /// asks for confirmation, and submits it.
        /// </summary>
        private void ChangeOrderStatus()
        {
            if (!CanChangeOrderStatus)
            {
                return;
            }

            RunInBackground(async () =>
            {
                IList<WpSpCustomOrderStatus>  statuses = GetPossibleStatusesToChangeTo();
                string[] statusNames = statuses.Select(c => c.Name).ToArray();

                string statusName =
                    await Dialog.ActionSheetAsync(AppResource.ChangeStatusTo, AppResource.Cancel, null, null, statusNames);

                // Choosing Cancel ends the flow without changes.
                if (statusName == AppResource.Cancel)
                {
                    return;
                }

                // The chosen name is mapped back to its status; if two statuses share a name, the
                // first in the list is used.
                WpSpCustomOrderStatus status = statuses.FirstOrDefault(e => e.Name == statusName);

                bool isConfirmed = await Dialog.ConfirmAsync(
                    message: string.Format(AppResource.ChangeStatusToQuestion, status.Name));

                if (!isConfirmed)
                {
                    return;
                }

                await UpdateOrderStatusAsync(status.Slug);
            });
        }

        /// <summary>
        /// Submits the order with a new status slug, but only if its status on the server still
        /// matches the one this page was opened with.
        /// </summary>
        private async Task UpdateOrderStatusAsync(string statusSlug)
        {
            WpOrder order = InitialParameter.Order.Clone();

            // A fresh copy is fetched so a status change made elsewhere is detected before
            // overwriting it.
            WpOrder latestOrder = await _orderRepository.FetchAndCacheOrderAsync(CurrentSupplier, order.Id);

            // On a mismatch the user is told, the detail page is reopened with the latest order
            // and no payment items, and this page is closed without submitting.
            if (latestOrder.StatusSlug != order.StatusSlug)
            {
                string message = string.Format(AppResource.FailedChangingOrderStatusMessage, OrderStatus);
                await Dialog.AlertAsync(message, AppResource.Oops);
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.GoToOrderDetailPageAsync(latestOrder, new List<DocumentItemViewModel>());
                });
                await Navigation.Close(this);
                return;
            }

            // Only the working object returned by Clone() gets the new slug before it is placed
            // through the transaction service.
            order.StatusSlug = statusSlug;

            TransactionResult<WpOrder> result = await _transaction.PlaceOrderAsync(order);

            await HandleTransactionResultAsync(order, result, AppResource.SuccessfullyChangedStatus, AppResource.OrderPlacingFailedDueToInternetMessage);
        }

        /// <summary>
        /// Lists the statuses the current user may move this order to from its current status,
        /// according to the workflow constraints in cloud settings.
        /// </summary>
        private IList<WpSpCustomOrderStatus>  GetPossibleStatusesToChangeTo()
        {
            IList<WpSpCustomOrderStatus>  allStatuses = Settings.SettingsPortal.CustomOrderStatuses;

            WpUser currentUser = Session.CurrentUser;

            string fromStatusSlug = InitialParameter.Order.StatusSlug;

            // Constraints without a target list are skipped; the remaining targets are flattened
            // and de-duplicated, e.g. constraints with targets [shipped, cancelled] and [shipped]
            // give shipped and cancelled once each.
            List<WpSpCustomOrderStatus> statuses = Settings.CloudSettings.Ordering.WorkflowConstraints
                .Where(c => c?.OrderStatuses?.To != null && c.IsFrom(fromStatusSlug) && c.IsFor(currentUser))
                .SelectMany(c => c.OrderStatuses.To)
                .Distinct()
                .Select(statusSlug =>
                {
                    // Slugs with no matching status definition in the settings portal map to null
                    // and are dropped by the next filter; the rest are sorted by name.
                    return allStatuses
                        .FirstOrDefault(status => status.Slug == statusSlug);
                }
                )
                .Where(status => status != null)
                .OrderBy(status => status.Name)
                .ToList();

            return statuses;
        }

        /// <summary>
        /// Builds Shipped, Received and Damaged rows in that order, adding a row only for a
        /// non-zero quantity; a null detail gives null and all-zero quantities give an empty list.
        /// </summary>
        private IList<ShipmentStockDetailItemViewModel> GetShippingDetails(WpPartialOrderDetail shippingDetail)
        {
            if (shippingDetail == null)
            {
                return null;
            }

            var shippingDetails = new List<ShipmentStockDetailItemViewModel>();

            if (shippingDetail.ShippedQuantity != decimal.Zero)
            {
                shippingDetails.Add(new ShipmentStockDetailItemViewModel
                {
                    Name = AppResource.Shipped,
                    Quantity = shippingDetail.ShippedQuantity
                });
            }

            if (shippingDetail.ReceivedQuantity != decimal.Zero)
            {
                shippingDetails.Add(new ShipmentStockDetailItemViewModel
                {
                    Name = AppResource.Received,
                    Quantity = shippingDetail.ReceivedQuantity
                });
            }

            if (shippingDetail.DamagedQuantity != decimal.Zero)
            {
                shippingDetails.Add(new ShipmentStockDetailItemViewModel
                {
                    Name = AppResource.Damaged,
                    Quantity = shippingDetail.DamagedQuantity
                });
            }

            return shippingDetails;
        }

        /// <summary>
        /// Returns the summed quantity rows and one history row per partial order; a null list
        /// returns null for both.
        /// </summary>
        private (IList<ShipmentStockDetailItemViewModel>, IList<ShipmentDetailItemViewModel>) GetShipmentHistory(
            IList<WpPartialOrderDetail> partialOrders)
        {
            var allShippings = new List<ShipmentDetailItemViewModel>();
            var totalShippingDetail = new WpPartialOrderDetail();
            if (partialOrders == null)
            {
                return (default, default);
            }

            // Each partial order adds its own row and adds its quantities into the running total,
            // e.g. shipments of 5 and 3 units give a shipped total of 8.
            foreach (WpPartialOrderDetail partialOrder in partialOrders)
            {
                allShippings.Add(new ShipmentDetailItemViewModel
                {
                    InvoiceId = partialOrder.InvoiceId,
                    DateInString = (partialOrder.Date).GetDateString(),
                    ShippingDetails = GetShippingDetails(partialOrder)
                });

                totalShippingDetail.ShippedQuantity = totalShippingDetail.ShippedQuantity + partialOrder.ShippedQuantity;
                totalShippingDetail.ReceivedQuantity += partialOrder.ReceivedQuantity;
                totalShippingDetail.DamagedQuantity += partialOrder.DamagedQuantity;
            }

            return (
                GetShippingDetails(totalShippingDetail),
                allShippings
            );
        }

        /// <summary>
        /// Reads the pickup store and time from the order note; a missing store name becomes an
        /// empty string.
        /// </summary>
        private void SetPickupDetailsBasedFromNote(string note)
        {
            PickupSummary pickup = PickupSummary.GetPickupFromPickupOrderNote(note);
            PickupBranch = pickup.StoreName ?? string.Empty;
            PickupDateTime = pickup.PickupDateTime;
        }

        /// <summary>
        /// Does nothing without a driver number; an unsupported dialer shows a not-supported toast,
        /// and any other exception shows a toast naming the number as invalid.
        /// </summary>
        private void CallDriver()
        {
            if (!HasDriverPhoneNumber)
            {
                return;
            }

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
                Dialog.ShowToast(string.Format(AppResource.PhoneIsNotValid, DriverPhoneNumber));
            }
        }

        /// <summary>
        /// Opens the tracking link in the browser only when one exists; the returned task is not
        /// awaited.
        /// </summary>
        private void TrackOrder()
        {
            if (!HasTrackingUrl)
            {
                return;
            }

            _browser.OpenAsync(TrackingUrl);
        }

        /// <summary>
        /// Opens the notes page with the notes currently held by this view model.
        /// </summary>
        private async void ViewAllNotesAsync(object obj)
        {
            await Navigation.Navigate<OrderNotesViewModel, OrderNotesParameter>(
                new OrderNotesParameter(OrderNotes));
        }

        /// <summary>
        /// Does nothing when the note has no attachment; otherwise PDFs open in the PDF viewer,
        /// images on the image page, and any other attachment in the browser, all run through
        /// EnsureSingleNavigationAsync.
        /// </summary>
        private async Task ViewAttachmentAsync(OrderNoteItemViewModel item)
        {
            if (string.IsNullOrEmpty(item.NoteAttachment))
            {
                return;
            }

            await EnsureSingleNavigationAsync(async () =>
            {
                if (item.IsPdf)
                {
                    await _pdfExecutor.ViewAsync(AppResource.PreviewPDF, item.NoteAttachment);
                }
                else if (item.IsImage)
                {
                    await Navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter>(
                        new ViewImageAttachmentParameter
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
    }
}
