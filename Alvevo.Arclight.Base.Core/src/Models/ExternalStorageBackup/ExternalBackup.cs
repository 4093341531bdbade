/*
 * Plain data holder that pairs an IOfflineable item with a user id, a supplier, error text, a
 * last-attempt time and an attempt count; it has no behavior of its own.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System;

namespace Alvevo.Arclight.Base.Core.Models.ExternalStorageBackup
{
    public class ExternalBackup
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public Supplier Supplier { get; set; }
        public IOfflineable Offlineable { get; set; }
        public string Errors { get; set; }
        public DateTime LastUploadAttemptDateTime { get; set; }
        public int TotalAttempts { get; set; }
    }
}
