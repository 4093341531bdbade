/*
 * Declares per-supplier order fetching state: a flag for whether the latest payment orders were
 * fetched, and stored document number lists for payments, invoices, credit notes and sales orders.
 * Each kind has a typed setter and getter, plus a generic setter keyed by document type slug and a
 * preference reset.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface IOrderFetchingManager
	{
		bool IsLatestPaymentRelatedOrdersFetched(Supplier supplier);
		void SetIsLatestPaymentOrderFetched(Supplier supplier, bool isLatestPaymentOrderFetched);
		void ClearOrderFetchingPreference();
		/// <summary>
		/// Generic form taking a documentTypeSlug; the four setters below are named per document
		/// type.
		/// </summary>
		void SetDocumentNumbers(Supplier supplier, IList<string> documentNumbers, string documentTypeSlug);
		void SetPaymentDocumentNumbers(Supplier supplier, IList<string> documentNumbers);
		void SetInvoiceDocumentNumbers(Supplier supplier, IList<string> documentNumbers);
		void SetCreditNoteDocumentNumbers(Supplier supplier, IList<string> documentNumbers);
		void SetSalesOrderDocumentNumbers(Supplier supplier, IList<string> documentNumbers);
		IList<string> GetPaymentDocumentNumbers(Supplier supplier);
		IList<string> GetInvoiceDocumentNumbers(Supplier supplier);
		IList<string> GetCreditNoteDocumentNumbers(Supplier supplier);
		IList<string> GetSalesOrderDocumentNumbers(Supplier supplier);
		/// <summary>
		/// Takes a single WpOrder alongside the supplier and returns nothing.
		/// </summary>
		void UpdateRunningNumberBasedOnOrder(Supplier supplier, WpOrder order);
	}
}
