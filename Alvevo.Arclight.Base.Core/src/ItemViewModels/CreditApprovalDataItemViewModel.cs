/*
 * Plain data holder for one credit-approval row: payment id and date, the invoice order, payment
 * timeliness in days against the overdue date, and paid status.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
	public class CreditApprovalDataItemViewModel
	{
		public int IdForView { get; set; }
		public int? PaymentId { get; set; }
		public DateTime? PaymentDate { get; set; }
		public WpOrder Invoice { get; set; }
		public int? PaymentTimelinessAgainstOverdueDateInDays { get; set; }
		public InvoiceCurrentPaymentStatus IsPaidColor { get; set; }
	}
}
