namespace Seagull.Framework.Threading
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Threading;

    /// <summary>
    /// Runs a blocking action on a worker thread and waits for it, for the cancellation token, or
    /// for the timeout, whichever comes first.
    /// </summary>
    public static class CancellableAction
    {
        /// <summary>
        /// Runs action and rethrows what it throws. On cancellation or timeout, cancel (if given) is
        /// called to unblock the action; then, unless abortTimeout is infinite, the worker is given
        /// abortTimeout milliseconds to end before it is aborted. The call then throws
        /// OperationCanceledException when the token was cancelled, otherwise TimeoutException.
        /// </summary>
        /// <param name="timeout">Milliseconds; zero or less (Timeout.Infinite) means no limit.</param>
        /// <param name="abortTimeout">Milliseconds to wait for the action to end after cancel;
        /// Timeout.Infinite leaves it running.</param>
        public static void Run(Action action, Action cancel, CancellationToken cancelToken, int timeout = Timeout.Infinite, int abortTimeout = Timeout.Infinite)
        {
            cancelToken.ThrowIfCancellationRequested();

            Exception error = null;
            var done = new ManualResetEvent(false);
            var worker = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            });
            worker.IsBackground = true;
            worker.Start();

            int signaled = WaitHandle.WaitAny(new[] { done, cancelToken.WaitHandle }, timeout > 0 ? timeout : Timeout.Infinite);
            if (signaled != 0)
            {
                if (cancel != null)
                {
                    cancel();
                }
                if (abortTimeout != Timeout.Infinite && !done.WaitOne(abortTimeout))
                {
                    worker.Abort();
                }
                cancelToken.ThrowIfCancellationRequested();
                throw new TimeoutException();
            }

            done.Close();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }
}
