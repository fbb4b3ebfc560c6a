/*
 * Reads log data from the logging service over WCF: the log database connection string, a liveness
 * ping, and the stored automation messages. Messages are fetched in batches of 20, starting from
 * ID 0 and continuing from each batch's LastMessageID. Each message is copied into an
 * AutomationMessage and handed to the caller's callback, either on the calling thread or on a
 * background thread. Both load paths share one CancellationTokenSource that Dispose cancels, and
 * load errors go to the caller's exception callback, if any, instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using Seagull.Services.Integration.Contracts.Logging;
using Seagull.Framework.Services;
using Seagull.Framework.Extensions;

namespace Seagull.Services.Integration.Client.Logging
{
    using Messaging;
    using Seagull.Services.Integration.Contracts.Messaging;

    /// <summary>
    /// Provides API to the messaging system to retrieve and monitor incoming messages.
    /// </summary>
    public class LogMessages : IDisposable
    {
        /// <summary>
        /// Shared by every load started from this instance; it is never reset, so after Dispose any
        /// later Retrieve or RetrieveAsync returns without contacting the service.
        /// </summary>
        private CancellationTokenSource _loadCancelToken;

        public LogMessages()
        {
            _loadCancelToken = new CancellationTokenSource();

            // Falls back to localhost and the framework's default service port; both properties
            // can be changed between calls because every method opens its own client.
            Server = AppConfigExtensions.Get<string>("ServiceSettings.DefaultServerName", "localhost");
            Port = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
        }

        public string Server { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Returns an empty string if anything throws, including creating or disposing the client;
        /// the exception goes to exceptionAction when it is not null and is otherwise dropped.
        /// </summary>
        public string GetLogDatabaseConnectionString(bool loadSystemDatabaseConfiguration, Action<Exception> exceptionAction)
        {
            try
            {
                using (var client = new LoggingServiceClient(Server, Port))
                {
                    GetLogDatabaseConnectionStringRequest request = new GetLogDatabaseConnectionStringRequest()
                    {
                        LoadSystemDatabaseConfigurationFile = loadSystemDatabaseConfiguration
                    };

                    GetLogDatabaseConnectionStringResponse response = client.GetLogDatabaseConnectionString(request);
                    return response.ConnectionString;
                }
            }
            catch (Exception exception)
            {
                if (exceptionAction != null)
                    exceptionAction(exception);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns true at once, so the result says nothing about success; the callbacks run on the
        /// new background thread, which does not keep the process alive.
        /// </summary>
        public bool RetrieveAsync(Action<AutomationMessage> messageAction, Action<Exception> exceptionAction, List<string> serviceSourcesToLoad)
        {
            var parameters = new ThreadParameters();
            parameters.MessageAction = messageAction;
            parameters.ExceptionAction = exceptionAction;
            parameters.CancelToken = _loadCancelToken;
            parameters.ServiceSourcesToLoad = serviceSourcesToLoad;

            Thread messageLoadThread = new Thread(MessageLoad_Thread);
            messageLoadThread.IsBackground = true;
            messageLoadThread.Start(parameters);

            return true;
        }

        /// <summary>
        /// Blocks until the last batch, a cancellation or an error ends the load, and returns true
        /// in every case.
        /// </summary>
        public bool Retrieve(Action<AutomationMessage> messageAction, Action<Exception> exceptionAction, List<string> serviceSourcesToLoad)
        {
            var parameters = new ThreadParameters();
            parameters.MessageAction = messageAction;
            parameters.ExceptionAction = exceptionAction;
            parameters.CancelToken = _loadCancelToken;
            parameters.ServiceSourcesToLoad = serviceSourcesToLoad;

            MessageLoad(parameters);

            return true;
        }

        /// <summary>
        /// The 2-second send timeout makes an unreachable service fail quickly. True means Ping
        /// returned without throwing; its own return value is not examined. Any exception is
        /// rethrown unless ignoreException is true, in which case false is returned.
        /// </summary>
        public bool IsLogServiceAlive(bool ignoreException)
        {
            try
            {
                NetTcpBinding binding = new NetTcpBinding();
                binding.SendTimeout = TimeSpan.FromSeconds(2);
                binding.Name = "QuickTCPSendTimeout";
                using (LoggingServiceClient client = LoggingServiceClient.CreateClient(binding, Server, Port))
                {
                    client.Ping();
                    return true;
                }
            }
            catch
            {
                if (ignoreException == false)
                    throw;
            }

            return false;
        }

        /// <summary>
        /// Bundles the arguments so they fit through Thread.Start's single object parameter.
        /// </summary>
        private class ThreadParameters
        {
            public Action<AutomationMessage> MessageAction;
            public Action<Exception> ExceptionAction;
            public CancellationTokenSource CancelToken;
            public List<string> ServiceSourcesToLoad;
        }

        private void MessageLoad_Thread(object sender)
        {
            // Any other object, including null, ends the thread without loading.
            ThreadParameters parameters = sender as ThreadParameters;
            if (parameters == null)
                return;

            MessageLoad(parameters);
        }

        /// <summary>
        /// Cancellation is checked before connecting and after each batch, so a cancel takes effect
        /// only between batches; a request already under way and its callbacks still complete.
        /// </summary>
        private void MessageLoad(ThreadParameters parameters)
        {
            if (parameters.CancelToken.IsCancellationRequested)
                return;

            try
            {
                // Limit bulk download each batch.
                const int RecordCountToRetrieve = 20;

                using (LoggingServiceClient client = new LoggingServiceClient(Server, Port))
                {
                    // Load First Message Through Last Message
                    GetMessagesRequest request = new GetMessagesRequest()
                    {
                        RecordsToRetrieve = RecordCountToRetrieve,
                        StartMessageID = 0,
                        ServiceSourcesToLoad = parameters.ServiceSourcesToLoad,
                    };

                    GetMessagesResponse response = GetMessageBatch(request, client, parameters.MessageAction);
                    if (parameters.CancelToken.IsCancellationRequested)
                        return;

                    // Ends on null Messages, on cancellation, or when a later batch holds other
                    // than 20 messages: batches of 20, 20 and 7 take three requests. The first
                    // batch's count is not checked, so a first batch of 5 is still followed by a
                    // request from its LastMessageID.
                    while (response.Messages != null)
                    {
                        request.StartMessageID = response.LastMessageID; // Process Next Message after Last Message Retrieved in Previous Batch.
                        response = GetMessageBatch(request, client, parameters.MessageAction);

                        // Cancel In Process
                        if (parameters.CancelToken.IsCancellationRequested == true)
                            break;

                        // Last Batch
                        if (response.TotalRetrievedMessages != RecordCountToRetrieve)
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions thrown by the message callback, including one from a null
                // messageAction, also land here, so one failing callback ends the whole load.
                if (parameters.ExceptionAction != null)
                    parameters.ExceptionAction(exception);
            }
        }

        /// <summary>
        /// Delivers the batch before returning the response, so the caller can read LastMessageID
        /// and TotalRetrievedMessages for its next step.
        /// </summary>
        private GetMessagesResponse GetMessageBatch(GetMessagesRequest request, LoggingServiceClient client, Action<AutomationMessage> messageAction)
        {
            GetMessagesResponse response = client.GetMessages(request);
            if (response.Messages != null)
                ProcessEachMessage(messageAction, response.Messages);

            return response;
        }

        private static void ProcessEachMessage(Action<AutomationMessage> messageAction, IList<AutomationMessageHeaderContract> messages)
        {
            foreach (var message in messages)
                ProcessMessage(messageAction, message);
        }

        private static void ProcessMessage(Action<AutomationMessage> messageAction, AutomationMessageHeaderContract message)
        {
            // Entries without a message body are skipped, so the callback can run fewer times than
            // the batch has entries.
            if (message.Message == null)
                return;

            var msg = new AutomationMessage();
            msg.MessageType = message.Message.MessageType;
            msg.MessageTimestampTicks = message.Message.MessageTimestampTicks;
            msg.MessageNumber = message.Message.MessageNumber;
            // Cast by number: 0 to 3 become Trace, Information, Warning and Error, and any other
            // number becomes an unnamed enum value.
            msg.SeverityLevel = (AutomationMessageSeverityLevel)message.Message.SeverityLevel;
            msg.Message = message.Message.Message;
            msg.ActionGUID = message.Message.ActionGUID;
            msg.ParentGUID = message.Message.ParentGUID;
           
            msg.IntegrationGUID = message.Message.IntegrationGUID;
            msg.ConnectionGUID = message.Message.ConnectionGUID;
            msg.IntegrationEventGUID = message.Message.IntegrationEventGUID;
            msg.IntegrationFileGUID = message.Message.IntegrationFileGUID;
            msg.User = message.Message.User;
            msg.ActionName = message.Message.ActionName;
            msg.IntegrationName = message.Message.IntegrationName;
            msg.IntegrationFileName = message.Message.IntegrationFileName;
            msg.MachineName = message.Message.MachineName;
            msg.Source = message.Message.Source;
            msg.ServiceSource = message.Message.ServiceSource;
            msg.ServiceInstanceName = message.Message.ServiceInstanceName;
            msg.IntegrationActionState = message.Message.IntegrationActionState;

            messageAction(msg);
        }

        public void Dispose()
        {
            // Only signals cancellation; it neither closes an open client nor waits for a load
            // thread to finish.
            _loadCancelToken.Cancel();
        }
    }
}
