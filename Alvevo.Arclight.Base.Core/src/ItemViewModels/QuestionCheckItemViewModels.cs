/*
 * Wraps a list of task questions for one check item. The constructor copies the given questions
 * into the list created by the field initializer.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using DynamicData;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class QuestionCheckItemViewModels : BaseItemViewModel
    {
        private IList<LvTaskQuestion> _taskQuestions = new List<LvTaskQuestion>();
        public IList<LvTaskQuestion> TaskQuestions
        {
            get => _taskQuestions;
            set
            {
                if (Equals(TaskQuestions, value)) return;
                _taskQuestions = value;
                RaisePropertyChanged(nameof(TaskQuestions));
            }
        }

        public QuestionCheckItemViewModels(List<LvTaskQuestion> taskQuestions)
        {
            // Adds into the existing list instead of assigning TaskQuestions, so the setter and
            // its notification are skipped during construction.
            TaskQuestions.AddRange(taskQuestions);
        }
    }
}
