using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Seagull.Repository.Helpers
{
    /// <summary>
    /// Runs a repository operation so that a cancellation token can stop the wait for it. Without a token
    /// the operation runs on the calling thread. The operation's own exception reaches the caller unwrapped.
    /// </summary>
    internal static class AsyncTaskHelper
    {
        public static void RunActionAsync(Action action, CancellationToken? cancelToken)
        {
            RunFuncAsync(() => { action(); return true; }, cancelToken);
        }

        public static T RunFuncAsync<T>(Func<T> func, CancellationToken? cancelToken)
        {
            if (!cancelToken.HasValue)
            {
                return func();
            }

            cancelToken.Value.ThrowIfCancellationRequested();
            var task = Task.Run(func);
            try
            {
                task.Wait(cancelToken.Value);
            }
            catch (AggregateException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return task.Result;
        }
    }
}
