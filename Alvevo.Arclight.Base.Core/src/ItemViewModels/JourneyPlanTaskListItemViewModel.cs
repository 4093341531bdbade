/*
 * Holds the display state of one task row in a journey plan task list: names, type, a completion
 * percentage, flags, visit ids, and the related customer, task-rule and answer models. Every
 * setter returns early when the new value equals the current one, so a change notification is
 * raised only on a real change. Strings compare ordinally, value types with ==, and model
 * references with object.Equals. TaskPercentage is the one stored value that drives other
 * properties: IsTaskCompleted and IsTaskRunning are computed from it and are notified together
 * with it.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class JourneyPlanTaskListItemViewModel : BaseItemViewModel
    {
        private string _taskName;
        private string _taskRuleName;
        private string _taskType;
        private int _taskPercentage;
        private bool _isPartOfJourneyPlan;
        private bool _isAdhoc;
        private int _visiteeId;
        private int _visitorId;
        private WpUser _selectedCustomer;
        private LvTaskFromJourneyPlan _taskFromJourneyPlan;
        private LvTaskRule _journeyPlanTaskRule;
        private LvCustomer _taskRuleCustomer;
        /// <summary>
        /// Starts as an empty answer object rather than null, so TaskAnswers can be read before
        /// anything is assigned; the setter still accepts null later.
        /// </summary>
        private WpTaskAnswer _taskAnswers = new WpTaskAnswer();
        public string TaskName
        {
            get => _taskName;
            set
            {
                // Ordinal comparison is case-sensitive, so a change only in letter case, such as
                // "Visit" to "visit", still counts as a change and notifies.
                if (string.Equals(_taskName, value,StringComparison.Ordinal))
                {
                    return;
                }

                _taskName = value;
                RaisePropertyChanged(() => TaskName);
            }
        }

        public string TaskRuleName
        {
            get => _taskRuleName;
            set
            {
                if (string.Equals(_taskRuleName, value,StringComparison.Ordinal))
                {
                    return;
                }

                _taskRuleName = value;
                RaisePropertyChanged(() => TaskRuleName);
            }
        }

        public string TaskType
        {
            get => _taskType;
            set
            {
                if (string.Equals(_taskType, value,StringComparison.Ordinal))
                {
                    return;
                }

                _taskType = value;
                RaisePropertyChanged(() => TaskType);
            }
        }

        public int TaskPercentage
        {
            get => _taskPercentage;
            set
            {
                if (_taskPercentage == value)
                {
                    return;
                }

                _taskPercentage = value;
                // The two derived flags have no backing fields, so they must be notified here or
                // bound views would keep showing the old completion state.
                RaisePropertyChanged(() => IsTaskCompleted);
                RaisePropertyChanged(() => IsTaskRunning);
                RaisePropertyChanged(() => TaskPercentage);
            }
        }

        public bool IsTaskCompleted
        {
            get
            {
                // Completed at 100 or above: 99 gives false, while 100 or 150 gives true.
                if (TaskPercentage < 100)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsTaskRunning
        {
            get
            {
                // Running at any value above zero, so 100 counts as both running and completed; 0
                // or a negative value gives false.
                if (TaskPercentage <= 0)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsPartOfJourneyPlan
        {
            get => _isPartOfJourneyPlan;
            set
            {
                if (_isPartOfJourneyPlan == value)
                {
                    return;
                }

                _isPartOfJourneyPlan = value;
                RaisePropertyChanged(() => IsPartOfJourneyPlan);
            }
        }

        public bool IsAdhoc
        {
            get => _isAdhoc;
            set
            {
                if (_isAdhoc == value)
                {
                    return;
                }

                _isAdhoc = value;
                RaisePropertyChanged(() => IsAdhoc);
            }
        }

        public int VisiteeId
        {
            get => _visiteeId;
            set
            {
                if (_visiteeId == value)
                {
                    return;
                }

                _visiteeId = value;
                RaisePropertyChanged(() => VisiteeId);
            }
        }
        public int VisitorId
        {
            get => _visitorId;
            set
            {
                if (_visitorId == value)
                {
                    return;
                }

                _visitorId = value;
                RaisePropertyChanged(() => VisitorId);
            }
        }

        public WpUser SelectedCustomer
        {
            get => _selectedCustomer;
            set
            {
                // object.Equals treats two nulls as equal and otherwise defers to the model's own
                // Equals, so assigning an equal instance raises no notification and keeps the old
                // reference.
                if (Equals(_selectedCustomer, value))
                {
                    return;
                }

                _selectedCustomer = value;
                RaisePropertyChanged(() => SelectedCustomer);
            }
        }
        public LvTaskFromJourneyPlan TaskFromJourneyPlan
        {
            get => _taskFromJourneyPlan;
            set
            {
                if (Equals(_taskFromJourneyPlan, value))
                {
                    return;
                }

                _taskFromJourneyPlan = value;
                RaisePropertyChanged(()=>TaskFromJourneyPlan);
            }
        }

        public LvTaskRule JourneyPlanTaskRule
        {
            get => _journeyPlanTaskRule;
            set
            {
                if (Equals(_journeyPlanTaskRule, value))
                {
                    return;
                }

                _journeyPlanTaskRule = value;
                RaisePropertyChanged(()=>JourneyPlanTaskRule);
            }
        }

        public LvCustomer TaskRuleCustomer
        {
            get => _taskRuleCustomer;
            set
            {
                if (Equals(_taskRuleCustomer, value))
                {
                    return;
                }

                _taskRuleCustomer = value;
                RaisePropertyChanged(()=>TaskRuleCustomer);
            }
        }
        public WpTaskAnswer TaskAnswers
        {
            get => _taskAnswers;
            set
            {
                if (Equals(_taskAnswers, value))
                {
                    return;
                }

                _taskAnswers = value;
                RaisePropertyChanged(()=>TaskAnswers);
            }
        }
    }
}
