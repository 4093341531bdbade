/*
 * Stores, for each supplier, a flag saying whether the latest payment-related orders have been
 * fetched, and four lists of document numbers: payments, invoices, credit notes and sales orders.
 * Every key is prefixed with the supplier's subdomain, and every read and write passes the same
 * shared name, which ClearOrderFetchingPreference also uses. UpdateRunningNumberBasedOnOrder asks
 * the order integrity service which document type an order is. It then reads that type's list,
 * appends the order's number and writes the whole list back.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class OrderFetchingManager : IOrderFetchingManager
    {
        /// <summary>
        /// Passed as the third argument to every preferences call and to Clear; unlike the other
        /// keys, it is never combined with the supplier prefix.
        /// </summary>
        private const String SharedLatestPaymentOrderFetchedKey = "SharedLatestPaymentOrderFetchedKey";
        private const String LatestPaymentOrderFetchedKey = "LatestPaymentOrderFetchedKey";
        private const String PaymentDocumentNumbersKey = "PaymentDocumentNumbersKey";
        private const String InvoiceDocumentNumbersKey = "InvoiceDocumentNumbersKey";
        private const String CreditNoteDocumentNumbersKey = "CreditNoteDocumentNumbersKey";
        private const String SalesOrderDocumentNumbersKey = "SalesOrderDocumentNumbersKey";

        private readonly IFastPreferencesService _preferences;

        private readonly IOrderIntegrityService _orderIntegrity;

        public OrderFetchingManager(IFastPreferencesService preferences, IOrderIntegrityService orderIntegrity)
        {
            _preferences = preferences;
            _orderIntegrity = orderIntegrity;
        }

        /// <summary>
        /// Returns false when nothing is stored yet for this supplier.
        /// </summary>
        public Boolean IsLatestPaymentRelatedOrdersFetched(Supplier supplier)
        {
            String key = GetSupplierSpecificKey(supplier, LatestPaymentOrderFetchedKey);
            return _preferences.Get(key, false, SharedLatestPaymentOrderFetchedKey);
        }

        public void SetIsLatestPaymentOrderFetched(Supplier supplier, Boolean isLatestPaymentOrderFetched)
        {
            String key = GetSupplierSpecificKey(supplier, LatestPaymentOrderFetchedKey);
            _preferences.Set(key, isLatestPaymentOrderFetched, SharedLatestPaymentOrderFetchedKey);
        }

        /// <summary>
        /// A slug other than the four listed is ignored and nothing is written. A matching slug
        /// replaces the stored list rather than merging into it.
        /// </summary>
        public void SetDocumentNumbers(Supplier supplier, IList<string> documentNumbers, string documentTypeSlug)
        {
            switch (documentTypeSlug)
            {
                case "payment":
                    SetPaymentDocumentNumbers(supplier, documentNumbers);
                    break;
                case "invoice":
                    SetInvoiceDocumentNumbers(supplier, documentNumbers);
                    break;
                case "credit_note":
                    SetCreditNoteDocumentNumbers(supplier, documentNumbers);
                    break;
                case "sales_order":
                    SetSalesOrderDocumentNumbers(supplier, documentNumbers);
                    break;
                default:
                    return;
            }
        }

        public void SetPaymentDocumentNumbers(Supplier supplier, IList<string> documentNumbers)
        {
            String key = GetSupplierSpecificKey(supplier, PaymentDocumentNumbersKey);
            _preferences.SetObject(key, documentNumbers, SharedLatestPaymentOrderFetchedKey);
        }

        public void SetInvoiceDocumentNumbers(Supplier supplier, IList<string> documentNumbers)
        {
            String key = GetSupplierSpecificKey(supplier, InvoiceDocumentNumbersKey);
            _preferences.SetObject(key, documentNumbers, SharedLatestPaymentOrderFetchedKey);
        }

        public void SetCreditNoteDocumentNumbers(Supplier supplier, IList<string> documentNumbers)
        {
            String key = GetSupplierSpecificKey(supplier, CreditNoteDocumentNumbersKey);
            _preferences.SetObject(key, documentNumbers, SharedLatestPaymentOrderFetchedKey);
        }

        public void SetSalesOrderDocumentNumbers(Supplier supplier, IList<string> documentNumbers)
        {
            String key = GetSupplierSpecificKey(supplier, SalesOrderDocumentNumbersKey);
            _preferences.SetObject(key, documentNumbers, SharedLatestPaymentOrderFetchedKey);
        }

        /// <summary>
        /// Returns the stored list, or a new empty list when none is stored, so
        /// UpdateRunningNumberBasedOnOrder can append without a null check. The other three getters
        /// follow the same pattern.
        /// </summary>
        public IList<String> GetPaymentDocumentNumbers(Supplier supplier)
        {
            String key = GetSupplierSpecificKey(supplier, PaymentDocumentNumbersKey);
            var paymentDocumentNumbers = _preferences.GetObject<IList<string>>(key, null, SharedLatestPaymentOrderFetchedKey);
            if (paymentDocumentNumbers != null)
            {
                return paymentDocumentNumbers;
            }
            else
            {
                IList<string> emptyDocumentNumbers = new List<string>();
                return emptyDocumentNumbers;
            }
        }

        public IList<string> GetInvoiceDocumentNumbers(Supplier supplier)
        {
            String key = GetSupplierSpecificKey(supplier, InvoiceDocumentNumbersKey);
            var invoiceDocumentNumbers = _preferences.GetObject<IList<string>>(key, null, SharedLatestPaymentOrderFetchedKey);
            if (invoiceDocumentNumbers != null)
            {
                return invoiceDocumentNumbers;
            }
            else
            {
                IList<string> emptyDocumentNumbers = new List<string>();
                return emptyDocumentNumbers;
            }
        }

        public IList<String> GetCreditNoteDocumentNumbers(Supplier supplier)
        {
            String key = GetSupplierSpecificKey(supplier, CreditNoteDocumentNumbersKey);
            var creditNoteDocumentNumbers = _preferences.GetObject<IList<string>>(key, null, SharedLatestPaymentOrderFetchedKey);
            if (creditNoteDocumentNumbers != null)
            {
                return creditNoteDocumentNumbers;
            }
            else
            {
                IList<string> emptyDocumentNumbers = new List<string>();
                return emptyDocumentNumbers;
            }
        }

        public IList<String> GetSalesOrderDocumentNumbers(Supplier supplier)
        {
            String key = GetSupplierSpecificKey(supplier, SalesOrderDocumentNumbersKey);
            var salesOrderDocumentNumbers = _preferences.GetObject<IList<string>>(key, null, SharedLatestPaymentOrderFetchedKey);
            if (salesOrderDocumentNumbers != null)
            {
                return salesOrderDocumentNumbers;
            }
            else
            {
                IList<string> emptyDocumentNumbers = new List<string>();
                return emptyDocumentNumbers;
            }
        }

        /// <summary>
        /// The number used is TemporaryReceiptNumber if non-empty, otherwise DocumentNumber.
        /// Invoices, credit notes and sales orders fall back further to their own id. No duplicate
        /// check is made, so applying the same order twice stores its number twice. A document type
        /// without a case leaves every list unchanged.
        /// </summary>
        public void UpdateRunningNumberBasedOnOrder(Supplier supplier, WpOrder order)
        {
            PaymentRelatedDocumentType documentType = _orderIntegrity.GetPaymentRelatedDocumentType(order);

            switch (documentType)
            {
                case PaymentRelatedDocumentType.Payment:
                    IList<String> paymentDocumentNumbers = GetPaymentDocumentNumbers(supplier);
                    // Payments have only two choices, so an empty DocumentNumber is appended as it
                    // is.
                    var paymentDocumentNumber = !String.IsNullOrEmpty(order.TemporaryReceiptNumber) ? order.TemporaryReceiptNumber : order.DocumentNumber;
                    paymentDocumentNumbers.Add(paymentDocumentNumber);
                    SetPaymentDocumentNumbers(supplier, paymentDocumentNumbers);
                    break;
                case PaymentRelatedDocumentType.Invoice:
                    IList<String> invoiceDocumentNumbers = GetInvoiceDocumentNumbers(supplier);
                    // Example: TemporaryReceiptNumber null, DocumentNumber empty and InvoiceId
                    // "42" give "42", which is appended to the invoice list.
                    String invoiceDocumentNumber = !String.IsNullOrEmpty(order.TemporaryReceiptNumber) ? order.TemporaryReceiptNumber : !String.IsNullOrEmpty(order.DocumentNumber) ? order.DocumentNumber : order.InvoiceId;
                    invoiceDocumentNumbers.Add(invoiceDocumentNumber);
                    SetInvoiceDocumentNumbers(supplier, invoiceDocumentNumbers);
                    break;
                case PaymentRelatedDocumentType.CreditNote:
                    IList<String> creditNoteDocumentNumbers = GetCreditNoteDocumentNumbers(supplier);
                    String creditNoteDocumentNumber = !String.IsNullOrEmpty(order.TemporaryReceiptNumber) ? order.TemporaryReceiptNumber : !String.IsNullOrEmpty(order.DocumentNumber) ? order.DocumentNumber : order.CreditNoteId;
                    creditNoteDocumentNumbers.Add(creditNoteDocumentNumber);
                    SetCreditNoteDocumentNumbers(supplier, creditNoteDocumentNumbers);
                    break;
                case PaymentRelatedDocumentType.SalesOrder:
                    IList<String> salesOrderDocumentNumbers = GetSalesOrderDocumentNumbers(supplier);
                    String salesOrderDocumentNumber = !String.IsNullOrEmpty(order.TemporaryReceiptNumber) ? order.TemporaryReceiptNumber : !String.IsNullOrEmpty(order.DocumentNumber) ? order.DocumentNumber : order.SalesOrderId;
                    salesOrderDocumentNumbers.Add(salesOrderDocumentNumber);
                    SetSalesOrderDocumentNumbers(supplier, salesOrderDocumentNumbers);
                    break;
            }
        }

        /// <summary>
        /// Clears whatever the preferences service holds under the shared name, which is where the
        /// flag and lists of every supplier are written, not only one supplier's.
        /// </summary>
        public void ClearOrderFetchingPreference()
        {
            _preferences.Clear(SharedLatestPaymentOrderFetchedKey);
        }

        /// <summary>
        /// Example: subdomain "acme" with PaymentDocumentNumbersKey gives
        /// "acme.PaymentDocumentNumbersKey". Subdomain is read directly, so a null supplier throws
        /// a NullReferenceException.
        /// </summary>
        private static String GetSupplierSpecificKey(Supplier supplier, String key)
        {
            return $"{supplier.Subdomain}.{key}";
        }
    }
}
