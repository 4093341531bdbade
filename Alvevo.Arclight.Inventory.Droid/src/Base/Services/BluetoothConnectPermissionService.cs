using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content.PM;
using AndroidX.Core.Content;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.Droid.Services
{
    /// <summary>
    /// BluetoothConnect is a runtime permission from Android 12; older versions grant Bluetooth
    /// and BluetoothAdmin at install time. The request goes through the main activity.
    /// </summary>
    public class BluetoothConnectPermissionService : IBluetoothConnectPermissionService
    {
        public async Task<bool> CheckAndRequestPermissions()
        {
            if (await CheckPermissions())
                return true;

            return await RequestPermissions();
        }

        public Task<bool> CheckPermissions()
        {
            return Task.FromResult(IsGranted());
        }

        /// <summary>
        /// The main activity's request blocks until it is answered, so it runs off the caller's
        /// thread.
        /// </summary>
        public Task<bool> RequestPermissions()
        {
            var requestor = BaseViewModel.BluetoothRequestor;
            if (requestor == null)
                return CheckPermissions();

            return Task.Run(() => requestor.RequestBluetoothPermission());
        }

        private static bool IsGranted()
        {
            if (AnalyticsServiceUtil.IsAndroidVersionTwelveAndAbove)
                return IsGranted(Manifest.Permission.BluetoothConnect);

            return IsGranted(Manifest.Permission.Bluetooth) && IsGranted(Manifest.Permission.BluetoothAdmin);
        }

        private static bool IsGranted(string permission)
        {
            return ContextCompat.CheckSelfPermission(Application.Context, permission) == Permission.Granted;
        }
    }
}
