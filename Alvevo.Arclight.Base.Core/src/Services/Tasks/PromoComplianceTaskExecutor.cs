/*
 * Runs a promo compliance task through the BaseTaskExecutor hooks. PerformAsync opens the promo
 * compliance list screen, keeps only the items marked completed, stores them on the task, builds
 * their answers and records the device id. It returns false when the screen returns nothing or no
 * completed item. CommitToCloud first uploads image files and writes the server media ids into the
 * attachment placeholders, then posts the Lv records. Local save, delete and status checks go
 * through ITaskRepository, keyed by the session's supplier and current user.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public class PromoComplianceTaskExecutor : BaseTaskExecutor<PromoComplianceTask>
    {
        private readonly IDeviceService _device;
        private readonly IFetchService _fetch;
        private readonly ISettingsService _settingsService;
        private readonly IMvxNavigationService _navigation;
        private readonly ISessionService _session;
        private readonly ITaskRepository _taskRepository;

        public PromoComplianceTaskExecutor(
            IDeviceService device,
            IFetchService fetch,
            ISettingsService settingsService,
            IMvxNavigationService navigation,
            ISessionService session,
            ITaskRepository taskRepository)
        {
            _device = device;
            _fetch = fetch;
            _settingsService = settingsService;
            _navigation = navigation;
            _session = session;
            _taskRepository = taskRepository;
        }

        public override string SuccessfulMessage => AppResource.SuccessfullySaved;

        public override string GetTaskName()
        {
            return AppResource.PromoCompliance;
        }

        public override bool ShouldPerformTask()
        {
            // Without a task, the check is made by the type key string alone.
            return _taskRepository.ShouldPerformTask("promo_compliance");
        }

        public override bool ShouldPerformTask(ITask task)
        {
            return _taskRepository.ShouldPerformTask(task.TaskType, task.VisiteeUser, task, false);
        }

        protected async override Task CommitToCloud(PromoComplianceTask task)
        {
            // Images go up before the records are built, so the attachment ids are already set on
            // the answers those records are built from.
            await UploadImagesAsync(task.PromoComplianceTaskList);

            var lvInventoryCheckTaskList = task.GetLvTaskList();

            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, lvInventoryCheckTaskList);
        }

        protected override void CommitToLocalDatabase(PromoComplianceTask task)
        {
            var wpTaskList = task.GetWpTaskList();

            // Local storage uses the Wp shape, which differs from the Lv shape sent to the cloud.
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, wpTaskList, task.VisitorId, task.VisiteeId);
        }

        protected override bool IsCompleted(PromoComplianceTask task)
        {
            // A missing ScheduledDate becomes the default date, and .Date drops the time, so the
            // lookup matches by calendar day.
            return _taskRepository.IsTaskCompleted(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, task.ScheduledDate.GetValueOrDefault().Date, task.TaskType);
        }

        protected override bool IsPendingUpload(PromoComplianceTask task)
        {
            return _taskRepository.IsTaskPendingUpload(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, task.ScheduledDate.GetValueOrDefault().Date, task.TaskType);
        }

        protected override void UncommitFromLocalDatabase(PromoComplianceTask task)
        {
            var wpTaskList = task.GetWpTaskList();

            // Rebuilds the same Wp records as the local commit, so the repository is given the
            // records to remove.
            _taskRepository.DeleteTask(_session.Supplier, wpTaskList, task.VisitorId, task.VisiteeId);
        }

        protected async override Task<bool> PerformAsync(PromoComplianceTask task)
        {
            return await ObtainPromoComplianceAsync(task);
        }

        private async Task<bool> ObtainPromoComplianceAsync(PromoComplianceTask task)
        {
            // Awaits the list screen and gets back the items it returns. JourneyPlans.ToList()
            // throws if JourneyPlans is null.
            var promoComplianceList = await _navigation.Navigate<PromoComplianceListViewModel, JourneyPlanTaskListParameter, IList<JourneyPlanTaskListItemViewModel>>(new JourneyPlanTaskListParameter()
            {
                Title = task.TaskLabel,
                TaskType = task.TaskType,
                IsPartOfJourneyPlan = task.IsPartOfJourneyPlan,
                IsAdhoc = task.IsAdhoc,
                JourneyPlans = task.JourneyPlans.ToList(),
                VisiteeId = task.VisiteeId,
                VisitorId = task.VisitorId,
                SelectedCustomer = task.SelectedCustomer,
                JourneyPlanTaskId = task.JourneyPlanTaskId
            });

            if (promoComplianceList.IsNullOrEmpty()) return false;

            // Items the user did not complete are dropped. If none remain, the task is reported as
            // not performed.
            var promoComplianceCompletedList = promoComplianceList.Where(i => i.IsTaskCompleted).ToList();

            if (promoComplianceCompletedList.IsNullOrEmpty()) return false;

            // The order matters: SetAnswerData works on the list just stored.
            task.SetPromoComplianceTaskList(promoComplianceCompletedList);

            task.SetAnswerData(task.PromoComplianceTaskList);

            return ObtainDeviceId(task);
        }

        private bool ObtainDeviceId(PromoComplianceTask task)
        {
            // The device id is read here, after the answers are built, and this step always
            // reports success.
            task.DeviceId = _device.GetId();
            return true;
        }

        private async Task UploadImagesAsync(List<JourneyPlanTaskListItemViewModel> promoComplianceTaskList)
        {
            foreach (var promoComplianceTask in promoComplianceTaskList)
            {
                // Contains matches any type that includes "attachment", which is wider than the
                // exact "attachment" case in SetAnswerData. The cast below assumes such an answer
                // holds a WpAnswerAttachment.
                var attachments = promoComplianceTask.TaskFromJourneyPlan.Question.Where(i => i.Type.Contains("attachment"))
                                              .ToList();

                foreach (var attachmentQuestion in attachments)
                {
                    // Questions and answers are paired by Sequence, taking the first answer with
                    // that number. Questions with no matching answer are skipped.
                    var answer = promoComplianceTask.TaskAnswers.Answers.FirstOrDefault(i => i.Sequence == attachmentQuestion.Sequence);
                    if (answer != null)
                    {
                        var attachmentsMedia = attachmentQuestion.MediaAttachmentModel.MediaAttachment;

                        // The index i lines each media item up with the placeholder SetAnswerData
                        // created at the same position.
                        for (int i = 0; i < attachmentsMedia.Count; i++)
                        {
                            var answerAttachment = (WpAnswerAttachment)answer.AnswerData;
                            var attachmentMedia = attachmentsMedia[i];
                            // Despite its name, the value is used as a file path and is read from
                            // disk below.
                            var base64String = attachmentMedia.ImageToUploadPath;

                            // Media with no path are not uploaded, and their placeholder keeps its
                            // default Id.
                            if (!string.IsNullOrEmpty(base64String))
                            {
                                var fileStream = new MemoryStream(File.ReadAllBytes(base64String));
                                // Uploads are sent one at a time under the "attachment" type, and
                                // the returned Id is stored on the matching placeholder.
                                var mediaAttachment = await _fetch.UploadMedia(_session.Supplier, "attachment", fileStream);
                                answerAttachment.Attachments[i].Id = mediaAttachment.Id;
                            }
                        }
                    }
                }
            }
        }
    }
}
