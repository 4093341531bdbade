/*
 * Carries the state of one planogram task and turns the items chosen on the planogram list into
 * saveable task records. The executor first passes the completed list items to
 * SetPlanogramTaskList, then calls SetAnswerData on that list to build each item's answers from
 * its questions. GetLvTaskList and GetWpTaskList each produce one record per item in
 * PlanogramTaskList, in list order. Each record copies the shared visit fields from this task and
 * takes its answers from the item.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using DynamicData;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    /// <summary>
    /// The base task supplies the visit, journey plan and completion fields used below.
    /// </summary>
    [TaskExecutor(typeof(PlanogramTaskExecutor))]
    public class PlanogramTask : BaseTask
    {
        /// <summary>
        /// Set by the executor after the answers are built, and carried only by the records that
        /// GetLvTaskList builds.
        /// </summary>
        public string DeviceId { get; set; }
        public int TaskRuleId { get; set; }
        public bool IsAdhoc { get; set; }
        public WpUser SelectedCustomer { get; set; }
        public List<LvJourneyPlan> JourneyPlans { get; set; }
        public List<WpTaskAnswer> TaskAnswers { get; set; }
        /// <summary>
        /// Builds the cloud records: one LvTask per list item, each holding that item's whole
        /// TaskAnswers object, so the rule id, the name and the answers all go with it. A missing
        /// CompletedAt becomes the default DateTime. Two completed items give two tasks that differ
        /// only in TaskData.
        /// </summary>
        public IList<LvTask> GetLvTaskList()
        {
            var lvTasks = new List<LvTask>();
            foreach (var taskResult in PlanogramTaskList)
            {
                var task = new LvTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
                {
                    RepresentativeId = VisitorId,
                    TaskData = taskResult.TaskAnswers,
                    IsUploaded = this.IsUploaded,
                    JourneyPlanId = this.JourneyPlanId,
                    JourneyPlanTaskId = this.JourneyPlanTaskId,
                    IsFromCloud = ShouldSuppressPopup,
                    DeviceId = this.DeviceId
                };
                // Only journey-plan tasks get a scheduled timestamp from this method.
                if (IsPartOfJourneyPlan)
                {
                    task.TimestampScheduled = ScheduledDate;
                }
                lvTasks.Add(task);
            }
            return lvTasks;
        }
        /// <summary>
        /// Builds the local records the same way, but TaskData wraps only the item's Answers, so
        /// the rule id, the name and DeviceId are left out. Commit and uncommit both build from
        /// this, so they match only while PlanogramTaskList is unchanged.
        /// </summary>
        public IList<WpTask> GetWpTaskList()
        {
            var tasks = new List<WpTask>();
            foreach (var taskResult in PlanogramTaskList)
            {
                var task = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
                {
                    TaskType = TaskType,
                    CustomerUserId = VisiteeId,
                    RepresentativeId = VisitorId,
                    IsUploaded = IsUploaded,
                    JourneyPlanId = JourneyPlanId,
                    JourneyPlanTaskId = JourneyPlanTaskId,
                    IsFromCloud = ShouldSuppressPopup,
                    TaskData = new WpTaskData
                    {
                        Answers = taskResult.TaskAnswers.Answers
                    }
                };
                if (IsPartOfJourneyPlan)
                {
                    task.TimestampScheduled = ScheduledDate;
                }
                tasks.Add(task);
            }

            return tasks;
        }
        /// <summary>
        /// Starts empty, so both builders return empty lists until SetPlanogramTaskList runs.
        /// </summary>
        public List<JourneyPlanTaskListItemViewModel> PlanogramTaskList { get; set; } = new List<JourneyPlanTaskListItemViewModel>();

        /// <summary>
        /// Replaces the contents in place. Because the list is cleared first, passing
        /// PlanogramTaskList itself would leave it empty.
        /// </summary>
        public void SetPlanogramTaskList(List<JourneyPlanTaskListItemViewModel> planogramTaskList)
        {
            PlanogramTaskList.Clear();
            PlanogramTaskList.AddRange(planogramTaskList);
        }

        /// <summary>
        /// Rebuilds each item's TaskAnswers with one answer per question, in question order, each
        /// tagged with that question's Sequence and Type. Each item needs a non-null
        /// TaskFromJourneyPlan, Question, JourneyPlanTaskRule and TaskAnswers.
        /// </summary>
        public void SetAnswerData(List<JourneyPlanTaskListItemViewModel> planogramTaskList)
        {
            foreach (var taskListItem in planogramTaskList)
            {
                var taskDataAnswers = new List<WpTaskDataAnswer>();

                var taskDataAnswer = new WpTaskDataAnswer();

                foreach (var eachQuestion in taskListItem.TaskFromJourneyPlan.Question)
                {
                    switch (eachQuestion.Type)
                    {
                        // Types are matched as exact strings. An attachment answer gets one empty
                        // LvReferenceImage per media attachment, so placeholder i lines up with
                        // attachment i, and UploadImagesAsync later writes the uploaded ids in by
                        // that index.
                        case "attachment":
                            taskDataAnswer = new WpTaskDataAnswer()
                            {
                                Sequence = eachQuestion.Sequence,
                                Type = eachQuestion.Type,
                                Question = eachQuestion.Question,
                                AnswerData = new WpAnswerAttachment
                                {
                                    Attachments = new List<LvReferenceImage>(),
                                }
                            };
                            foreach (var eachAttachmentQuestionResult in eachQuestion.MediaAttachmentModel.MediaAttachment)
                            {
                                ((WpAnswerAttachment)taskDataAnswer.AnswerData).Attachments.Add(new LvReferenceImage());
                            }
                            taskDataAnswers.Add(taskDataAnswer);
                            break;
                        case "text":
                            taskDataAnswers.Add(new WpTaskDataAnswer()
                            {
                                Sequence = eachQuestion.Sequence,
                                Type = eachQuestion.Type,
                                Question = eachQuestion.Question,
                                AnswerData = new WpAnswerText
                                {
                                    Text = eachQuestion.AnswerText
                                }
                            });
                            break;
                        case "select":
                            taskDataAnswer = new WpTaskDataAnswer()
                            {
                                Sequence = eachQuestion.Sequence,
                                Type = eachQuestion.Type,
                                Question = eachQuestion.Question,
                            };

                            // An answer is added even when nothing is selected. Its AnswerData is
                            // set only when an LvTaskQuestionOption is selected, and then it holds
                            // that option's text.
                            if (eachQuestion.SelectedDropdownOption is LvTaskQuestionOption selectedDropdownResult)
                            {
                                taskDataAnswer.AnswerData = new WpAnswerText
                                {
                                    Text = selectedDropdownResult.Option
                                };
                            }

                            taskDataAnswers.Add(taskDataAnswer);
                            break;
                        default:
                            taskDataAnswers.Add(new WpTaskDataAnswer()
                            {
                                Sequence = eachQuestion.Sequence,
                                Type = eachQuestion.Type,
                                Question = eachQuestion.Question,
                                AnswerData = new WpAnswerData
                                {
                                    Text = eachQuestion.AnswerText
                                }
                            });
                            break;
                    }
                }
                // Answers is replaced rather than appended to, so running this again on the same
                // items creates no duplicates.
                taskListItem.TaskAnswers.TaskRuleId = taskListItem.JourneyPlanTaskRule.TaskRuleId;
                taskListItem.TaskAnswers.Name = taskListItem.JourneyPlanTaskRule.Name;
                taskListItem.TaskAnswers.Answers = new List<WpTaskDataAnswer>();
                taskListItem.TaskAnswers.Answers.AddRange(taskDataAnswers);
            }
        }
    }
}
