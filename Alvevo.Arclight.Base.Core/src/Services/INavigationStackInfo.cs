/*
 * Declares one method that returns the navigation stack as string key-value pairs.
 */
using System.Collections.Generic;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface INavigationStackInfo
	{
		IList<KeyValuePair<string, string>> GetNavigationStack();
	}
}
