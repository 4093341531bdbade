/*
 * Declares queries over past WpTask records for one representative and supplier. Tasks are
 * selected either by a day offset or between two timestamps, and taskType is optional, defaulting
 * to null.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public interface ITaskHistoryService
    {
        IList<WpTask> GetTasksBasedOnDayOffset(int loadMoreDayOffset, int representativeId, Supplier supplier, string taskType = null);
        IList<WpTask> GetTasksBasedOnTimestamp(DateTime fromTimestamp, DateTime toTimestamp, int representativeId, Supplier supplier, string taskType = null);
        /// <summary>
        /// Returns a tuple of an int and a task list. It takes a day offset, a threshold for
        /// consecutive loads and a threshold for the number of tasks shown in the UI.
        /// </summary>
        Tuple<int, IList<WpTask>> GetTasksMore(int loadMoreDayOffset, int loadMoreConsecutiveLoadsThreshold, int taskCountThresholdForUI, int representativeId, Supplier supplier);
        Tuple<int, IList<WpTask>> GetTasksMoreV2(DateTime timestamp, int loadMoreDayOffset, int loadMoreConsecutiveLoadsThreshold, int taskCountThresholdForUI, int representativeId, Supplier supplier);
        IList<WpTask> GetAllTasks(Supplier supplier, int representativeId);
    }
}
