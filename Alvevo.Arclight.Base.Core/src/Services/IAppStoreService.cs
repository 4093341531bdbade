/*
 * Declares one call that opens the app store, with no arguments or result.
 */
namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IAppStoreService
    {
        void LaunchAppStore();
    }
}
