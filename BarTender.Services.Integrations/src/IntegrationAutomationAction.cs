/*
 * Base class for a request sent to the integration automation service. It runs either
 * synchronously through OnRun or on a thread-pool task whose result becomes Response. Subclasses
 * implement OnRun and obtain a client from GetIntegrationAutomationServiceClient, which uses the
 * configured endpoint until ServerName, InstanceName or PortNumber is assigned. Run starts a task
 * only when none is pending or running, and Wait and Cancel act on that task. Status reports the
 * task's state, and reports Canceled when the task faulted after a cancellation request on the
 * internally created token source.
 */
using System;
using Seagull.Framework;
using System.ServiceModel.Dispatcher;
using Seagull.Framework.Services;
using Seagull.Framework.Extensions;
using System.Threading;
using Integrations = BarTender.Services.Integrations.Integrations;
using System.Threading.Tasks;
using System.ServiceModel;

namespace BarTender.Services.Integrations
{
    public abstract class IntegrationAutomationAction
    {
        #region Constructors

        public IntegrationAutomationAction()
        {
            Request = new IntegrationActionRequest();
            // Initialize fills server, instance and port from the client's static defaults.
            // _useConfigurationEndpoint stays true, so the configured endpoint is used unless a
            // setter runs later.
            Initialize();
        }

        public IntegrationAutomationAction(IntegrationActionRequest request)
        {
            Request = request;
            Initialize();
        }

        public IntegrationAutomationAction(string requestXml)
        {
            // This goes through the RequestXml setter, so the XML is parsed into Request right
            // away.
            RequestXml = requestXml;
            Initialize();
        }
        #endregion

        #region Public properties

        public IntegrationActionRequest Request
        {
            get;
            set;
        }

        public string RequestXml
        {
            get
            {
                // Returns an empty string rather than null when there is no request.
                if (Request == null)
                {
                    return string.Empty;
                }

                return Request.ToXML();
            }
            set
            {
                Request = IntegrationActionRequest.FromXML(value);
            }
        }

        public string ServerName
        {
            get
            {
                return _serverName;
            }
            set
            {
                // A blank value falls back to the client's default server name. Assigning any
                // value, blank or not, switches the action away from the configuration endpoint.
                if (string.IsNullOrWhiteSpace(value))
                {
                    _serverName = IntegrationAutomationServiceClient.ServerName;
                }
                else
                {
                    _serverName = value;
                }

                _useConfigurationEndpoint = false;
            }
        }

        public string InstanceName
        {
            get
            {
                return _instanceName;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    _instanceName = IntegrationAutomationServiceClient.ServiceInstanceName;
                }
                else
                {
                    _instanceName = value;
                }

                _useConfigurationEndpoint = false;
            }
        }

        public int PortNumber
        {
            get
            {
                return _portNumber;
            }
            set
            {
                // A port of zero or less falls back to the client's default port. The assignment
                // still turns off the configuration endpoint.
                if (value <= 0)
                {
                    _portNumber = IntegrationAutomationServiceClient.Port;
                }
                else
                {
                    _portNumber = value;
                }

                _useConfigurationEndpoint = false;
            }
        }

        public IntegrationActionResponse Response
        {
            get
            {
                try
                {
                    // Reading Result blocks until the task finishes. A fault or a cancellation
                    // surfaces as an AggregateException, which is turned into an error response
                    // carrying the flattened message.
                    if (_tplTask != null)
                    {
                        return _tplTask.Result;
                    }

                    // Before Run has been called there is no task, so an error response is
                    // returned instead of null.
                    return CreateErrorResponse("Action must be run before the response is valid.", Request);
                }
                catch (AggregateException ae)
                {
                    return CreateErrorResponse(ae.FlattenMessage(), Request);
                }
            }
        }

        public IntegrationActionStatus Status
        {
            get
            {
                if (_tplTask != null)
                {
                    // The cast relies on IntegrationActionStatus having the same numeric values as
                    // TaskStatus. Because of that, comparing against Faulted here tests the task's
                    // own faulted state.
                    IntegrationActionStatus status = (IntegrationActionStatus)_tplTask.Status;

                    if (status == IntegrationActionStatus.Faulted)
                    {
                        // Only a token source created by RunInTplThread is checked. When the
                        // caller supplied its own token, _cancellationTokenSource is null and a
                        // faulted task is reported as Faulted.
                        if (_cancellationTokenSource != null && _cancellationTokenSource.Token != CancellationToken.None)
                        {
                            if (_cancellationTokenSource.Token.IsCancellationRequested)
                            {
                                return IntegrationActionStatus.Canceled;
                            }
                        }
                    }

                    return status;
                }
                else
                {
                    return IntegrationActionStatus.Created;
                }
            }
        }

        #endregion

        #region Public methods

        public void Run()
        {
            RunInTplThread(CancellationToken.None);
        }

        public void Run(CancellationToken token)
        {
            RunInTplThread(token);
        }

