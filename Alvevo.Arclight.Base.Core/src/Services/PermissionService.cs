/*
 * Checks and requests platform permissions through Xamarin.Essentials abstractions, and answers
 * whether a user can create consumers. EnsurePermissionsAsync checks the permission's status and
 * prompts only when it is not already granted, running the prompt on the main thread.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class PermissionService : IPermissionService
    {
        private readonly IMainThread _mainThread;
        private readonly IPermissions _permissions;

        public PermissionService(IMainThread mainThread, IPermissions permissions)
        {
            _mainThread = mainThread;
            _permissions = permissions;
        }

        public async  Task<bool> EnsurePermissionsAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
        {

            var status = await _permissions.CheckStatusAsync<TPermission>();
            if (status == PermissionStatus.Granted)
            {
                return true;
            }

            // The request goes through _mainThread; any result other than Granted makes the method
            // return false.
            status = await _mainThread.InvokeOnMainThreadAsync(async () => await _permissions.RequestAsync<TPermission>());

            return status == PermissionStatus.Granted;
        }


        internal static bool CanCreateConsumers(WpUser wpUser)
        {
            // A null user gives false instead of throwing.
            return wpUser?.Can("create_consumers") ?? false;
        }

        internal static bool CanCreateConsumersInBoDirect(WpUser wpUser, IAppConfigurationService appConfiguration)
        {
            // Because of short-circuiting, the user's capability is checked only when IsDirect is
            // true.
            return appConfiguration.IsDirect &&
                   CanCreateConsumers(wpUser);
        }
    }
}
