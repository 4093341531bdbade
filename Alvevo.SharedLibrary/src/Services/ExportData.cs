/*
 * Passes text to the platform's IExport implementation, resolved through Xamarin.Forms
 * DependencyService, and returns its bool result.
 */
using Xamarin.Forms;

namespace Alvevo.SharedLibrary.Services
{
    public class ExportData
    {
        public bool CreateExportFile(string text)
        {
            // Every call passes the same fixed file name.
            return DependencyService.Get<IExport>().ExportFile(text, "testing_file.txt");
        }
    }
}
