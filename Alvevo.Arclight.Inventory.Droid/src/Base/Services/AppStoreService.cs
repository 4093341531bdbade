using Android.App;
using Android.Content;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Droid.Services
{
    /// <summary>
    /// Opens this app's Play Store listing, named by the app configuration's listing id.
    /// </summary>
    public class AppStoreService : IAppStoreService
    {
        private readonly IAppConfigurationService _appConfiguration;

        public AppStoreService(IAppConfigurationService appConfiguration)
        {
            _appConfiguration = appConfiguration;
        }

        public void LaunchAppStore()
        {
            var uri = global::Android.Net.Uri.Parse("market://details?id=" + _appConfiguration.AppStoreListingId);
            var intent = new Intent(Intent.ActionView, uri);

            // Started from the application context, so the store opens in its own task.
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
