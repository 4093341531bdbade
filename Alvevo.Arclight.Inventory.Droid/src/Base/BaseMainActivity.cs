using System;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Droid.Services;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.Content;
using MvvmCross;
using MvvmCross.Forms.Platforms.Android.Views;

namespace Alvevo.Arclight.Base.Droid
{
    /// <summary>
    /// Main activity shared by the apps: initialises the platform libraries, shows the shared Forms
    /// app and starts it, hands Bluetooth permission requests to the shared code and feeds a
    /// hardware barcode scanner's key input to the external scanner subscriber.
    /// </summary>
    public class BaseMainActivity : MvxFormsAppCompatActivity, IBluetoothPermissionRequestor
    {
        protected override void OnCreate(Bundle bundle)
        {
            // Initialised before the base loads the Forms app and runs the app start, so the first
            // page can already use them.
            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.Essentials.Platform.Init(this, bundle);
            UserDialogs.Init(this);
            BaseViewModel.BluetoothRequestor = this;

            base.OnCreate(bundle);
        }

        /// <summary>
        /// A tapped push notification names its supplier; the app start opens that supplier.
        /// </summary>
        protected override object GetAppStartHint(object hint = null)
        {
            return GetSupplierSubdomain(Intent);
        }

        /// <summary>
        /// A notification tapped while the app is running reaches the running activity here.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Intent = intent;

            var subdomain = GetSupplierSubdomain(intent);
            if (subdomain == null || !Mvx.IoCProvider.TryResolve(out INotificationCenterService notificationCenter))
                return;

            notificationCenter.NavigateToSupplier(subdomain).ContinueWith(t => PrintingService.PrintDebugInfo(t.Exception),
                System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }

        private static string GetSupplierSubdomain(Intent intent)
        {
            var subdomain = intent?.GetStringExtra(ArclightFirebaseMessagingService.SupplierSubdomainExtra);
            return string.IsNullOrEmpty(subdomain) ? null : subdomain;
        }

        /// <summary>
        /// Android 11 and below grant Bluetooth at install time; Android 12 and above need
        /// BluetoothConnect. Apps override this to ask the user.
        /// </summary>
        public virtual bool RequestBluetoothPermission()
        {
            if (EnforceAndroidElevenAndBelowBluetoothChecking)
                return true;

            return ContextCompat.CheckSelfPermission(this, Manifest.Permission.BluetoothConnect) == Permission.Granted;
        }

        /// <summary>
        /// True on Android 11 and below, where the Android 12 permission flow does not apply.
        /// </summary>
        public virtual bool EnforceAndroidElevenAndBelowBluetoothChecking => Build.VERSION.SdkInt < BuildVersionCodes.S;

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// A hardware scanner in keyboard mode types the code and ends it with Enter; while a page
        /// listens for scans, those keys go to it instead of the focused view.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (Mvx.IoCProvider.TryResolve(out IExternalBarcodeScannerSubscriber subscriber)
                && subscriber is ExternalBarcodeScannerSubscriber scanner
                && scanner.OnKeyEvent(e))
            {
                return true;
            }

            return base.DispatchKeyEvent(e);
        }
    }
}
