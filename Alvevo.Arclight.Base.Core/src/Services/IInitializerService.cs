/*
 * Declares the start-up contract for working inside a supplier: async steps named for before and
 * after the supplier context, a loading-progress step, and an IsInitialized flag. It also declares
 * a check of whether an Azure user may log in to a supplier, which yields a
 * PermissionToLoginStatus. The remaining members refresh subscriptions, push notifications by
 * email and site settings.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Supplier = global::Alvevo.Arclight.Base.Core.Models.Alvevo.Supplier;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface IInitializerService
	{
		Task InitializePreSupplierContextAsync(Supplier supplier);
		Task InitializePostSupplierContextAsync(Supplier supplier);
		Task InitialLoadingProgressAsync(Supplier supplier);
		/// <summary>
		/// Read-only here, so callers can test it but only the implementation sets it.
		/// </summary>
		bool IsInitialized { get; }
		Task<PermissionToLoginStatus> CanUserLoginToSupplierAsync(User azureUser, Supplier supplier);
		Task InitialSubscriptionAndActivityEventSetupAsync();
		Task RefreshPushNotificationSubscriptionAsync(string email);
		/// <summary>
		/// Reports the outcome of the site settings refresh as a bool rather than throwing the
		/// result away.
		/// </summary>
		Task<bool> RefreshSiteSettingsAsync(Supplier supplier);
	}
}
