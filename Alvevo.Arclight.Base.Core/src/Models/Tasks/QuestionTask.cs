/*
 * Holds a question task's questions and answers and turns them into the two payload shapes. The
 * executor lets the question screen edit Questions, then calls SetAnswerData, which rebuilds
 * TaskAnswers from them. ToLvTask hands the whole TaskAnswers object to the cloud payload, while
 * ToWpTask copies only its Answers list into the local record. Each attachment answer gets one
 * placeholder image per media attachment, so a later upload can write each returned id at the
 * matching index.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using System.Collections.Generic;
using DynamicData;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Humanizer;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(QuestionTaskExecutor))]
    public class QuestionTask : BaseTask
    {
        public int TaskRuleId { get; set; }
        public List<LvTaskQuestion> Questions { get; set; }
        /// <summary>
        /// Initialized so both converters can read it before SetAnswerData has run.
        /// </summary>
        public WpTaskAnswer TaskAnswers { get; set; } = new WpTaskAnswer();

        public override LvTask ToLvTask()
        {
            // CompletedAt falls back to the default DateTime when unset, and TaskData carries the
            // whole answer object rather than just its list.
            var ret = new LvTask(CompletedAt.GetValueOrDefault(), @"question", VisiteeId)
            {
                RepresentativeId = VisitorId,
                TaskData = TaskAnswers,
                IsUploaded = IsUploaded,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsFromCloud = ShouldSuppressPopup,
                DeviceId = DeviceId
            };
            // Only journey plan tasks get a scheduled timestamp; for other tasks it stays unset.
            if (IsPartOfJourneyPlan)
            {
                ret.TimestampScheduled = ScheduledDate;
            }
            return ret;
        }

        public override WpTask ToWpTask()
        {
            // Unlike ToLvTask, the type comes from TaskType and the payload is a fresh WpTaskData
            // holding just the Answers list; DeviceId is not copied.
            var ret = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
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
                    Answers = TaskAnswers.Answers
                }
            };
            if (IsPartOfJourneyPlan)
            {
                ret.TimestampScheduled = ScheduledDate;
            }
            return ret;
        }
        
        /// <summary>
        /// Builds one answer per question, in list order, with the answer shape chosen by an exact
        /// match on Type. A null list throws when it is enumerated.
        /// </summary>
        public void SetAnswerData(IList<LvTaskQuestion> taskQuestions)
        {
            var ansList = new List<WpTaskDataAnswer>();

            var ansObj = new WpTaskDataAnswer();
            foreach (var question in taskQuestions)
            {
                switch (question.Type)
                {
                    case "attachment":
                        ansObj = new WpTaskDataAnswer
                        {
                            Sequence = question.Sequence,
                            Type = question.Type,
                            Question = question.Question,
                            AnswerData = new WpAnswerAttachment { Attachments = new List<LvReferenceImage>() }
                        };
                        // Adds one empty placeholder per media attachment, so Attachments[i] lines
                        // up with MediaAttachment[i]. For example, three media attachments give
                        // three placeholders. UploadImagesAsync in the executor relies on this to
                        // store each upload's id at index i.
                        foreach (var attachment in question.MediaAttachmentModel.MediaAttachment)
                        {
                            ((WpAnswerAttachment)ansObj.AnswerData).Attachments.Add(new LvReferenceImage());
                        }
                        ansList.Add(ansObj);
                        break;
                    case "text":
                        ansList.Add(new WpTaskDataAnswer
                        {
                            Sequence = question.Sequence,
                            Type = question.Type,
                            Question = question.Question,
                            AnswerData = new WpAnswerText
                            {
                                Text = question.AnswerText
                            },
                        });
                        break;
                    case "select":
                        ansObj = new WpTaskDataAnswer
                        {
                            Sequence = question.Sequence,
                            Type = question.Type,
                            Question = question.Question,
                        };
                        // With no option chosen, the answer is still added, but AnswerData is not
                        // assigned here.
                        if (question.SelectedDropdownOption is LvTaskQuestionOption selected)
                        {
                            ansObj.AnswerData = new WpAnswerText
                            {
                                Text = selected.Option
                            };
                        }
                        ansList.Add(ansObj);
                        break;
                    // Any other type stores AnswerText in the base WpAnswerData shape.
                    default:
                        ansList.Add(new WpTaskDataAnswer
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

            // Replaces the list rather than appending to it, so calling this again after the
            // questions change leaves no duplicate answers.
            TaskAnswers.Answers = new List<WpTaskDataAnswer>();
            TaskAnswers.Answers.AddRange(ansList);
        }
    }
}
