using Android.App;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Droid.Services
{
    /// <summary>
    /// The device id is Android's id for this device, app signing key and user; it stays the same
    /// across reinstalls of the same build.
    /// </summary>
    public class DeviceService : IDeviceService
    {
        public string GetId()
        {
            return global::Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver,
                global::Android.Provider.Settings.Secure.AndroidId);
        }
    }
}
