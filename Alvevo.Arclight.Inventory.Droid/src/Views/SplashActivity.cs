/*
 * Launcher splash activity that hands off to MainActivity once MvvmCross start-up reaches the
 * app-start step. NoHistory removes the splash from the back stack.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.UI;
using MvvmCross.Forms.Platforms.Android.Views;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Inventory.Droid.Views
{
    [Activity(
        NoHistory = true,
        MainLauncher = true,
        Label = "@string/app_name",
        Theme = "@style/AppTheme.Splash",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashActivity : MvxFormsSplashScreenActivity<Setup, Base.Core.App, Base.UI.App>
    {             
        protected override Task RunAppStartAsync(Bundle bundle)
        {
            var intent = new Intent(global::Android.App.Application.Context, typeof(MainActivity));
            // Extras are copied only when the launching intent carries any, so a plain launch
            // passes none.
            if (this.Intent?.Extras != null)
            {
                intent.PutExtras(this.Intent.Extras);
            }
            // SingleTop reuses MainActivity when it is already at the top of the stack, instead of
            // creating a second instance.
            intent.SetFlags(ActivityFlags.SingleTop);
            StartActivity(intent);
            // The task completes as soon as the activity is requested, without waiting for it to
            // appear.
            return Task.CompletedTask;
        }
    }
}
