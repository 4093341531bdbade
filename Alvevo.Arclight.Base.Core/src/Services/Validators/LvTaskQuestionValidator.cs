/*
 * Finds which required task questions are still unanswered. GetFailedValidationQuestions filters
 * to required questions and passes each one through IsValidationPassed, which picks a per-type
 * check from the question's Type string. Failing questions come back in their input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Laravel;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public static class LvTaskQuestionValidator
    {
        public static IList<LvTaskQuestion> GetFailedValidationQuestions(IList<LvTaskQuestion> taskQuestions)
        {
            // Only IsRequired == true counts, so optional questions are never returned, even when
            // they are empty.
            var _requiredQuestions = taskQuestions.Where(i => i.IsRequired == true).ToList();
            var failedList = new List<LvTaskQuestion>();

            foreach (var taskQuestion in _requiredQuestions)
            {
                if (!IsValidationPassed(taskQuestion))
                {
                    failedList.Add(taskQuestion);
                }
            }
            return failedList;
        }

        public static bool IsValidationPassed(LvTaskQuestion taskQuestion)
        {

            switch (taskQuestion.Type)
            {
                case "attachment":
                    return IsAttachmentQuestionValidationPassed(taskQuestion);
                case "text":
                    return IsTextQuestionValidationPassed(taskQuestion);
                case "select":
                    return IsDropdownQuestionValidationPassed(taskQuestion);
                // Any type other than attachment, text or select is treated as failing, so a
                // required question of another type always appears in the failed list.
                default: return false;
            }
        }

        public static bool IsAttachmentQuestionValidationPassed(LvTaskQuestion taskQuestion)
        {
            return !taskQuestion.MediaAttachmentModel.MediaAttachment.IsNullOrEmpty();
        }

        public static bool IsTextQuestionValidationPassed(LvTaskQuestion taskQuestion)
        {
            // Whitespace-only answers pass, since only null or empty text fails.
            return !string.IsNullOrEmpty(taskQuestion.AnswerText);
        }

        public static bool IsDropdownQuestionValidationPassed(LvTaskQuestion taskQuestion)
        {
            string selectedValue = string.Empty;
            // Passes only when the selected option is an LvTaskQuestionOption whose Option text is
            // non-empty; any other selection leaves the value empty and fails.
            if (taskQuestion.SelectedDropdownOption is LvTaskQuestionOption selectedOption)
            {
                selectedValue = selectedOption.Option;
            }

            return !string.IsNullOrEmpty(selectedValue);
        }
    }
}
