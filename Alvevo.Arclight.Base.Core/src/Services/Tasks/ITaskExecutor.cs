/*
 * Declares the contract for one executor of tasks. It reports whether a task is completed or
 * pending upload, decides whether it should or can run, performs it asynchronously, and commits,
 * uncommits or marks it submitted locally or in the cloud.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Tasks;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public interface ITaskExecutor
  {
    string SuccessfulMessage { get; }

    Task CommitToCloudAsync(ITask task);

    void CommitToLocalDatabase(ITask task);

    void MarkTaskAsSubmitted(ITask task);

    void UncommitFromLocalDatabase(ITask task);

    string GetTaskName();

    bool IsCompleted(ITask task);

    bool IsPendingUpload(ITask task);

    Task<bool> PerformAsync(ITask task);

    bool ShouldPerformTask();

    bool ShouldPerformTask(ITask task);

    bool CanPerformTask(ITask task);
  }
}
