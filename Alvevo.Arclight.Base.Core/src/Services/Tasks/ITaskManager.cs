/*
 * Declares the task-level entry point. It lists tasks for a scheduled date and a visitee and
 * visitor pair, finds the ITaskExecutor for each ITask, and handles pending tasks per supplier.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Tasks;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public interface ITaskManager
  {
    string GetSuccessfulMessage(ITask task);

    /// <summary>
    /// journeyPlanId defaults to 0, trip to null and isAdhoc to false.
    /// </summary>
    IList<ITask> GetTasks(System.DateTime scheduledDate, WpUser visitee, WpUser visitor, int journeyPlanId = 0, LvTrip trip = null, bool isAdhoc = false);

    void Initialize(ITask task);

    bool IsCompleted(ITask task);

    bool IsPendingUpload(ITask task);

    bool CanPerformTask(ITask task);

    /// <summary>
    /// Wraps the performed task in a TransactionResult.
    /// </summary>
    Task<TransactionResult<ITask>> PerformAsync(ITask task);

    ITaskExecutor GetTaskExecutor(ITask task);

    Task<bool> TryPlacePendingTaskAsync(Supplier supplier, BaseTask task);

    IList<BaseTask> GetPendingTasks(Supplier supplier);

    void PopulateOfflineableInformation(Supplier supplier, ITask task);
  }
}
