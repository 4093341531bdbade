/*
 * Declares separate check and request steps for Bluetooth connect permission and a combined call.
 * All three return a bool.
 */
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IBluetoothConnectPermissionService
    {
        Task<bool> CheckAndRequestPermissions();
        Task<bool> CheckPermissions();
        Task<bool> RequestPermissions();
    }
}
