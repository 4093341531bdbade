// Stand-in for Xamarin.Essentials Platform (Android): the Android head hands over its activity and
// permission results; the stand-in device needs neither, so both are accepted and dropped.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(object activity, object bundle = null)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
        {
        }
    }
}
