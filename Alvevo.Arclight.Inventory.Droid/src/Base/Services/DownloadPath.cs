using Android.App;
using Alvevo.SharedLibrary.Services;

namespace Alvevo.Arclight.Base.Droid.Services
{
    /// <summary>
    /// The app's own Download folder on external storage, which needs no storage permission.
    /// </summary>
    public class DownloadPath : IDownloadPath
    {
        public string Get()
        {
            return Application.Context.GetExternalFilesDir(global::Android.OS.Environment.DirectoryDownloads).AbsolutePath;
        }
    }
}
