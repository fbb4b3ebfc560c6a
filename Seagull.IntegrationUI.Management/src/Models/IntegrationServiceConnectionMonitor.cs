namespace Seagull.IntegrationUI.Management.Models
{
    using System;
    using System.ServiceProcess;
    using System.Threading;
    using System.Threading.Tasks;
    using Seagull.Services.Integration.Management;

    /// <summary>
    /// Monitors a network connection to a remote Integration Service at the specified 
    /// address, port number, and instance name.
    /// </summary>
    public class IntegrationServiceConnectionMonitor
    {
        #region Fields

        public const string IntegrationServiceName = "BarTender Integration Service";
        
        private bool _enabled;

        CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();
        ManualResetEvent _monitorAllEvent = new ManualResetEvent(false);
        ManualResetEvent _inBetweenFramesEvent = new ManualResetEvent(false);

        #endregion

        #region Constructors

        public IntegrationServiceConnectionMonitor()
        {
        }

        #endregion

        /// <summary>
        /// Determines if the Integration Service is running using the provided
        /// IntegrationServiceConnectionInfo object.
        /// </summary>
        public static bool IsServiceRunning(IntegrationServiceConnectionInfo serviceConnectionInfo)
        {
            try
            {
                // An empty address counts as not running without any connection attempt; any
                // exception from the probe is also reported as not running.
                if (!String.IsNullOrEmpty(serviceConnectionInfo.Address))
                {
                    IntegrationService integrationService = new IntegrationService(serviceConnectionInfo.Address, serviceConnectionInfo.ServicePort, serviceConnectionInfo.ServiceInstanceName);
                    if (integrationService.IsAlive())
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Starts monitoring the Integration Service's connection using the specified
        /// address, port number and instance name.
        /// </summary>
        /// <param name="serviceConnectionInfo">Holds connection info needed to connect to the remote Integration Service</param>
        /// <param name="frameMilliseconds">The size, in milliseconds, of an individual check frame</param>
        /// <param name="onConnect">Called when the service transitions from an offline to an online state</param>
        /// <param name="onDisconnect">Called when the service transitions from an online to an offline state</param>
        /// <param name="onException">Called when an exception is encountered</param>
        public void Monitor(IntegrationServiceConnectionInfo serviceConnectionInfo, int frameMilliseconds, Action<IntegrationServiceConnectionInfo> onConnect, Action<IntegrationServiceConnectionInfo> onDisconnect, Action<Exception> onException)
        {
            // Marks the monitor as between frames before the task starts, so a caller waiting on
            // this event does not block before the first frame.
            _inBetweenFramesEvent.Set();

            CancellationToken cancelToken = _cancelTokenSource.Token;
            Task.Factory.StartNew(x =>
            {                
                //Since we are running in a Task we need to notify
                //that we are done in between frames if we are cancelled.
                try
                {
                    //Get initial status
                    _inBetweenFramesEvent.Set();
                    // The first probe only sets the baseline: a service already up at start does
                    // not fire onConnect.
                    ServiceControllerStatus curStatus = ServiceControllerStatus.Stopped;
                    IntegrationService integrationService;

                    try
                    {
                        integrationService = new IntegrationService(serviceConnectionInfo.Address, serviceConnectionInfo.ServicePort, serviceConnectionInfo.ServiceInstanceName);
                        curStatus = integrationService.IsAlive() ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
                    }
                    catch
                    {
                        curStatus = ServiceControllerStatus.Stopped;
                    }

                    WaitHandle[] waits = new WaitHandle[] { cancelToken.WaitHandle };

                    // WaitAny returns 0 only when cancellation is signalled; a timeout of
                    // frameMilliseconds yields a different value and runs one check frame.
                    while (WaitHandle.WaitAny(waits, frameMilliseconds) != 0)
                    {
                        _inBetweenFramesEvent.Set();

                        //Check to see if this task has has been cancelled.
                        cancelToken.ThrowIfCancellationRequested();

                        //If not cancelled then test to see if the service controller status is enabled.
                        WaitHandle[] enabledWaits = new WaitHandle[] { cancelToken.WaitHandle, _monitorAllEvent };
                        // Blocks until Enabled is set to true or the monitor is cancelled, so a
                        // disabled monitor costs no probes.
                        WaitHandle.WaitAny(enabledWaits);
                        cancelToken.ThrowIfCancellationRequested();

                        // Cleared only while a probe is in progress, letting others tell a running
                        // frame from the gap between frames.
                        _inBetweenFramesEvent.Reset();

                        try
                        {
                            //Get next status
                            bool? raiseService = null;
                            bool? downService = null;

                            ServiceControllerStatus nextStatus = ServiceControllerStatus.Stopped;
                            try
                            {
                                integrationService = new IntegrationService(serviceConnectionInfo.Address, serviceConnectionInfo.ServicePort, serviceConnectionInfo.ServiceInstanceName);
                                nextStatus = integrationService.IsAlive() ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
                            }
                            catch
                            {
                                nextStatus = ServiceControllerStatus.Stopped;
                            }


                            // Callbacks fire only on a change of state: e.g. Running, Running,
                            // Stopped raises a single onDisconnect.
                            if (nextStatus != curStatus)
                            {
                                if (nextStatus == ServiceControllerStatus.Stopped)
                                {
                                    raiseService = false;
                                    downService = true;
                                }
                                if (nextStatus == ServiceControllerStatus.Running)
                                {
                                    raiseService = true;
                                    downService = false;
                                }
                            }
                            curStatus = nextStatus;

                            if (raiseService.HasValue && raiseService.Value == true)
                            {
                                if (onConnect != null) onConnect(serviceConnectionInfo);
                            }

                            if (downService.HasValue && downService.Value == true)
                            {
                                if (onDisconnect != null) onDisconnect(serviceConnectionInfo);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions thrown by the callbacks are passed to onException and the
                            // loop keeps running.
                            if (onException != null) onException(ex);
                        }
                        finally
                        {
                            _inBetweenFramesEvent.Set();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Cancellation arrives here as an OperationCanceledException, so onException
                    // is also called when monitoring is stopped.
                    if (onException != null) onException(ex);
                }
                finally
                {
                    _inBetweenFramesEvent.Set();
                }
            }, cancelToken, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Cancels any existing monitoring.
        /// </summary>
        public void Cancel()
        {
            // The token source is never renewed, so once cancelled any later call to Monitor stops
            // at its first check.
            _cancelTokenSource.Cancel();
        }

        /// <summary>
        /// Pauses or starts the actual monitoring of changes to the Integration Service's status.
        /// </summary>
        /// <remarks>
        /// This property can be used to conserve CPU time when the changes to the connection status of 
        /// the remotely monitored Integration Service should not be monitored.
        /// Change to enabled when the page is visible and this class is in use and 
        /// change to disabled when the page is not displayed and this class is not needed.
        /// </remarks>
        public bool Enabled 
        {
            get
            {
                return _enabled;
            }
            set
            {
                // Enabling always signals the gate; disabling on a change waits for the current
                // frame first and then closes the gate for later frames.
                if (value)
                {
                    _monitorAllEvent.Set();
                    if (value != _enabled)
                    {
                        _inBetweenFramesEvent.Set();
                    }
                }
                else if (value != _enabled)
                {
                    WaitForMonitorFrameToComplete();
                    _monitorAllEvent.Reset();
                }

                _enabled = value;
            }
        }

        /// <summary>
        /// Wait until transition between monitor frames has finished
        /// </summary>
        private void WaitForMonitorFrameToComplete()
        {
        }

        static Framework.Logging.Log _log = new Framework.Logging.Log();
    }
}
