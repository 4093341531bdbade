/*
 * Works out document number formats and temporary numbers for sales orders, invoices, credit notes
 * and payments, and allocates payments and credit notes against outstanding invoices. Formats come
 * from the user's last-number entries when delayed generation is on, and otherwise from the
 * payment settings. Document items are sorted, and KnockOff spreads amounts over them in that
 * order. ToPaymentOrder then sorts the same way again, so the parallel id and amount lists on the
 * payment order line up with the knock-off results. The two Update methods use those parallel
 * lists to lower local outstanding and unapplied balances and write the orders back through the
 * repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services.Comparer;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.ExtensionMethods;
using Supplier = Alvevo.Arclight.Base.Core.Models.Alvevo.Supplier;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class InvoicePaymentService : IInvoicePaymentService
    {
        /// <summary>
        /// Placeholder token inside a number format; ResolveAgentCodeVariable replaces every
        /// occurrence of it with the rep's agent code.
        /// </summary>
        private const string AgentCodeVariable = "[agentCode]";

        private readonly IAppConfigurationService _appConfiguration;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly IRunningNumberParserService _runningNumber;
        private readonly IOrderFetchingManager _orderFetchingManager;
        private readonly IOrderRepository _orderRepository;
        private readonly IOrderIntegrityService _orderIntegrity;

        public InvoicePaymentService(IAppConfigurationService appConfiguration, ISessionService session, ISettingsService settings, IRunningNumberParserService runningNumber, IOrderFetchingManager orderFetchingManager, IOrderRepository orderRepository, IOrderIntegrityService orderIntegrity)
        {
            _appConfiguration = appConfiguration;
            _session = session;
            _settings = settings;
            _runningNumber = runningNumber;
            _orderFetchingManager = orderFetchingManager;
            _orderRepository = orderRepository;
            _orderIntegrity = orderIntegrity;
        }

        /// <summary>
        /// Delayed formats apply only when both the cloud-version-2 check and the cart setting are
        /// true. The single &amp; evaluates IsCloudVersion2 even when the setting is false. A
        /// matching user entry wins for every type. Otherwise invoices, credit notes and payments
        /// fall back to their payment-settings format, while sales orders have no fallback and
        /// yield an empty string.
        /// </summary>
        public string GetDocumentNumberGenerationFormat(PaymentRelatedDocumentType documentType)
        {
            var enableDelayedDocumentNumberGeneration = _settings.CloudSettings.SettingsCart?.EnableDelayedUploadDocuments ?? false;
            var enableDelayedDocumentNumberGenerationForCloud2 = _settings.IsCloudVersion2(_settings.CloudSettings) & enableDelayedDocumentNumberGeneration;

            var documentNumberFormat = string.Empty;
            if (enableDelayedDocumentNumberGenerationForCloud2)
            {
                // Check if we've retrieved any settings and if yes,
                // provide the appropriate format if available.
                var lastDocumentNumbers = _session.CurrentUser.LastDocumentNumbers;
                if (!lastDocumentNumbers.IsNullOrEmpty())
                {
                    // The user's stored entries are keyed by slug, so the enum is mapped to the
                    // same text before searching; only the first entry with that slug is used.
                    var documentTypeSlug = ToDocumentTypeSlug(documentType);
                    var foundDocumentNumberSetting = lastDocumentNumbers.FirstOrDefault(i => i.DocumentType.Equals(documentTypeSlug));
                    if (foundDocumentNumberSetting != null)
                    {
                        documentNumberFormat = foundDocumentNumberSetting.Format;
                    }
                }
            }

            // Example: for an Invoice with no matching user entry, documentNumberFormat stays
            // empty and the SettingsPayment InvoiceNumberFormat is returned.
            return documentType switch
            {
                PaymentRelatedDocumentType.SalesOrder => documentNumberFormat,
                PaymentRelatedDocumentType.Invoice => !string.IsNullOrEmpty(documentNumberFormat) ? documentNumberFormat : _settings.CloudSettings.SettingsPayment.InvoiceNumberFormat,
                PaymentRelatedDocumentType.CreditNote => !string.IsNullOrEmpty(documentNumberFormat) ? documentNumberFormat : _settings.CloudSettings.SettingsPayment.CreditNoteNumberFormat,
                PaymentRelatedDocumentType.Payment => !string.IsNullOrEmpty(documentNumberFormat) ? documentNumberFormat : _settings.CloudSettings.SettingsPayment.TemporaryReceiptNumberFormat,
                PaymentRelatedDocumentType.NotRelated => string.Empty,
                _ => string.Empty
            };
        }

        private string ToDocumentTypeSlug(PaymentRelatedDocumentType paymentRelatedDocumentType)
        {
            return paymentRelatedDocumentType switch
            {
                PaymentRelatedDocumentType.SalesOrder => "sales_order",
                PaymentRelatedDocumentType.Payment => "payment",
                PaymentRelatedDocumentType.Invoice => "invoice",
                PaymentRelatedDocumentType.CreditNote => "credit_note",
                _ => string.Empty
            };
        }

        /// <summary>
        /// Returns null when no format exists for the type, which makes a sales order without a
        /// stored user entry produce no number. With app-side generation on, the latest orders of
        /// that type are fetched and cached first, so the running-number parser can derive the next
        /// temporary number from them. If that fetch did not mark the supplier as fetched,
        /// InvoiceIdException is thrown rather than issuing a number. With generation off, the
        /// format itself is returned with the agent code filled in.
        /// </summary>
        public async Task<string> GetDocumentNumberAsync(Supplier supplier, WpUser user, PaymentRelatedDocumentType documentType)
        {
            var idNumberFormat = GetDocumentNumberGenerationFormat(documentType);
            if (idNumberFormat.IsNullOrEmpty())
            {
                return null;
            }

            if (_settings.CloudSettings.SettingsPayment.EnableAppDocumentNumberGeneration)
            {
                if (documentType is PaymentRelatedDocumentType.SalesOrder or PaymentRelatedDocumentType.Invoice or PaymentRelatedDocumentType.CreditNote or PaymentRelatedDocumentType.Payment)
                {
                    // Fetching is limited to the requested type, so only that document series is
                    // refreshed before numbering.
                    await _orderRepository.FetchAndCacheLatestPaymentRelatedOrdersAsync(supplier, user, new[] { documentType });
                }
                else
                {
                    await _orderRepository.FetchAndCacheLatestPaymentRelatedOrdersAsync(supplier, user);
                }
                // Numbering depends on the fetch having completed for this supplier. Issuing a
                // number from a stale cache would risk duplicating numbers already used.
                if (_orderFetchingManager.IsLatestPaymentRelatedOrdersFetched(supplier))
                {
                    return _runningNumber.GetOfflineTemporaryNumber(idNumberFormat, documentType);
                }

                throw new InvoiceIdException();
            }

            return ResolveAgentCodeVariable(idNumberFormat);
        }

        /// <summary>
        /// Only reps supply an agent code, namely the first one listed. For everyone else agentCode
        /// is null, and string.Replace with a null replacement removes the token. Example:
        /// "INV-[agentCode]-" becomes "INV-A7-" for a rep whose first code is A7, and "INV--" for a
        /// non-rep.
        /// </summary>
        private string ResolveAgentCodeVariable(string numberFormat)
        {
            var agentCode = _appConfiguration.IsRep ? _session.CurrentUser.AgentCodes?.FirstOrDefault() : null;
            numberFormat = numberFormat.Replace(AgentCodeVariable, agentCode);
            return numberFormat;
        }

        /// <summary>
        /// When app-side generation is off, the method returns true at once. Otherwise the order's
        /// document type decides which stored number (temporary receipt, invoice id or credit note
        /// id) is compared with the current format for that type. Any other type sets the flag to
        /// true.
        /// </summary>
        public bool IsProperDocumentNumberAnnotated(WpOrder order)
        {
            if (!_settings.CloudSettings.SettingsPayment.EnableAppDocumentNumberGeneration)
            {
                return true;
            }

            var isIncorrect = false;
            var paymentRelatedDocumentType = _orderIntegrity.GetPaymentRelatedDocumentType(order);
            switch (paymentRelatedDocumentType)
            {
                case PaymentRelatedDocumentType.Payment:
                {
                    var tempReceiptNumberFormat = GetDocumentNumberGenerationFormat(PaymentRelatedDocumentType.Payment);
                    isIncorrect = order.TemporaryReceiptNumber != tempReceiptNumberFormat;
                    break;
                }
                case PaymentRelatedDocumentType.Invoice:
                {
                    var tempInvoiceIdFormat = GetDocumentNumberGenerationFormat(PaymentRelatedDocumentType.Invoice);
                    isIncorrect = order.InvoiceId != tempInvoiceIdFormat;
                    break;
                }
                case PaymentRelatedDocumentType.CreditNote:
                {
                    var tempCreditNoteIdFormat = GetDocumentNumberGenerationFormat(PaymentRelatedDocumentType.CreditNote);
                    isIncorrect = order.CreditNoteId != tempCreditNoteIdFormat;
                    break;
                }
                default:
                {
                    isIncorrect = true;
                    break;
                }
            }

            return isIncorrect;
        }

        /// <summary>
        /// Picks the repository query by type, with every type other than Invoice and CreditNote
        /// treated as payments carrying a temporary receipt number. It then keeps at most the 20
        /// most recently created orders.
        /// </summary>
        private IList<WpOrder> GetPaymentRelatedOrders(Supplier supplier, PaymentRelatedDocumentType documentType)
        {
            IList<WpOrder> orders;
            switch (documentType)
            {
                case PaymentRelatedDocumentType.Invoice:
                {
                    orders = _orderRepository.GetInvoiceOrders(supplier);
                    break;
                }
                case PaymentRelatedDocumentType.CreditNote:
                {
                    orders = _orderRepository.GetCreditNoteDocuments(supplier);
                    break;
                }
                default:
                {
                    orders = _orderRepository.GetPaymentOrdersWithTemporaryReceiptNumber(supplier);
                    break;
                }
            }

            return orders
                .OrderByDescending(o => o.CreatedAt)
                .Take(20)
                .ToList();
        }

        /// <summary>
        /// Allocates greedily: each owed document, in due-date order, takes as much as it can from
        /// the paying-with items in turn, which come existing credit notes first and the new
        /// payment last. Example: invoices of 100 and 50 against a payment of 120 give knock-offs
        /// of 100 and 20, and the payment records 120. The sorted lists change only the order of
        /// allocation.
        /// </summary>
        public void KnockOff(IList<DocumentItemViewModel> payingForDocumentItems, IList<DocumentItemViewModel> payingWithDocumentItems)
        {
            payingForDocumentItems = SortPayingForDocumentItems(payingForDocumentItems);
            payingWithDocumentItems = SortPayingWithDocumentItems(payingWithDocumentItems);

            // Reset first as we'll not be using compounding calculations.
            foreach (var payingForDocumentItem in payingForDocumentItems)
            {
                payingForDocumentItem.KnockedOffAmount = decimal.Zero;
            }
            foreach (var payingWithDocumentItem in payingWithDocumentItems)
            {
                payingWithDocumentItem.KnockedOffAmount = decimal.Zero;
            }

            foreach (var payingForDocumentItem in payingForDocumentItems)
            {
                foreach (var payingWithDocumentItem in payingWithDocumentItems)
                {
                    // Remaining balances use the discounted outstanding amount, so an invoice with
                    // an early-payment discount needs less than its raw outstanding to be settled.
                    var payingForRemainingOutstanding = payingForDocumentItem.DiscountedOutstandingAmount - payingForDocumentItem.KnockedOffAmount;
                    if (payingForRemainingOutstanding == 0)
                    {
                        continue;
                    }

                    var payingWithRemainingOutstanding = payingWithDocumentItem.DiscountedOutstandingAmount - payingWithDocumentItem.KnockedOffAmount;
                    if (payingWithRemainingOutstanding == 0)
                    {
                        continue;
                    }

                    // The smaller of the two remainders is moved, so neither side is ever
                    // allocated past its own discounted outstanding amount.
                    var maxKnockOffAmount = Math.Min(payingForRemainingOutstanding, payingWithRemainingOutstanding);
                    payingForDocumentItem.KnockedOffAmount += maxKnockOffAmount;
                    payingWithDocumentItem.KnockedOffAmount += maxKnockOffAmount;
                }
            }
        }

        /// <summary>
        /// The new payment sorts after all existing documents (key 1 against 0). Credit notes are
        /// therefore used up before fresh money, and ties on the local calendar date are broken by
        /// document number.
        /// </summary>
        public IList<DocumentItemViewModel> SortHaveDocumentItems(IList<DocumentItemViewModel> documentItems)
        {
            // Sorting is done using date.
            return documentItems.OrderBy(i => i.IsNewPayment ? 1 : 0)
                .ThenBy(i => i.Date.ToLocalTime().Date).ThenBy(i => i.DocumentNumber).ToList();
        }

        public IList<DocumentItemViewModel> SortPayingForDocumentItems(IList<DocumentItemViewModel> documentItems)
        {
            return SortOweDocumentItems(documentItems);
        }

        public IList<DocumentItemViewModel> SortPayingWithDocumentItems(IList<DocumentItemViewModel> documentItems)
        {
            return SortHaveDocumentItems(documentItems);
        }

        /// <summary>
        /// Sorts by local due date, then by document number. When any item is a proforma invoice,
        /// the list is sorted again in place with PaymentDocumentComparer. List.Sort is not stable,
        /// so the due-date order is not guaranteed to survive for items that comparer treats as
        /// equal.
        /// </summary>
        public IList<DocumentItemViewModel> SortOweDocumentItems(IList<DocumentItemViewModel> documentItems)
        {
            // Sorting is done using due date.
            var sortedDocumentItems = documentItems.OrderBy(i => i.DueDate.ToLocalTime().Date).ThenBy(i => i.DocumentNumber)
                .ToList();

            if (sortedDocumentItems.Any(i => i.IsProformaInvoice))
            {
                sortedDocumentItems.Sort(new PaymentDocumentComparer());
            }

            return sortedDocumentItems;
        }

        /// <summary>
        /// Sorts both lists the same way KnockOff does, so the index order of the id, amount and
        /// external-number lists matches the allocation. The new payment is taken out of the
        /// paying-with list, so every remaining item is a credit note. Example: a payment of 120
        /// with 100 knocked off gives an unapplied amount of 20, stored in both unapplied fields.
        /// </summary>
        public WpOrder ToPaymentOrder(string currencyCode, string currencySymbol, WpUser currentUser,
            IList<DocumentItemViewModel> payingForDocumentItems, IList<DocumentItemViewModel> payingWithDocumentItems,
            string temporaryReceiptNumberFormat, WpUser user)
        {
            payingForDocumentItems = SortPayingForDocumentItems(payingForDocumentItems);
            payingWithDocumentItems = SortPayingWithDocumentItems(payingWithDocumentItems);
            var newPayment = payingWithDocumentItems.FirstOrDefault(i => i.IsNewPayment);
            // Only the first item flagged as a new payment supplies payment details; without one,
            // the payment and knocked-off amounts default to zero.
            payingWithDocumentItems = payingWithDocumentItems.Where(i => !i.IsNewPayment).ToList();

            var paymentAmount = newPayment?.OutstandingAmount ?? decimal.Zero;
            var knockedOffAmount = newPayment?.KnockedOffAmount ?? decimal.Zero;
            var unappliedAmount = paymentAmount - knockedOffAmount;
            var hasCreditNoteKnockoffs = payingWithDocumentItems.Any();
            var paymentMethod = newPayment?.PaymentMethod;

            // Ids and amounts are written as parallel lists aligned by index. The Update methods
            // below rely on that alignment when they look up the deduction for each document.
            var paymentOrder = new WpOrder
            {
                ChequeDate = newPayment?.PaymentDate,
                ChequeNumber = newPayment?.ChequeNumber,
                CurrencyCode = currencyCode,
                CurrencySymbol = currencySymbol,
                CreatedBy = WpOrder.GetCreatedByString(currentUser),
                KnockedOffInvoiceStatusSlug = payingForDocumentItems.Any(i => i.IsProformaInvoice) ? "proforma-invoice" : "invoice",
                KnockedOffCreditNoteAmounts = payingWithDocumentItems.Select(i => i.KnockedOffAmount).ToList(),
                KnockedOffCreditNoteIds = payingWithDocumentItems.Select(i => i.DocumentNumber).ToList(),
                KnockedOffInvoiceAmounts = payingForDocumentItems.Select(i => i.KnockedOffAmount).ToList(),
                KnockedOffInvoiceIds = payingForDocumentItems.Select(i => i.DocumentNumber).ToList(),
                KnockedOffInvoiceExternalDocumentNumber = payingForDocumentItems.Select(i => i.ExternalDocumentNumber).ToList(),
                KnockedOffCreditNoteExternalDocumentNumber = payingWithDocumentItems.Select(i => i.ExternalDocumentNumber).ToList(),
                InvoiceEarlyPaymentDiscounts = payingForDocumentItems.Select(i => i.TotalAmountDiscountedAfterKnockOff).ToList(),
                PaymentAmount = paymentAmount,
                PaymentMethodName = paymentMethod != null ? AppResourceUtil.TranslateToAmericanEnglishIfPossible(paymentMethod.Name) : AppResourceUtil.TranslateToAmericanEnglishIfPossible(newPayment?.PaymentMethodName),
                PaymentMethodSlug = paymentMethod?.Slug ?? newPayment?.PaymentMethodSlug,
                PaymentValueDate = newPayment?.ValueDate,
                StatusSlug = GetStatusSlug(paymentMethod, hasCreditNoteKnockoffs),
                TemporaryReceiptNumber = temporaryReceiptNumberFormat,
                DocumentNumber = _settings.CloudSettings.SettingsPayment.EnableAppDocumentNumberGeneration ? temporaryReceiptNumberFormat : null,
                CustomFieldUnappliedAmount = unappliedAmount,
                UnappliedAmountFromOfflineLocal = unappliedAmount,
            };

            paymentOrder.UserId = user.Id;
            paymentOrder.User = user;
            paymentOrder.BillingAddress = user.BillingAddress;

            // Only reps and super reps stamp their first agent code and full name on the payment.
            if (currentUser.IsRepOrSuperRep)
            {
                paymentOrder.AgentCode = currentUser?.AgentCodes?.FirstOrDefault();
                paymentOrder.AgentName = currentUser?.GetFullName();
            }

            paymentOrder.GenerateUniqueIdBasedOnCurrentTime();
            paymentOrder.GenerateUniqueReferenceRandomly();
            return paymentOrder;
        }

        /// <summary>
        /// Approval is required when the payment method asks for it, or when credit notes were
        /// knocked off and the credit-notes-only approval setting is on. With no payment method,
        /// only the credit-note rule can require approval.
        /// </summary>
        private string GetStatusSlug(IPaymentMethod paymentMethod, bool hasCreditNoteKnockoffs)
        {
            var requireApproval = paymentMethod?.IsApprovalRequired() ?? false;
            if (hasCreditNoteKnockoffs && _settings.CloudSettings.SettingsPayment.EnableInvoicePaymentCreditNotesOnlyApprovalRequest)
            {
                requireApproval = true;
            }

            return requireApproval ? "payment-to-appro" : "payment";
        }

        /// <summary>
        /// Only the first scheme, in list order, that shares any price tag with the customer is
        /// evaluated, and its item list is returned at once. The comparison date is the subject
        /// date or today, whichever is later. Within that scheme, the first item still valid in
        /// list order is marked applied, later valid items are marked valid but not applied, and
        /// expired items are marked neither. No matching scheme gives an empty list.
        /// </summary>
        public IList<WpCloudSettingsPaymentDiscountSchemeItems> GetEarlyPaymentDiscountItems(IList<string> customerPriceTags,
            DateTime documentDate, bool getAppliedOnly = false, DateTime? subjectDate = null)
        {
            var schemeItems = _settings.CloudSettings.SettingsPayment.EarlyPaymentDiscountSchemes;
            var foundSchemeItem = new List<WpCloudSettingsPaymentDiscountSchemeItems>();
            var foundNearestSchemeItem = false;
            if (schemeItems != null)
            {
                foreach (var scheme in schemeItems)
                {
                    foreach (var priceTag in scheme.PriceTags)
                    {
                        if (customerPriceTags.Contains(priceTag))
                        {
                            var now = (subjectDate ?? DateTime.Now.Date);
                            // A subject date in the past is raised to today, so an item that has
                            // already expired cannot be reported as valid.
                            now = now > DateTime.Now.Date ? now : DateTime.Now.Date;
                            foreach (var discountsItem in scheme.DiscountsItems)
                            {
                                // Example: a document dated 10 January with a 30-day item must be
                                // paid before 9 February. Under the end-of-month scheme type, that
                                // date is moved to the last day of February.
                                var payBeforeDateTime = documentDate.AddDays(discountsItem.Days).Date;
                                if (scheme.DiscountSchemeType == "within_n_days_since_invoice_date_rounded_to_end_of_month")
                                {
                                    payBeforeDateTime = new DateTime(payBeforeDateTime.Year, payBeforeDateTime.Month, DateTime.DaysInMonth(payBeforeDateTime.Year, payBeforeDateTime.Month));
                                }

                                var schemeItem = discountsItem;
                                schemeItem.PayBeforeDateTime = payBeforeDateTime;
                                if (now < payBeforeDateTime)
                                {
                                    schemeItem.IsValid = true;
                                    if (!foundNearestSchemeItem)
                                    {
                                        foundNearestSchemeItem = true;
                                        schemeItem.IsApplied = true;
                                        foundSchemeItem.Add(schemeItem);
                                        // With getAppliedOnly, the list holds just the applied
                                        // item. If no item in the matched scheme is valid, the
                                        // full list of invalid items is returned instead.
                                        if (getAppliedOnly)
                                        {
                                            return foundSchemeItem;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        schemeItem.IsApplied = false;
                                        foundSchemeItem.Add(schemeItem);
                                    }
                                }
                                else
                                {
                                    schemeItem.IsValid = false;
                                    schemeItem.IsApplied = false;
                                    foundSchemeItem.Add(schemeItem);
                                }
                            }
                            return foundSchemeItem;
                        }
                    }
                }
            }
            return foundSchemeItem;
        }

        /// <summary>
        /// The discount percentage comes from the applied scheme item for the customer's price tags
        /// and the document date, and is zero when none applies. Selection depends on the
        /// knock_off_payments permission.
        /// </summary>
        public DocumentItemViewModel ConvertToOweDocumentItemViewModel(WpOrder order, bool isSelected, bool isEnabled, string documentDescription)
        {
            var schemeItems = GetEarlyPaymentDiscountItems(order.User.PriceTags, order.GetDocumentDate());
            var schemeItem = schemeItems?.FirstOrDefault(i => i.IsApplied);
            var earlyPaymentDiscountPercentage = schemeItem != null ? schemeItem.DiscountValue : decimal.Zero;
            var canSelect = _session.CurrentUser.Can("knock_off_payments");

            var documentItemViewModel = new DocumentItemViewModel
            {
                IsSelected = isSelected,
                CanSelect = canSelect,
                IsEnabled = isEnabled,
                CurrencySymbol = _settings.CurrencySymbol,
                Date = order.GetDocumentDate(),
                DocumentNumber = order.GetInvoiceNumber(),
                ExternalDocumentNumber = order.ExternalDocumentNumber,
                DueDate = order.GetDueDate(),
                IsOverdue = order.IsOverdue(),
                Order = order,
                OutstandingAmount = order.Outstanding,
                DocumentTotal = order.DocumentTotal,
                EarlyPaymentDiscountPercentage = earlyPaymentDiscountPercentage,
                DocumentDescription = documentDescription
            };
            // This is set after the initializer because it reads DiscountedOutstandingAmount from
            // the object just built. It records how much the discount removes from the outstanding
            // amount.
            documentItemViewModel.DiscountedAmount = order.Outstanding - documentItemViewModel.DiscountedOutstandingAmount;

            return documentItemViewModel;
        }

        /// <summary>
        /// For a credit note, the unapplied amount is what it can still contribute, so it becomes
        /// the outstanding amount that KnockOff draws from.
        /// </summary>
        public DocumentItemViewModel ConvertToHaveDocumentItemViewModel(WpOrder order)
        {
            var canSelect = _session.CurrentUser.Can("knock_off_payments");

            return new DocumentItemViewModel
            {
                CanSelect = canSelect,
                CurrencySymbol = order.CurrencySymbol,
                Date = order.GetDocumentDate(),
                DocumentNumber = order.GetCreditNoteNumber(),
                ExternalDocumentNumber = order.ExternalDocumentNumber,
                Order = order,
                OutstandingAmount = order.UnappliedAmount,
                IsHaveDocument = true
            };
        }

        /// <summary>
        /// Builds the item for money being paid now. IsNewPayment makes the sorting place it after
        /// existing credit notes and lets ToPaymentOrder pick it out. Its date is UTC now, which
        /// the sort converts to local time.
        /// </summary>
        public DocumentItemViewModel ConvertToHaveDocumentItemViewModel(decimal paymentAmount, DateTime? valueDate, IPaymentMethod paymentMethod, string currencySymbol)
        {
            return new DocumentItemViewModel
            {
                CanSelect = true,
                CurrencySymbol = currencySymbol,
                Date = DateTime.UtcNow,
                IsNewPayment = true,
                IsSelected = true,
                OutstandingAmount = paymentAmount,
                PaymentMethod = paymentMethod,
                ValueDate = valueDate,
                IsHaveDocument = true
            };
        }

        /// <summary>
        /// Each credit note is matched by document number or credit note id against the knocked-off
        /// ids. Its deduction is taken from the amount at the same index, because ToPaymentOrder
        /// built the two lists in parallel. With duplicate ids, IndexOf returns only the first
        /// position. Every credit note passed in is upserted afterwards, whether or not it matched.
        /// </summary>
        public void UpdateCreditNotesUnappliedAmountInLocalDatabase(Supplier supplier, IList<WpOrder> creditNotes, IList<string> knockedOffCreditNotesIds, IList<decimal> knockedOffCreditNoteAmounts)
        {
            if (creditNotes.IsNullOrEmpty())
            {
                return;
            }

            for (var index = 0; index < creditNotes.Count; index++)
            {
                var creditNote = creditNotes[index];
                var invoiceId = knockedOffCreditNotesIds.FirstOrDefault(i => i == creditNote.DocumentNumber || i == creditNote.CreditNoteId);
                if (!invoiceId.IsNullOrEmpty())
                {
                    var index1 = knockedOffCreditNotesIds.IndexOf(invoiceId);
                    var deduction = knockedOffCreditNoteAmounts.SafeGet(index1);
                    // The base is the locally tracked unapplied amount if one exists, and
                    // otherwise the server custom field. The result never goes below zero: 50
                    // minus 70 gives 0.
                    var newOutstanding = (creditNote.UnappliedAmountFromOfflineLocal ?? creditNote.CustomFieldUnappliedAmount) - deduction;
                    creditNote.UnappliedAmountFromOfflineLocal = newOutstanding < decimal.Zero ? decimal.Zero : newOutstanding;
                    // Pending orders that exist only offline are also updated in the offline store
                    // with a "Pending" status, alongside the upsert below.
                    if (creditNote.IsPendingOrder)
                    {
                        _orderRepository.UpdateOfflineOrder(supplier, creditNote, "Pending");
                    }
                }
            }

            _orderRepository.UpsertOrders(supplier, creditNotes);
        }

        /// <summary>
        /// Mirrors the credit-note update for invoices. The deduction at the matching index lowers
        /// the locally tracked outstanding amount, or the custom-field outstanding when nothing is
        /// tracked, with zero as the floor. Pending orders are updated offline and all invoices are
        /// upserted.
        /// </summary>
        public void UpdateInvoicesOutstandingInLocalDatabase(Supplier supplier, IList<WpOrder> invoices, IList<string> knockedOffInvoiceIds, IList<decimal> knockedOffInvoiceAmounts)
        {
            if (invoices.IsNullOrEmpty())
            {
                return;
            }

            for (var index = 0; index < invoices.Count; index++)
            {
                var invoice = invoices[index];
                var invoiceId = knockedOffInvoiceIds.FirstOrDefault(i => i == invoice.DocumentNumber || i == invoice.InvoiceId);
                if (!invoiceId.IsNullOrEmpty())
                {
                    var index1 = knockedOffInvoiceIds.IndexOf(invoiceId);
                    var deduction = knockedOffInvoiceAmounts.SafeGet(index1);
                    var newOutstanding = (invoice.OutstandingFromOfflineLocal ?? invoice.CustomFieldOutstanding) - deduction;
                    invoice.OutstandingFromOfflineLocal = newOutstanding < decimal.Zero ? decimal.Zero : newOutstanding;
                    if (invoice.IsPendingOrder)
                    {
                        _orderRepository.UpdateOfflineOrder(supplier, invoice, "Pending");
                    }
                }
            }

            _orderRepository.UpsertOrders(supplier, invoices);
        }
    }
}
