/*
 * Declares offline transaction handling: start and stop monitoring, list IOfflineable items, and
 * try to submit pending ones.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface IOfflineManager
	{
		void StartMonitoringForPendingTransactions();
		void StopMonitoringForPendingTransactions();
		IList<IOfflineable> GetOfflineables();
		/// <summary>
		/// Defaults: 2000 ms between submissions, shouldForceFailedOfflineables false.
		/// </summary>
		Task TryPlacePendingOfflineablesIfTheresInternetAsync(int delayBetweenOfflineableSubmissionsInMs = 2000, bool shouldForceFailedOfflineables = false);
		/// <summary>
		/// Submits one item for one supplier and reports the outcome as a bool.
		/// </summary>
		Task<bool> TryPlacePendingOfflineableAsync(Supplier supplier, IOfflineable offlineable);
	}
}
