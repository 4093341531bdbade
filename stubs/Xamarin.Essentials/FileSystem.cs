// Stand-in for Xamarin.Essentials FileSystem: the app's folders live under the stand-in's one data
// folder (ALVEVO_DATA_DIR): files/ for app data, cache/ for the cache.
namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => DeviceStandIn.Folder("files");

        public static string CacheDirectory => DeviceStandIn.Folder("cache");
    }
}
