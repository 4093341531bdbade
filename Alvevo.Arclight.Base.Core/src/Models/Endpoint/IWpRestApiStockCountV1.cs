/*
 * Declares stock take routes as a Refit client: listing events, optionally by branch, prompt
 * history, event items, and creating or updating events and their items. Creates and updates send
 * the model as the JSON body and read back the server's copy.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiStockCountV1 : IRestApiEndpoint
	{
		[Get("/stock_take_events")]
		Task<IList<WpStockCountEvent>> GetStockCountEvents();

		/// <summary>
		/// Adds branch_id to the query; the parameterless overload sends no branch filter.
		/// </summary>
		[Get("/stock_take_events")]
		Task<IList<WpStockCountEvent>> GetStockCountEvents([AliasAs("branch_id")] int branchId);
		
		/// <summary>
		/// count and branch_id both go into the query string.
		/// </summary>
		[Get("/stock_take_events/order_prompt_history")]
		Task<IList<WpOrderPromptHistory>> GetOrderPromptHistory([AliasAs("count")] int count, [AliasAs("branch_id")] int branchId);
		
		[Get("/stock_take_events/{eventId}/items")]
		Task<IList<WpStockCountEventItem>> GetStockCountEventItems(int eventId);
		
		[Post("/stock_take_events")]
		Task<WpStockCountEvent> PostCreateStockCountEvent([Body] WpStockCountEvent stockCountEvent);

		[Post("/stock_take_events/{stockCountEventId}")]
		Task<WpStockCountEvent> PostUpdateStockCountEvent([Body] WpStockCountEvent stockCountEvent, int stockCountEventId);
		
		/// <summary>
		/// Posts all items in one bulk request for the event in the path, and reads the reply as a
		/// list of items.
		/// </summary>
		[Post("/stock_take_events/{eventId}/items/bulk")]
		Task<IList<WpStockCountEventItem>> PostStockCountEventItems([Body] IList<WpStockCountEventItem> stockCountEventItems, int eventId);
	}
}
