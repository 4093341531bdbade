/*
 * Adapts the untyped ITaskExecutor to a typed executor. Each public method casts the ITask to
 * TTask and forwards it to an abstract overload that subclasses implement, while keeping the
 * upload flag and completion time in step. The perform checks default to true.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Tasks;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public abstract class BaseTaskExecutor<TTask> : ITaskExecutor where TTask : ITask
    {

        #region ITaskExecutor Implementation

        public  abstract string SuccessfulMessage { get; }

        /// <summary>
        /// Each cast here throws InvalidCastException when the task is not a TTask, so an executor
        /// must only receive its own task type.
        /// </summary>
        public async Task CommitToCloudAsync(ITask task)
        {
            await CommitToCloud((TTask)task);
        }
        /// <summary>
        /// Clears IsUploaded before saving, leaving the record pending upload; MarkTaskAsSubmitted
        /// uses the same save with the flag set.
        /// </summary>
        public void CommitToLocalDatabase(ITask task)
        {
            task.IsUploaded = false;
            CommitToLocalDatabase((TTask)task);
        }
        public void MarkTaskAsSubmitted(ITask task)
        {
            task.IsUploaded = true;
            CommitToLocalDatabase((TTask)task);
        }
        public void UncommitFromLocalDatabase(ITask task)
        {
            UncommitFromLocalDatabase((TTask)task);
        }
        public bool IsPendingUpload(ITask task)
        {
            return IsPendingUpload((TTask)task);
        }
        public bool IsCompleted(ITask task)
        {
            return IsCompleted((TTask)task);
        }
        /// <summary>
        /// CompletedAt is stamped once the typed call returns its task, not when that task
        /// finishes, because the result is handed back without being awaited.
        /// </summary>
        public Task<bool> PerformAsync(ITask task)
        {
            var result = PerformAsync((TTask)task);
            task.CompletedAt = DateTime.UtcNow;
            return result;
        }

        public virtual bool ShouldPerformTask()
        {
            return true;
        }

        public virtual bool ShouldPerformTask(ITask task)
        {
            return true;
        }

        public virtual bool CanPerformTask(ITask task)
        {
            return true;
        }
        #endregion

        #region Abstract Methods

        protected abstract Task CommitToCloud(TTask task);
        protected abstract void CommitToLocalDatabase(TTask task);
        protected abstract void UncommitFromLocalDatabase(TTask task);
        protected abstract bool IsPendingUpload(TTask task);
        protected abstract bool IsCompleted(TTask task);
        protected abstract Task<bool> PerformAsync(TTask task);
        public abstract string GetTaskName();

        #endregion
    }
}
