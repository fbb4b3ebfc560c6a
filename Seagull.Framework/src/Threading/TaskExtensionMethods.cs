namespace Seagull.Framework.Threading
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Chains background work: run now, then after a task, or over and over at an interval until
    /// the token is cancelled.
    /// </summary>
    public static class TaskExtensionMethods
    {
        public static Task DoNow(Action action, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(action, cancellationToken, TaskCreationOptions.None, TaskScheduler.Default);
        }

        public static Task<T> DoNow<T>(Func<T> function, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(function, cancellationToken, TaskCreationOptions.None, TaskScheduler.Default);
        }

        public static Task ThenDo(this Task task, Action action, CancellationToken cancellationToken,
                                  TaskContinuationOptions options = TaskContinuationOptions.None)
        {
            return task.ContinueWith(t => action(), cancellationToken, options, TaskScheduler.Default);
        }

        public static Task<T> ThenDo<T>(this Task task, Func<T> function, CancellationToken cancellationToken,
                                        TaskContinuationOptions options = TaskContinuationOptions.None)
        {
            return task.ContinueWith(t => function(), cancellationToken, options, TaskScheduler.Default);
        }

        /// <summary>
        /// After the task, waits the interval and runs the action, again and again until cancelled.
        /// </summary>
        public static Task ThenDoAtInterval(this Task task, Action action, TimeSpan interval,
                                            CancellationToken cancellationToken,
                                            TaskContinuationOptions options = TaskContinuationOptions.None)
        {
            return task.ContinueWith(t => RunAtInterval(action, interval, cancellationToken, false),
                                     cancellationToken, options, TaskScheduler.Default);
        }

        /// <summary>
        /// Runs the action now and then once per interval until cancelled.
        /// </summary>
        public static Task DoNowAtInterval(this Action action, TimeSpan interval, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() => RunAtInterval(action, interval, cancellationToken, true),
                                         cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// A task that completes when the given one ends, whether it ran, faulted or was
        /// cancelled; its exception is observed, so it is not rethrown later.
        /// </summary>
        public static Task IgnoreExceptions(this Task task)
        {
            return task.ContinueWith(t => { var ignored = t.Exception; }, CancellationToken.None,
                                     TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        private static void RunAtInterval(Action action, TimeSpan interval, CancellationToken cancellationToken, bool runFirst)
        {
            if (runFirst && !cancellationToken.IsCancellationRequested)
            {
                action();
            }
            while (!cancellationToken.WaitHandle.WaitOne(interval))
            {
                action();
            }
        }
    }
}
