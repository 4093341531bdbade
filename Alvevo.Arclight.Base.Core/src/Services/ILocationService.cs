/*
 * Declares one async location fetch wrapped in IResult, with a timeout defaulting to TimeSpan
 * zero.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results;
using Xamarin.Essentials;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface ILocationService
	{
		Task<IResult<Location>> GetLocationAsync(TimeSpan timeout = default);
	}
}
