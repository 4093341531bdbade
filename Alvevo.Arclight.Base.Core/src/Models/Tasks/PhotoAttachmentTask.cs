/*
 * Holds the images picked for a photo attachment task and converts them into the LvTask and WpTask
 * payloads. The LvTask form refers to each image only by its Id, so the Ids must already be set;
 * PhotoAttachmentTaskExecutor does this by uploading the files before it posts. The WpTask form
 * carries the image objects themselves.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(PhotoAttachmentTaskExecutor))]
    public class PhotoAttachmentTask : BaseTask
    {
        public IList<WpTaskDataImage> Images { get; set; }

        public override LvTask ToLvTask()
        {
            // Starts with an empty list, so the payload has an Attachments list even when there
            // are no images.
            var taskDataAttachment = new WpAnswerAttachment
            {
                Attachments = new List<LvReferenceImage>()
            };

            // For example, images with Ids 5 and 9 become two references that carry only those
            // Ids. Their file paths and URLs are not included.
            if (Images.IsNullOrEmpty() == false)
            {
                foreach (var image in Images)
                {
                    taskDataAttachment.Attachments.Add(new LvReferenceImage
                    {
                        Id = image.Id
                    });
                }
            }

            // The second wrapper is given the same list object instead of a copy.
            var taskData = new WpAnswerAttachment
            {
                Attachments = taskDataAttachment.Attachments
            };

            // IsFromCloud takes the value of ShouldSuppressPopup. The scheduled timestamp below is
            // added only for journey-plan tasks.
            var task = new LvTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                RepresentativeId = VisitorId,
                DeviceId = DeviceId,
                TaskData = taskData,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup,
            };

            if (IsPartOfJourneyPlan)
            {
                task.TimestampScheduled = ScheduledDate;
            }

            return task;
        }

        public override WpTask ToWpTask()
        {
            // Unlike ToLvTask, this payload carries the Images collection itself rather than
            // Id-only references.
            var task = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                RepresentativeId = VisitorId,
                CustomerUserId = VisiteeId,
                DeviceId = DeviceId,
                TaskData = new WpTaskData
                {
                    Images = Images
                },
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup,
            };

            if (IsPartOfJourneyPlan)
            {
                task.TimestampScheduled = ScheduledDate;
            }

            return task;
        }
    }
}
