/*
 * Links journey-plan tasks to their task rules by id, and narrows a task list to one task type and
 * one customer's rules. Both methods change the objects and lists they are given and return them,
 * so callers see the changes through their own references.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class JourneyPlanService : IJourneyPlanService
    {
        public JourneyPlanService()
        {

        }

        public LvJourneyPlanList AnnotateJourneyPlanList(LvJourneyPlanList journeyPlanList)
        {
            foreach (var jp in journeyPlanList.JourneyPlan)
            {
                foreach (var taskRule in jp.JourneyPlanTask)
                {
                    // With duplicate ids the first rule wins; tasks with no match keep their
                    // current TaskRule.
                    var tr = journeyPlanList.TaskRules.FirstOrDefault(i => i.TaskRuleId == taskRule.TaskRuleId);
                    if (tr != null)
                    {
                        taskRule.TaskRule = tr;
                    }
                }
            }
            return journeyPlanList;
        }

        public IList<LvTaskFromJourneyPlan> FilterTaskRuleBasedOnTaskTypeAndCustomerDetail(IList<LvTaskFromJourneyPlan> taskFromJourneyPlans, string taskType, int customerId)
        {
            // Contains is an ordinal, case-sensitive substring test, so "Visit" also keeps type
            // "SiteVisit". ToList copies the matches before the source list is cleared.
            var newTaskFromJourneyPlans = taskFromJourneyPlans.Where(i => i.Type.Contains(taskType)).ToList();
            // With no matches the input list is left untouched and a new empty list is returned.
            if (newTaskFromJourneyPlans.IsNullOrEmpty())
                return new List<LvTaskFromJourneyPlan>();
            taskFromJourneyPlans.Clear();
            taskFromJourneyPlans.AddRange(newTaskFromJourneyPlans);
            foreach (var t in taskFromJourneyPlans)
            {
                // Expects every remaining task to have a non-null TaskRule.
                var newRule = t.TaskRule.Rules.Where(i => i.Customers.Any(a => a.CustomerId == customerId)).ToList();
                if (newRule.IsNullOrEmpty())
                {
                    // The task stays in the result even when no rule names the customer.
                    t.TaskRule = null;
                }
                else
                {
                    t.TaskRule.Rules.Clear();
                    t.TaskRule.Rules.AddRange(newRule);
                }

            }
            return taskFromJourneyPlans;
        }
    }
}
