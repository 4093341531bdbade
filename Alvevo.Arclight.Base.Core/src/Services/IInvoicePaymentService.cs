/*
 * Declares the invoice payment contract around DocumentItemViewModel lists on four sides: owe,
 * have, paying-for and paying-with. Documents are converted into these item models, sorted per
 * side, knocked off against each other, and turned into a payment WpOrder. It also covers document
 * numbering per PaymentRelatedDocumentType, early payment discount lookup and writing knocked-off
 * amounts back to the local database.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface IInvoicePaymentService
	{
		string GetDocumentNumberGenerationFormat(PaymentRelatedDocumentType documentType);
		/// <summary>
		/// Async, unlike the format getter above, and also takes the supplier and user.
		/// </summary>
		Task<string> GetDocumentNumberAsync(Supplier supplier, WpUser user, PaymentRelatedDocumentType documentType);
		bool IsProperDocumentNumberAnnotated(WpOrder order);
		/// <summary>
		/// Returns void, so any effect lands on the passed items or the service's own state, not in
		/// a new value.
		/// </summary>
		void KnockOff(IList<DocumentItemViewModel> payingForDocumentItems, IList<DocumentItemViewModel> payingWithDocumentItems);
		/// <summary>
		/// Each side has its own Sort method; every one takes and returns an IList of
		/// DocumentItemViewModel.
		/// </summary>
		IList<DocumentItemViewModel> SortHaveDocumentItems(IList<DocumentItemViewModel> documentItems);
		IList<DocumentItemViewModel> SortPayingForDocumentItems(IList<DocumentItemViewModel> documentItems);
		IList<DocumentItemViewModel> SortPayingWithDocumentItems(IList<DocumentItemViewModel> documentItems);
		IList<DocumentItemViewModel> SortOweDocumentItems(IList<DocumentItemViewModel> documentItems);
		/// <summary>
		/// Takes two WpUser arguments, currentUser and user, plus currency code and symbol and a
		/// temporary receipt number format.
		/// </summary>
		WpOrder ToPaymentOrder(string currencyCode, string currencySymbol, WpUser currentUser, IList<DocumentItemViewModel> payingForDocumentItems, IList<DocumentItemViewModel> payingWithDocumentItems, string temporaryReceiptNumberFormat, WpUser user);
		/// <summary>
		/// getAppliedOnly defaults to false and subjectDate to null, so callers may pass only price
		/// tags and the document date.
		/// </summary>
		IList<WpCloudSettingsPaymentDiscountSchemeItems> GetEarlyPaymentDiscountItems(IList<string> customerPriceTags, System.DateTime documentDate, bool getAppliedOnly = false, System.DateTime? subjectDate = null);
		DocumentItemViewModel ConvertToOweDocumentItemViewModel(WpOrder order, bool isSelected, bool isEnabled, string documentDescription);
		/// <summary>
		/// This overload builds a have item from an existing order; the next one builds it from a
		/// raw amount instead.
		/// </summary>
		DocumentItemViewModel ConvertToHaveDocumentItemViewModel(WpOrder order);
		/// <summary>
		/// Takes the amount, an optional value date, a payment method and a currency symbol, with
		/// no order.
		/// </summary>
		DocumentItemViewModel ConvertToHaveDocumentItemViewModel(decimal paymentAmount, System.DateTime? valueDate, IPaymentMethod paymentMethod, string currencySymbol);
		/// <summary>
		/// Takes the documents plus ids and amounts as separate lists, and returns nothing.
		/// </summary>
		void UpdateCreditNotesUnappliedAmountInLocalDatabase(Supplier supplier, IList<WpOrder> creditNotes, IList<string> knockedOffCreditNotesIds, IList<decimal> knockedOffCreditNoteAmounts);
		void UpdateInvoicesOutstandingInLocalDatabase(Supplier supplier, IList<WpOrder> invoices, IList<string> knockedOffInvoiceIds, IList<decimal> knockedOffInvoiceAmounts);
	}
}
