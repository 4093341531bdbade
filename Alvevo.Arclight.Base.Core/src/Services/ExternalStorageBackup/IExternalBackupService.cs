/*
 * Declares a contract for collecting ExternalBackup items and asynchronously saving them to
 * external storage.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.ExternalStorageBackup;

namespace Alvevo.Arclight.Base.Core.Services.ExternalStorageBackup
{
    public interface IExternalBackupService
    {
        void AddBackup(ExternalBackup backup);

        void RemoveBackup(ExternalBackup backup);

        Task SaveToExternalStorageAsync();
    }
}
