/*
 * Points ReactiveUI's task-pool and main-thread schedulers at one shared virtual-time
 * TestScheduler, then runs the action, so its scheduled reactive work runs only when the test
 * advances that scheduler.
 */
using System;

using ReactiveUI;

using Xunit;

namespace Alvevo.Arclight.DeviceTests.Commons
{
    /// <summary>
    /// Test utils.
    /// </summary>
    public static class TestUtils
    {
        /// <summary>
        /// A test scheduler.
        /// </summary>
        public static void WithTestScheduler(Action action)
        {
            var scheduler = new Microsoft.Reactive.Testing.TestScheduler();

            RxApp.TaskpoolScheduler = scheduler;
            RxApp.MainThreadScheduler = scheduler;

            action();
        }
    }
}
