/*
 * Runs a question task: it opens the question screen, turns the edited questions into answers,
 * stamps the device id, and later saves or uploads the result. PerformAsync has to run before
 * either commit, because both commits read the TaskAnswers that SetAnswerData builds. The cloud
 * commit first uploads each attachment file and writes the returned media ids into the answer
 * placeholders, then posts the LvTask form. Local save and delete use the WpTask form.
 */
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using DynamicData;
using MvvmCross.Navigation;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public class QuestionTaskExecutor : BaseTaskExecutor<QuestionTask>
    {
        private readonly IMvxNavigationService _navigation;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly ITaskRepository _taskRepository;
        private readonly IDeviceService _device;
        private readonly IFetchService _fetch;

        public QuestionTaskExecutor(
            IMvxNavigationService navigation,
            ISessionService session,
            ISettingsService settings,
            ITaskRepository taskRepository,
            IDeviceService device,
            IFetchService fetch)
        {
            _navigation = navigation;
            _session = session;
            _settings = settings;
            _taskRepository = taskRepository;
            _device = device;
            _fetch = fetch;
        }

        public override string SuccessfulMessage => Resources.AppResource.SuccessfullySaved;

        public override string GetTaskName()
            => Resources.AppResource.Question;

        public override bool ShouldPerformTask()
            => _taskRepository.ShouldPerformTask(@"question");

        protected override async Task CommitToCloud(QuestionTask task)
        {
            // The uploads finish first, so the attachment ids are already in TaskAnswers when
            // ToLvTask builds the payload. A failed upload throws, and the post is then not made.
            await UploadImagesAsync(task);
            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, task.ToLvTask());
        }

        protected override void CommitToLocalDatabase(QuestionTask task)
        {
            var model = task.ToWpTask();
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, model, task.VisitorId, task.VisiteeId);
        }

        protected override void UncommitFromLocalDatabase(QuestionTask task)
        {
            var wpTask = task.ToWpTask();
            _taskRepository.DeleteTask(_session.Supplier, wpTask, task.VisitorId, task.VisiteeId);
        }

        /// <summary>
        /// Looks up by journey plan ids and the date part of ScheduledDate; an unset ScheduledDate
        /// becomes DateTime.MinValue.
        /// </summary>
        protected override bool IsCompleted(QuestionTask task) => _taskRepository.IsTaskCompleted(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, fromTimestamp: task.ScheduledDate.GetValueOrDefault().Date,taskType: task.TaskType);

        protected override bool IsPendingUpload(QuestionTask task) => _taskRepository.IsTaskPendingUpload(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, fromTimestamp: task.ScheduledDate.GetValueOrDefault().Date, taskType: task.TaskType);

        protected override async Task<bool> PerformAsync(QuestionTask task)
        {

            var ret = await ObtainQuestionAsync(task);

            // Runs whatever the screen returned, so the answers are rebuilt even when the screen
            // reports false.
            task.SetAnswerData(task.Questions);

            // Short-circuit: when the screen returns false, ObtainDeviceId is not called and
            // DeviceId keeps its previous value.
            return (ret && ObtainDeviceId(task));
        }

        private async Task<bool> ObtainQuestionAsync(QuestionTask task)
        {
            return await _navigation.Navigate<QuestionViewModel, QuestionTask, bool>(task);
        }

        private bool ObtainDeviceId(QuestionTask task)
        {
            task.DeviceId = _device.GetId();
            return true;
        }

        private async Task UploadImagesAsync(QuestionTask task)
        {
            var attachments = task.Questions.Where(i => i.Type.Contains("attachment")).ToList();
            
            foreach (var attachmentQuestion in attachments)
            {
                // Answers are matched to questions by Sequence; a question with no matching answer
                // is skipped.
                var answer = task.TaskAnswers.Answers.FirstOrDefault(i => i.Sequence == attachmentQuestion.Sequence);
                if (answer != null)
			    {
			        var attachments2 = attachmentQuestion.MediaAttachmentModel.MediaAttachment;
			        for(var i = 0; i < attachments2.Count; ++i)
			        {
			            // Casts the matched answer's data to WpAnswerAttachment; any other shape
			            // throws InvalidCastException.
			            var answerAttachment = (WpAnswerAttachment)answer.AnswerData;
			            var path = attachments2[i].ImageToUploadPath;
			            // Case-insensitive suffix test: a path ending in .PDF uploads as
			            // attachment.pdf, and any other path uploads as attachment.
			            var isPdf = path != null && path.EndsWith("pdf", System.StringComparison.OrdinalIgnoreCase);
			            // Null or empty paths are skipped, which leaves that placeholder's Id
			            // untouched.
			            if (!string.IsNullOrEmpty(path))
			            {
			                var stream = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(path));
			                var fileName = isPdf ? "attachment.pdf" : "attachment";
			                var imageAsWpAttachment = await _fetch.UploadMedia(_session.Supplier, fileName, stream);
			                // Index i is valid because SetAnswerData added one placeholder per
			                // media attachment.
			                answerAttachment.Attachments[i].Id = imageAsWpAttachment.Id;
			            }
			        }
                }
            }
        }
    }
}
