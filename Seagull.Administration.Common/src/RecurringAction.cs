namespace Seagull.Administration.Common
{
    #region Using Directives

    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using Seagull.Framework.Threading;

    #endregion

    #region RecurringAction Class

    /// <summary>
    ///     Provides an implementation of a background task that executes a given <see cref="Action" /> on a recurring
    ///     <see cref="Interval" />.
    /// </summary>
    /// <remarks>
    ///     Derived classes typically declare which <see cref="Action" /> will recur and at what <see cref="Interval" />.
    ///     Derived classes may also utilize <see cref="Start" /> and <see cref="Cancel" /> as needed to control the execution.
    /// </remarks>
    public class RecurringAction
        : PropertyChangedBase
    {
        #region Protected Fields

        protected object _lock = new object();
        protected bool          _isStarted;
        protected Task          _task;

        #endregion

        #region Private Fields

        private CancellationToken       _token;
        private CancellationTokenSource _tokenSource;

        #endregion

        #region Characteristics

        /// <summary>
        ///     Gets the number of milliseconds to wait between each execution of the <see cref="Action" />.
        /// </summary>
        /// <value>
        ///     The interval at which the <see cref="Action" /> should be executed, in milliseconds.
        /// </value>
        public Int32 Interval { get; set; }

        /// <summary>
        ///     Gets the <see cref="Action" /> that should be executed on a recurring <see cref="Interval" />.
        /// </summary>
        /// <value>
        ///     The <see cref="Action" /> that needs to be executed on a recurring interval.
        /// </value>
        public Action Action { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Starts a background task which will execute <see cref="Action" /> at the desired <see cref="Interval" />,
        ///     unless <see cref="Cancel" /> is called, which will terminate the execution.
        /// </summary>
        /// <returns>
        ///     A task reference that allows the caller to monitor the status of the background execution.
        /// </returns>
        /// <remarks>
        ///     Multiple calls to <see cref="Start" /> with no intervening call to <see cref="Cancel" /> do not start another
        ///     execution; they return a reference to the already-running background task execution.
        /// </remarks>
        public Task Start()
        {
            // Without an action there is nothing to schedule, so no task is created and the caller
            // receives null rather than a task.
            if (Action == null)
            {
                return null;
            }

            Boolean isStarted;

            // The flag is read and set under the lock so that two concurrent callers cannot both
            // pass the check and start two loops.
            lock (_lock)
            {
                isStarted = _isStarted;

                if (!isStarted)
                {
                    _isStarted = true;
                }
            }

            // A second caller returns the task field, which may still be null if the first caller
            // has not yet assigned it.
            if (isStarted)
            {
                return _task;
            }

            _tokenSource = new CancellationTokenSource();
            _token       = _tokenSource.Token;

            // Interval is read only here, so changing it after Start has no effect until Cancel
            // and Start are called again. For example, 500 becomes a half-second TimeSpan.
            var timeSpanInterval = new TimeSpan(0, 0, 0, 0, Interval);

            // Exceptions from the action are swallowed so that one failing poll does not fault the
            // returned task.
            _task = Action.DoNowAtInterval(timeSpanInterval, _token).IgnoreExceptions();

            return _task;
        }

        /// <summary>
        /// Cancels recurring invocation of <see cref="Action"/> set up by a call to <see cref="Start"/>.
        /// </summary>
        /// <remarks>
        /// This method allows the background monitoring established through a call to <see cref="Start"/> to be terminated, 
        /// so that it is no longer executing the <see cref="Action"/> at regular intervals.
        /// </remarks>
        public void Cancel()
        {
            // The token source exists only after Start has been called. Calling Cancel before any
            // Start has nothing to cancel.
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
            }

            lock (_lock)
            {
                // Clearing the flag allows a later Start to create a fresh token source and task.
                _isStarted = false;
            }
        }
        #endregion
    }

    #endregion
}
