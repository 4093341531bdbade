/*
 * Handles how a cart is paid. For the "Invoice" document type it keeps two lists:
 * MultiPaymentMethodItems holds every stored document item, and DisplayMultiPaymentMethodItems
 * shows each new payment as its own row, with all other items folded into one summary row. These
 * lists are loaded from the cart by CartName, changed through the payment selection screen or by
 * removal, and written back to the cart after each change. For other document types a single
 * prompt payment method and an optional value date are read from the cart, defaulted and stored.
 * The cart's document items round-trip through the two converter methods. Line items for the cart
 * are also built here.
 */
using MvvmCross.Commands;
using System;
using System.Collections.Generic;
using MvvmCross.ViewModels;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Essentials;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.SharedLibrary.Models;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Humanizer;
using System.Collections.ObjectModel;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Builds a cart line item from a cart row. Id and SerialNumbers are always copied, and
        /// each optional field is copied only when its matching CanAddLineItem flag is on. Fields
        /// that are left out stay at the CartLineItem defaults.
        /// </summary>
        CartLineItem CartLineItemFactoryWithoutBatchNumber(CartItemViewModel item, string packageParentId = null, bool forceFillPackageParentId = false)
        {
            var cartLineItem = new CartLineItem
            {
                Id = item.CartItemId,
                SerialNumbers = item.SerialNumbers,
            };

            if (CanAddLineItemRemark)
                cartLineItem.Remark = item.Remark;

            if (CanAddLineItemToLocation)
                cartLineItem.ToLocation = item.ToLocation;

            if (CanAddLineItemReturnReason)
                cartLineItem.ReturnReason = item.ReturnReason;

            if (CanAddLineItemShippingAddress)
                cartLineItem.ShippingAddress = item.ShippingAddress;

            // A null or empty parent id is normally skipped. forceFillPackageParentId writes it
            // anyway, so the caller can set an explicit null or empty value.
            if (string.IsNullOrEmpty(packageParentId) == false || forceFillPackageParentId)
                cartLineItem.PackageParentId = packageParentId;

            // The three incoterm values and the trade agreement model are copied as one group
            // under a single flag.
            if (CanAddLineItemIncoterm)
            {
                cartLineItem.SelectedIncotermType = item.SelectedIncotermType;
                cartLineItem.SelectedIncotermFrom = item.SelectedIncotermFrom;
                cartLineItem.SelectedIncotermTo = item.SelectedIncotermTo;
                cartLineItem.TradeAgreementValidationModel = item.TradeAgreementValidationModel;
            }

            return cartLineItem;
        }

        /// <summary>
        /// Rebuilds both payment lists from the cart. Outside "Invoice" mode both lists are left as
        /// they are.
        /// </summary>
        void InitializeMultiPaymentMethods()
        {
            if (SelectedDocumentType != "Invoice")
                return;

            var docItems = _cart.GetCartMultiPaymentMethods(CartName);
            // When nothing is stored, both lists are reset to empty rather than null, because
            // later code calls Sum, Add and Remove on them.
            if (docItems.IsNullOrEmpty())
            {
                MultiPaymentMethodItems = new List<DocumentItemViewModel>();
                DisplayMultiPaymentMethodItems = new ObservableCollection<DocumentItemViewModel>();
                return;
            }

            var convertedDocItems = docItems.Select(ConvertToDocumentItemViewModel).ToList();
            var multiPaymentMethodItems = convertedDocItems.Where(i => !i.IsNewPayment).ToList();
            // The display rows come from a second conversion, so they are separate instances from
            // those in MultiPaymentMethodItems. This is why RemovePaymentMethodAsync matches items
            // by Date and amount instead of by reference.
            var displayMultiPaymentMethodItems = docItems.Select(ConvertToDocumentItemViewModel).Where(i => i.IsNewPayment).ToList();

            // Every item that is not a new payment is folded into one summary row. For example,
            // two items with amounts 30 and 20 and numbers A and B become one row showing 50 and
            // "A,B". The row's IsNewPayment is left false, which RemovePaymentMethodAsync relies
            // on to remove the whole group.
            if (multiPaymentMethodItems.IsNullOrEmpty() == false)
            {
                var newPaymentDocumentItemViewModel = new DocumentItemViewModel
                {
                    CurrencySymbol = multiPaymentMethodItems.First().CurrencySymbol,
                    OutstandingAmount = multiPaymentMethodItems.Sum(i => i.OutstandingAmount),
                    DisplayDocumentDetails = string.Join(",", multiPaymentMethodItems.Select(i => i.DocumentNumber)),
                    IsHaveDocument = true
                };
                displayMultiPaymentMethodItems.Add(newPaymentDocumentItemViewModel);
            }

            // The full list keeps new payments and the folded items together, in the order the
            // cart stored them.
            MultiPaymentMethodItems = convertedDocItems.ToList();
            DisplayMultiPaymentMethodItems = displayMultiPaymentMethodItems.ToObservableCollection();
        }

        /// <summary>
        /// Writes the current multi-payment list to the cart in "Invoice" mode. Prompt payment is
        /// switched off there, and null is passed for the single method and value date.
        /// </summary>
        void UpdateMultiPaymentMethodsToCart()
        {
            if (SelectedDocumentType != "Invoice")
                return;

            IsPaymentSupported = false;
            var multiPayment = MultiPaymentMethodItems;
            // A null or empty list is saved as an empty list, and null entries are skipped.
            var selectedDocumentItems = multiPayment.IsNullOrEmpty() ? new() : multiPayment.Where(i => i != null).Select(ConvertToDocumentItem).ToList();
            _cart.UpdateCartPaymentMethod(selectedDocumentItems, null, null, CartName);
        }

        /// <summary>
        /// Chooses between the two payment modes. "Invoice" only saves the multi-payment list. Any
        /// other type settles on a single prompt method.
        /// </summary>
        void UpdatePaymentMethodAndMultiPaymentMethods()
        {
            if (SelectedDocumentType == "Invoice")
            {
                UpdateMultiPaymentMethodsToCart();
                return;
            }

            // Prompt payment needs both the cart's support and the cloud setting. If either is
            // off, or the cart has no customer, the stored method is cleared.
            IsPaymentSupported = _cart.IsPaymentSupported(CartName) && Settings.CloudSettings.SettingsPayment.EnablePromptPayment;

            var customer = _cart.GetCartCustomer(CartName);

            if (!IsPaymentSupported || customer == null)
            {
                _cart.UpdateCartPaymentMethod(null, null, null, CartName);
                return;
            }

            var cartPaymentInformation = _cart.GetCartPaymentInformation(CartName);
            var paymentMethod = cartPaymentInformation.PaymentMethod;
            var paymentValueDate = cartPaymentInformation.PaymentValueDate;

            // A method already stored in the cart is kept as it is. Only when none is stored is
            // the customer's preferred prompt method picked and written back.
            if (paymentMethod == null)
            {
                paymentMethod = _paymentMethodFactory.GetPreferredPaymentMethod(PaymentMode.Prompt, customer);
                //set default value date if payment method is invoice financing
                if (paymentMethod is IInvoiceFinancingProvider provider && paymentValueDate is null)
                {
                    // For invoice financing, the default value date is derived from a single due
                    // date: the provider's next payment date counted from today.
                    var defaultNextPaymentDate = provider.GetNextPaymentDate(DateTime.Today);
                    List<DateTime> dueDates = new() { defaultNextPaymentDate };
                    paymentValueDate = provider.GetDefaultValueDate(dueDates);
                }
                _cart.UpdateCartPaymentMethod(null, paymentMethod, paymentValueDate, CartName);
            }

            // The properties are set in both cases, so they mirror the cart whether the method was
            // stored or just defaulted.
            PaymentMethod = paymentMethod;
            PaymentValueDate = paymentValueDate;
        }

        /// <summary>
        /// A field-for-field copy from the view model to the stored document item. It mirrors
        /// ConvertToDocumentItemViewModel, so a field added to one must be added to the other or it
        /// is lost when the cart is saved and reloaded.
        /// </summary>
        DocumentItem ConvertToDocumentItem(DocumentItemViewModel item)
        {
            return new DocumentItem
            {
                CanSelect = item.CanSelect,
                PaymentDate = item.PaymentDate,
                ChequeNumber = item.ChequeNumber,
                CurrencySymbol = item.CurrencySymbol,
                Date = item.Date,
                DocumentNumber = item.DocumentNumber,
                DueDate = item.DueDate,
                ValueDate = item.ValueDate,
                IsNewPayment = item.IsNewPayment,
                IsOverdue = item.IsOverdue,
                IsSelected = item.IsSelected,
                KnockedOffAmount = item.KnockedOffAmount,
                Order = item.Order,
                OutstandingAmount = item.OutstandingAmount,
                PaymentMethodName = item.PaymentMethodName,
                PaymentMethodSlug = item.PaymentMethodSlug,
                SvgIconPath = item.SvgIconPath,
                ProofOfPaymentImageFile = item.ProofOfPaymentImageFile,
                ProofOfPaymentImageUrl = item.ProofOfPaymentImageUrl,
                DocumentDescription = item.DocumentDescription,
                EarlyPaymentDiscountPercentage = item.EarlyPaymentDiscountPercentage,
                DocumentTotal = item.DocumentTotal,
                DiscountedAmount = item.DiscountedAmount,
                IsHaveDocument = item.IsHaveDocument,
                DisplayDocumentDetails = item.DisplayDocumentDetails
            };
        }

        /// <summary>
        /// A field-for-field copy from the stored document item to the view model, used when
        /// InitializeMultiPaymentMethods reloads from the cart.
        /// </summary>
        DocumentItemViewModel ConvertToDocumentItemViewModel(DocumentItem item)
        {
            return new DocumentItemViewModel()
            {
                CanSelect = item.CanSelect,
                PaymentDate = item.PaymentDate,
                ChequeNumber = item.ChequeNumber,
                CurrencySymbol = item.CurrencySymbol,
                Date = item.Date,
                DocumentNumber = item.DocumentNumber,
                DueDate = item.DueDate,
                ValueDate = item.ValueDate,
                IsNewPayment = item.IsNewPayment,
                IsOverdue = item.IsOverdue,
                IsSelected = item.IsSelected,
                KnockedOffAmount = item.KnockedOffAmount,
                Order = item.Order,
                OutstandingAmount = item.OutstandingAmount,
                PaymentMethodName = item.PaymentMethodName,
                PaymentMethodSlug = item.PaymentMethodSlug,
                SvgIconPath = item.SvgIconPath,
                ProofOfPaymentImageFile = item.ProofOfPaymentImageFile,
                ProofOfPaymentImageUrl = item.ProofOfPaymentImageUrl,
                DocumentDescription = item.DocumentDescription,
                EarlyPaymentDiscountPercentage = item.EarlyPaymentDiscountPercentage,
                DocumentTotal = item.DocumentTotal,
                DiscountedAmount = item.DiscountedAmount,
                IsHaveDocument = item.IsHaveDocument,
                DisplayDocumentDetails = item.DisplayDocumentDetails
            };
        }

        /// <summary>
        /// Opens the selection screen for a single prompt payment. Cancelling leaves PaymentMethod
        /// and PaymentValueDate unchanged.
        /// </summary>
        void SelectPaymentMethod() =>
            RunInBackground(async () =>
            {

                // In direct or white-label setups the signed-in user pays; otherwise the cart's
                // customer does. The same user is used to list the methods and is passed to the
                // screen.
                var payingUser = AppConfiguration.IsDirectOrWhiteLabel
                    ? Session.CurrentUser
                    : _cart.GetCartCustomer(CartName);
                var possiblePaymentMethods = _paymentService.GetPaymentMethods(PaymentMode.Prompt, payingUser);
                await EnsureSingleNavigationAsync(async () =>
                {
                    var result = await Navigation.Navigate<SelectPaymentMethodViewModel, SelectPaymentMethodParameter, SelectPaymentMethodResult>(new SelectPaymentMethodParameter
                    {
                        CurrencySymbol = CurrencySymbol,
                        PossiblePaymentMethods = possiblePaymentMethods,
                        PreferredPaymentMethod = PaymentMethod ?? possiblePaymentMethods.FirstOrDefault(),
                        Total = Total,
                        PaymentMode = PaymentMode.Prompt,
                        InvoiceDueDates = null,
                        PayingUser = payingUser
                    });

                    if (result == null)
                        return;

                    PaymentMethod = result.PaymentMethod;
                    PaymentValueDate = result.ValueDate;
                });
            });

        /// <summary>
        /// Opens the selection screen to add one delayed payment or a set of credit notes to the
        /// invoice payments. Only methods that need no approval are offered.
        /// </summary>
        void AddMultiPaymentMethod() =>
            RunInBackground(async () =>
            {
                var payingUser = _cart.GetCartCustomer(CartName);
                var possiblePaymentMethods = _paymentMethodFactory.GetNoApprovalRequiredPaymentMethods(PaymentMode.Delayed, payingUser).ToList();

                // The due date is the current UTC time plus the customer's credit terms, counted
                // in days.
                var dueDates = new List<DateTime>
                {
                    DateTime.UtcNow.AddDays(payingUser.CreditTerms),
                };

                // Despite its name, this holds the amount still uncovered. It is the discounted
                // total minus what the current items already cover, floored at zero. For example,
                // a total of 100 with items of 30 and 20 gives 50, and items adding up to 120 give
                // 0.
                var alreadyPaidMethodsTotal = TotalAfterDiscount - MultiPaymentMethodItems.Sum(i => i.OutstandingAmount);
                var minimumTotalAmountToPay = alreadyPaidMethodsTotal <= 0 ? 0 : alreadyPaidMethodsTotal;

                await EnsureSingleNavigationAsync(async () =>
                {
                    var result = await Navigation.Navigate<SelectPaymentMethodViewModel, SelectPaymentMethodParameter, SelectPaymentMethodResult>(new SelectPaymentMethodParameter
                    {
                        ToAddCreditNotesAsOption = true,
                        CurrencySymbol = CurrencySymbol,
                        PossiblePaymentMethods = possiblePaymentMethods,
                        PreferredPaymentMethod = PaymentMethod ?? possiblePaymentMethods.FirstOrDefault(),
                        Total = minimumTotalAmountToPay,
                        PaymentMode = PaymentMode.Delayed,
                        InvoiceDueDates = dueDates,
                        PayingUser = payingUser
                    });

                    if (result == null)
                        return;

                    await HandlePaymentMethodSelectionAsync(result);
                });
            });

        /// <summary>
        /// Applies a selection from the screen. It returns true when the lists changed and false on
        /// null input, no method, a failed transaction or an unsupported method.
        /// </summary>
        async Task<bool> HandlePaymentMethodSelectionAsync(SelectPaymentMethodResult result)
        {
            if (result == null)
                return false;

            // check if adding credit notes
            if (result.SelectedCreditNotes.IsNullOrEmpty() == false)
            {
                //add credit notes as options
                var creditNotes = MultiPaymentMethodItems.Where(i => i.IsNewPayment).ToList();
                // Picking credit notes replaces the earlier credit-note choice. Only new payments
                // are kept before the new notes are appended.
                creditNotes.AddRange(result.SelectedCreditNotes);

                // The old summary row is dropped with the other folded items and rebuilt from the
                // new notes only, the same way InitializeMultiPaymentMethods builds it.
                var displayList = DisplayMultiPaymentMethodItems.Where(i => i.IsNewPayment).ToList();
                var documentItemViewModel = new DocumentItemViewModel
                {
                    CurrencySymbol = result.SelectedCreditNotes.First().CurrencySymbol,
                    OutstandingAmount = result.SelectedCreditNotes.Sum(i => i.OutstandingAmount),
                    DisplayDocumentDetails = string.Join(",", result.SelectedCreditNotes.Select(i => i.DocumentNumber)),
                    IsHaveDocument = true
                };
                displayList.Add(documentItemViewModel);

                MultiPaymentMethodItems = creditNotes;
                DisplayMultiPaymentMethodItems = displayList.ToObservableCollection();

                await HandlePostAddMultiPaymentMethodAsync();
                return true;
            }
            else //Add Payment Method
            {
                var selectedPayment = result.PaymentMethod;
                if (selectedPayment == null)
                    return false;

                // Only BaseRepDelayedPaymentMethod can create a payment here. Its flow returns the
                // new item, which is added to the lists.
                if (selectedPayment is BaseRepDelayedPaymentMethod payment)
                {
                    //Delayed Payment
                    var transactionResult = await payment.ExecuteCreateNewPaymentMethodFlowAsync(
                        result.Amount,
                        CurrencySymbol,
                        result.ValueDate);

                    if (transactionResult.IsFailed)
                    {
                        // The error message is shown only when it has text. The method returns
                        // false either way.
                        if (!string.IsNullOrEmpty(transactionResult.Exception.Message))
                        {
                            await Dialog.AlertAsync(AppResource.PaymentFailed + ". Error: " + transactionResult.Exception.Message);
                        }
                        return false;
                    }

                    // The list changes run through RunInForeground. Here the same instance goes
                    // into both lists, so until the next reload a removal finds it in both.
                    RunInForeground(() => {
                        var newDocumentItemViewModel = transactionResult.Value;
                        newDocumentItemViewModel.IsHaveDocument = true;
                        // The icon, name and slug are copied from the attached PaymentMethod.
                        // ConvertToDocumentItem carries these fields and not the method object.
                        newDocumentItemViewModel.SvgIconPath = newDocumentItemViewModel.PaymentMethod.SvgIconPath;
                        newDocumentItemViewModel.PaymentMethodName = newDocumentItemViewModel.PaymentMethod.Name;
                        newDocumentItemViewModel.PaymentMethodSlug = newDocumentItemViewModel.PaymentMethod.Slug;
                        MultiPaymentMethodItems.Add(newDocumentItemViewModel);
                        DisplayMultiPaymentMethodItems.Add(newDocumentItemViewModel);
                    });

                    await HandlePostAddMultiPaymentMethodAsync();
                }
                else
                {
                    await Dialog.AlertAsync(AppResource.ThisPaymentMethodIsNotSupported);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The refresh shared by adding and removing. The amounts are recalculated and the user is
        /// fetched again before the list is saved to the cart and the order is validated through
        /// the API.
        /// </summary>
        async Task HandlePostAddMultiPaymentMethodAsync()
        {
            await RaisePropertyChanged(() => HasPaymentMethodItems);
            CalculatePaymentNeededToPayAndExceededAmount();
            await FetchLatestUserToCheckCreditLimitAsync();
            UpdateMultiPaymentMethodsToCart();
            SaveCheckoutAddonThenValidateOrderViaApi();
        }

        /// <summary>
        /// Asks for confirmation before removing a row. A new payment is named by its method, and
        /// the summary row is called a credit note.
        /// </summary>
        async Task RemovePaymentMethodAsync(DocumentItemViewModel documentItem)
        {
            var paymentName = documentItem.IsNewPayment ? documentItem.PaymentMethodName : AppResource.CreditNote;
            var dialogResult = await Dialog.ConfirmAsync(
                string.Format(AppResource.DeleteNewPaymentConfirmationMessage, $"\"{paymentName}\""),
                AppResource.DeletePaymentMethod);

            if (!dialogResult)
                return;

            DisplayMultiPaymentMethodItems.Remove(documentItem);
            // The summary row stands for every item that is not a new payment, so removing it
            // removes all of them from the full list.
            if (!documentItem.IsNewPayment)
            {
                var displayMultiPaymentMethodItems = MultiPaymentMethodItems.Where(i => i.IsNewPayment).ToList();
                MultiPaymentMethodItems = displayMultiPaymentMethodItems;
            }
            else
            {
                // Display rows may be separate instances from the full list, so a new payment is
                // found by its Date and OutstandingAmount. When two payments share both values,
                // the first match is the one removed. If there is no match, only the display row
                // goes.
                var itemToRemove = MultiPaymentMethodItems.FirstOrDefault(i => i.Date == documentItem.Date && i.OutstandingAmount == documentItem.OutstandingAmount);
                if (itemToRemove is not null)
                {
                    MultiPaymentMethodItems.Remove(itemToRemove);
                }
            }

            // Both notifications are raised before the shared refresh runs.
            await RaisePropertyChanged(() => MultiPaymentMethodItems);
            await RaisePropertyChanged(() => HasPaymentMethodItems);
            await HandlePostAddMultiPaymentMethodAsync();
        }

        /// <summary>
        /// Returns false when any link in the settings chain is null, as well as when the flag
        /// itself is off.
        /// </summary>
        public bool IsCustomDiscountEnable { get { return Settings.CloudSettings?.SettingsDocument?.CustomDiscount?.IsCustomDiscountEnabled == true; } }
    }
}
