/*
 * Tracks a download task type with its progress; the type is fixed at construction, while progress
 * stays publicly settable.
 */
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class SubProcess
    {
        public DownloadTaskType DownloadTaskTypes { get; private set; }
        public float Progress { get; set; }
        public SubProcess(DownloadTaskType downloadTaskTypes, float progress)
        {
            DownloadTaskTypes = downloadTaskTypes;
            Progress = progress;
        }
    }
}
