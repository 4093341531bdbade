/*
 * Lists syncer runs between two timestamps, sent as event_timestamp_from and event_timestamp_to
 * exactly as the caller formats them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiSyncerRunsV1 : IRestApiEndpoint
	{
		[Get("/bo-settings-portal/syncer_general/syncer-runs")]
		Task<IList<WordPress.WpSyncerRun>> GetSyncerRuns(
			[AliasAs("event_timestamp_from")]string startTime,
			[AliasAs("event_timestamp_to")]string endTime);
	}
}
