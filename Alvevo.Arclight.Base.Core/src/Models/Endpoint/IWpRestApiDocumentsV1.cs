/*
 * Declares document routes as a Refit client: price history by debtor and date range or by
 * untransferred serial number, a bulk status update, and last document numbers per representative.
 * All arguments go into the query under their AliasAs names, except the bulk model, which is
 * serialized as the POST body. Dates and document types are plain strings passed through as given,
 * so callers must format them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiDocumentsV1 : IRestApiEndpoint
	{
		[Get("/documents/price_history")]
		Task<IList<WordPress.WpPriceHistoryItem>> GetPriceHistory([AliasAs("debtor_code")] string debtorCode,
			[AliasAs("from_document_date")] string fromDocumentDate);

		/// <summary>
		/// Same route as the two-argument overload, with to_document_date added to set the upper
		/// end of the date range.
		/// </summary>
		[Get("/documents/price_history")]
		Task<IList<WordPress.WpPriceHistoryItem>> GetPriceHistory([AliasAs("debtor_code")] string debtorCode,
			[AliasAs("from_document_date")] string fromDocumentDate,
			[AliasAs("to_document_date")] string toDocumentDate);

		[Get("/documents/price_history")]
		Task<IList<WordPress.WpPriceHistoryItem>> GetPriceHistoryByUntransferredSerialNumber(
			[AliasAs("untransferred_serial_number")]
			string untransferredSerialNumber,
			[AliasAs("document_type")]
			string documentType);

		[Post("/documents/bulk")]
		Task<WpDocumentBulkModel> PostUpdateBulkDocumentStatus([Body] Alvevo.WpDocumentBulkModel documentBulk);

		[Get("/last_document_numbers")]
		Task<IList<DocumentNumberModel>> GetLastDocumentNumbers([AliasAs("representative_id")] int representativeId, [AliasAs("document_types")]string documentTypes);
	}
}
