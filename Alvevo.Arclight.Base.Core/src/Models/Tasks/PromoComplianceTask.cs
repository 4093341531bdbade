/*
 * Holds the state of one promo compliance run and turns the items chosen on screen into two upload
 * shapes, one record per item. The executor calls SetPromoComplianceTaskList to replace the item
 * list, then SetAnswerData to build each item's TaskAnswers from its journey-plan questions.
 * GetLvTaskList and GetWpTaskList read those TaskAnswers later, so calling them before
 * SetAnswerData uses whatever TaskAnswers held before. Both builders copy the shared fields
 * (completion time, type, visitor, visitee, journey-plan ids) onto every record, so three stored
 * items give three records.
 */
using System.Collections.Generic;
using DynamicData;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Services.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    /// <summary>
    /// The attribute names PromoComplianceTaskExecutor as the executor for this task type.
    /// </summary>
    [TaskExecutor(typeof(PromoComplianceTaskExecutor))]
    public class PromoComplianceTask : BaseTask
    {
        public string DeviceId { get; set; }

        public int TaskRuleId { get; set; }

        public bool IsAdhoc { get; set; }

        public WpUser SelectedCustomer { get; set; }

        public List<LvJourneyPlan> JourneyPlans { get; set; }

        public List<WpTaskDataAnswer> Answers { get; set; }

        /// <summary>
        /// Starts as an empty list, so Clear, AddRange and both builder loops work before any item
        /// is set, and an empty list yields empty record lists.
        /// </summary>
        public List<JourneyPlanTaskListItemViewModel> PromoComplianceTaskList { get; set; }
            = new List<JourneyPlanTaskListItemViewModel>();

        public IList<LvTask> GetLvTaskList()
        {
            var lvPromoComplianceTaskList = new List<LvTask>();

            foreach (var promoComplianceTaskItem in PromoComplianceTaskList)
            {
                // GetValueOrDefault gives the default time when CompletedAt is unset. IsFromCloud
                // takes its value from ShouldSuppressPopup, and DeviceId is only filled after the
                // executor has called ObtainDeviceId.
                var lvPromoComplianceTask = new LvTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
                {
                    RepresentativeId = VisitorId,
                    TaskData = promoComplianceTaskItem.TaskAnswers,
                    IsUploaded = IsUploaded,
                    JourneyPlanId = JourneyPlanId,
                    JourneyPlanTaskId = JourneyPlanTaskId,
                    IsFromCloud = ShouldSuppressPopup,
                    DeviceId = DeviceId
                };

                // Only journey-plan tasks carry a scheduled timestamp; other records keep the
                // default.
                if (IsPartOfJourneyPlan)
                {
                    lvPromoComplianceTask.TimestampScheduled = ScheduledDate;
                }

                lvPromoComplianceTaskList.Add(lvPromoComplianceTask);
            }

            return lvPromoComplianceTaskList;
        }

        public IList<WpTask> GetWpTaskList()
        {
            var wpPromoComplianceTaskList = new List<WpTask>();

            foreach (var trafficAttributionTaskItem in PromoComplianceTaskList)
            {
                // Unlike the Lv record, TaskData here is a new WpTaskData holding only the item's
                // Answers, so the TaskRuleId and Name set in SetAnswerData are not carried over,
                // and DeviceId is not set.
                var wpPromoComplianceTask = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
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
                        Answers = trafficAttributionTaskItem.TaskAnswers.Answers
                    }
                };
                if (IsPartOfJourneyPlan)
                {
                    wpPromoComplianceTask.TimestampScheduled = ScheduledDate;
                }

                wpPromoComplianceTaskList.Add(wpPromoComplianceTask);
            }

            return wpPromoComplianceTaskList;
        }

        public void SetPromoComplianceTaskList(List<JourneyPlanTaskListItemViewModel> promoComplianceTaskList)
        {
            // Clearing first makes a repeated call replace the items instead of appending to them.
            PromoComplianceTaskList.Clear();
            PromoComplianceTaskList.AddRange(promoComplianceTaskList);
        }

        /// <summary>
        /// Builds one answer per journey-plan question for each item, choosing the answer shape
        /// from the question's Type string.
        /// </summary>
        public void SetAnswerData(List<JourneyPlanTaskListItemViewModel> promoComplianceTaskList)
        {
            foreach (var promoComplianceTask in promoComplianceTaskList)
            {
                var answers = new List<WpTaskDataAnswer>();
                // This variable is reused by the attachment and select cases; each of those cases
                // assigns a fresh object before adding it.
                WpTaskDataAnswer answer = new WpTaskDataAnswer();
                foreach (var question in promoComplianceTask.TaskFromJourneyPlan.Question)
                {
                    switch (question.Type)
                    {
                        case "attachment":
                            answer = new WpTaskDataAnswer
                            {
                                Sequence = question.Sequence,
                                Type = question.Type,
                                Question = question.Question,
                                AnswerData = new WpAnswerAttachment
                                {
                                    Attachments = new List<LvReferenceImage>()
                                }
                            };

                            // Adds one empty LvReferenceImage per media attachment, in the same
                            // order. UploadImagesAsync later fills Attachments[i].Id by that
                            // index, so three photos give three placeholders at indexes 0 to 2.
                            foreach (var mediaAttachment in question.MediaAttachmentModel.MediaAttachment)
                            {
                                ((WpAnswerAttachment)(answer).AnswerData).Attachments.Add(new LvReferenceImage());
                            }

                            answers.Add(answer);
                            break;
                        case "text":
                            answers.Add(new WpTaskDataAnswer
                            {
                                Sequence = question.Sequence,
                                Type = question.Type,
                                Question = question.Question,
                                AnswerData = new WpAnswerText
                                {
                                    Text = question.AnswerText
                                }
                            });
                            break;
                        case "select":
                            answer = new WpTaskDataAnswer
                            {
                                Sequence = question.Sequence,
                                Type = question.Type,
                                Question = question.Question
                            };
                            // The as cast yields null when nothing is selected or the selection is
                            // another type. The answer is then still added, but with AnswerData
                            // left unset.
                            var selected = question.SelectedDropdownOption as LvTaskQuestionOption;
                            if (selected != null)
                            {
                                answer.AnswerData = new WpAnswerText
                                {
                                    Text = selected.Option
                                };
                            }
                            answers.Add(answer);
                            break;
                        // Any other type stores the free-text AnswerText in a plain WpAnswerData.
                        default:
                            answers.Add(new WpTaskDataAnswer
                            {
                                Sequence = question.Sequence,
                                Type = question.Type,
                                Question = question.Question,
                                AnswerData = new WpAnswerData
                                {
                                    Text = question.AnswerText
                                }
                            });
                            break;
                    }
                }

                // The rule id and name come from the item's JourneyPlanTaskRule, not from this
                // task's own TaskRuleId property.
                promoComplianceTask.TaskAnswers.TaskRuleId = promoComplianceTask.JourneyPlanTaskRule.TaskRuleId;
                promoComplianceTask.TaskAnswers.Name = promoComplianceTask.JourneyPlanTaskRule.Name;

                // A new list replaces any earlier answers, so running SetAnswerData twice does not
                // duplicate them.
                promoComplianceTask.TaskAnswers.Answers = new List<WpTaskDataAnswer>();
                promoComplianceTask.TaskAnswers.Answers.AddRange(answers);
            }
        }
    }
}
