/*
 * Keeps an in-memory list of backup records and writes it out as JSON through an export helper.
 * SaveToExternalStorageAsync serializes the list into Contents, then ExportDataAsync runs the
 * storage-write permission check and hands Contents to an ExportData created on first use.
 * Contents is backed by a static field, so every instance reads and writes the same text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.ExternalStorageBackup;
using Alvevo.SharedLibrary.Services;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Base.Core.Services.ExternalStorageBackup
{
    public class ExternalBackupService : IExternalBackupService
    {
        /// <summary>
        /// Static, so the last serialized text outlives the instance, and a save from any instance
        /// overwrites it.
        /// </summary>
        private static string _fileContents = null;
        private ExportData exportInfo;
        public ExternalBackupService()
        {
            // A new service starts with one record (Id 1, UserId 0), so a save before any
            // AddBackup still serializes a one-element array.
            Database = new List<ExternalBackup> {
                new ExternalBackup
                {
                    Id = 1,
                    UserId = 0
                }
            };
        }

        public string Contents
        {
            get { return _fileContents; }
            set { _fileContents = value; }
        }

        public List<ExternalBackup> Database { get; set; }

        public void AddBackup(ExternalBackup backup)
        {
            Database.Add(backup);
        }

        public void RemoveBackup(ExternalBackup backup)
        {
            Database.Remove(backup);
        }

        public async Task SaveToExternalStorageAsync()
        {
            Contents = Newtonsoft.Json.JsonConvert.SerializeObject(Database);
            await ExportDataAsync();
        }
        private async Task ExportDataAsync()
        {
            if (_fileContents == null)
            {
                Contents = "default text";
            }
            await CheckPermission();

            if (exportInfo == null)
            {
                exportInfo = new ExportData();
            }

            exportInfo.CreateExportFile(Contents);
        }
        /// <summary>
        /// Checks first and prompts only when not yet granted; returns true only if the final
        /// status is Granted.
        /// </summary>
        private async Task<bool> CheckPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (status != PermissionStatus.Granted)
            {
                Permissions.ShouldShowRationale<Permissions.StorageWrite>();

                status = await Permissions.RequestAsync<Permissions.StorageWrite>();
            }
            return status == PermissionStatus.Granted;
        }
    }
}
