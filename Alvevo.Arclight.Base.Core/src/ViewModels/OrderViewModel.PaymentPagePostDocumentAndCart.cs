/*
 * Lets an order's detail page show prices, continue payment on pending orders, open ePOD
 * attachments, repost an existing order as an invoice, and move order lines into a separate cart
 * named "DocumentTransfer". GoToPaymentPageAsync either navigates to the payment page or, for a
 * pending sales order, runs ContinuePendingPaymentSalesOrderAsync. That method asks for a
 * replacement method through SelectPayLaterPaymentMethodAsync and GetPayLaterPaymentMethods, then
 * places the order and hands the outcome to HandleTransactionResultAsync. AddToCart builds lines
 * with ToCartLineItem and adds them to the "DocumentTransfer" cart. GoToCart opens that same cart,
 * and ShowDocumentTransferCommandFunction empties it under _mutex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Polly;
using SkiaSharp;
using ZXing;
using Alvevo.Arclight.Base.Core.Resources;
using System.Reflection.Emit;
using Alvevo.Arclight.Base.Core.Repositories;
using System.Dynamic;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModel : BasePriceWithResultViewModel<OrderParameter, bool>, IAddToCartContainer
    {
        /// <summary>
        /// The checks run in a fixed order: purchase orders and goods-received notes never show
        /// prices, then the user must have the view-price capability, then a saved order (OrderId
        /// above zero) shows prices, and only unsaved orders fall through to the base rule.
        /// </summary>
        public override bool CanViewPrice
        {
            get
            {
                if (IsPurchaseOrder || IsGoodsReceivedNoteOrder)
                    return false;

                if (!UserHaveCapabilityViewPrice)
                    return false;

                if (OrderId > 0) return true;

                return base.CanViewPrice;
            }
        }

        /// <summary>
        /// Returns the Confirm label when the current cart is a minimum-stock-holding cart, and the
        /// PlaceOrder label in every other case.
        /// </summary>
        public string PlaceOrderButtonText
        {
            get
            {
                if (BaseCatalogProductItemViewModel.IsMinimumStockHoldingCart(this))
                    return Resources.AppResource.Confirm;

                return Resources.AppResource.PlaceOrder;
            }
        }

        /// <summary>
        /// Delegates to the shared product item helper so this page and the catalog items pick the
        /// same icon.
        /// </summary>
        public string AddToCartIcon => BaseCatalogProductItemViewModel.GetAddToCartIcon(this);

        private bool _isEditingOrder;
        /// <summary>
        /// The setter raises PropertyChanged only when the value actually changes, so assigning the
        /// same value twice fires no notification.
        /// </summary>
        private bool IsEditingOrder
        {
            get => _isEditingOrder;
            set
            {
                if (_isEditingOrder == value)
                    return;
                _isEditingOrder = value;
                RaisePropertyChanged(() => IsEditingOrder);
            }
        }

        /// <summary>
        /// Whatever the new visibility is, closes the early-payment-discount and post-document
        /// overlays and then revalidates the cart. Any popup change therefore leaves neither
        /// overlay open.
        /// </summary>
        protected override void OnPopupVisibilityChanged(bool isPopupVisible)
        {
            if (IsEarlyPaymentDiscountVisible)
                IsEarlyPaymentDiscountVisible = false;
            if (IsPostDocumentOptionVisible)
                IsPostDocumentOptionVisible = false;

            CartCheckingValidation();
        }

        /// <summary>
        /// Opens the ePOD terms page when the cloud setting enables it, otherwise the partial-edit
        /// page in Epod mode. Both pages return an OrderUpdatingResult.
        /// </summary>
        private async Task GoToEpodAttachmentsPageAsync()
        {
            OrderUpdatingResult updateResult;

            if (Settings.CloudSettings.Ordering.IsEpodTermsAndConditionsEnabled)
            {
                updateResult = await Navigation.Navigate<EpodTermsConditionsViewModel, EpodTermsAndConditionsParameter, OrderUpdatingResult>(new EpodTermsAndConditionsParameter
                {
                    CartName = InitialParameter.CartName,
                    Order = InitialParameter.Order
                });
            }
            else
            {
                updateResult = await Navigation.Navigate<PartialEditOrderViewModel, PartialEditOrderParameter, OrderUpdatingResult>(new PartialEditOrderParameter
                {
                    CartName = CartName,
                    Order = InitialParameter.Order,
                    Mode = PartialEditOrderMode.Epod
                });
            }


            // A null result skips handling, so this page stays open unchanged.
            if (updateResult != null)
            {
                await HandleUpdatingOrderResultAsync(updateResult);
            }
        }

        private async Task GoToPaymentPageAsync()
        {
            // The body runs inside EnsureSingleNavigationAsync, so the customer switch, the
            // payment flow and the final close all go through that wrapper together.
            await EnsureSingleNavigationAsync(async () =>
            {
                // An order without a UserId returns right away, with no navigation and without
                // closing this page.
                if (!(InitialParameter.Order.UserId is int customerId))
                    return;

                // Switches the session's selected customer to the order's owner when they differ,
                // so the payment pages work against that customer.
                if (Session.SelectedCustomer?.Id != customerId)
                {
                    var wpUser = _userRepository.GetUser(Session.Supplier, customerId);
                    Session.SetSelectedCustomer(wpUser);
                }

                // Only a document of type Order with status slug "pending" continues its existing
                // payment. Any other order goes to the ordinary payment page by id.
                var shouldContinueExisingPayment = InitialParameter.Order.DocumentType == DocumentTypeEnum.Order
                                                   && InitialParameter.Order.StatusSlug == "pending";

                if (shouldContinueExisingPayment)
                {
                    await ContinuePendingPaymentSalesOrderAsync();
                }
                else
                {
                    await Navigation.Navigate<PaymentViewModel, PaymentParameter>(new PaymentParameter { OrderId = InitialParameter?.Order.Id, ClosePaymentPageAfterPlacingPayment = true });
                }

                // Closes this page after either branch finishes, including when the user cancelled
                // method selection in the pending flow.
                await Navigation.Close(this);
            });
        }

        private async Task ContinuePendingPaymentSalesOrderAsync()
        {
            var oldOrder = InitialParameter.Order;

            // some workaround for selecting payment method that is not available for pendng order (eg: COD, pay later).
            var newPaymentMethod = await SelectPayLaterPaymentMethodAsync(oldOrder, PaymentMethod);

            // user cancels
            if (newPaymentMethod == null)
                return;

            var result = await ExecutePaymentFlowAsync(oldOrder, newPaymentMethod);

            // Stops quietly unless the payment flow reports success and returns an order.
            if (result.Value == null || !result.IsSuccessful)
                return;

            var newOrder = result.Value;

            // Takes the status slug from the cart settings for this cart name, replacing whatever
            // status the payment flow left on the order.
            newOrder.StatusSlug = _cart.GetStatusSlug(CartName);

            // With delayed upload the order is only inserted offline. Otherwise it is placed
            // straight away.
            var placingOrderResponce = ShouldDelayedUploadDocuments ?
                await _transaction.OfflineInsertOrderAsync(newOrder) :
                await _transaction.PlaceOrderAsync(newOrder, true, false);


            // The result is reported against the old order, on the foreground thread, with the
            // payment success and failure messages.
            await RunInForegroundAsync(async () =>
            {
                await HandleTransactionResultAsync(oldOrder,
                                                   placingOrderResponce,
                                                   AppResource.PaymentSuccessful,
                                                   AppResource.PaymentFailed,
                                                   AppResource.Successful);
            });
        }

        /// <summary>
        /// For pay later, FPX wins over corporate FPX when both are enabled. The order's payment
        /// method name and slug are overwritten before the matching method is built, and null comes
        /// back if neither is enabled. Any other method returns the view model's PaymentMethod
        /// property, not the argument.
        /// </summary>
        private IPaymentMethod GetPaymentMethod(WpOrder order, IPaymentMethod paymentMethod)
        {
            if (paymentMethod is PayLaterPaymentMethod) // Pay later, we need to set the payment method based on whether FPX is enabled
            {
                if (Settings.CloudSettings.SettingsPayment.EnableSubmerchantFpxPaymentMethod)
                {
                    order.PaymentMethodName = AppResource.Fpx;
                    order.PaymentMethodSlug = "submerchant_fpx";

                    return _paymentMethodFactory.GetPaymentMethodFromSlug(order.PaymentMethodSlug, order.User);
                }
                else if (Settings.CloudSettings.SettingsPayment.EnableSubmerchantCorporateFpxPaymentMethod)
                {
                    order.PaymentMethodName = AppResource.CorporateFpx;
                    order.PaymentMethodSlug = "submerchant_corporate_fpx";

                    return _paymentMethodFactory.GetPaymentMethodFromSlug(order.PaymentMethodSlug, order.User);
                }

                return null;
            }

            return PaymentMethod;
        }

        private async Task<IPaymentMethod> SelectPayLaterPaymentMethodAsync(WpOrder order, IPaymentMethod paymentMethod)
        {
            var statusSlug = order.StatusSlug;
            var documentTypeSlug = order.DocumentTypeSlug;

            // Pending here means a "sales_order" document-type slug together with a "pending"
            // status slug.
            bool isPendingOrder = documentTypeSlug.Equals("sales_order") && statusSlug.Equals("pending");
            // The picker is shown when the method is pay later or the order is a pending sales
            // order. Otherwise the current PaymentMethod is returned unchanged.
            bool shouldNotReassignThePaymentMethod = !(paymentMethod is PayLaterPaymentMethod) && !isPendingOrder;

            // not pay later and not a pending sales order
            if (shouldNotReassignThePaymentMethod)
                return PaymentMethod;

            // Direct and white-label builds charge the signed-in user. Other builds charge the
            // customer attached to this cart.
            var payingUser = AppConfiguration.IsDirectOrWhiteLabel
                                ? Session.CurrentUser
                                : _cart.GetCartCustomer(CartName);

            // The picker offers only the card and FPX methods enabled in settings.
            var possiblePaymentMethods = GetPayLaterPaymentMethods(order);

            var paymentMethodResult = await Navigation.Navigate<SelectPaymentMethodViewModel, SelectPaymentMethodParameter, SelectPaymentMethodResult>(new SelectPaymentMethodParameter
            {
                PossiblePaymentMethods = possiblePaymentMethods,
                PreferredPaymentMethod = PaymentMethod ?? possiblePaymentMethods.FirstOrDefault(),
                Total = Total,
                PaymentMode = PaymentMode.Prompt,
                CurrencySymbol = CurrencySymbol,
                InvoiceDueDates = null,
                PayingUser = payingUser
            });

            // A null result means the picker closed without a choice, and the caller treats null
            // as a cancel.
            if (paymentMethodResult is null)
                return null;

            return paymentMethodResult.PaymentMethod;
        }

        /// <summary>
        /// Builds methods in a fixed order, credit card then FPX then corporate FPX, each only when
        /// its setting is on. With none enabled the list is empty.
        /// </summary>
        private IList<IPaymentMethod> GetPayLaterPaymentMethods(WpOrder order)
        {
            bool isCreditCardEnabled = Settings.CloudSettings.SettingsPayment.EnableCreditCardPaymentMethod;
            bool isFpxEnabled = Settings.CloudSettings.SettingsPayment.EnableSubmerchantFpxPaymentMethod;
            bool isCorporateFpxEnabled = Settings.CloudSettings.SettingsPayment.EnableSubmerchantCorporateFpxPaymentMethod;

            var paymentMethods = new List<IPaymentMethod>();

            if (isCreditCardEnabled)
            {
                var slug = "credit_card";
                var paymentSlug = _paymentMethodFactory.GetPaymentMethodFromSlug(slug, order.User);

                paymentMethods.Add(paymentSlug);
            }

            if (isFpxEnabled)
            {
                var slug = "submerchant_fpx";
                var paymentSlug = _paymentMethodFactory.GetPaymentMethodFromSlug(slug, order.User);

                paymentMethods.Add(paymentSlug);
            }

            if (isCorporateFpxEnabled)
            {
                var slug = "submerchant_corporate_fpx";
                var paymentSlug = _paymentMethodFactory.GetPaymentMethodFromSlug(slug, order.User);

                paymentMethods.Add(paymentSlug);
            }

            return paymentMethods;
        }

        /// <summary>
        /// NothingUpdated does nothing. Success shows a toast, opens the detail page for the
        /// updated order and only then closes this page. Failure only shows a toast. Any other enum
        /// value is ignored.
        /// </summary>
        private async Task HandleUpdatingOrderResultAsync(OrderUpdatingResult updateResult)
        {
            if (updateResult.UpdatingResult == OrderUpdatingResultEnum.NothingUpdated)
            {
                return;
            }

            if (updateResult.UpdatingResult == OrderUpdatingResultEnum.OrderUpdatedSuccessfully)
            {
                Dialog.ShowToast(AppResource.OrderUpdatedSuccessful);

                var orderParameter = new OrderParameter(updateResult.UpdatedOrder);

                await Navigation.GoToOrderDetailPageAsync(orderParameter);
                await Navigation.Close(this);

                return;
            }

            if (updateResult.UpdatingResult == OrderUpdatingResultEnum.OrderUpdatedFailed)
            {
                Dialog.ShowToast(AppResource.FailedChangingOrderStatusMessage);
            }
        }

        /// <summary>
        /// Sales Order is always offered. Quotation is added when quotation creation is enabled,
        /// and Invoice when the user has the "create_invoices" capability. The whole collection is
        /// replaced each time.
        /// </summary>
        private void InitializeOrderAgainPostDocumentOptions()
        {
            var documentOptions = new List<PostDocumentTypeSelectionItemViewModel>
            {
                new PostDocumentTypeSelectionItemViewModel { DocumentType = "Sales Order" }
            };
            if (Settings.CloudSettings.Ordering.EnableQuotationCreate)
            {
                documentOptions.Add(new PostDocumentTypeSelectionItemViewModel { DocumentType = "Quotation" });
            }
            if (Session.CurrentUser.Can("create_invoices"))
            {
                documentOptions.Add(new PostDocumentTypeSelectionItemViewModel { DocumentType = "Invoice" });
            }

            PostDocumentOptions = documentOptions.ToObservableCollection();
        }

        private void ConfirmPostDocumentSelectionChange()
        {
            // Passes the chosen document type string to RestoreToCart, which rebuilds the cart as
            // that type.
            RestoreToCart(SelectedPostDocumentOption);
        }

        /// <summary>
        /// Keeps a single selection by clearing every option's flag before marking the chosen one
        /// and storing its document type.
        /// </summary>
        private void PostDocumentSelection(PostDocumentTypeSelectionItemViewModel item)
        {
            foreach (var option in PostDocumentOptions)
            {
                option.IsSelected = false;
            }

            SelectedPostDocumentOption = item.DocumentType;
            item.IsSelected = true;
        }

        private void PostInvoiceDocument()
        {
            RunInBackground(async () =>
            {
                var text = AppResource.PostDocumentAsInvoiceMessage;

                // Nothing happens unless the user confirms the dialog.
                if (!(await Dialog.ConfirmAsync(text, AppResource.Confirm)))
                    return;

                var oldOrder = InitialParameter.Order;
                // The invoice starts as a clone of the current order. Resetting Id to 0 and
                // creating a fresh unique reference make it post as a new document, not an update.
                var newInvoiceDocument = InitialParameter.Order.Clone();
                var lineItems = newInvoiceDocument.LineItems;

                newInvoiceDocument.Id = 0;

                newInvoiceDocument.GenerateUniqueReferenceRandomly();

                newInvoiceDocument.NonCustomFieldReference = string.Empty;

                var documentNumber = string.Empty;
                // The invoice number comes from the server before anything is posted. On failure
                // the error is logged and an alert shown, and the method returns without creating
                // the invoice.
                try
                {
                    documentNumber = await _invoicePayment.GetDocumentNumberAsync(base.CurrentSupplier, Session.CurrentUser, PaymentRelatedDocumentType.Invoice);
                }
                catch (Exception ex)
                {
                    PrintingService.PrintDebugInfo(ex);

                    Dialog.AlertInvoiceIdException();

                    return;
                }

                newInvoiceDocument.InvoiceId = documentNumber;
                newInvoiceDocument.DocumentNumber = documentNumber;

                // Clearing shipping line ids lets those lines be created fresh on the new invoice.
                foreach (var item in newInvoiceDocument.ShippingLines)
                    item.Id = null;

                newInvoiceDocument.StatusSlug = "invoice";
                newInvoiceDocument.Status = string.Empty;
                newInvoiceDocument.DocumentTypeSlug = "Invoice";
                newInvoiceDocument.PaymentDetails = null;
                // A new invoice has had no payment yet, so both outstanding amounts start at the
                // full document total.
                newInvoiceDocument.CustomFieldOutstanding = newInvoiceDocument.DocumentTotal;
                newInvoiceDocument.OutstandingFromOfflineLocal = newInvoiceDocument.DocumentTotal;
                // Payment terms are taken from the customer's credit terms, not from the source
                // order.
                newInvoiceDocument.Terms = newInvoiceDocument.User.CreditTerms;

                for (int index = 0; index < newInvoiceDocument.LineItems.Count; index++)
                {
                    lineItems[index].LineItemId = null;

                    newInvoiceDocument.LineItems[index].TransferredFrom = new WcTransferredFrom
                    {
                        LineItemId = oldOrder.LineItems[index].LineItemId.Value,
                        OrderId = oldOrder.Id,
                        DocumentNumber = string.IsNullOrEmpty(oldOrder.DocumentNumbersString) ? oldOrder.DocumentNumber : oldOrder.DocumentNumbersString,
                        DocumentType = newInvoiceDocument.DocumentTypeSlug,
                        LineItemSequence = newInvoiceDocument.LineItems[index].Sequence,
                    };
                }

                var transactionResult = await _transaction.PlaceOrderAsync(newInvoiceDocument, false, false);

                // The result is reported against the new invoice, with messages for success and
                // for failure due to the internet connection.
                await HandleTransactionResultAsync(newInvoiceDocument,
                                                   transactionResult,
                                                   AppResource.InvoiceSuccessfullyCreated,
                                                   AppResource.InvoiceCreationFailedDueToInternetMessage,
                                                   AppResource.InvoiceCreated);
            });
        }

        private void DismissCommandFunction()
        {
            // Hides the popup and the popup window, each only if currently visible.
            if (IsPopupVisible)
                IsPopupVisible = false;

            if (IsPopupWindowVisible)
            {
                IsPopupWindowVisible = false;
            }
        }

        private void ShowDocumentTransferCommandFunction()
        {
            // The bottom popup opens at once, without waiting for the background work. That work
            // clears the "DocumentTransfer" cart and refreshes the badge, each step holding
            // _mutex.
            IsPopupWindowVisible = false;
            RunInBackground(() =>
            {
                _mutex.WaitOne();
                _cart.ClearCartItems("DocumentTransfer");
                _mutex.ReleaseMutex();

                _mutex.WaitOne();
                UpdateCartBadgeQuantity();
                _mutex.ReleaseMutex();
            });
            OpenBottomPopup(OrderViewModelBottomPopup.DocumentTransfer);
        }

        private void GoToCart()
        {
            // Runs on the foreground thread and uses EnsureSingleNavigationAsync before opening
            // the cart page on the "DocumentTransfer" cart in default view.
            RunInForeground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    var cartViewModelParam = new CartParameter(Mode.DefaultView)
                    {
                        CartName = "DocumentTransfer"
                    };

                    await Navigation.Navigate<CartViewModel, CartParameter>(cartViewModelParam);
                });
            });

        }

        private void AddToCart(LineItemViewModel item, bool isDocumentTransfer = false)
        {

            // Document transfer reads QuantityToBeTransferred and a normal add reads Quantity. A
            // zero in the relevant field adds nothing.
            if (isDocumentTransfer)
            {
                if (item.QuantityToBeTransferred == decimal.Zero)
                    return;
            }
            else
            {
                if (item.Quantity == decimal.Zero)
                    return;
            }

            // The cast holds because ToCartLineItem always builds a DocumentTransferCartLineItem.
            var cartLineItem = (DocumentTransferCartLineItem)this.ToCartLineItem(item, isDocumentTransfer);

            if (cartLineItem != null)
            {
                // The cart line's id becomes the id of the source document line, copied from
                // LineItemIdBasedOnDocument.
                cartLineItem.LineItemId = cartLineItem.LineItemIdBasedOnDocument;
            }

            cartLineItem.IsPriceEdited = true;

            // The field that was added is reset to zero afterwards. Example: Quantity 3 puts a
            // line of 3 in the cart and leaves the row showing 0.
            if (isDocumentTransfer)
            {
                item.QuantityToBeTransferred = decimal.Zero;
            }
            else
            {
                item.Quantity = decimal.Zero;
            }

            // The line always goes into the "DocumentTransfer" cart, never the page's own cart,
            // and the badge is refreshed after.
            _cart.AddToCart(cartLineItem, "DocumentTransfer");

            this.UpdateCartBadgeQuantity();
        }

        public CartLineItem ToCartLineItem(LineItemViewModel lineItem, bool isDocumentTransfer = false)
        {
            var order = InitialParameter.Order;
            // The document type recorded on every transfer line is fixed to "Invoice", whatever
            // the source order is.
            var docType = "Invoice";
            // Null discounts count as zero, which leaves an empty discount list. Otherwise only
            // each discount's type and value are copied.
            var discountCount = lineItem.Discounts != null ? lineItem.Discounts.Count() : 0;
            var discounts = new System.Collections.Generic.List<Alvevo.Arclight.Base.Core.Models.Alvevo.Discount>();

            DocumentTransferCartLineItem documentTransferCartLineItem;

            if (discountCount > 0)
            {
                foreach (var discount in lineItem.Discounts)
                {
                    discounts.Add(new Alvevo.Arclight.Base.Core.Models.Alvevo.Discount
                    {
                        Type = discount.Type,
                        Value = discount.Value
                    });
                }
            }

            // Side effect: the "DocumentTransfer" cart's source branch is set to this order's
            // branch before the line is built.
            _cart.UpdateCartFromBranchId(order.FromBranchId, "DocumentTransfer");

            documentTransferCartLineItem = new Alvevo.Arclight.Base.Core.Models.Alvevo.DocumentTransferCartLineItem
            {
                Discounts = discounts,
                ImageUrl = lineItem.SelectedVariation?.GetSmallThumbnailImageUrl(),
                Quantity = isDocumentTransfer ? lineItem.QuantityToBeTransferred : lineItem.Quantity,
                Product = lineItem.Product,
                ProductAttributeOptions = _productIntegrity.GetFirstVisibleProductAttribute(lineItem.Product)?.Options,
                ProductAttributeOptionName = lineItem.ProductAttributeOptionName,
                ProductDisplayName = lineItem.ProductDisplayName,
                ProductId = lineItem.SelectedVariation?.Id ?? lineItem.Product.Id,
                ProductRegularPrice = lineItem.ProductRegularPrice,
                ProductSelectedAttributeOption = lineItem.ProductSelectedAttributeOption,
                ProductSku = lineItem.Product.Sku,
                ProductUnitPrice = lineItem.ProductUnitPrice,
                TaxClass = lineItem.Product.TaxClass,
                TaxRate = _taxService.GetTaxRate(lineItem.Product.TaxClass),
                UserId = order.UserId,
                Weight = lineItem.SelectedVariation?.Weight ?? decimal.Zero,
                Volume = lineItem.SelectedVariation?.Volume ?? decimal.Zero,
                BatchNumber = lineItem.BatchNumber,
                Status = lineItem.Status,
                FromBranchId = order.FromBranchId,
                UserIdBasedOnDocument = order.UserId,
                UntransferredQuantity = lineItem.UntransferredQuantity,
                LineItemIdBasedOnDocument = lineItem.LineItemId,
                OrderIdBasedOnDocument = order.Id,
                DocumentDateBasedOnDocument = DateTime.Now,
                DocumentNumber = string.IsNullOrEmpty(order.DocumentNumbersString) ? order.DocumentNumber ?? string.Empty : order.DocumentNumbersString ?? string.Empty,
                DocumentTypeBasedOnDocument = docType,
                PriceApprovalStatus = lineItem.PriceApprovalStatus,
                PriceApprovalType = lineItem.PriceApprovalType,
            };

            // A package parent is flagged as composite, and AnnotateCompositeChildrenCartItems
            // then annotates its child cart items against the same order.
            if (lineItem.IsPackageParent)
            {
                documentTransferCartLineItem.IsCompositeParent = true;
                AnnotateCompositeChildrenCartItems(order, documentTransferCartLineItem);
            }

            return documentTransferCartLineItem;
        }
    }
}
