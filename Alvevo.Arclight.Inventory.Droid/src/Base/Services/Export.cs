using System;
using System.IO;
using Alvevo.SharedLibrary.Services;

namespace Alvevo.Arclight.Base.Droid.Services
{
    /// <summary>
    /// Writes exported text into the app's Download folder (see DownloadPath), so no storage
    /// permission is needed.
    /// </summary>
    public class Export : IExport
    {
        public bool IsPermissionNeeded()
        {
            return false;
        }

        public bool ExportFile(string contents, string filename)
        {
            try
            {
                var folder = new DownloadPath().Get();
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, filename), contents ?? string.Empty);
                return true;
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
                return false;
            }
        }
    }
}
