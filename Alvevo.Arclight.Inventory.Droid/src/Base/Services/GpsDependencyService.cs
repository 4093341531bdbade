using Android.App;
using Android.Content;
using Android.Locations;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;

namespace Alvevo.Arclight.Base.Droid.Services
{
    /// <summary>
    /// Whether the GPS provider is switched on, and the system's location settings to switch it on.
    /// </summary>
    public class GpsDependencyService : IGpsDependencyService
    {
        public bool IsGpsEnable()
        {
            var locationManager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
            return locationManager != null && locationManager.IsProviderEnabled(LocationManager.GpsProvider);
        }

        public void OpenSettings()
        {
            var intent = new Intent(global::Android.Provider.Settings.ActionLocationSourceSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
