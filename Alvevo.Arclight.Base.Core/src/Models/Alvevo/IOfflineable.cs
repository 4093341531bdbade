/*
 * Describes an item kept for later submission: display name and details, timestamp, and whether
 * submission failed and why.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo {
    public interface IOfflineable {
        bool IsSubmissionFailed { get; set; }
        string SubmissionErrorMessage { get; set; }
        string OfflineableDisplayName { get; }
        string OfflineableDisplayDetails { get; set; }
        DateTime OfflineableTimestamp { get; set; }
    }
}
