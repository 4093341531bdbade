/*
 * Tracks one download step's status, details text, start and end times and progress, and
 * broadcasts itself through MessagingCenter when these change. The status methods set Status and
 * StatusDetails, fill in timestamps where relevant and then publish. Setting Progress also
 * publishes, while direct writes to Status or StatusDetails do not.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using System;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class DownloadTask
    {
        float _progress;

        public string Name { get; set; }

        public DownloadTaskType TaskType { get; set; }

        public DownloadTaskStatus Status { get; set; }

        public string StatusDetails { get; set; }

        public DateTime? StartedDateTime { get; set; }

        public DateTime? EndDateTime { get; set; }

        /// <summary>
        /// Publishes on every set, even when the value is unchanged.
        /// </summary>
        public float Progress
        {
            get => _progress;
            set
            {
                _progress = value;

                PublishTaskUpdatedMessage();
            }
        }

        public float TotalScore { get; set; }

        /// <summary>
        /// TotalScore defaults to 1 here; the name-only constructor leaves TotalScore at 0 and
        /// TaskType at its default.
        /// </summary>
        public DownloadTask(DownloadTaskType taskType, float totalScore = 1f, string name = null)
        {
            Name = name;
            TaskType = taskType;
            Status = DownloadTaskStatus.Waiting;

            StatusDetails = AppResource.Waiting;
            StartedDateTime = null;
            EndDateTime = null;
            TotalScore = totalScore;
        }

        public DownloadTask(string taskName)
        {
            Name = taskName;
            Status = DownloadTaskStatus.Waiting;
            StatusDetails = AppResource.Waiting;
            StartedDateTime = null;
            EndDateTime = null;
        }

        public void Downloading(string details = null)
        {
            Status = DownloadTaskStatus.Downloading;
            StatusDetails = String.IsNullOrEmpty(details) ? AppResource.Downloading : details;
            // Only the first Downloading call records the start time, so later calls keep the
            // original start.
            if (!StartedDateTime.HasValue)
                StartedDateTime = DateTime.Now;
            PublishTaskUpdatedMessage();
        }

        public void Updating(string details = null)
        {
            Status = DownloadTaskStatus.Updating;
            StatusDetails = String.IsNullOrEmpty(details) ? AppResource.Updating : details;
            PublishTaskUpdatedMessage();
        }

        public void NoInternetError(string details = null)
        {
            Status = DownloadTaskStatus.NoInternet;
            StatusDetails = String.IsNullOrEmpty(details) ? AppResource.NoInternet : details;
            PublishTaskUpdatedMessage();
        }

        public void Completed()
        {
            Status = DownloadTaskStatus.Completed;
            StatusDetails = AppResource.Completed;
            EndDateTime = DateTime.Now;
            PublishTaskUpdatedMessage();
        }

        /// <summary>
        /// With no message the details end in ": " after the error text.
        /// </summary>
        public void Error(string errorMessage = null)
        {
            Status = DownloadTaskStatus.Error;
            StatusDetails = AppResource.Error + ": " + errorMessage;
            EndDateTime = DateTime.Now;
            PublishTaskUpdatedMessage();
        }

        /// <summary>
        /// Sent with this as an object sender under the key "DownloadTaskUpdateProgression"; a
        /// subscriber must use the same key and type arguments to receive it.
        /// </summary>
        void PublishTaskUpdatedMessage() => MessagingCenter.Send<object, DownloadTask>(this, "DownloadTaskUpdateProgression", this);
    }
}
