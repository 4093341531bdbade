/*
 * Fetches site metadata with one GET to the root of the client's base address and reads it into
 * WpSiteMeta.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiSettingsV3 : IRestApiEndpoint
	{
		[Get("/")]
		Task<WpSiteMeta> GetSiteMeta();
	}
}
