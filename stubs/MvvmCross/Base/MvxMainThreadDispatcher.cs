// Stand-in for MvvmCross (not served here): running work on the UI ("main") thread. The default
// posts to the SynchronizationContext of the thread that created it (the setup's thread), or runs
// at once when there is none or the caller is already on it; the Forms setup replaces it with one
// on Xamarin.Forms.Device.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MvvmCross.Base
{
    public interface IMvxMainThreadAsyncDispatcher
    {
        bool IsOnMainThread { get; }

        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
    }

    public class MvxMainThreadAsyncDispatcher : IMvxMainThreadAsyncDispatcher
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public virtual bool IsOnMainThread => _context == null || SynchronizationContext.Current == _context;

        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            if (IsOnMainThread)
                return Run(action, maskExceptions);
            var done = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                var run = Run(action, maskExceptions);
                if (run.IsFaulted)
                    done.TrySetException(run.Exception.InnerExceptions);
                else
                    done.TrySetResult(null);
            });
            return done.Task;
        }

        /// <summary>Queues the action on the main thread.</summary>
        protected virtual void Post(Action action) => _context.Post(_ => action(), null);

        private static Task Run(Action action, bool maskExceptions)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception e) when (maskExceptions)
            {
                MvxTrace.Write("Exception masked on the main thread: " + e);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }
    }
}
