/*
 * Adapts the abstract engine controller to the BarTender Print Server SDK. Each request wraps its
 * XML script in an SDK XML script task, which OnExecute puts on a shared task queue; the base
 * Execute then polls the request until the task's Completed event marks it done. OnStartEngines
 * starts the engines when none exist, or resumes a paused queue, and OnStopEngines stops them.
 * Calls that start, stop, queue to or abort through the task manager all run under a lock on
 * m_taskManager, so concurrent Execute calls cannot interleave them. On completion, the SDK task
 * messages are converted to PmtMessage entries and the task's XML response is copied into the
 * request result.
 */
using System;
using System.Collections.Generic;
using Seagull.BarTender.PrintServer;
using System.Threading;
using Seagull.BarTender.PrintServer.Export;
using Seagull.BarTender.Print;
using Seagull.BarTender.PrintServer.Tasks;
using Seagull.BtSystem.Support;
using Seagull.BtSystem.Strings;
using Seagull.BtSystem.Diagnostics;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.BtStringResources;
using System.Security.Principal;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// Initializes and controls BarTender SDK print engines from the DataService.
    /// The methods in this class, which begin with OnXxx, are called by BtEngines where Xxx
    /// is the name without the OnXxx. For example <see cref="OnStartEngines"/> is called
    /// by <see cref="BtEngines.Execute"/>. The <see cref="OnStartEngines"/> method itself has
    /// the responsibility of starting the print engines before returning (since the talking of 
    /// requests is executed right after returning from this function).
    /// </summary>
    public class BtEnginesSdk : BtEngines
    {
        #region Fields

        private TaskManagerProxy m_taskManager;
        /// <summary>
        /// How many engines OnStartEngines asks the task manager to start; the constructor
        /// finalizes it.
        /// </summary>
        private int m_numberOfEngines = 1;
        private readonly ServiceProperties _serviceProperties = ServiceProperties.Instance;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs a new BtEnginesSdk.
        /// </summary>
        public BtEnginesSdk()
        {
            m_taskManager = new TaskManagerProxy();
            // Engine errors raised by the SDK are only traced by the handler; they do not fail or
            // complete any request.
            m_taskManager.TaskManager.ErrorOccurred += m_server_OnErrorEvent;
			// The base constructor has already run, so this overrides the m_useTimeout value it
			// derived from EngineTimeout. With it false, the base Execute takes its execute lock
			// for every request and calls StopEngines after each successful one.
			if (_serviceProperties.DataServiceOptions.Settings.UseImpersonatedAccountForReprint)
            {
                m_useTimeout = false;
            }

            // Parallel engines are used only when timeouts stay on and parallel requests are
            // allowed. For example, EngineTimeout 60000, AllowParallelRequests true and Engines 4
            // give 4 engines, while EngineTimeout 0 gives 1.
            m_numberOfEngines = (m_useTimeout && m_allowParallelRequests) ? _serviceProperties.DataServiceSettings.Engines : 1;
        }

        #endregion

        #region BtEngines Overrides

        /// <summary>
        /// Creates a <see cref="BtRequestSdk"/> object.
        /// </summary>
        /// <param name="xml">The XML script.</param>
        /// <returns>The <see cref="BtRequestSdk"/> object.</returns>
        public override BtRequest CreateRequest(string xml)
        {
            // OnExecute, OnComplete and OnAbort cast the request to BtRequestSdk with as and
            // simply return for any other type, so this override is what makes them act.
            return new BtRequestSdk(xml);
        }

        /// <summary>
        /// Starts print engines if it needs to be started.
        /// </summary>
        protected override void OnStartEngines()
        {
            lock(m_taskManager)
            {
                // A task engine count of zero means the engines were never started or have been
                // stopped, so they are started here. Otherwise, a queue that is still paused is
                // resumed.
                if (m_taskManager.TaskManager.TaskEngines.Count == 0)
                {
                    try
                    {
                        if (_serviceProperties.DataServiceOptions.Settings.UseImpersonatedAccountForReprint)
                        {
                            WindowsIdentity id = (WindowsIdentity)Thread.CurrentPrincipal.Identity;
                        }

						// This runs inside the lock, so two concurrent first requests cannot both
						// start engines.
						m_taskManager.Start(m_numberOfEngines);
                    }
                    catch(Seagull.BarTender.Print.LicenseException licenseException)
                    {
                        // The license case must be caught before the general Exception handler.
                        // The caller gets only the insufficient-license text, while the exception
                        // details go to the trace.
                        MsgNum id = MsgNum.SDKEnginesStart10107;
                        string m_message = String.Format(BtStrings.IDS_INSUFFICIENT_BARTENDER, BtStrings.IDS_BARTENDER);
                        string m_details = BtStrings.IDS_ENTERPRISE_AUTOMATION_EXCEPTION + ": " + DataServiceTrace.ExceptionCompositeMessage(licenseException);
                        DataServiceTrace.TraceVerbose(id, DataServiceTrace.CategoryBtSystemService, m_details);
                        throw new ServiceException(m_message, id);                        
                    }
                    catch (Exception exception)
                    {
                        // Unlike the license case, the message thrown here carries the exception
                        // details as well. Throwing ServiceException lets the base Execute rethrow
                        // it unchanged.
                        MsgNum id = MsgNum.SDKEnginesStart10108;
                        string m_message = String.Format(BtStrings.IDS_START_ENGINES_ERROR, BtStrings.IDS_DATASERVICE_NAME, BtStrings.IDS_BARTENDER) + " \n\n" + 
                            BtStrings.IDS_DETAILS + ": \n" + DataServiceTrace.ExceptionCompositeMessage(exception);
                        string m_details = BtStrings.IDS_ENTERPRISE_AUTOMATION_EXCEPTION + ": " + DataServiceTrace.ExceptionCompositeMessage(exception);
                        DataServiceTrace.TraceVerbose(id, DataServiceTrace.CategoryBtSystemService, m_details);
                        throw new ServiceException(m_message, id);
                    }
                }
                else if(m_taskManager.TaskManager.TaskQueue.IsPaused)
                {
                    m_taskManager.TaskManager.TaskQueue.Resume();
                }
            }
        }

        /// <summary>
        /// Stops all print engines regardless of whether there are any outstanding requests or not.
        /// </summary>
        protected override void OnStopEngines()
        {
            // Failures are traced and swallowed, so StopEngines, StopAndAbortAll and the
            // idle-timeout handler never see an exception from here.
            try
            {
                lock(m_taskManager)
                {
                    m_taskManager.TaskManager.Stop(3000, true);
                }
            }
            catch(Exception exception)
            {
                string message = String.Format(BtStrings.IDS_STOP_ENGINES_ERROR, BtStrings.IDS_BARTENDER) + ": " + DataServiceTrace.ExceptionCompositeMessage(exception);
                DataServiceTrace.TraceVerbose(MsgNum.SDKEnginesStop10134, DataServiceTrace.CategoryBtSystemService, message);
            }
        }

        /// <summary>
        /// Executes an XML script.
        /// </summary>
        /// <param name="request">The script information.</param>
        protected override void OnExecute(BtRequest request)
        {
            BtRequestSdk requestSdk = request as BtRequestSdk;
            if (requestSdk == null)
            {
                return;
            }
			
            lock (m_taskManager)
            {
                // Only queuing happens here. Completion arrives later through the task's Completed
                // event, which sets request.Completed for the base polling loop to observe.
                m_taskManager.TaskManager.TaskQueue.QueueTask(requestSdk.Task);
            }
        }

        /// <summary>
        /// Adds completion-related information to the return value of <see cref="BtEngines.Execute"/>.
        /// </summary>
        /// <param name="request">The request made to <see cref="BtEngines.Execute"/>.</param>
        protected override void OnComplete(BtRequest request)
        {
            BtRequestSdk requestSdk = request as BtRequestSdk;
            if (requestSdk == null)
            {
                return;
            }
            try
            {
                // This replaces any messages already on the result. An exception here is only
                // traced, so the base Execute still returns the result, possibly without the
                // response.
                requestSdk.Result.Messages = GetTaskMessages(requestSdk.Task);
                requestSdk.Result.Response = requestSdk.Task.XMLResponse;
            }
            catch (Exception exception)
            {
                string message = String.Format(BtStrings.IDS_REQUEST_COMPLETE_ERROR, BtStrings.IDS_BARTENDER) + ": " + DataServiceTrace.ExceptionCompositeMessage(exception);
                DataServiceTrace.TraceVerbose(MsgNum.BtEngineSdks10056, DataServiceTrace.CategoryBtSystemService, message);
            }
        }

        /// <summary>
        /// Aborts a currently executing BarTender SDK task.
        /// </summary>
        /// <param name="request">A request that contains a <see cref="Task"/>.</param>
        protected override void OnAbort(BtRequest request)
        {
            BtRequestSdk requestSdk = request as BtRequestSdk;
            if (requestSdk == null)
            {
                return;
            }

            lock(m_taskManager)
            {
                try
                {
                    // An abort failure is traced rather than thrown; the base Execute then goes on
                    // to throw its timeout or aborted ServiceException regardless.
                    m_taskManager.TaskManager.AbortTask(requestSdk.Task);
                }
                catch(Exception exception)
                {
                    string message = BtStrings.IDS_ENTERPRISE_AUTOMATION_EXCEPTION + ": " + DataServiceTrace.ExceptionCompositeMessage(exception);
                    DataServiceTrace.TraceVerbose(MsgNum.SDKEnginesAbort10135, DataServiceTrace.CategoryBtSystemService, message);
                }
            }
        }
        #endregion

        #region Private Methods

        PmtMessage[] GetTaskMessages(Task task)
        {
            List<PmtMessage> pmtMessages = new List<PmtMessage>();
            // Messages whose source is UserCode are skipped; all other messages become one
            // PmtMessage each, in the task's order.
            for (int i = 0; i < task.Messages.Count; i++)
            {
                Message message = task.Messages[i];
                if (message.Source != MessageSource.UserCode)
                {
                    // A severity other than Error, Information or Warning leaves the severity
                    // string empty rather than failing.
                    string type = string.Empty;
                    switch (message.Severity)
                    {
                        case MessageSeverity.Error:
                            type = "Error";
                            break;
                        case MessageSeverity.Information:
                            type = "Information";
                            break;
                        case MessageSeverity.Warning:
                            type = "Warning";
                            break;
                    }

                    PmtMessage pmtMessage = new PmtMessage();
                    // The application name is fixed and the server is the local machine name; the
                    // task message's category is stored as the PmtMessage type.
                    pmtMessage.Application = "BarTender Print Server";
                    pmtMessage.Id = message.ID;
                    pmtMessage.Server = Utils.LocalMachineName;
                    pmtMessage.Severity = type;
                    pmtMessage.Text = message.Text;
                    pmtMessage.Type = message.Category;
                    pmtMessages.Add(pmtMessage);
                }
            }
            return pmtMessages.ToArray();
        }

        #region SDK EventHandlers

        private void m_server_OnErrorEvent(object sender, EngineErrorEventArgs errorEventArgs)
        {
            MsgNum id = MsgNum.BtEngineSdks10101;
            // Only the exception carried by the event is traced, under its own message number.
            string eventMessage = BtStrings.IDS_ENTERPRISE_AUTOMATION_EXCEPTION + ": " + DataServiceTrace.ExceptionCompositeMessage(errorEventArgs.Exception);
            DataServiceTrace.TraceVerbose(id, DataServiceTrace.CategoryBtSystemService, eventMessage);
        }

        #endregion SDK EventHandlers

        #endregion
    }
}
