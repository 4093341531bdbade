using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Provides methods to fetch, cache and analyse credit approval related orders for suppliers.
    /// </summary>
    public class CreditApprovalService : ICreditApprovalService
    {
        private readonly Repositories.IOrderRepository _orderRepository;
        private readonly ISettingsService _settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreditApprovalService"/> class.
        /// </summary>
        /// <param name="orderRepository">The order repository.</param>
        /// <param name="settings">The settings service.</param>
        public CreditApprovalService(Repositories.IOrderRepository orderRepository, ISettingsService settings)
        {
            _orderRepository = orderRepository;
            _settings = settings;
        }

        /// <summary>
        /// Checks whether an order status is a credit approval warning status.
        /// </summary>
        /// <param name="orderStatusSlug">The order status slug.</param>
        /// <returns><c>true</c> when the status represents a credit approval warning; otherwise <c>false</c>.</returns>
        public bool IsCreditApproval(string orderStatusSlug) => WpOrderStatuses.SalesOrderStatusSlugs.Contains(orderStatusSlug) && orderStatusSlug == _settings.CloudSettings.SettingsCreditControl.UserCreditLimitExceededWarnOrderStatus;

        /// <summary>
        /// Fetches and caches the last six months of customer orders for a supplier.
        /// </summary>
        /// <param name="supplier">The supplier.</param>
        /// <param name="userId">The customer id.</param>
        public async Task FetchAndCacheCreditApprovalsAsync(Models.Alvevo.Supplier supplier, int userId)
        {
            await _orderRepository.FetchAndCacheCustomerOrdersByDateFromCachedApiV4WithoutReloadingHistoryPageAsync(supplier, userId, SixMonthsAgo, DateTime.Now.Date);
        }

        /// <summary>
        /// Builds the credit approval data items for the customer by pairing invoices with the payments that knocked them off.
        /// </summary>
        /// <param name="supplier">The supplier.</param>
        /// <param name="userId">The customer id.</param>
        /// <returns>The credit approval data items.</returns>
        public List<CreditApprovalDataItemViewModel> GetCreditApprovals(Models.Alvevo.Supplier supplier, int userId)
        {
            // The window is 183 days back from today's date at midnight, so it stands in for six
            // months without calendar arithmetic; invoices are filtered by document date against
            // the same bound used for fetching.
            var invoices = _orderRepository.GetCreditApprovalRelatedOrders(supplier).Where(order => order.UserId == userId && order.GetDocumentDate() >= SixMonthsAgo);

            var payments = _orderRepository.GetPaymentOrders(supplier, SixMonthsAgo, DateTime.Now.Date).Where(order => order.UserId == userId);

            var allCreditApprovals = new List<CreditApprovalDataItemViewModel>();

            // This query is deferred and is re-enumerated for every invoice in the loop below, so
            // the pairing work repeats per invoice; materialising it changes cost but not results.
            var paymentKeyValuePairs = payments.SelectMany(payment => payment.KnockedOffInvoiceIds.Select(invoiceId =>
            {
                // A payment can name an invoice outside the six-month window or for another
                // customer; such ids find no invoice and are dropped by the filter below.
                var invoiceAssociatedWithPayment = invoices.FirstOrDefault(x => x.DocumentNumber == invoiceId);
                return PaymentKeyByInvoiceOrder(invoiceAssociatedWithPayment, payment);
            }).Where(keyValuePair =>
            {
                return keyValuePair.Key != null && keyValuePair.Value != null;
            }));

            foreach (var invoice in invoices)
            {
                // When several payments knocked off the same invoice, the one with the latest
                // document date wins, since that is the date the invoice became fully settled.
                var paymentToCreditApprovalInvoice = paymentKeyValuePairs.Where(inv => inv.Key.Id == invoice.Id).OrderByDescending(x => x.Value.GetDocumentDate()).FirstOrDefault();
                // A payment date is kept only if the invoice has nothing outstanding; a part-paid
                // invoice keeps its payment id and timeliness but gets no payment date, so its
                // colour is judged against today.
                DateTime? paymentDateWhenPaid = !paymentToCreditApprovalInvoice.Equals(default(KeyValuePair<WpOrder, WpOrder>)) && invoice.Outstanding <= 0 ? paymentToCreditApprovalInvoice.Value.GetDocumentDate() : (DateTime?)null;
                allCreditApprovals.Add(new CreditApprovalDataItemViewModel
                {
                    PaymentId = paymentToCreditApprovalInvoice.Equals(default(KeyValuePair<WpOrder, WpOrder>)) ? (int?)null : paymentToCreditApprovalInvoice.Value.Id,
                    Invoice = invoice,
                    PaymentTimelinessAgainstOverdueDateInDays = paymentToCreditApprovalInvoice.Equals(default(KeyValuePair<WpOrder, WpOrder>)) ? (int?)null : GetPaymentTimelinessInDays(paymentToCreditApprovalInvoice.Key, paymentToCreditApprovalInvoice.Value),
                    PaymentDate = paymentDateWhenPaid,
                    IsPaidColor = GetIsPaidColor(invoice, paymentDateWhenPaid)
                });
            }

            return allCreditApprovals;
        }

        /// <summary>
        /// Computes a human readable average payment timeliness text and average days across paid or overdue invoices.
        /// </summary>
        /// <param name="items">The credit approval data items.</param>
        /// <returns>A tuple with the localized text and the average days.</returns>
        public (string AveragePaymentTimelinessText, double AveragePaymentTimelinessDays) GetAveragePaymentTimelinessTextAndAverageDays(List<CreditApprovalDataItemViewModel> items)
        {
            // Returns "not applicable" with 0 days when no item is paid or past due, or when no
            // item has a payment at all, so an average of unpaid overdue invoices alone is never
            // shown.
            if (!items.Where(x => x.PaymentId != null || x.Invoice.GetDueDate() < DateTime.Today).Any() || items.All(item => item.PaymentId == null))
            {
                return (Resources.AppResource.NotApplicable, 0);
            }

            var averagePaymentTimelinessDays = GetAveragePaymentTimeliness(items);
            return (GetVariableDaysAppResourceText(averagePaymentTimelinessDays), averagePaymentTimelinessDays);
        }

        /// <summary>
        /// Converts credit approval data items to their presentation items.
        /// </summary>
        /// <param name="items">The credit approval data items.</param>
        /// <param name="currencySymbol">The supplier currency symbol.</param>
        /// <returns>An observable collection of presentation items.</returns>
        public ObservableCollection<CreditApprovalItemViewModel> ToCreditApprovalItems(List<CreditApprovalDataItemViewModel> items, string currencySymbol) => items.Select((item, index) => ToCreditApprovalItem(item, index, currencySymbol)).ToObservableCollection();

        /// <summary>
        /// Formats the customer credit limit text for the supplier.
        /// </summary>
        /// <param name="outstanding">The outstanding amount.</param>
        /// <param name="creditLimit">The credit limit.</param>
        /// <param name="currencySymbol">The supplier currency symbol.</param>
        /// <returns>The formatted text.</returns>
        public string GetCreditLimitText(decimal outstanding, decimal creditLimit, string currencySymbol) => $"{SharedLibrary.Utils.CurrencyUtil.GetValueWithCurrency(outstanding, currencySymbol)}/{SharedLibrary.Utils.CurrencyUtil.GetValueWithCurrency(creditLimit, currencySymbol)}";

        /// <summary>
        /// Evaluated on every access, so a call spanning midnight can see two different bounds.
        /// </summary>
        private DateTime SixMonthsAgo => DateTime.Now.Date - TimeSpan.FromDays(183);

        private double GetAveragePaymentTimeliness(List<CreditApprovalDataItemViewModel> items)
        {
            var paymentAsTodayDate = DateTime.Today;
            // Unpaid overdue invoices count as paid today, so they add their current days past
            // due; for example, due 10 days ago with no payment contributes 10, and a payment 3
            // days early contributes -3. The filter matches the guard in the caller, so Average
            // never sees an empty sequence.
            return items.Where(x => x.PaymentId != null || x.Invoice.GetDueDate() < DateTime.Today).Average(x => x.PaymentTimelinessAgainstOverdueDateInDays != null ? x.PaymentTimelinessAgainstOverdueDateInDays.GetValueOrDefault() : (paymentAsTodayDate - x.Invoice.GetDueDate()).Days);
        }

        private KeyValuePair<WpOrder, WpOrder> PaymentKeyByInvoiceOrder(WpOrder invoice, WpOrder payment)
        {
            // A null invoice becomes a pair of nulls, which the caller's filter removes; the log
            // line lists every invoice id on the payment, not just the missing one.
            if (invoice == null)
            {
                Console.WriteLine($"Invoices paid with payment #{payment.Id} -> invoice_payment_details doesn't exists and is not found in the invoice orders! " +
                    $"These invoice details are {Newtonsoft.Json.JsonConvert.SerializeObject(payment.KnockedOffInvoiceIds)}");

                return new KeyValuePair<WpOrder, WpOrder>(null, null);
            }

            return new KeyValuePair<WpOrder, WpOrder>(invoice, payment);
        }

        private int GetPaymentTimelinessInDays(WpOrder invoice, WpOrder payment)
        {
            // Both dates are truncated to midnight so the time of day cannot shift the count;
            // positive means late, negative early, zero on the due date.
            return (payment.GetDocumentDate().Date - invoice.GetDueDate().Date).Days;
        }

        private string GetVariableDaysAppResourceText(double days)
        {
            // Picks singular or plural wording by magnitude, so 1 and -1 use the single-day texts
            // and 0.5 also reads as "day"; the number is shown unsigned with at most one decimal,
            // e.g. -2.25 becomes "2.3" with early wording.
            return string.Format(days == 0 ? Resources.AppResource.OnTime : Math.Abs(days) > 1 ?
                                days > 0 ? Resources.AppResource.VariableDaysLate : Resources.AppResource.VariableDaysEarly :
                                days > 0 ? Resources.AppResource.VariableDayLate : Resources.AppResource.VariableDayEarly, $"{Math.Abs(days):0.#}");
        }

        private CreditApprovalItemViewModel ToCreditApprovalItem(CreditApprovalDataItemViewModel item, int index, string currencySymbol)
        {
            return new CreditApprovalItemViewModel
            {
                IdForView = index,
                PaymentId = item.PaymentId,
                PaymentTimelinessStatus = GetPaymentTimelinessTextForInvoice(item.PaymentTimelinessAgainstOverdueDateInDays, item.IsPaidColor),
                IsPaidColor = item.IsPaidColor,
                InvoiceDocumentDate = item.Invoice.GetDocumentDate(),
                InvoiceDocumentNumber = item.Invoice.DocumentNumber,
                InvoiceDueDate = item.Invoice.GetDueDate(),
                InvoiceTotalText = SharedLibrary.Utils.CurrencyUtil.GetValueWithCurrency(item.Invoice.GetTotal(), currencySymbol),
            };
        }

        private string GetPaymentTimelinessTextForInvoice(int? daysInInt, InvoiceCurrentPaymentStatus isPaidColor)
        {
            var daysText = string.Empty;
            if (daysInInt != null)
            {
                daysText = $" ({GetVariableDaysAppResourceText(daysInInt.Value)})";
            }

            // An overdue invoice with no matched payment reads just "Overdue" rather than "Paid"
            // without days.
            if (daysInInt == null && isPaidColor.Equals(InvoiceCurrentPaymentStatus.OverdueOrLatePayment))
                return Resources.AppResource.Overdue;

            return isPaidColor switch
            {
                InvoiceCurrentPaymentStatus.OverdueOrLatePayment => $"{Resources.AppResource.Paid}{daysText}",
                InvoiceCurrentPaymentStatus.Outstanding => Resources.AppResource.Outstanding,
                InvoiceCurrentPaymentStatus.Paid => $"{Resources.AppResource.Paid}{daysText}",
                _ => $"{Resources.AppResource.Paid}{daysText}",
            };
        }

        private InvoiceCurrentPaymentStatus GetIsPaidColor(WpOrder invoice, DateTime? paymentDate)
        {
            // With no payment date the invoice is judged overdue against today, so an unpaid
            // invoice past its due date shows as overdue or late.
            paymentDate ??= DateTime.Today;

            return !invoice.IsOverdueAgainstADate(paymentDate.GetValueOrDefault()) ?
                invoice.Outstanding <= 0 ?
                    InvoiceCurrentPaymentStatus.Paid :
                    InvoiceCurrentPaymentStatus.Outstanding
                : InvoiceCurrentPaymentStatus.OverdueOrLatePayment;
        }
    }
}
