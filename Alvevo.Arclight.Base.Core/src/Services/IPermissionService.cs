/*
 * Declares one asynchronous permission operation, generic over Xamarin.Essentials permission
 * types. The new() constraint lets an implementation create the permission instance itself, and a
 * bool reports the outcome.
 */
using System.Threading.Tasks;
using static Xamarin.Essentials.Permissions;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IPermissionService
    {
        Task<bool> EnsurePermissionsAsync<TPermission>() where TPermission : BasePermission, new();
    }
}
