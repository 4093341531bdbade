/*
 * Reads a representative's task history from the task repository in three ways: for one local
 * calendar day chosen by a day offset, for an explicit time range, or in "load more" batches.
 * GetTasksMore and GetTasksMoreV2 repeat fetches and add the results together until the total
 * passes a UI threshold or the loop limit is reached. Both return the advanced offset together
 * with the tasks, so a caller can pass the offset back in for the next page.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public class TaskHistoryService : ITaskHistoryService
    {
        protected ITaskRepository TaskRepository { get; private set; }

        public TaskHistoryService(ITaskRepository taskRepository)
        {
            TaskRepository = taskRepository;
        }

        public IList<WpTask> GetTasksBasedOnDayOffset(int loadMoreDayOffset, int representativeId, Supplier supplier, string taskType = null)
        {
            // Offset 0 is today and offset 2 is two days ago, both starting at local midnight
            // converted to UTC. The end point is one second before the next local midnight, so the
            // range covers exactly one local day.
            var newFromTimestamp = DateTime.Today.AddDays(-loadMoreDayOffset).ToUniversalTime();
            var toTimestamp = newFromTimestamp.AddDays(1).AddSeconds(-1).ToUniversalTime();
            return TaskRepository.GetTaskHistory(supplier, representativeId, null, false, newFromTimestamp, toTimestamp, taskType);
        }

        public IList<WpTask> GetTasksBasedOnTimestamp(DateTime fromTimestamp, DateTime toTimestamp, int representativeId, Supplier supplier, string taskType = null)
        {
            return TaskRepository.GetTaskHistory(supplier, representativeId, null, false, fromTimestamp, toTimestamp, taskType);
        }

        public Tuple<int, IList<WpTask>> GetTasksMoreV2(DateTime timestamp, int loadMoreDayOffset, int loadMoreConsecutiveLoadsThreshold, int taskCountThresholdForUI, 
                int representativeId, Supplier supplier)
        {
            var tasks = new List<WpTask>();
            var toDateTime = timestamp;
            var fromDateTime = timestamp;

            // Each pass queries from offset×100 days before toDateTime up to fromDateTime. For
            // example, offset 1 and timestamp T first fetch [T−100 days, T]; the offset then
            // becomes 2, so the next window reaches back 200 days.
            for (int i = 0; i < loadMoreConsecutiveLoadsThreshold; i++)
            {
                var newLoadMoreDayOffset = loadMoreDayOffset * 100;
                var fetchTask = GetTasksBasedOnTimestamp(toDateTime.AddDays(-newLoadMoreDayOffset).ToUniversalTime(), fromDateTime.ToUniversalTime(), representativeId, supplier);
                tasks.AddRange(fetchTask);
                loadMoreDayOffset++;


                // The check is strictly greater than, so reaching the threshold exactly still
                // allows another fetch.
                if (tasks.Count > taskCountThresholdForUI)
                {
                    break;
                }
                
                if (!tasks.IsNullOrEmpty())
                {
                    // Both window bounds move to the earliest timestamp gathered so far, so the
                    // next pass ends where the loaded history begins. If nothing has been found
                    // yet, the window stays anchored at its previous end.
                    DateTime? newTimeStamp = tasks
                            .Min(i => i.Timestamp);

                    if (newTimeStamp.HasValue)
                    {
                        toDateTime = fromDateTime = newTimeStamp.Value;
                       
                    }
                }
            }    
            return Tuple.Create(loadMoreDayOffset, (IList<WpTask>)tasks);
        }

        public Tuple<int, IList<WpTask>> GetTasksMore(int loadMoreDayOffset, int loadMoreConsecutiveLoadsThreshold, int taskCountThresholdForUI, 
                int representativeId, Supplier supplier)
        {
            var tasks = new List<WpTask>();
            // Each pass fetches the next older single day. For example, with offset 3 and days
            // yielding 10 and then 20 tasks against a UI threshold of 20, the loop stops after day
            // 4 and returns 5.
            for (int i = 0; i < loadMoreConsecutiveLoadsThreshold; i++)
            {

                var fetchTask = GetTasksBasedOnDayOffset(loadMoreDayOffset, representativeId, supplier);
                tasks.AddRange(fetchTask);
                loadMoreDayOffset++;

                if (tasks.Count > taskCountThresholdForUI)
                {
                    break;
                }
            }
            // The returned offset is the first day not yet loaded, ready for the next call.
            return Tuple.Create(loadMoreDayOffset, (IList<WpTask>)tasks);
        }

        public IList<WpTask> GetAllTasks(Supplier supplier, int representativeId)
        {
            var historyTasks = TaskRepository.GetAllWpTasks(supplier, representativeId);

            return historyTasks;
        }
    }
}
