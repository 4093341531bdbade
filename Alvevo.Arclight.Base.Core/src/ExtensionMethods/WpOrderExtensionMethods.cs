/*
 * Derives dates, document numbers and display text from an order. The due date is the document
 * date plus Terms days, and the creation date stands in when no document date is set. Overdue
 * checks and day deltas build on that due date. Document numbers prefer a non-blank DocumentNumber
 * and otherwise fall back to the type-specific id. Billing details fall back from the order's own
 * address to its user's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngleSharp.Text;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.ExtensionMethods;

namespace Alvevo.Arclight.Base.Core.ExtensionMethods
{
    public static class WpOrderExtensionMethods
    {

        public static DateTime GetDocumentDate(this WpOrder order)
        {
            return order.DocumentDate ?? order.CreatedAt;
        }

        public static DateTime GetDueDate(this WpOrder order)
        {
            return order.GetDocumentDate().AddDays(order.Terms);
        }

        public static int GetDueDateDeltaDays(this WpOrder order)
        {
            // The result is positive once the due date has passed: due on the 10th with today the
            // 13th gives 3. Time of day is ignored.
            return (DateTime.Now.Date - order.GetDueDate().Date).Days;
        }

        public static int GetDocumentDateDeltaDays(this WpOrder order)
        {
            return (DateTime.Now.Date - order.GetDocumentDate().Date).Days;
        }

        public static string GetCreditNoteNumber(this WpOrder order)
        {
            return !string.IsNullOrWhiteSpace(order.DocumentNumber) ? order.DocumentNumber : order.CreditNoteId;
        }

        public static string GetInvoiceNumber(this WpOrder order)
        {
            return !string.IsNullOrWhiteSpace(order.DocumentNumber) ? order.DocumentNumber : order.InvoiceId;
        }

        public static string GetPaymentNumber(this WpOrder order, bool canFallbackToTemporaryReceiptNumber = false)
        {
            if (!string.IsNullOrWhiteSpace(order.DocumentNumber))
            {
                return order.DocumentNumber;
            }
            if (!string.IsNullOrWhiteSpace(order.PaymentId))
            {
                return order.PaymentId;
            }
            // Without the flag, a missing document number and payment id yield null. With it, the
            // temporary receipt number is tried, then the not-applicable text.
            if (!canFallbackToTemporaryReceiptNumber)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(order.TemporaryReceiptNumber))
            {
                return order.TemporaryReceiptNumber;
            }
            return AppResource.NotApplicable;
        }

        public static string GetSalesOrderNumber(this WpOrder order)
        {
            return !string.IsNullOrWhiteSpace(order.DocumentNumber) ? order.DocumentNumber : order.SalesOrderId;
        }

        public static bool IsOverdue(this WpOrder order)
        {
            // Orders with nothing outstanding are never overdue, whatever their due date.
            return order.Outstanding > decimal.Zero && order.IsOverdueAgainstADate(DateTime.Today);
        }

        public static bool IsOverdueAgainstADate(this WpOrder order, DateTime date)
        {
            // Comparing against midnight of the given date makes an order overdue only from the
            // day after its local due day.
            if (order.GetDueDate().ToLocalTime() < date.Date)
            {
                // Proforma invoices are never overdue, and a null status counts as not proforma.
                return !(order.StatusSlug ?? "").Equals("proforma-invoice");
            }
            return false;
        }

        public static string GetSummary(this WpOrder order)
        {
            var content = string.Empty;
            if (order.LineItems != null)
            {
                foreach (var lineItem in order.LineItems)
                {
                    content += lineItem.GetSummary();
                }
            }

            content += "\n";
            // Payment and loan-payment statuses get the paying-for-invoice text after the total.
            content += WpOrderStatuses.PaymentAndLoanPaymentStatusSlugs.Contains(order.StatusSlug, StringComparison.Ordinal)
                ? $"{AppResource.Total} {order.GetTotal():N2}{AppResource.PayingForInvoice}\n"
                : $"{AppResource.Total} {order.GetTotal():N2}\n";

            return content;
        }
        
        public static bool IsCreatedBy(this WpOrder order, WpUser user)
        {
            return order != null && user != null && order.CreatedByEmail == user.Email;
        }

        public static string GetDisplayDocumentNumbers(this WpOrder order, bool shouldIncludeOrderId = false)
        {
            if (order.IsDraftOrder)
            {
                // Drafts show the negated id, so id -12 displays as #12, and no other numbers are
                // added.
                return $"{AppResource.DraftOrder} #{-order.Id}";
            }

            var documentNos = new List<string>();

            var coupon = order.RedeemedCoupon;
            // When the order id is requested, a redeemed coupon takes its place, pending orders
            // show the negated id, and other orders show the plain id. Without the flag, only a
            // coupon is listed.
            if (shouldIncludeOrderId)
            {
                if (coupon != null)
                {
                    var couponCode = $"{coupon.Id} - {coupon.Code}";

                    documentNos.Add(couponCode);
                }
                else if (order.IsPendingOrder)
                {
                    documentNos.Add($"{AppResource.PendingOrder} #{-order.Id}");
                }
                else
                {
                    documentNos.Add($"#{order.Id}");
                }
            }
            else if (coupon != null)
            {
                var couponCode = $"{coupon.Id} - {coupon.Code}";

                documentNos.Add(couponCode);
            }

            var docNo = order.DocumentNumber?.Trim() ?? "";
            // A document number equal to the order id counts as absent, and all four type-specific
            // ids are listed instead. The payment slot prefers PaymentId over the temporary
            // receipt number.
            if (!string.IsNullOrEmpty(docNo) && docNo != order.Id.ToString())
            {
                documentNos.Add(docNo);
            }
            else
            {
                documentNos.Add(order.CreditNoteId);
                documentNos.Add(order.InvoiceId);
                documentNos.Add((!string.IsNullOrWhiteSpace(order.PaymentId)) ? order.PaymentId : order.TemporaryReceiptNumber);
                documentNos.Add(order.SalesOrderId);
            }
            // Distinct drops repeated entries before they are joined with " / ".
            return documentNos.Distinct().SafeJoin(" / ", true);
        }

        public static string GetBillingAddressCompany(this WpOrder order)
        {
            var address = order.BillingAddress?.Company;
            if (string.IsNullOrWhiteSpace(address))
            {
                // The user's billing company is used only when the order's own company is blank or
                // missing.
                address = order.User.BillingAddress?.Company;
            }
            return address;
        }

        public static string GetBillingAddressString(this WpOrder order)
        {
            var address = order.BillingAddress?.ToAddressOnlyString();
            if (string.IsNullOrWhiteSpace(address))
            {
                address = order.User.BillingAddress?.ToAddressOnlyString();
            }
            return address;
        }

        public static string GetDisplayCreatedBy(this WpOrder order)
        {
            // Blank or placeholder emails are hidden and only the name is shown. Otherwise the
            // name and email go on two lines, or the email appears alone when the name is blank.
            if (string.IsNullOrWhiteSpace(order.CreatedByEmail) || EmailUtil.IsPlaceholder(order.CreatedByEmail))
            {
                return order.CreatedByName;
            }

            if (!string.IsNullOrWhiteSpace(order.CreatedByName))
            {
                return $"{order.CreatedByName}\n{order.CreatedByEmail}";
            }

            return order.CreatedByEmail;
        }

        internal static bool IsStockItemAssembly(this WpOrder order)
        {
            // A null order or status becomes an empty string, matched case-insensitively against
            // the stock item assembly statuses.
            var statusSlug = order?.StatusSlug ?? "";
            return WpOrderStatuses.StockItemAssemblyStatuses.Contains(statusSlug, StringComparison.OrdinalIgnoreCase);
        }
    }
}
