using System;
using System.Collections.Generic;
using Seagull.BtSystem.Support;
using Seagull.BtSystem.Network;
using System.Threading;
using System.ServiceProcess;
using Seagull.BtSystem.Diagnostics;
using Seagull.BtSystem.BtStringResources;
using Seagull.BtSystem.Strings;
using Seagull.BtSystem.DataAccess;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// Abstract class to initialize and control BarTender print engines from the DataService.
    /// </summary>
    public abstract class BtEngines
    {
        /// <summary>
        /// Derived classes use this as a member of the BtRequest without using BtRequest-derived classes.
        /// This member is to be used by a service and serialized within the BtRequest on the client.
        /// </summary>
        protected static readonly string BtDataMember1 = "BT_DATA_MEMBER_1_PLACEHOLDER";

        /// <summary>
        /// Derived classes use this as a member of the BtRequest without using BtRequest-derived classes.
        /// This member is to be used by a service and serialized within the BtRequest on the client.
        /// </summary>
        protected static readonly string BtDataMember2 = "BT_DATA_MEMBER_2_PLACEHOLDER";

        private BtRequestsController<BtRequest> m_controller;

        /// <summary>
        /// Called by this class when a service of BarTender is required. The derived class has the 
        /// responsibility of starting the printing engines, checking license counts, etc. 
        /// </summary>
        protected abstract void OnStartEngines();

        /// <summary>
        /// Called by this class when the service of BarTender is no longer required. 
        /// </summary>
        protected abstract void OnStopEngines();

        /// <summary>
        /// Called by this class when a request is made to execute an XML script.
        /// </summary>
        /// <param name="request">The object containing the XML script and other pertinent information.</param>
        protected abstract void OnExecute(BtRequest request);

        /// <summary>
        /// Called by this class to abort a request previously passed in to the <see cref="OnExecute"/> method.
        /// </summary>
        /// <param name="request">The object containing the XML script and other pertinent information.</param>
        protected abstract void OnAbort(BtRequest request);


        /// <summary>
        /// These are defaults only. The constructor overwrites them from the service settings.
        /// </summary>
        private int m_pollingInterval = 200;
        private object m_executeLock = new object();
		private double m_timeout = 60000;
		// The variables below must be protected since they will be initialized in the startup
		// of the derived class.
		protected bool m_useTimeout = true;
		/// <summary>
		/// A derived constructor may change these after the base constructor runs. The values they
		/// hold when Execute runs decide whether requests are serialized.
		/// </summary>
		protected bool m_allowParallelRequests = true;

        /// <summary>
        /// Constructs a new instance of BtEngines.
        /// </summary>
        public BtEngines()
        {
            var serviceProperties = ServiceProperties.Instance;
            m_timeout = serviceProperties.DataServiceSettings.EngineTimeout;
            m_allowParallelRequests = serviceProperties.DataServiceSettings.AllowParallelRequests;
            m_pollingInterval = serviceProperties.DataServiceSettings.RequestPollingInterval;

            // A zero or negative engine timeout disables the timeout. Execute then serializes
            // requests and stops the engines after each request.
            m_useTimeout = m_timeout > 0;
            // The value is clamped to at least 1 ms so the wait loop in Execute never spins with
            // Sleep(0).
            if (m_pollingInterval < 1)
            {
                m_pollingInterval = 1;
            }
            // Idle timeout events stop the engines, but only through StopEngines, which swallows
            // its own errors.
            m_controller = new BtRequestsController<BtRequest>(m_timeout);
            m_controller.IdleTimeout += new EventHandler(m_controller_IdleTimeout);
        }
		
        /// <summary>
        /// Executes an BarTender XML script.
        /// </summary>
        /// <param name="xml">The script XML.</param>
        /// <param name="requestGuid">A guid for the BarTender job.</param>
        /// <returns>A <see cref="BtRequestResult"/> object.</returns>
        public BtRequestResult Execute(string xml, Guid requestGuid)
        {
            BtRequestResult requestResult = null;
            bool lockTaken = false;
            
            try
            {
                BtRequest request = CreateRequest(xml);
                // The request is registered before the engines start. An Abort or StopAndAbortAll
                // that removes it is then seen as "aborted" by the Contains checks below.
                m_controller.Add(requestGuid, request);

                // Without a timeout, or with parallelism disabled, only one Execute runs at a
                // time. Monitor.Enter with lockTaken makes sure the finally block releases only a
                // lock that was actually taken.
                if (m_useTimeout != true || m_allowParallelRequests != true)
                {
                    Monitor.Enter(m_executeLock, ref lockTaken);
                }

                #region start engines
                try
                {
                    // OnStartEngines() will either return immediately since the machine is running as localsystem
                    // and the engines being started is inconsequential, or the engines are running
                    // under impersonation on the domain where they will be started in this method, and
                    // will directly take the passed XML script and print it.
                    if (m_controller.Contains(requestGuid) && request.TimedOut == false)
                    {
                        OnStartEngines();
                    }
                }
                catch (Exception exception)
                {
                    // ServiceExceptions pass through unchanged so their message id survives. Any
                    // other error is wrapped in a generic start-engines error.
                    if (exception is ServiceException)
                    {
                        throw;
                    }
                    else
                    {
                        string message = String.Format(BtStrings.IDS_START_ENGINES_ERROR, BtStrings.IDS_DATASERVICE_NAME,
                            BtStrings.IDS_BARTENDER) + " " + DataServiceTrace.ExceptionCompositeMessage(exception);
                        DataServiceTrace.TraceVerbose(MsgNum.BtEngines10057, DataServiceTrace.CategoryBtSystemService, message);
                        throw new ServiceException(message, MsgNum.BtEngines10057);
                    }
                }
                #endregion start engines

                #region execute request
                try
                {
                    if (m_controller.Contains(requestGuid) && request.TimedOut == false)
                    {
                        OnExecute(request);
                        // Executing is set only after OnExecute returns without throwing. A failed
                        // queue attempt therefore never triggers OnAbort.
                        request.Executing = true;
                    }

                    while (true)
                    {
                        // Completion is checked before timeout or abort. A request that finished
                        // just as its timer fired still counts as successful.
                        if (request.Completed)
                        {
                            break;
                        }
                        bool timedOut = request.TimedOut;
                        bool aborted = !m_controller.Contains(requestGuid);
                        if (timedOut || aborted)
                        {
                            // Abort is sent to the engine only when the script was actually
                            // queued. Failures are ignored because the timeout or abort error is
                            // reported anyway.
                            if (request.Executing)
                            {
                                try
                                {
                                    OnAbort(request);
                                }
                                catch
                                {
                                    // We don't care here if this fails
                                }
                            }
                            if (timedOut)
                            {
                                throw new ServiceException(string.Format(BtStrings.IDS_REQUEST_TIMED_OUT, BtStrings.IDS_BARTENDER),
                                    MsgNum.BtEngines10128);
                            }
                            else
                            {
                                throw new ServiceException(BtStrings.IDS_REQUEST_ABORTED, MsgNum.BtEngines10129);
                            }
                        }
                        // The loop polls at the configured interval. Without a request timer and
                        // with no abort, it waits indefinitely.
                        Thread.Sleep(m_pollingInterval);
                    }

                    OnComplete(request);
                }
                catch (Exception exception)
                {
                    if (exception is ServiceException)
                    {
                        throw;
                    }
                    else
                    {
                        string message = String.Format(BtStrings.IDS_REQUEST_FAILED,
                            BtStrings.IDS_DATASERVICE_NAME, BtStrings.IDS_BARTENDER) + ": " + DataServiceTrace.ExceptionCompositeMessage(exception);
                        throw new ServiceException(message, MsgNum.BtEngines10130);
                    }
                }
                #endregion execute request

                requestResult = request.Result;

                // With no timeout configured, engines are stopped after every successful request.
                // On error this step is skipped.
                if (!m_useTimeout)
                {
                    StopEngines();
                }
            }
            catch(Exception exception)
            {
                // requestResult is normally still null here, because it is assigned only after
                // successful completion. Every failure therefore returns a fresh result carrying
                // exactly one message.
                if (requestResult == null)
                {
                    requestResult = new BtRequestResult();
                }
                ServiceException serviceException = exception as ServiceException;
                if (serviceException != null)
                {
                    requestResult.Messages = new PmtMessage[1] { serviceException.PmtMessage };
                }
                else
                {
                    string message = String.Format(BtStrings.IDS_REQUEST_FAILED,
                        BtStrings.IDS_DATASERVICE_NAME, BtStrings.IDS_BARTENDER) + ": " + DataServiceTrace.ExceptionCompositeMessage(exception);
                    PmtMessage Error = Support.Utils.CreateError(message, MsgNum.BtEngines10131);
                    requestResult.Messages = new PmtMessage[1] { Error };
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_executeLock);
                }

                // The request is removed whatever the outcome, so the controller does not keep
                // finished requests. Removing an unknown Guid must be harmless here too.
                m_controller.Remove(requestGuid);
            }
            return requestResult;
        }

        /// <summary>
        /// Aborts all requests currently being executed and aborts all pending requests.
        /// </summary>
        public void StopAndAbortAll()
        {
            try
            {
                // Clearing the controller makes every running Execute see its request as aborted
                // on its next poll.
                m_controller.Clear();
                OnStopEngines();
            }
            catch(Exception exception)
            {
                string message = String.Format(BtStrings.IDS_STOP_ENGINES_ERROR, BtStrings.IDS_BARTENDER) + ": " + DataServiceTrace.ExceptionCompositeMessage(exception);
                DataServiceTrace.TraceVerbose(MsgNum.BtEngines10132, DataServiceTrace.CategoryBtSystemService, message);
            }
        }

        /// <summary>
        /// Stops print engines as long as no requests are being executed.
        /// </summary>
        public void StopEngines()
        {
            try
            {
                OnStopEngines();
            }
            catch(Exception exception)
            {
                string message = String.Format(BtStrings.IDS_STOP_ENGINES_ERROR, BtStrings.IDS_BARTENDER) + ": " + DataServiceTrace.ExceptionCompositeMessage(exception);
                DataServiceTrace.TraceVerbose(MsgNum.BtEngines10058, DataServiceTrace.CategoryBtSystemService, message);
            }
        }

        /// <summary>
        /// Aborts a previous request.
        /// </summary>
        /// <param name="requestGuid">The request to abort.</param>
        public void Abort(Guid requestGuid)
        {
            // This only removes the request. The Execute loop notices on its next poll and then
            // calls OnAbort itself.
            m_controller.Remove(requestGuid);
        }

        /// <summary>
        /// Creates a new BtRequest object. Derived classes of BtEngines must override this 
        /// function to return a derived class of <see cref="BtRequest"/> so that different properties
        /// can be accessed in derived classes, such as <see cref="OnExecute"/>.
        /// </summary>
        /// <param name="xml">The XML script.</param>
        /// <returns>A <see cref="BtRequest"/>-derived class.</returns>
        public virtual BtRequest CreateRequest(string xml)
        {
            return new BtRequest(xml);
        }

        /// <summary>
        /// Provides subclasses of BtEngines a chance to add their own error and information messages
        /// to the return value of <see cref="Execute"/> after the request has been completed.
        /// </summary>
        /// <param name="request"></param>
        protected virtual void OnComplete(BtRequest request)
        {
        }

        void m_controller_IdleTimeout(object sender, EventArgs e)
        {
            StopEngines();
        }
    }
}
