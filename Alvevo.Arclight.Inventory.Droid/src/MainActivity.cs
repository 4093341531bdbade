/*
 * Main activity that asks for Bluetooth permissions and can block a worker thread until they are
 * answered. The permission set depends on the Android version: BluetoothConnect on 12 and above,
 * Bluetooth plus BluetoothAdmin below that. RequestBluetoothPermission and
 * OnRequestPermissionsResult share a volatile flag. The request clears it before asking, and the
 * result callback sets it when request code 12001 comes back.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Alvevo.Arclight.Base.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Acr.UserDialogs;
using ZXing.Mobile;
using AndroidX.Core.App;
using System.Linq;
using AndroidX.Core.Content;

namespace Alvevo.Arclight.Inventory.Droid
{
    [Activity(Theme = "@style/AppTheme", Icon = "@mipmap/icon",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : BaseMainActivity
    {
       
        /// <summary>
        /// Blocks a non-UI calling thread until the permission request is answered; returns the final
        /// granted state, also after an exception.
        /// </summary>
        public override bool RequestBluetoothPermission()
        {
            try
            {
                // When the permissions are already granted, no dialog is shown and the flag is
                // left unchanged.
                if (IsBluetoothPermissionGranted())
                    return true;

                var permissions = AnalyticsServiceUtil.IsAndroidVersionTwelveAndAbove
                    ? BluetoothPermissionsVersionTwelve
                    : BluetoothPermissionsVersionEleven;

                // The flag must be cleared before the request is made. If an answer from an
                // earlier request left it set, a denial on this request would not be waited for.
                bluetoothPermissionRequestAnswered = false;
                // 12001 has to match the code checked in OnRequestPermissionsResult, or the flag
                // is never set.
                RequestPermissions(permissions, 12001);

                // Polls every 700 ms until the request is answered; the UI thread never waits,
                // since the answer is delivered on it.
                while (!MainThread.IsMainThread && !bluetoothPermissionRequestAnswered && !IsBluetoothPermissionGranted())
                    Task.Delay(700).Wait();
            }
            catch (Exception ex)
            {
                // The exception is only logged, and control falls through to the final check.
                PrintingService.PrintDebugInfo(ex);
            }

            // The result is read again from the system, so it reflects the current grant state
            // rather than the loop's exit reason.
            return IsBluetoothPermissionGranted();
        }

        private bool IsBluetoothPermissionGranted()
        {
            // Must match the set requested above, or the wait loop could only end on the request's answer.
            if (AnalyticsServiceUtil.IsAndroidVersionTwelveAndAbove)
            {
                return IsPermissionGranted(Manifest.Permission.BluetoothConnect);
            }

            // Both permissions are required. For example, Bluetooth granted with BluetoothAdmin
            // denied gives false.
            var bluetoothPermission = IsPermissionGranted(Manifest.Permission.Bluetooth);
            var bluetoothAdminPermission = IsPermissionGranted(Manifest.Permission.BluetoothAdmin);

            return bluetoothPermission && bluetoothAdminPermission;
        }

        private bool IsPermissionGranted(string permission)
        {
            return ContextCompat.CheckSelfPermission(this, permission) == Permission.Granted;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Other request codes pass through without touching the flag.
            if (requestCode == 12001)
                bluetoothPermissionRequestAnswered = true;
            // A null array becomes an empty one, so ToList does not fail.
            permissions ??= new string[0];
            var permissionList = permissions.ToList();
            // BluetoothConnect is appended for every request code before the arrays are handed to
            // the base class.
            permissionList.Add(Manifest.Permission.BluetoothConnect);
            permissions = permissionList.ToArray();          
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// The UI thread writes this flag and the polling thread reads it; volatile makes each loop
        /// check see the latest write.
        /// </summary>
        private volatile bool bluetoothPermissionRequestAnswered;

        private static readonly string[] BluetoothPermissionsVersionTwelve = new[]
        {
            Manifest.Permission.BluetoothConnect
        };

        private static readonly string[] BluetoothPermissionsVersionEleven = new[]
        {
            Manifest.Permission.Bluetooth,
            Manifest.Permission.BluetoothAdmin
        };
    }
}
