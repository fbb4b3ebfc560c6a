/*
 * Runs a batch of queued callbacks, one per computer, on thread-pool threads and blocks the caller
 * until they finish, showing a modal progress dialog only when the batch runs longer than about
 * one second. Callers enqueue work with AddAction, then call Execute once. A one-shot timer drains
 * the queue in bursts, with at most eight callbacks running at a time, and each finishing worker
 * raises a shared completion count that drives the dialog's progress. The last worker closes the
 * dialog, while a user closing it early stops further dispatch and makes Execute report
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

namespace Maestro.Application.ActionControl
{
    internal class ActionController
    {
        // Constants
        private const int INITIAL_ACTION_INTERVAL = 25; // msec;
        private const int ACTION_INTERVAL = 250; // msec
        private const int MAX_WORKER_THREADS = 8;

        /// <summary>
        /// Number of tickets the batch must finish; Execute resets it to the queue length, and both
        /// Execute's wait loop and the last worker compare the completion count against it.
        /// </summary>
        private int _nTotalActionsToComplete;

        private System.Timers.Timer _actionTimer;
        private Queue<ActionTicket> _actionQueue = new Queue<ActionTicket>();
        /// <summary>
        /// Guards the completion count together with the dialog launch decision and progress
        /// updates, so a worker can't count a completion between Execute checking the count and
        /// setting _dialogLaunched.
        /// </summary>
        private object _progressSyncObject = new object();
        private System.Threading.WaitCallback _threadPoolCallBack;
        /// <summary>
        /// Callbacks dispatched and not yet finished; the timer increments it and each worker
        /// decrements it at the end of ActionStart.
        /// </summary>
        private int _nWorkerThreads;
        private int _nActionsCompleted;
        private ActionDialog _actionDialog;
        private volatile bool _actionDialogShown;
        private DateTime _timeActionDialogFirstShown;
        private volatile bool _actionDialogHandleCreated;
        /// <summary>
        /// Set once Execute decides to show the dialog; workers only touch the dialog when this is
        /// true.
        /// </summary>
        private volatile bool _dialogLaunched;
        /// <summary>
        /// Set when the dialog closes by any route (the user, the last worker, or no dialog being
        /// needed); once set, the timer stops dispatching and stops rescheduling itself.
        /// </summary>
        private volatile bool _dialogClosed;


        internal enum ActionResult
        {
            ActionNotExecuted,
            ActionCancelled,
            ActionCompleted,
        }

        #region Public Properties
        internal int ActionCount
        {
            get
            {
                return _actionQueue.Count;
            }
        }
        #endregion Public Properties

        internal ActionController()
        {
            _actionTimer = new System.Timers.Timer();
            // One-shot timer: OnActionTimer re-enables it at its end, so a new tick can't start
            // while the handler is still running.
            _actionTimer.AutoReset = false;
            _actionTimer.Interval = INITIAL_ACTION_INTERVAL;
            _actionTimer.Elapsed += OnActionTimer;
            _threadPoolCallBack = new System.Threading.WaitCallback(ActionStart);
        }

        #region Public Methods
        /// <summary>
        /// Locks the queue because the timer thread dequeues from it; the total counted here is
        /// overwritten by Execute.
        /// </summary>
        internal void AddAction(string computerName, ActionCallback actionCallback, object contextInfo)
        {
            lock (_actionQueue)
            {
                _actionQueue.Enqueue(new ActionTicket(computerName, actionCallback, contextInfo));
                _nTotalActionsToComplete++;
            }
        }

        /// <summary>
        /// Blocks the calling thread. It polls every 100 ms for up to one second; if all actions
        /// finish in that window no dialog appears, otherwise ShowDialog blocks until the last
        /// worker or the user closes it. Example: three actions done in 400 ms return
        /// ActionCompleted with no dialog. An empty queue returns ActionNotExecuted.
        /// </summary>
        internal ActionResult Execute()
        {
            ActionResult actionResult = ActionResult.ActionNotExecuted;
            DateTime startTime;

            if (_actionQueue.Count > 0)
            {
                _nTotalActionsToComplete = _actionQueue.Count;
                _actionDialog = new ActionDialog(_nTotalActionsToComplete);
                _actionDialog.Shown += OnActionDialogShown;
                _actionDialog.HandleCreated += OnActionDialogHandleCreated;
                _actionDialog.FormClosing += OnActionDialogClosing;
                _actionTimer.Start();

                startTime = DateTime.Now;
                while (_nActionsCompleted < _nTotalActionsToComplete)
                {
                    Thread.Sleep(100);
                    DateTime dtNow = DateTime.Now;
                    TimeSpan tsElapsed = dtNow.Subtract(startTime);
                    if (tsElapsed.TotalMilliseconds > 1000)
                        break;
                }

                // Deciding under the lock pairs with ActionStart's increment: either this check
                // sees the last completion, or the last worker sees _dialogLaunched and closes the
                // dialog.
                lock (_progressSyncObject)
                {
                    _dialogLaunched = (_nActionsCompleted < _nTotalActionsToComplete);
                }

                if (_dialogLaunched)
                {
                    _actionDialog.ShowDialog();
                    _actionDialog.Dispose();
                    _actionDialog = null;
                }
                else
                {
                    // No dialog is shown; marking it closed lets the timer stop rescheduling.
                    _dialogClosed = true;
                }

                // Fewer completions here means the user closed the dialog early; tickets not yet
                // dispatched stay in the queue.
                if (_nActionsCompleted >= _nTotalActionsToComplete)
                {
                    actionResult = ActionResult.ActionCompleted;
                }
                else
                {
                    actionResult = ActionResult.ActionCancelled;
                }
            }

            return actionResult;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Runs on a timer thread. Dispatches tickets until the queue empties or the running count
        /// reaches min(8, free pool threads); e.g. with 20 tickets the first tick starts 8, and
        /// later ticks refill slots as workers finish. It then pushes progress to the dialog and
        /// rearms itself while the dialog is open.
        /// </summary>
        private void OnActionTimer(object source, System.Timers.ElapsedEventArgs eventArgs)
        {
            int availWorkerThreads;
            int nAvailableIocpThreads;
            int nIdleThreads;
            ActionTicket actionTicket;

            // insure foreground thread doesn't close action dialog while background thread is still working
            if (!_dialogClosed)
            {
                ThreadPool.GetAvailableThreads(out availWorkerThreads, out nAvailableIocpThreads);
                nIdleThreads = Math.Min(MAX_WORKER_THREADS, availWorkerThreads); // limit number of active worker threads

                while (_actionQueue.Count > 0 && _nWorkerThreads < nIdleThreads && !_dialogClosed)
                {
                    lock (_actionQueue)
                    {
                        actionTicket = _actionQueue.Dequeue();
                    }

                    ThreadPool.QueueUserWorkItem(_threadPoolCallBack, actionTicket);
                    Interlocked.Increment(ref _nWorkerThreads);
                }

                if (_dialogLaunched && _actionDialogHandleCreated && !_dialogClosed)
                {
                    lock (_progressSyncObject)
                    {
                        _actionDialog.ExternalUpdateProgress(_nActionsCompleted);
                    }
                }

                if (_actionQueue.Count > 0 || !_dialogClosed)
                {
                    // Raises the 25 ms first interval to 250 ms after the first tick.
                    if (_actionTimer.Interval < ACTION_INTERVAL)
                        _actionTimer.Interval = ACTION_INTERVAL;
                    _actionTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Worker body for one ticket. Callback exceptions are traced and swallowed so the
        /// completion is still counted; otherwise Execute and the dialog would wait for a count
        /// that never arrives.
        /// </summary>
        private void ActionStart(Object stateInfo)
        {
            ActionTicket actionTicket = stateInfo as ActionTicket;

            try
            {
                actionTicket.CallbackMethod(actionTicket.ComputerName, actionTicket.ContextInfo);
            }
            catch (System.Exception exc)
            {
                if (TraceControl.TraceLevelSwitch.TraceError)
                {
                    if (String.IsNullOrEmpty(actionTicket.ComputerName))
                    {
                        Trace.TraceError("ActionController.ActionStart  Exception message: {0}\n", exc.Message);
                    }
                    else
                    {
                        Trace.TraceError("ActionController.ActionStart  Computer: {0}   Exception message: {1}\n",
                            actionTicket.ComputerName, exc.Message);
                    }
                }
            }

            lock (_progressSyncObject)
            {
                _nActionsCompleted++;
                // Local copy because Execute sets the field to null after ShowDialog returns.
                ActionDialog actionDialog = _actionDialog;
                if (_dialogLaunched && !_dialogClosed && actionDialog != null)
                {
                    // ExternalUpdateProgress needs the dialog's window handle, so this waits for
                    // HandleCreated.
                    while (!_actionDialogHandleCreated)
                        Thread.Sleep(50);

                    try
                    {
                        actionDialog.ExternalUpdateProgress(_nActionsCompleted);
                    }
                    catch (System.InvalidOperationException)
                    {
                        // ignore, windows form closing race condition
                    }

                    // On the last completion, the dialog stays visible for at least one second
                    // after it was first shown before it is closed, so it doesn't open and shut in
                    // a flash.
                    if (_nActionsCompleted >= _nTotalActionsToComplete)
                    {
                        while (true)
                        {
                            if (_actionDialogShown)
                            {
                                TimeSpan timeSince = DateTime.Now.Subtract(_timeActionDialogFirstShown);
                                if (timeSince.TotalMilliseconds >= 1000)
                                    break;
                            }
                            // Without a small sleep interval, here, CPU utilization hits maximum during the last chunk
                            // of actions. Ouch!  
                            Thread.Sleep(100);
                        }

                        try
                        {
                            // there is a race condition here.. must wait to close action dialog until handle has been created
                            
                           if (!_dialogClosed)
                            {
                                actionDialog.ExternalCloseDialog();
                                _dialogClosed = true;
                            }
                        }
                        catch (System.InvalidOperationException)
                        {
                            // ignore, windows form closing race condition
                        }
                        // here we must catch all exceptions to avoid unexpectedly shutting down the entire application
                        catch (System.Exception exc)
                        {
                            if (TraceControl.TraceLevelSwitch.TraceError)
                            {
                                Trace.TraceError("ActionController.ActionStart   Exception Message: {0}\n",
                                    exc.Message);
                            }
                        }
                    }
                }
            }

            // Frees a slot so the next timer tick can dispatch another ticket.
            Interlocked.Decrement(ref _nWorkerThreads);
        }

        private void OnActionDialogShown(object sender, EventArgs eventArgs)
        {
            // Records when the dialog appeared, for the one-second minimum display in ActionStart.
            _actionDialogShown = true;
            _timeActionDialogFirstShown = DateTime.Now;
        }


        private void OnActionDialogHandleCreated(object sender, EventArgs eventArgs)
        {
            _actionDialogHandleCreated = true;
        }


        private void OnActionDialogClosing(object sender, EventArgs eventArgs)
        {
            // Any close, including one by the user, stops further dispatch from OnActionTimer.
            _dialogClosed = true;
        }
        #endregion Private Methods
    }
}