        /// <summary>
        /// Runs OnRun on the calling thread with no cancellation token. No task is created, so
        /// Response and Status do not reflect this run.
        /// </summary>
        public IntegrationActionResponse RunSynchronous()
        {
            return OnRun(CancellationToken.None);
        }

        public bool Wait()
        {
            return Wait(Timeout.Infinite);
        }

        public bool Wait(int timeOut)
        {
            // Returns false at once when Run has not been called. Otherwise it returns true only
            // if the task finishes within timeOut milliseconds, and Task.Wait throws if the task
            // faulted or was canceled.
            return _tplTask != null && _tplTask.Wait(timeOut);
        }

        public void Wait(CancellationToken token)
        {
            // CancellationToken.None means wait with no timeout. Any other token ends the wait
            // with OperationCanceledException when it is cancelled, but it does not cancel the
            // task itself.
            if (token == CancellationToken.None)
            {
                Wait();
            }
            else if (_tplTask != null)
            {
                _tplTask.Wait(token);
            }
        }

        public virtual void Cancel()
        {
            // Has no effect when Run was given a caller token, because no internal source exists
            // in that case and cancellation belongs to the caller's token.
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }
        #endregion

        #region Protected Abstract methods
        protected abstract IntegrationActionResponse OnRun(CancellationToken token);
        #endregion

        #region Internal methods

        internal IntegrationAutomationServiceClient GetIntegrationAutomationServiceClient()
        {
            if (_useConfigurationEndpoint)
            {
                // When any endpoint setter has run, all three stored values are used. The values
                // that were not set still hold the defaults taken by Initialize.
                return IntegrationAutomationServiceClient.CreateClient();
            }
            else
            {
                return IntegrationAutomationServiceClient.CreateClient(ServerName, PortNumber, InstanceName);
            }
        }

        /// <summary>
        /// Builds a Faulted response. When there is a request, it copies the request's name,
        /// version and GUID; with a null request, the name is empty and a new GUID is generated.
        /// The message goes into LastErrorMessage and is also added as an Error-level entry in
        /// Messages. XML is serialized last, so it includes those entries.
        /// </summary>
        protected internal IntegrationActionResponse CreateErrorResponse(string message, IntegrationActionRequest request)
        {
            IntegrationActionResponse response = new IntegrationActionResponse();
            response.Name = request != null ? request.Name : string.Empty;
            if (request != null)
            {
                response.Version = request.Version;
            }
            response.WaitStatus = WaitStatus.Faulted;
            response.ID = request != null ? request.GUID : Guid.NewGuid();

            response.LastErrorMessage = message;

            ActionMessage actionMessage = new ActionMessage();
            actionMessage.Level = ActionMessageLevel.Error;
            actionMessage.Text = message;
            response.Messages.Add(actionMessage);
            response.XML = response.ToXml();
            return response;
        }
        #endregion

        #region Private methods
        private void RunInTplThread(CancellationToken token)
        {
            // A new task starts only when there is none yet or the previous one ended as canceled,
            // faulted or completed. Calling Run while a task is pending or running does nothing.
            if (_tplTask == null || _tplTask.Status == TaskStatus.Canceled || _tplTask.Status == TaskStatus.Faulted || _tplTask.Status == TaskStatus.RanToCompletion)
            {
                // With CancellationToken.None, an internal source is created so that Cancel can
                // stop the run. A caller's token is used as given and leaves
                // _cancellationTokenSource null.
                _cancellationTokenSource = null;
                CancellationToken tokenToUse = token;

                if (token == CancellationToken.None)
                {
                    _cancellationTokenSource = new CancellationTokenSource();
                    tokenToUse = _cancellationTokenSource.Token;
                }

                // The token goes to StartNew, so a cancellation before the task begins marks it
                // Canceled. It also goes to OnRun, which has to check it itself once the task is
                // running.
                _tplTask = Task.Factory.StartNew<IntegrationActionResponse>(() =>
                {
                    return OnRun(tokenToUse);
                },
                    tokenToUse);
            }
        }

        private void Initialize()
        {
            _serverName = IntegrationAutomationServiceClient.ServerName;
            _instanceName = IntegrationAutomationServiceClient.ServiceInstanceName;
            _portNumber = IntegrationAutomationServiceClient.Port;
        }
        #endregion

        #region Private members

        /// <summary>
        /// Replaced each time Run starts a task; Response, Status and Wait all read it.
        /// </summary>
        private Task<IntegrationActionResponse> _tplTask = null;

        private CancellationTokenSource _cancellationTokenSource = null;

        private string _serverName;
        private string _instanceName;
        private int _portNumber;
        #endregion

        #region Internal members
        /// <summary>
        /// Stays true until one of the endpoint setters runs. It is protected internal, so derived
        /// classes can read or reset it.
        /// </summary>
        protected internal bool _useConfigurationEndpoint = true;
        #endregion
    }
}
