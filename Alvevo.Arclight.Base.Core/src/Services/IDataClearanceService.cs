/*
 * Declares three local-data clearing operations: all, safe, and safe projects.
 */
namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IDataClearanceService
    {
        void ClearAllLocalData();
        void ClearSafeLocalData();
        void ClearSafeProjectsLocalData();
    }
}
