/*
 * Plain data holder for one credit-approval display row: payment id, timeliness text, paid status,
 * and the invoice's document date, number, total text and due date.
 */
using System;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
	public class CreditApprovalItemViewModel
	{
		public int IdForView { get; set; }
		public int? PaymentId { get; set; }
		public string PaymentTimelinessStatus { get; set; }
		public InvoiceCurrentPaymentStatus IsPaidColor { get; set; }
		public DateTime InvoiceDocumentDate { get; set; }
		public string InvoiceDocumentNumber { get; set; }
		public string InvoiceTotalText { get; set; }
		public DateTime InvoiceDueDate { get; set; }
	}
}
