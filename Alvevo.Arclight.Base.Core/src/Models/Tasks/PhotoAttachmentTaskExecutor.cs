/*
 * Runs a photo attachment task: it stamps the device id, then opens the attachment page on the
 * main thread to collect images. When the task is committed to the cloud, each local image file is
 * uploaded before the task is posted. The order matters, because the payloads take their image Ids
 * and URLs from the upload responses. As with notes, the journey plan's Version2 setting selects
 * the label source, the payload type posted to the cloud and whether the lookups also match
 * journey-plan ids. The local database always holds the WpTask form.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;
using Xamarin.Essentials.Interfaces;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    public class PhotoAttachmentTaskExecutor : BaseTaskExecutor<PhotoAttachmentTask>
    {
        private readonly IDeviceService _device;
        private readonly IFetchService _fetch;
        private readonly IMvxNavigationService _navigation;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly ITaskRepository _taskRepository;
        private readonly IMainThread _mainThread;

        public PhotoAttachmentTaskExecutor(
            IDeviceService device,
            IFetchService fetch,
            IMvxNavigationService navigation,
            ISessionService session,
            ISettingsService settings,
            ITaskRepository taskRepository,
            IMainThread mainThread)
        {
            _device = device;
            _fetch = fetch;
            _navigation = navigation;
            _session = session;
            _settings = settings;
            _taskRepository = taskRepository;
            _mainThread = mainThread;
        }

        public override string SuccessfulMessage => AppResource.SuccessfullySaved;

        /// <summary>
        /// Under Version2 the fixed Attachment resource text is used. Otherwise the label of the
        /// first enabled "send_attachments" task is shown, falling back to the same resource.
        /// </summary>
        public override string GetTaskName()
        {
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                return AppResource.Attachment;
            }

            var task = _taskRepository
                .GetAvailableEnabledTask()
                .FirstOrDefault(t => t.TaskType == "send_attachments");

            return task?.TaskLabel ?? AppResource.Attachment;
        }

        public override bool ShouldPerformTask()
        {
            return _taskRepository.ShouldPerformTask("send_attachments");
        }

        /// <summary>
        /// Both branches upload the images before posting, so an exception from an upload stops the
        /// post from being sent. In the older branch, the visitor id taken from the task, not the
        /// session user, is passed with the WpTask.
        /// </summary>
        protected override async Task CommitToCloud(PhotoAttachmentTask task)
        {
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                await UploadImagesAsync(task);
                await _taskRepository.PostTaskToCloudAsync(_session.Supplier, task.ToLvTask());
            }
            else
            {
                await UploadImagesAsync(task);
                await _taskRepository.PostTaskToCloudAsync(_session.Supplier, task.VisitorId, task.ToWpTask());
            }
        }

        protected override void CommitToLocalDatabase(PhotoAttachmentTask task)
        {
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        /// <summary>
        /// The lookup uses only the date part of ScheduledDate. Under Version2 the journey plan id
        /// and the journey-plan task id are added to the match.
        /// </summary>
        protected override bool IsCompleted(PhotoAttachmentTask task)
        {
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                return _taskRepository.IsTaskCompleted(
                    _session.Supplier,
                    _session.CurrentUser.Id,
                    task.VisiteeId,
                    task.IsPartOfJourneyPlan,
                    task.JourneyPlanId,
                    task.JourneyPlanTaskId,
                    task.ScheduledDate.GetValueOrDefault().Date,
                    task.TaskType);
            }

            return _taskRepository.IsTaskCompleted(
                _session.Supplier,
                _session.CurrentUser.Id,
                task.VisiteeId,
                task.IsPartOfJourneyPlan,
                task.ScheduledDate.GetValueOrDefault().Date,
                task.TaskType);
        }

        protected override bool IsPendingUpload(PhotoAttachmentTask task)
        {
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                return _taskRepository.IsTaskPendingUpload(
                    _session.Supplier,
                    _session.CurrentUser.Id,
                    task.VisiteeId,
                    task.IsPartOfJourneyPlan,
                    task.JourneyPlanId,
                    task.JourneyPlanTaskId,
                    task.ScheduledDate.GetValueOrDefault().Date,
                    task.TaskType);
            }

            return _taskRepository.IsTaskPendingUpload(
                _session.Supplier,
                _session.CurrentUser.Id,
                task.VisiteeId,
                task.IsPartOfJourneyPlan,
                task.ScheduledDate.GetValueOrDefault().Date,
                task.TaskType);
        }

        protected override async Task<bool> PerformAsync(PhotoAttachmentTask task)
        {
            // The device id is set before the page opens, so it is stored on the task even when no
            // images come back.
            ObtainDeviceId(task);

            return await ObtainAttachmentAsync(task);
        }

        private async Task<bool> ObtainAttachmentAsync(PhotoAttachmentTask task)
        {
            // The page is opened through the main-thread dispatcher, and the boolean produced
            // inside the callback becomes this method's result.
            return await _mainThread.InvokeOnMainThreadAsync(
                async () =>
                {
                    var parameter = new PhotoAttachmentTaskParameter
                    {
                        Title = task.TaskLabel,
                        UserId = task.VisiteeId,
                        VisitDate = task.ScheduledDate.GetValueOrDefault(),
                        IsUserToVisit = task.IsPartOfJourneyPlan,
                        JourneyPlanTaskId = task.JourneyPlanTaskId
                    };

                    var output = await _navigation.Navigate<PhotoAttachmentTaskViewModel, PhotoAttachmentTaskParameter,
                        PhotoAttachmentTask>(parameter);

                    // A missing output, a null image list or an empty image list each give false
                    // and leave task.Images as it was.
                    if (output == null)
                    {
                        return false;
                    }

                    if (output.Images == null || output.Images.Any() == false)
                    {
                        return false;
                    }

                    // The task takes the page's image list as returned. Files are uploaded later,
                    // in CommitToCloud.
                    task.Images = output.Images;

                    return true;
                });
        }

        private async Task UploadImagesAsync(PhotoAttachmentTask task)
        {
            // Returns early when there are no images or when none of them has a file path, so no
            // file is read in those cases.
            if (task.Images == null
                || task.Images.Any(i => !string.IsNullOrEmpty(i.ImageFilePath)) == false)
            {
                return;
            }

            foreach (var imageItem in task.Images)
            {
                // Images without a file path keep their current Id and URL.
                if (string.IsNullOrEmpty(imageItem.ImageFilePath))
                {
                    continue;
                }

                // Each file is read fully into memory and uploaded under the "attachmentTask"
                // name. The server's media Id and source URL then replace the image's values, and
                // ToLvTask and ToWpTask read these when the task is posted.
                var data = File.ReadAllBytes(imageItem.ImageFilePath);
                var byteStream = new MemoryStream(data);
                var media = await _fetch.UploadMedia(_session.Supplier, "attachmentTask", byteStream);
                imageItem.Id = media.Id;
                imageItem.ImageUrl = media.SourceUrl;
            }
        }

        protected override void UncommitFromLocalDatabase(PhotoAttachmentTask task)
        {
            _taskRepository.DeleteTask(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        private bool ObtainDeviceId(PhotoAttachmentTask task)
        {
            // The method always returns true, and PerformAsync ignores the result.
            task.DeviceId = _device.GetId();
            return true;
        }
    }
}
