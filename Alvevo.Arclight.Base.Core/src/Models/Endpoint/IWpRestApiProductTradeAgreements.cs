/*
 * Declares trade agreement routes as a Refit client. The bo routes pass the consumer secret as the
 * cs query parameter, while the other list routes take a PaginationParameter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiProductTradeAgreements : IRestApiEndpoint
	{
		/// <summary>
		/// The consumer secret goes into the query string as cs, so it appears in the request URL.
		/// </summary>
		[Get("/bo/trade-agreements")]
		Task<IList<WordPress.ProductTradeAgreement.WpProductTradeAgreement>> GetProductTradeAgreements(
			[AliasAs("cs")] string wpConsumerSecret);
		
		/// <summary>
		/// The product ids travel in the request body of a GET, alongside userId in the path and cs
		/// in the query.
		/// </summary>
		[Get("/bo/trade-agreements/users/{userId}/purchase_limit")]
		Task<IList<WpProductPurchaseLimit>> GetProductTradeAgreementsPurchaseLimitProducts(
			[Body] WordPress.Containers.WpProductIdsContainer productIds, 
			int userId,
			[AliasAs("cs")] string wpConsumerSecret);
		
		/// <summary>
		/// Returns a plain Task, so the reply body is ignored; a failure status still surfaces as
		/// an exception from Refit.
		/// </summary>
		[Post("/bo/trade-agreements/users/{userId}/minimum_stock_holdings")]
		Task PostMinimumStockHoldingsAsync(int userId, [Body]IList<WpMinimumStockHoldingItem> items);

		/// <summary>
		/// Because the object has no attribute, Refit turns the public properties of
		/// paginationParameter into query parameters.
		/// </summary>
		[Get("/trade-agreements")]
		Task<IList<WordPress.ProductTradeAgreement.WpProductTradeAgreement>> GetProductTradeAgreements(PaginationParameter paginationParameter);
		
		[Get("/trade-agreement-items")]
		Task<IList<WpProductTradeAgreementItem>> GetProductTradeAgreementItems(PaginationParameter paginationParameter);
	}
}
