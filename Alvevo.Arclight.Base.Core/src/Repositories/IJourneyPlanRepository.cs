/*
 * Declares journey plan access for a supplier and a selected customer, together with ad hoc task
 * retrieval and checks of a customer against a task rule.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public interface IJourneyPlanRepository
    {
        /// <summary>
        /// Takes a list of dates and returns a list of plans; isForced defaults to false.
        /// </summary>
        Task<IList<LvJourneyPlan>> FetchAndCacheJourneyPlanTasksAndRulesAsync(Supplier currentSupplier, int currentUserId, IList<DateTime> dates, bool isForced = false);

        /// <summary>
        /// journeyPlanId defaults to 0 and date to default(DateTime), which is DateTime.MinValue,
        /// so an omitted argument cannot be told apart from those values passed explicitly.
        /// </summary>
        LvJourneyPlan GetJourneyPlan(Supplier supplier, WpUser selectedCustomer, int journeyPlanId = 0, DateTime date = default, bool isAdhoc = false, bool isForced = false);

        Task<IList<LvJourneyPlan>> GetJourneyPlanAsync(Supplier supplier, WpUser selectedCustomer, string taskType, bool isAdhoc = false, bool isForced = false);

        IList<ITask> GetAdhocTasks(Supplier supplier, WpUser selectedCustomer, WpUser representative);

        /// <summary>
        /// isCheckCustomerOnly defaults to false, so the narrower check happens only when the
        /// caller asks for it.
        /// </summary>
        bool IsCustomerDetailsValid(LvCustomer lvCustomer, WpUser selectedCustomer, bool isCheckCustomerOnly = false);

        LvCustomer GetTaskRuleBasedOnCustomerDetails(LvTaskRule taskRule, WpUser selectedCustomer);
    }
}
