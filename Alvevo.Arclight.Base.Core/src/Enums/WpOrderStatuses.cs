/*
 * Holds the status slugs the store's web service uses for order, stock, payment, reward and
 * price-approval documents, groups them into arrays that callers test membership against, and
 * turns slugs and enums into display labels. The price-approval helpers form a loop:
 * GetPriceApprovalStatusSlug turns a PriceApprovalStatus into a slug,
 * GetPriceApprovalStatusTypeBasedOnStatusSlug turns that slug back into the same value, and the
 * name, colour and line-item methods read the slug from a PriceApprovalStatusModel.
 * GetTripSummaryOrderStatusList reads the cloud settings and GetDefaultStatusFromOrder reads an
 * order; no method keeps state between calls. The arrays are shared by every caller: readonly
 * fixes only the reference, so an element written through one caller is seen by all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Resources;
using Humanizer;

namespace Alvevo.Arclight.Base.Core.Enums
{
    /// <summary>
    /// Status slugs as the store's web service sends them, plus groupings used to filter documents
    /// by type and state.
    /// </summary>
    public static class WpOrderStatuses
    {
        /// <summary>
        /// Each value is used as a const, so the string switches below and the grouping arrays
        /// compare against it directly; changing a value changes what every lookup and group
        /// matches, and the switches match it case-sensitively.
        /// </summary>
        public const string StockItemAssemblyStatusSlug = "stock-item-assembly"; //Stock - Item Assembly
        public const string TemporaryStockItemAssemblyStatusSlug = "temporary-stock-item-assembly"; //Stock - Temporary Item Assembly
        /// <summary>
        /// Redeemed, expired and used are coupon states: GetDefaultStatusFromOrder labels all
        /// three, and ConstantValues.CouponPastStatuses uses expired and used to move a coupon to
        /// the past tab.
        /// </summary>
        public const string RedeemedStatusSlug = "redeemed";
        public const string ExpiredStatusSlug = "expired";
        public const string UsedStatusSlug = "used";
        /// <summary>
        /// Processing is the only member of TestingStatusSlugs and also starts
        /// SalesOrderStatusSlugs.
        /// </summary>
        public const string ProcessingStatusSlug = "processing";
        public const string CompletedStatusSlug = "completed";
        /// <summary>
        /// The name says pending payment, but the value is the bare word "pending".
        /// </summary>
        public const string PendingPaymentStatusSlug = "pending";
        /// <summary>
        /// Shared with the price-approval helpers: the colour, line-item, slug, name and enum
        /// lookups below all test or return this value, so changing it changes price approval too.
        /// </summary>
        public const string ApprovedStatusSlug = "approved";
        public const string CancelledStatusSlug = "cancelled";
        public const string CentralPurchaseOrderStatusSlug = "central-po";
        public const string ConfirmedStatusSlug = "confirmed";
        public const string CompletedPickupStatusSlug = "completed-pickup";
        public const string GoodsReceivedActionRequiredStatusSlug = "goods-received-ar";
        public const string GoodsReceivedStatusSlug = "goods-received";
        public const string QuotationStatusSlug = "quotation";
        /// <summary>
        /// Quotation, its generated form and its cancelled form make up QuotationStatusSlugs; only
        /// the bare quotation slug skips the credit limit check.
        /// </summary>
        public const string QuotationGeneratedStatusSlug = "quotation-generated";
        public const string QuotationCancelledStatusSlug = "quotation-cancelled";
        public const string PurchaseOrderStatusSlug = "purchase-order";
        public const string PurchaseReturnStatusSlug = "purchase-return";
        public const string PickupOnGoingStatusSlug = "pickup-on-going";
        public const string ReadyForPickupStatusSlug = "ready-for-pickup";
        public const string GrnGeneratedStatusSlug = "grn-generated";
        public const string GrnDraftStatusSlug = "grn-draft";
        /// <summary>
        /// Transfer note, transfer request and its temporary form, TN generated, transfer received
        /// and ST generated together make up InventoryStatusSlugs.
        /// </summary>
        public const string TransferNoteStatusSlug = "transfer-note";
        public const string TransferRequestStatusSlug = "transfer-request";
        public const string TemporaryTransferRequestStatusSlug = "temporary-transfer-request";
        public const string TnGeneratedStatusSlug = "tn-generated";
        public const string ReconfirmStatusSlug = "reconfirm";
        public const string ReturnStatusSlug = "return";
        public const string SalesReportStatusSlug = "sales-report";
        public const string SalesReportCancelledStatusSlug = "sales-report-cancelled";
        /// <summary>
        /// The five sales return states: SalesReturnRelatedStatusSlugs holds the first four, while
        /// the rejected one appears only in InactiveStatusSlugs.
        /// </summary>
        public const string SalesReturnStatusSlug = "sales-return";
        public const string SalesReturnApprovedStatusSlug = "sales-return-approved";
        public const string SalesReturnConfirmedStatusSlug = "sales-return-confirmed";
        public const string SalesReturnCancelledStatusSlug = "sales-return-cancelled";
        public const string SalesReturnRejectedStatusSlug = "sales-return-rejected";
        public const string StockIssueStatusSlug = "stock-issue";
        public const string StockReceiveStatusSlug = "stock-receive";
        /// <summary>
        /// Submission and its completed and cancelled forms are each given a label by
        /// GetDefaultStatusFromOrder.
        /// </summary>
        public const string SubmissionStatusSlug = "submission";
        public const string SubmissionCompletedStatusSlug = "submission-completed";
        public const string SubmissionCancelledStatusSlug = "submission-cancelled";
        public const string OrderReceivedStatusSlug = "order-received";
        public const string OrderConfirmedStatusSlug = "order-confirmed";
        public const string OrderRequestStatusSlug = "order-request";
        public const string OrderSentStatusSlug = "order-sent";
        public const string TransferReceivedStatusSlug = "transfer-received";
        /// <summary>
        /// Each invoice, credit note and cash sale has a plain, temporary or generated form and a
        /// cancelled form; most groups below take the plain and temporary forms and leave out the
        /// cancelled one.
        /// </summary>
        public const string InvoiceCancelledStatusSlug = "invoice-cancelled";
        public const string InvoiceStatusSlug = "invoice";
        public const string TemporaryInvoiceStatusSlug = "temporary-invoice";
        public const string CreditNoteCancelledStatusSlug = "credit-note-cancelled";
        public const string CreditNoteStatusSlug = "credit-note";
        public const string TemporaryCreditNoteStatusSlug = "temporary-credit-note";
        public const string CashSaleCancelledStatusSlug = "cash-sale-cancelled";
        public const string CashSaleStatusSlug = "cash-sale";
        public const string CashSaleGeneratedStatusSlug = "cash-sale-generated";
        /// <summary>
        /// Six payment states, all in PaymentRelatedStatusSlugs; the on-going and cancelled ones
        /// are left out of ValidPaymentStatusSlugs.
        /// </summary>
        public const string PaymentStatusSlug = "payment";
        public const string PaymentOnGoingStatusSlug = "payment-on-going";
        public const string PaymentGeneratedStatusSlug = "payment-generated";
        public const string PaymentCancelledStatusSlug = "payment-cancelled";
        /// <summary>
        /// The slug is "payment-to-appro", not spelled out in full, so it must match the service's
        /// value exactly.
        /// </summary>
        public const string PaymentToApproveStatusSlug = "payment-to-appro";
        public const string PaymentRejectedStatusSlug = "payment-rejected";
        /// <summary>
        /// GetDefaultStatusFromOrder gives no label for any redemption slug, so these return an
        /// empty string there.
        /// </summary>
        public const string RedemptionStatusSlug = "redemption";
        public const string RedemptionCompletedStatusSlug = "redemption-completed";
        public const string RedemptionCancelledStatusSlug = "redemption-cancelled";
        public const string BookedStatusSlug = "booked";
        public const string FulfilledStatusSlug = "fulfilled";
        public const string DroppedStatusSlug = "dropped";
        public const string UserCancelledStatusSlug = "user-cancelled";
        public const string StGeneratedStatusSlug = "st-generated";
        public const string BiddingStatusSlug = "bidding";
        public const string DeliveryOrderStatusSlug = "delivery-order";
        public const string DeliveryProcessingStatusSlug = "delivery-processing";
        public const string PickupProcessingStatusSlug = "pickup-processing";
        /// <summary>
        /// The value is "do-delivered", a different slug from DeliveredStatusSlug ("delivered");
        /// the trip groups use only the latter.
        /// </summary>
        public const string DeliveryOrderDeliveredStatusSlug = "do-delivered";
        public const string StockIssueGeneratedStatusSlug = "stock-issue-generated";
        public const string StockReceiveGeneratedStatusSlug = "stock-receive-generated";
        public const string DeliveringStatusSlug = "delivering";
        /// <summary>
        /// Loan payment states follow the payment ones, but the to-approve slug here is spelled in
        /// full, so the two to-approve slugs differ by more than a prefix.
        /// </summary>
        public const string LoanInvoiceStatusSlug = "loan-invoice";
        public const string LoanPaymentCancelledStatusSlug = "loan-payment-cancelled";
        public const string LoanPaymentRejectedStatusSlug = "loan-payment-rejected";
        public const string LoanPaymentStatusSlug = "loan-payment";
        public const string LoanPaymentToApproveStatusSlug = "loan-payment-to-approve";
        public const string RequestForApprovalStatusSlug = "request-for-approval";
        public const string RequestRejectedStatusSlug = "request-rejected";
        public const string PickListStatusSlug = "pick-list";
        /// <summary>
        /// Draft and credit block appear only in SalesOrderStatusSlugs.
        /// </summary>
        public const string DraftStatusSlug = "draft";
        public const string CreditBlockStatusSlug = "credit-block";
        public const string ProformaInvoiceStatusSlug = "proforma-invoice";
        public const string ProformaInvoiceCancelledStatusSlug = "proforma-invoice-cancelled";
        /// <summary>
        /// Ready for planning, not delivered and delivered are the trip states; not-delivered sits
        /// in both trip groups below.
        /// </summary>
        public const string ReadyForPlanningStatusSlug = "ready-for-planning";
        public const string NotDeliveredStatusSlug = "not-delivered";
        public const string DeliveredStatusSlug = "delivered";
        /// <summary>
        /// Warranty and its cancelled form make up WarrantDocumentStatusSlugs; the cancelled one is
        /// also claimable-cancelled.
        /// </summary>
        public const string WarrantyStatusSlug = "warranty";
        public const string WarrantyCancelledStatusSlug = "warranty-cancelled";
        
        /// <summary>
        /// Price-approval slugs; "approved" is shared with ApprovedStatusSlug above rather than
        /// redeclared.
        /// </summary>
        public const string NotRequiredStatusSlug = "not-required";
        /// <summary>
        /// These four, with ApprovedStatusSlug, are the six slugs that GetPriceApprovalStatusSlug
        /// returns and that the slug switches below match.
        /// </summary>
        public const string PendingApprovalStatusSlug = "pending-approval";
        public const string PartiallyApprovedStatusSlug = "partially-approved";
        public const string PartiallyRejectedStatusSlug = "partially-rejected";
        public const string RejectedStatusSlug = "rejected";
        
        /// <summary>
        /// Display names paired one-to-one with the price-approval slugs above.
        /// </summary>
        public const string NotRequiredStatusName = "Not Required";
        /// <summary>
        /// GetStatusString builds its pending label through Humanizer rather than reading this
        /// constant, but uses ApprovedStatusName and RejectedStatusName directly.
        /// </summary>
        public const string PendingApprovalStatusName = "Pending Approval";
        public const string PartiallyApprovedStatusName = "Partially Approved";
        public const string PartiallyRejectedStatusName = "Partially Rejected";
        public const string ApprovedStatusName = "Approved";
        public const string RejectedStatusName = "Rejected";
        
        
        /// <summary>
        /// Groupings below are plain arrays; membership checks compare exact strings, so casing
        /// must match the slugs.
        /// </summary>
        public static readonly string[] StockItemAssemblyStatuses = { TemporaryStockItemAssemblyStatusSlug, StockItemAssemblyStatusSlug };
        /// <summary>
        /// Holds only the base submission and redemption slugs, not their completed or cancelled
        /// forms.
        /// </summary>
        public static readonly string[] RewardTemplateDocumentTypes = { SubmissionStatusSlug, RedemptionStatusSlug  };
        /// <summary>
        /// The trailing comma after the last element is allowed in C# array initialisers and adds
        /// no element.
        /// </summary>
        public static readonly string[] SubmissionStatusSlugs = {
            SubmissionCancelledStatusSlug, 
            SubmissionStatusSlug,
            SubmissionCompletedStatusSlug,
        };
        /// <summary>
        /// Stock receive and its generated form; StockInRelatedStatusSlug holds the first but not
        /// the second.
        /// </summary>
        public static readonly string[] StockReceiveStatusSlugs = { 
            StockReceiveStatusSlug, 
            StockReceiveGeneratedStatusSlug 
        };
        /// <summary>
        /// Every cash sale, credit note, payment, invoice and loan payment state, cancelled ones
        /// included.
        /// </summary>
        public static readonly string[] DocumentStatusSlugs = {
            CashSaleCancelledStatusSlug,
            CashSaleStatusSlug,
            CashSaleGeneratedStatusSlug,
            CreditNoteStatusSlug,
            TemporaryCreditNoteStatusSlug,
            CreditNoteCancelledStatusSlug,
            PaymentCancelledStatusSlug,
            PaymentGeneratedStatusSlug,
            PaymentOnGoingStatusSlug,
            PaymentRejectedStatusSlug,
            PaymentStatusSlug,
            PaymentToApproveStatusSlug,
            InvoiceStatusSlug,
            TemporaryInvoiceStatusSlug,
            InvoiceCancelledStatusSlug,
            LoanInvoiceStatusSlug,
            LoanPaymentCancelledStatusSlug,
            LoanPaymentRejectedStatusSlug,
            LoanPaymentStatusSlug,
            LoanPaymentToApproveStatusSlug
        };
        /// <summary>
        /// PaymentRelatedStatusSlugs plus the four loan payment states; the loan invoice slug is
        /// not in it.
        /// </summary>
        public static readonly string[] PaymentAndLoanPaymentStatusSlugs =
        {
            PaymentCancelledStatusSlug,
            PaymentGeneratedStatusSlug,
            PaymentOnGoingStatusSlug,
            PaymentRejectedStatusSlug,
            PaymentStatusSlug,
            PaymentToApproveStatusSlug,
            LoanPaymentCancelledStatusSlug,
            LoanPaymentRejectedStatusSlug,
            LoanPaymentStatusSlug,
            LoanPaymentToApproveStatusSlug
        };
        /// <summary>
        /// All six payment states, cancelled and rejected included;
        /// PaymentAndLoanPaymentStatusSlugs is this list with the loan payment states added.
        /// </summary>
        public static readonly string[] PaymentRelatedStatusSlugs = {
            PaymentCancelledStatusSlug,
            PaymentGeneratedStatusSlug,
            PaymentOnGoingStatusSlug,
            PaymentRejectedStatusSlug,
            PaymentStatusSlug,
            PaymentToApproveStatusSlug
        };
        /// <summary>
        /// Excludes cancelled and on-going payments.
        /// </summary>
        public static readonly string[] ValidPaymentStatusSlugs =
        {
            PaymentGeneratedStatusSlug,
            PaymentRejectedStatusSlug,
            PaymentStatusSlug,
            PaymentToApproveStatusSlug
        };
        /// <summary>
        /// Unlike RepPaymentStatusSlugs, leaves out cancelled invoices and rejected or to-approve
        /// payments, and adds cash sales.
        /// </summary>
        public static readonly string[] CustomerPaymentStatusSlugs = {
            InvoiceStatusSlug,
            TemporaryInvoiceStatusSlug, 
            PaymentOnGoingStatusSlug, 
            PaymentStatusSlug, 
            PaymentGeneratedStatusSlug,
            CreditNoteStatusSlug,
            TemporaryCreditNoteStatusSlug,
            CashSaleStatusSlug,
            CashSaleGeneratedStatusSlug,
        };
        /// <summary>
        /// Keeps cancelled invoices and payments that are waiting for approval or rejected, so
        /// every invoice, credit note and payment state except a cancelled payment or credit note
        /// is here.
        /// </summary>
        public static readonly string[] RepPaymentStatusSlugs = {
            InvoiceStatusSlug,
            TemporaryInvoiceStatusSlug,
            InvoiceCancelledStatusSlug,
            CreditNoteStatusSlug,
            TemporaryCreditNoteStatusSlug,
            PaymentOnGoingStatusSlug, 
            PaymentStatusSlug, 
            PaymentGeneratedStatusSlug, 
            PaymentToApproveStatusSlug,
            PaymentRejectedStatusSlug
        };
        /// <summary>
        /// The union of InvoiceStatusSlugs and CreditNoteStatusSlugs: plain and temporary forms
        /// only, with no cancelled state.
        /// </summary>
        public static readonly string[] InvoiceAndCreditNoteStatusSlugs = {
            InvoiceStatusSlug,
            TemporaryInvoiceStatusSlug,
            CreditNoteStatusSlug, 
            TemporaryCreditNoteStatusSlug
        };
        /// <summary>
        /// Holds only the processing slug.
        /// </summary>
        public static readonly string[] TestingStatusSlugs =
        {
            ProcessingStatusSlug
        };
        /// <summary>
        /// Every transfer state; TransferRequestStatusSlugs is the request part of it.
        /// </summary>
        public static readonly string[] InventoryStatusSlugs =
        {
            TransferReceivedStatusSlug, TnGeneratedStatusSlug, TransferNoteStatusSlug, StGeneratedStatusSlug, TransferRequestStatusSlug, TemporaryTransferRequestStatusSlug
        };
        /// <summary>
        /// Plain and temporary transfer requests, a subset of InventoryStatusSlugs.
        /// </summary>
        public static readonly string[] TransferRequestStatusSlugs =
        {
            TransferRequestStatusSlug, TemporaryTransferRequestStatusSlug
        };
        /// <summary>
        /// Quotations, redemptions and credit notes skip the credit limit check.
        /// </summary>
        public static readonly string[] StatusSlugsThatDoNotRequireCreditLimitChecking =
        {
            QuotationStatusSlug,
            RedemptionStatusSlug,
            CreditNoteStatusSlug
        };
        /// <summary>
        /// A redemption in any of its three states.
        /// </summary>
        public static readonly string[] RedemptionRelatedStatusSlugs =
        {
            RedemptionStatusSlug, RedemptionCancelledStatusSlug, RedemptionCompletedStatusSlug
        };
        /// <summary>
        /// Sales returns that are open, approved, confirmed or cancelled; rejected ones are not
        /// included.
        /// </summary>
        public static readonly string[] SalesReturnRelatedStatusSlugs =
        {
            SalesReturnStatusSlug, SalesReturnApprovedStatusSlug, SalesReturnConfirmedStatusSlug, SalesReturnCancelledStatusSlug
        };
        /// <summary>
        /// A credit note in any state, cancelled included.
        /// </summary>
        public static readonly string[] CreditNoteRelatedStatusSlugs =
        {
            CreditNoteStatusSlug, TemporaryCreditNoteStatusSlug, CreditNoteCancelledStatusSlug
        };
        /// <summary>
        /// Not simply SalesReturnRelated plus CreditNoteRelated: the cancelled sales return is left
        /// out, while the cancelled credit note is kept.
        /// </summary>
        public static readonly string[] SalesReturnCreditNoteRelatedStatusSlugs =
        {
            SalesReturnStatusSlug, SalesReturnApprovedStatusSlug, SalesReturnConfirmedStatusSlug,
            CreditNoteStatusSlug, TemporaryCreditNoteStatusSlug, CreditNoteCancelledStatusSlug
        };
        /// <summary>
        /// An invoice in any state, cancelled included.
        /// </summary>
        public static readonly string[] InvoiceRelatedStatusSlugs =
        {
            InvoiceStatusSlug, TemporaryInvoiceStatusSlug, InvoiceCancelledStatusSlug
        };
        /// <summary>
        /// Cancelled and rejected documents left out of the ageing report; a rejected payment
        /// counts here as cancelled.
        /// </summary>
        public static readonly string[] CancelledStatusSlugsToAvoidForAgeingReport =
        {
            InvoiceCancelledStatusSlug,
            CreditNoteCancelledStatusSlug,
            PaymentCancelledStatusSlug,
            PaymentRejectedStatusSlug
        };
        /// <summary>
        /// Plain and temporary credit notes; the cancelled form is in CreditNoteRelatedStatusSlugs
        /// instead.
        /// </summary>
        public static readonly string[] CreditNoteStatusSlugs = {
            CreditNoteStatusSlug,
            TemporaryCreditNoteStatusSlug
        };
        /// <summary>
        /// Plain and temporary invoices; the cancelled form is in InvoiceRelatedStatusSlugs
        /// instead.
        /// </summary>
        public static readonly string[] InvoiceStatusSlugs = {
            InvoiceStatusSlug,
            TemporaryInvoiceStatusSlug
        };
        /// <summary>
        /// Private: only used as the fallback list for trip summaries.
        /// </summary>
        private static readonly string[] InvoiceCashSalesStatusSlugs =
        {
            InvoiceStatusSlug, TemporaryInvoiceStatusSlug, CashSaleStatusSlug, CashSaleGeneratedStatusSlug 
        };
        /// <summary>
        /// Holds stock-receive but not stock-receive-generated, and stock-issue-generated but not
        /// stock-issue.
        /// </summary>
        public static readonly string[] StockInRelatedStatusSlug =
        {
            TransferReceivedStatusSlug, TnGeneratedStatusSlug, StockReceiveStatusSlug, StockIssueGeneratedStatusSlug
        };
        /// <summary>
        /// Transfer received, TN generated and stock issue generated appear in both the stock-in
        /// and stock-out groups.
        /// </summary>
        public static readonly string[] StockOutRelatedStatusSlug =
        {
            TransferNoteStatusSlug, StGeneratedStatusSlug, TransferReceivedStatusSlug, TnGeneratedStatusSlug, StockIssueStatusSlug, StockIssueGeneratedStatusSlug
        };
        /// <summary>
        /// Stock issue and its generated form.
        /// </summary>
        public static readonly string[] StockIssueStatusSlugs =
        {
            StockIssueStatusSlug, StockIssueGeneratedStatusSlug
        };
        /// <summary>
        /// The five sales order states, from draft and credit block through processing to completed
        /// or cancelled.
        /// </summary>
        public static readonly string[] SalesOrderStatusSlugs =
        {
            ProcessingStatusSlug, CompletedStatusSlug, CancelledStatusSlug,
            DraftStatusSlug, CreditBlockStatusSlug
        };
        /// <summary>
        /// Only payments that are issued or generated; on-going, to-approve, rejected and cancelled
        /// payments are left out.
        /// </summary>
        public static readonly string[] UnappliedPaymentStatusSlugs =
        {
            PaymentStatusSlug, PaymentGeneratedStatusSlug
        };
        /// <summary>
        /// A quotation in any of its three states.
        /// </summary>
        public static readonly string[] QuotationStatusSlugs =
        {
            QuotationStatusSlug, QuotationGeneratedStatusSlug, QuotationCancelledStatusSlug
        };
        /// <summary>
        /// Cancelled credit notes and cancelled or rejected sales returns.
        /// </summary>
        public static readonly string[] InactiveStatusSlugs =
        {
            CreditNoteCancelledStatusSlug, SalesReturnCancelledStatusSlug, SalesReturnRejectedStatusSlug
        };
        /// <summary>
        /// A document must be ready for planning or not delivered to pass this group.
        /// </summary>
        public static readonly string[] TripSaveValidStatusSlugs =
        {
            ReadyForPlanningStatusSlug, NotDeliveredStatusSlug
        };
        /// <summary>
        /// Not-delivered is here as well as in TripSaveValidStatusSlugs, so it counts as a finished
        /// delivery task and still passes the trip-save group.
        /// </summary>
        public static readonly string[] TripDocumentsDeliverTaskCompleteStatusSlugs =
        {
            DeliveredStatusSlug, NotDeliveredStatusSlug
        };
        /// <summary>
        /// Warranty documents, cancelled ones included.
        /// </summary>
        public static readonly string[] WarrantDocumentStatusSlugs =
        {
            WarrantyStatusSlug, WarrantyCancelledStatusSlug
        };
        /// <summary>
        /// Cancelled warranties and cancelled invoices, the two cancelled states in this group.
        /// </summary>
        public static readonly string[] ClaimableDocumentCancelledStatusSlugs =
        {
            WarrantyCancelledStatusSlug, InvoiceCancelledStatusSlug
        };
        /// <summary>
        /// Returns the configured trip-summary statuses, or invoices and cash sales when none are
        /// set. Always returns a new list, so callers may change it.
        /// </summary>
        public static List<string> GetTripSummaryOrderStatusList(WpCloudSettings cloudSettings)
        {
            // Neither cloudSettings nor its Ordering is checked, so either being null throws a
            // NullReferenceException here.
            var tripSummarySalesOrderStatuses = cloudSettings.Ordering.TripSummarySalesOrderStatuses;
            // A missing setting is treated the same as an empty one.
            tripSummarySalesOrderStatuses = tripSummarySalesOrderStatuses ?? new List<string>();

            // ToList copies in both branches, so a caller's changes never reach the settings list
            // or the private fallback array. For example, a setting of ["invoice"] returns a new
            // one-item list, while null or [] returns the four invoice and cash sale slugs.
            return tripSummarySalesOrderStatuses.Any()
                ? tripSummarySalesOrderStatuses.ToList()
                : InvoiceCashSalesStatusSlugs.ToList();
        }
        /// <summary>
        /// Maps a reward document's slug to its localised label, ignoring case and surrounding
        /// spaces; a null order or unknown slug gives an empty string.
        /// </summary>
        public static string GetDefaultStatusFromOrder(WpOrder order)
        {
            // A null order or null slug becomes an empty string, so the Equals calls below never
            // run on null; Trim lets " Used " match "used".
            var orderStatus = (order?.StatusSlug ?? "").Trim();
            // Each test compares the whole string, so "submission" does not match
            // "submission-completed" and the order of the checks does not change the result.
            if (orderStatus.Equals(SubmissionStatusSlug, StringComparison.OrdinalIgnoreCase))
            {
                return AppResource.Submission;
            }
            else if (orderStatus.Equals(SubmissionCancelledStatusSlug, StringComparison.OrdinalIgnoreCase))
            {
                return AppResource.SubmissionCancelled;
            }
            else if (orderStatus.Equals(RedeemedStatusSlug, StringComparison.OrdinalIgnoreCase))
            {
                return AppResource.Redeemed;
            }
            else if (orderStatus.Equals(ExpiredStatusSlug, StringComparison.OrdinalIgnoreCase))
            {
                return AppResource.Expired;
            }
            else if (orderStatus.Equals(UsedStatusSlug, StringComparison.OrdinalIgnoreCase))
            {
                return AppResource.Used;
            }
            else if (orderStatus.Equals(SubmissionCompletedStatusSlug, StringComparison.OrdinalIgnoreCase))
            {
                return AppResource.SubmissionCompleted;
            }
            // Redemption, order and every other slug not tested above reach here, as does an empty
            // slug.
            return string.Empty;
        }
        /// <summary>
        /// Title-cased label for a line-item approval state; states other than the three shown give
        /// an empty string.
        /// </summary>
        public static string GetStatusString(LineItemStatus lineItemStatus)
        {
            string status;
            // Turns the enum into a display label; states other than the three cases below fall to
            // default.
            switch (lineItemStatus)
            {
                case LineItemStatus.PendingApproval:
                    // Humanizer turns "PendingApproval" into "Pending Approval".
                    status = LineItemStatus.PendingApproval.Humanize(LetterCasing.Title);
                    break;
                case LineItemStatus.MinimumPriceApproved:
                    // The minimum-price states use the short price-approval names, so
                    // MinimumPriceApproved reads "Approved", not "Minimum Price Approved".
                    status = ApprovedStatusName;
                    break;
                case LineItemStatus.MinimumPriceRejected:
                    status = RejectedStatusName;
                    break;
                default:
                    status = string.Empty;
                    break;
            }

            return status;
        }
        /// <summary>
        /// Picks the label colour type: approved is "Success", rejected is "Warning", anything
        /// else, including null, is "Neutral".
        /// </summary>
        public static string GetStatusLabelBackgroundColorType(PriceApprovalStatusModel priceApprovalStatusModel)
        {
            // Returns before Slug is read, so a null model cannot throw.
            if (priceApprovalStatusModel == null)
            {
                return "Neutral";
            }

            // A null slug makes both string.Equals calls false and gives "Neutral"; "Approved"
            // with a capital letter or "partially-approved" also gives "Neutral".
            var status = priceApprovalStatusModel.Slug;
            // Compares case-sensitively, unlike GetPriceApprovalLineItemStatusString.
            if (string.Equals(status, ApprovedStatusSlug))
            {
                return "Success";
            }
            if (string.Equals(status, RejectedStatusSlug))
            {
                return "Warning";
            }

            return "Neutral";
        }
        /// <summary>
        /// Turns a price-approval slug into the kebab-cased line-item status name, e.g.
        /// MinimumPriceApproved becomes "minimum-price-approved". Returns null for null, empty or
        /// unmatched slugs.
        /// </summary>
        public static string GetPriceApprovalLineItemStatusString(PriceApprovalStatusModel priceApprovalStatusModel)
        {
            if (priceApprovalStatusModel == null)
            {
                return null;
            }

            var status = priceApprovalStatusModel.Slug;
            // Both checks are needed: the instance Equals calls below would throw on a null slug.
            if (string.IsNullOrEmpty(status))
            {
                return null;
            }
            if (status.Equals(PendingApprovalStatusSlug, StringComparison.OrdinalIgnoreCase))
            {
                // Kebaberize splits the enum name at each capital and joins the words with
                // hyphens, so PendingApproval gives "pending-approval", the same text as the slug.
                return LineItemStatus.PendingApproval.ToString().Kebaberize();
            }
            if (status.Equals(ApprovedStatusSlug, StringComparison.OrdinalIgnoreCase))
            {
                // The approved slug comes back as "minimum-price-approved", so the result is not
                // the slug passed in.
                return LineItemStatus.MinimumPriceApproved.ToString().Kebaberize();
            }
            if (status.Equals(RejectedStatusSlug, StringComparison.OrdinalIgnoreCase))
            {
                return LineItemStatus.MinimumPriceRejected.ToString().Kebaberize();
            }

            // The not-required and partial slugs are not matched, so they return null as well.
            return null;
        }
        /// <summary>
        /// Unknown enum values fall back to the not-required slug.
        /// </summary>
        public static string GetPriceApprovalStatusSlug(PriceApprovalStatus priceApprovalStatus)
        {
            // For each of the six named values, the slug returned here maps back to the same value
            // in GetPriceApprovalStatusTypeBasedOnStatusSlug; for example, PartiallyRejected gives
            // "partially-rejected", which gives PartiallyRejected again.
            switch (priceApprovalStatus)
            {
                case PriceApprovalStatus.NotRequired:
                    return NotRequiredStatusSlug;
                case PriceApprovalStatus.PendingApproval:
                    return PendingApprovalStatusSlug;
                case PriceApprovalStatus.PartiallyApproved:
                    return PartiallyApprovedStatusSlug;
                case PriceApprovalStatus.PartiallyRejected:
                    return PartiallyRejectedStatusSlug;
                case PriceApprovalStatus.Approved:
                    return ApprovedStatusSlug;
                case PriceApprovalStatus.Rejected:
                    return RejectedStatusSlug;
                default:
                    // Any value outside the six named cases is reported as not required rather
                    // than causing an error.
                    return NotRequiredStatusSlug;
            }
        }
        /// <summary>
        /// Unknown enum values fall back to "Not Required".
        /// </summary>
        public static string GetPriceApprovalStatusName(PriceApprovalStatus priceApprovalStatus)
        {
            // Gives the same names that GetPriceApprovalStatusNameBasedOnStatusSlug gives for the
            // matching slugs.
            switch (priceApprovalStatus)
            {
                case PriceApprovalStatus.NotRequired:
                    return NotRequiredStatusName;
                case PriceApprovalStatus.PendingApproval:
                    return PendingApprovalStatusName;
                case PriceApprovalStatus.PartiallyApproved:
                    return PartiallyApprovedStatusName;
                case PriceApprovalStatus.PartiallyRejected:
                    return PartiallyRejectedStatusName;
                case PriceApprovalStatus.Approved:
                    return ApprovedStatusName;
                case PriceApprovalStatus.Rejected:
                    return RejectedStatusName;
                default:
                    return NotRequiredStatusName;
            }
        }
        /// <summary>
        /// Does not check order for null.
        /// </summary>
        public static string GetPriceApprovalStatusNameBasedOnStatusSlug(WpOrder order)
        {
            // A null order throws a NullReferenceException here; a null PriceApprovalStatus on the
            // order gives "Not Required".
            return GetPriceApprovalStatusNameBasedOnStatusSlug(order.PriceApprovalStatus);
        }
        /// <summary>
        /// Null model or unmatched slug reads as "Not Required"; the switch is case-sensitive.
        /// </summary>
        public static string GetPriceApprovalStatusNameBasedOnStatusSlug(PriceApprovalStatusModel priceApprovalStatusModel)
        {
            if (priceApprovalStatusModel == null)
            {
                return NotRequiredStatusName;
            }
            var slug = priceApprovalStatusModel.Slug;
            // A switch on a string with const cases compares case-sensitively, and a null slug
            // matches no case and goes to default, so "Approved" or null both read "Not Required".
            switch (slug)
            {
                case NotRequiredStatusSlug:
                    return NotRequiredStatusName;
                case PendingApprovalStatusSlug:
                    return PendingApprovalStatusName;
                case PartiallyApprovedStatusSlug:
                    return PartiallyApprovedStatusName;
                case PartiallyRejectedStatusSlug:
                    return PartiallyRejectedStatusName;
                case ApprovedStatusSlug:
                    return ApprovedStatusName;
                case RejectedStatusSlug:
                    return RejectedStatusName;
                default:
                    // Every slug outside the six named ones, the other order statuses included,
                    // reads as "Not Required".
                    return NotRequiredStatusName;
            }
        }
        /// <summary>
        /// Same matching as the name lookup, but returns the enum; anything unmatched is
        /// NotRequired.
        /// </summary>
        public static PriceApprovalStatus GetPriceApprovalStatusTypeBasedOnStatusSlug(PriceApprovalStatusModel priceApprovalStatusModel)
        {
            if (priceApprovalStatusModel == null)
            {
                return PriceApprovalStatus.NotRequired;
            }
            var slug = priceApprovalStatusModel.Slug;
            // Same slugs and defaults as the name lookup above, so the enum and the name always
            // agree for the same model.
            switch (slug)
            {
                case NotRequiredStatusSlug:
                    return PriceApprovalStatus.NotRequired;
                case PendingApprovalStatusSlug:
                    return PriceApprovalStatus.PendingApproval;
                case PartiallyApprovedStatusSlug:
                    return PriceApprovalStatus.PartiallyApproved;
                case PartiallyRejectedStatusSlug:
                    return PriceApprovalStatus.PartiallyRejected;
                case ApprovedStatusSlug:
                    return PriceApprovalStatus.Approved;
                case RejectedStatusSlug:
                    return PriceApprovalStatus.Rejected;
                default:
                    // A null slug, a differently cased slug and any unknown slug all land here.
                    return PriceApprovalStatus.NotRequired;
            }
        }
        
    }
}
