/*
 * Declares a single member returning the release notes URL as a string.
 */
namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IReleaseNotesService
    {
        string GetReleaseNotesUrl();
    }
}
