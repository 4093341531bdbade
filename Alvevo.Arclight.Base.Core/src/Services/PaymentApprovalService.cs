/*
 * Marks document rows as awaiting payment approval by matching them against pending approval
 * orders and writing the pending amount onto each row's Order in place. Invoice approvals are
 * matched either through InvoicePaymentDetails by order id or through knocked-off invoice ids by
 * document number. Credit note approvals are matched through knocked-off credit note ids. Neither
 * method returns anything; the rows passed in are the only output.
 */
using DynamicData;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class PaymentApprovalService : IPaymentApprovalService
    {
        #region Methods

        /// <summary>
        /// The two invoice paths are exclusive: if even one approval carries InvoicePaymentDetails,
        /// only those approvals are processed, and every knock-off approval in the same list is
        /// ignored.
        /// </summary>
        public void UpdatePendingPaymentApproval(IList<DocumentItemViewModel> paymentRelatedInvoices, IList<WpOrder> pendingPaymentApprovals)
        {
            var pendingPaymentByInvoices = new List<WpOrder>();
            pendingPaymentByInvoices = pendingPaymentApprovals.Where(i => i.InvoicePaymentDetails != null).ToList();

            //Save by method of payment in Account Payment(by invoice).
            if (pendingPaymentByInvoices.Any())
            {
                foreach (var invoiceDetail in pendingPaymentByInvoices)
                {
                    // Only the first invoice in each approval's details decides which rows are
                    // matched.
                    var invoice = invoiceDetail.InvoicePaymentDetails.Invoices.FirstOrDefault();
                    if (invoice != null)
                    {
                        var invoiceList = paymentRelatedInvoices.Where(i =>
                               i.Order.Id == invoice.Order.Id).ToList();
                        if (invoiceList.Any())
                        {
                            foreach (var i in invoiceList)
                            {
                                i.Order.IsPendingPaymentApproval = true;
                                // This path assigns rather than adds, so when several approvals
                                // point at the same order, the last one in the list sets the
                                // amount. Run after UpdatePendingPaymentApprovalForCreditNote, it
                                // would also discard the credit amounts added there.
                                i.Order.PendingPaymentApprovalAmount = invoiceDetail.PaymentAmount;
                            }
                        }
                    }
                }

            }
            else
            {
                var pendingPaymentByKnockOffInvoices = pendingPaymentApprovals.Where(i => i.KnockedOffInvoiceIds != null).ToList();

                //Save by method of payment in Account Payment(by bulk invoice).
                if (pendingPaymentByKnockOffInvoices.Any())
                {
                    foreach (var invoiceDetail in pendingPaymentByKnockOffInvoices)
                    {
                        if (invoiceDetail != null)
                        {
                            // Rows are matched by DocumentNumber, and the amount below is looked
                            // up by the same number.
                            var invoiceList = paymentRelatedInvoices.Where(i =>
                                invoiceDetail.KnockedOffInvoiceIds.Contains(i.DocumentNumber)).ToList();
                            if (invoiceList.Any())
                            {
                                foreach (var i in invoiceList)
                                {
                                    // KnockedOffInvoiceIds and KnockedOffInvoiceAmounts are read
                                    // as parallel lists, where the amount sits at the same
                                    // position as its id.
                                    var paymentAmountIndex =
                                        invoiceDetail.KnockedOffInvoiceIds.IndexOf(i.DocumentNumber);

                                    var paymentAmount =
                                        invoiceDetail.KnockedOffInvoiceAmounts[paymentAmountIndex];

                                    i.Order.IsPendingPaymentApproval = true;
                                    // Amounts accumulate: for example, approvals knocking off the
                                    // same document for 50 and 30 raise the row's amount by 80. An
                                    // id listed twice in one approval still yields only its first
                                    // amount, because IndexOf finds the first position.
                                    i.Order.PendingPaymentApprovalAmount += paymentAmount;
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Runs independently of UpdatePendingPaymentApproval and uses the same position lookup,
        /// where each index in KnockedOffCreditNoteIds picks the amount at that index in
        /// KnockedOffCreditNoteAmounts.
        /// </summary>
        public void UpdatePendingPaymentApprovalForCreditNote(IList<DocumentItemViewModel> paymentRelatedInvoices, IList<WpOrder> pendingPaymentApprovals)
        {
            var pendingPaymentByKnockOffCreditNotes = pendingPaymentApprovals.Where(i => i.KnockedOffCreditNoteIds != null).ToList();

            //Save by method of payment in Account Payment(by bulk credit note).
            if (pendingPaymentByKnockOffCreditNotes.Any())
            {
                foreach (var creditNoteDetail in pendingPaymentByKnockOffCreditNotes)
                {
                    if (creditNoteDetail != null)
                    {
                        var invoiceList = paymentRelatedInvoices.Where(i =>
                            creditNoteDetail.KnockedOffCreditNoteIds.Contains(i.DocumentNumber)).ToList();
                        if (invoiceList.Any())
                        {
                            foreach (var i in invoiceList)
                            {
                                var creditAmountIndex =
                                    creditNoteDetail.KnockedOffCreditNoteIds.IndexOf(i.DocumentNumber);

                                var creditAmount =
                                    creditNoteDetail.KnockedOffCreditNoteAmounts[creditAmountIndex];

                                i.Order.IsPendingPaymentApproval = true;
                                // The credit amount is added on top of whatever the invoice method
                                // already set on the row, so calling the invoice method first
                                // keeps both contributions.
                                i.Order.PendingPaymentApprovalAmount += creditAmount;
                            }
                        }
                    }

                }
            }
        }

        #endregion
    }
}
