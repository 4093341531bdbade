/*
 * Runs a planogram task: it shows the planogram list screen, turns the items the user completed
 * into answers, and saves them through the task repository. PerformAsync fills the task's
 * PlanogramTaskList, answers and DeviceId, and the commit and uncommit methods rebuild records
 * from that state. A cloud commit uploads attachment images first, so their media ids are in place
 * before the records are built. Every repository call uses the session's Supplier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    public class PlanogramTaskExecutor : BaseTaskExecutor<PlanogramTask>
    {
        private readonly IDeviceService _device;
        private readonly IFetchService _fetch;
        private readonly IMvxNavigationService _navigation;
        private readonly ISessionService _session;
        private readonly ITaskRepository _taskRepository;

        public PlanogramTaskExecutor(IDeviceService device,
            IFetchService fetch,
            IMvxNavigationService navigation,
            ISessionService session,
            ITaskRepository taskRepository)
        {
            _device = device;
            _fetch = fetch;
            _navigation = navigation;
            _session = session;
            _taskRepository = taskRepository;
        }

        public override string SuccessfulMessage => AppResource.SuccessfullySaved;

        public override string GetTaskName()
        {
            return AppResource.Planogram;
        }

        public override bool ShouldPerformTask()
        {
            // This check uses a fixed type name. The overload below checks the given task's own
            // type and visitee.
            return _taskRepository.ShouldPerformTask("planogram");
        }

        public override bool ShouldPerformTask(ITask task)
        {
            return _taskRepository.ShouldPerformTask(task.TaskType, task.VisiteeUser, task, false);
        }

        protected override async Task CommitToCloud(PlanogramTask task)
        {
            await UploadImagesAsync(task.PlanogramTaskList);

            // Records are built only after all uploads finish. If an upload throws, nothing is
            // posted.
            var lvTasks = task.GetLvTaskList();
            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, lvTasks);
        }

        protected override void CommitToLocalDatabase(PlanogramTask task)
        {
            var wpTasks = task.GetWpTaskList();
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, wpTasks, task.VisitorId, task.VisiteeId);
        }

        protected override bool IsCompleted(PlanogramTask task)
        {
            // A null ScheduledDate becomes DateTime.MinValue, and only its date part is passed on.
            return _taskRepository.IsTaskCompleted(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId,
                task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId,
                task.ScheduledDate.GetValueOrDefault().Date, task.TaskType, null);
        }

        protected override bool IsPendingUpload(PlanogramTask task)
        {
            return _taskRepository.IsTaskPendingUpload(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId,
                task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId,
                task.ScheduledDate.GetValueOrDefault().Date, task.TaskType, null);
        }

        protected override void UncommitFromLocalDatabase(PlanogramTask task)
        {
            // Rebuilds the same records as CommitToLocalDatabase from the current
            // PlanogramTaskList and deletes them.
            var wpTasks = task.GetWpTaskList();
            _taskRepository.DeleteTask(_session.Supplier, wpTasks, task.VisitorId, task.VisiteeId);
        }

        protected override async Task<bool> PerformAsync(PlanogramTask task)
        {
            return await ObtainPlanogramAsync(task);
        }

        /// <summary>
        /// Returns false, leaving the task unchanged, when the screen returns null or nothing, or
        /// when no item is marked completed. Otherwise it keeps only the completed items, builds
        /// their answers, records the device id and returns true.
        /// </summary>
        private async Task<bool> ObtainPlanogramAsync(PlanogramTask task)
        {
            // Waits for the list screen to close. JourneyPlans is copied with ToList, so it must
            // not be null.
            var planogramMenuTaskViewModels = await _navigation.Navigate<PlanogramListViewModel, JourneyPlanTaskListParameter, IList<ItemViewModels.JourneyPlanTaskListItemViewModel>>(new JourneyPlanTaskListParameter
            {
                Title = task.TaskLabel,
                TaskType = task.TaskType,
                IsPartOfJourneyPlan = task.IsPartOfJourneyPlan,
                IsAdhoc = task.IsAdhoc,
                JourneyPlans = task.JourneyPlans.ToList(),
                VisiteeId = task.VisiteeId,
                VisitorId = task.VisitorId,
                SelectedCustomer = task.SelectedCustomer,
                JourneyPlanId = task.JourneyPlanId,
                JourneyPlanTaskId = task.JourneyPlanTaskId
            });

            if (planogramMenuTaskViewModels.IsNullOrEmpty())
            {
                return false;
            }

            var listOfPlanogramTaskCompleted = planogramMenuTaskViewModels.Where(i => i.IsTaskCompleted).ToList();
            if (listOfPlanogramTaskCompleted.IsNullOrEmpty())
            {
                return false;
            }
            task.SetPlanogramTaskList(listOfPlanogramTaskCompleted);
            // SetAnswerData reads the list just stored, so it must run after SetPlanogramTaskList.
            task.SetAnswerData(task.PlanogramTaskList);

            return ObtainDeviceId(task);
        }

        private bool ObtainDeviceId(PlanogramTask task)
        {
            task.DeviceId = _device.GetId();

            return true;
        }

        /// <summary>
        /// For every question whose type contains "attachment", this reads each attachment's file
        /// into memory and uploads it, one upload at a time.
        /// </summary>
        private async Task UploadImagesAsync(List<ItemViewModels.JourneyPlanTaskListItemViewModel> planogramTaskList)
        {
            foreach (var planogramTask in planogramTaskList)
            {
                var attachmentQuestions = planogramTask.TaskFromJourneyPlan.Question.Where(i => i.Type.Contains("attachment")).ToList();
                foreach (var attachmentQuestion in attachmentQuestions)
                {
                    // The first answer with the same Sequence is used. If there is none, the
                    // question is skipped.
                    var answer = planogramTask.TaskAnswers.Answers.FirstOrDefault(i => i.Sequence == attachmentQuestion.Sequence);
                    if (answer != null)
                    {
                        var attachments = attachmentQuestion.MediaAttachmentModel.MediaAttachment;
                        for (int i = 0; i < attachments.Count; i++)
                        {
                            // The cast and the index rely on SetAnswerData having built one
                            // placeholder per media attachment for this question.
                            WpAnswerAttachment answerAttachment = (WpAnswerAttachment)answer.AnswerData;
                            var file = attachments[i].ImageToUploadPath;
                            // An empty path is skipped, and that placeholder stays without an id.
                            if (!string.IsNullOrEmpty(file))
                            {
                                var memory = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(file));
                                var media = await _fetch.UploadMedia(_session.Supplier, "attachment", memory);
                                answerAttachment.Attachments[i].Id = media.Id;
                            }
                        }
                    }
                }
            }
        }
    }
}
