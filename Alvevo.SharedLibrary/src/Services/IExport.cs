/*
 * Contract for exporting text to a named file, with a permission check.
 */
namespace Alvevo.SharedLibrary.Services
{
    public interface IExport
    {
        bool IsPermissionNeeded();

        bool ExportFile(string contents, string filename);
    }
}
