/*
 * Contract for a service that returns a path as a string.
 */
namespace Alvevo.SharedLibrary.Services
{
    public interface IDownloadPath
    {
        string Get();
    }
}
