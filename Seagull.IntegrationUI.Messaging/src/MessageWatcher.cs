/*
 * Bridges a client message watcher from the services library to a bindable collection of
 * integration messages for the WPF UI. Start clears the collection and calls WatchMessages, which
 * configures one lazily created client watcher with server, port and sources and wires its
 * callbacks. Each incoming service message is copied field by field into a new IntegrationMessage
 * and added to Messages, and a clear from the service empties the list. Failures become error
 * entries through WriteMessage, which also writes to the static log, so local errors appear in the
 * same list as service messages. The client watcher is shared with GetLogDatabaseConnectionString,
 * so whichever of the two runs first creates it.
 */
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Services;
using Seagull.IntegrationUI.Messaging.Models;
using Seagull.IntegrationUI.Messaging.Models.Interfaces;
using Seagull.IntegrationUI.Messaging.Properties;
using Seagull.Wpf.Mvvm;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using WpfMessaging = Seagull.IntegrationUI.Messaging.Models;
using ServiceMessaging = Seagull.Services.Integration.Client.Messaging;


namespace Seagull.IntegrationUI.Messaging
{
    /// <summary>
    /// Provides services for reading messages generated while an integration runs.
    /// </summary>
    public class MessageWatcher : PropertyNotifierBase
    {
        /// <summary>
        /// Starts as an empty IntegrationServiceMessageCollection. The Messages setter can replace
        /// it and raise a change notification, so later adds go only to the new collection.
        /// </summary>
        IIntegrationMessageCollection<IIntegrationMessage> _messages = new IntegrationServiceMessageCollection();
        /// <summary>
        /// One log shared by every instance; WriteMessage writes to it by severity.
        /// </summary>
        private static Log _log = new Log();

        /// <summary>
        /// Defaults point at the local machine with an empty source list. The port comes from the
        /// ServiceSettings.DefaultPort setting, with ServiceConstants.DefaultServicePort passed as
        /// the fallback.
        /// </summary>
        public MessageWatcher()
        {
            // Setup defaults.
            ServiceSourcesToWatch = new List<string>();
            MessageServer = Environment.MachineName;
            MessageServerPort = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
        }

        /// <summary>
        /// Created on first use by either GetLogDatabaseConnectionString or WatchMessages and then
        /// kept, so both talk to the same client watcher.
        /// </summary>
        ServiceMessaging.MessageWatcher _clientMessageWatcher;

        /// <summary>
        /// Start the message watcher service.
        /// </summary>
        public void Start()
        {
            // Failures that escape StartMessageWatcher, such as from clearing Messages, do not
            // propagate. They become an error entry built from the MessageWatcher_StartFailed
            // resource and the flattened exception text.
            try
            {
                StartMessageWatcher(MessageServer, MessageServerPort, ServiceSourcesToWatch);
            }
            catch (Exception ex)
            {
                string message = string.Format(Resources.MessageWatcher_StartFailed, ex.FlattenMessage());
                this.WriteMessage(IntegrationMessageSeverityLevel.Error, message);
            }
        }


        /// <summary>
        /// Logs at the matching level, then adds a locally built entry to Messages. A level other
        /// than Information, Warning or Error is not logged but is still added.
        /// </summary>
        public void WriteMessage(IntegrationMessageSeverityLevel level, string message)
        {
            switch (level)
            {
                case IntegrationMessageSeverityLevel.Information:
                    _log.Info(message);
                    break;
                case IntegrationMessageSeverityLevel.Warning:
                    _log.Warning(message);
                    break;
                case IntegrationMessageSeverityLevel.Error:
                    _log.Error(message);
                    break;
            }

            var integrationMessage = new IntegrationMessage();
            integrationMessage.SeverityLevel = level;
            integrationMessage.Message = message;
            // DateTime.Now is read once so the tick count and the DateTime stamp describe the same
            // instant.
            var currentDateTime = DateTime.Now;
            integrationMessage.MessageTimestampTicks = currentDateTime.Ticks;
            integrationMessage.MessageTimestamp = currentDateTime;

            // Only entries created here set IgnoreFiltering; ServiceMessageToIntegrationMessage
            // does not touch it.
            integrationMessage.IgnoreFiltering = true;
            this.Messages.Add(integrationMessage);
        }

        /// <summary>
        /// Creates the shared client watcher if needed but does not set its server or port here.
        /// The result therefore depends on whatever the client watcher holds when this is called.
        /// </summary>
        public string GetLogDatabaseConnectionString()
        {
            if (_clientMessageWatcher == null)
            {
                _clientMessageWatcher = new ServiceMessaging.MessageWatcher();
            }

            return _clientMessageWatcher.GetLogDatabaseConnectionString();
        }
  

        public void RemoveMessages(Guid integrationGUID, string serviceInstanceName)
        {
            this.Messages.RemoveMessages(integrationGUID, serviceInstanceName);
        }


        /// <summary>
        /// Gets or sets the host or server where the message log service is installed.
        /// </summary>
        public string MessageServer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the port used by the Messaging Service for communicating.
        /// </summary>
        public int MessageServerPort
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the list of service sources to watch and present messages for.
        /// </summary>
        public List<string> ServiceSourcesToWatch
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a list of messages read.
        /// </summary>
        public IIntegrationMessageCollection<IIntegrationMessage> Messages
        {
            get { return _messages; }
            set { SetProperty(ref _messages, value, () => Messages); }
        }


        /// <summary>
        /// Copies the service message's fields onto an existing integration message, and both
        /// arguments are required. The two enum casts convert by underlying numeric value, so
        /// SeverityLevel and MessageType rely on the service and UI enums keeping the same
        /// numbering.
        /// </summary>
        private void ServiceMessageToIntegrationMessage(ServiceMessaging.AutomationMessage serviceMessage, IIntegrationMessage integrationMessage)
        {
            if (serviceMessage == null)
                throw new ArgumentNullException("serviceMessage");

            if (integrationMessage == null)
                throw new ArgumentNullException("integrationMessage");

            integrationMessage.MessageTimestamp = serviceMessage.MessageTimestamp;
            integrationMessage.MessageTimestampTicks = serviceMessage.MessageTimestampTicks;
            integrationMessage.User = serviceMessage.User;
            integrationMessage.SeverityLevel = (IntegrationMessageSeverityLevel)serviceMessage.SeverityLevel;
            integrationMessage.ActionName = serviceMessage.ActionName;
            integrationMessage.IntegrationName = serviceMessage.IntegrationName;
            integrationMessage.Message = serviceMessage.Message;
            integrationMessage.IntegrationGUID = serviceMessage.IntegrationGUID;
            integrationMessage.ConnectionGUID = serviceMessage.ConnectionGUID;
            integrationMessage.IntegrationEventGUID = serviceMessage.IntegrationEventGUID;
            integrationMessage.ActionGUID = serviceMessage.ActionGUID;
            integrationMessage.ParentGUID = serviceMessage.ParentGUID;
            integrationMessage.Source = serviceMessage.Source;
            integrationMessage.IntegrationFileGUID = serviceMessage.IntegrationFileGUID;
            integrationMessage.IntegrationFileName = serviceMessage.IntegrationFileName;
            integrationMessage.ServiceSource = serviceMessage.ServiceSource;
            integrationMessage.ServiceInstanceName = serviceMessage.ServiceInstanceName;
            integrationMessage.MessageType = (WpfMessaging.IntegrationMessageType)serviceMessage.MessageType;
            integrationMessage.IntegrationActionState = serviceMessage.IntegrationActionState;
            integrationMessage.MachineName = serviceMessage.MachineName;
        }


        /// <summary>
        /// Messages is emptied before the callbacks are wired. repeatMissingEndpointCount is
        /// captured by the onException closure, so it starts from zero on each call and lives as
        /// long as that callback.
        /// </summary>
        private void StartMessageWatcher(string messageService, int messageServicePort, List<string> serviceSourcesToWatch)
        {
            int repeatMissingEndpointCount = 0;
            Messages.Clear();

            this.WatchMessages
                (
                    messageServer: messageService,
                    serviceSourcesToWatch: serviceSourcesToWatch,
                    messageServerPort: messageServicePort,
                    onNewMessage: (automationMessage) => 
                        {
                            IIntegrationMessage integrationMessage = new IntegrationMessage();
                            ServiceMessageToIntegrationMessage(automationMessage, integrationMessage);
                            this.Messages.Add(integrationMessage);
                        },
                    onMessagesClear: () => 
                        { 
                            this.Messages.Clear(); 
                        },
                    onException: exceptionMessage =>
                        {
                            // Only EndpointNotFoundException is limited. The first one (count 1)
                            // is reported, and from the second on (count 2, 3, ...) it is dropped,
                            // so an unreachable server yields one error entry. Any other exception
                            // is always reported and leaves the count unchanged.
                            if (exceptionMessage is EndpointNotFoundException)
                            {
                                repeatMissingEndpointCount++;
                            }

                            if (repeatMissingEndpointCount >= 2 && exceptionMessage is EndpointNotFoundException)
                            {
                                return;
                            }
                            
                            string message = string.Format(Resources.MessageWatcher_MonitoringFailed, exceptionMessage.FlattenMessage());
                            this.WriteMessage(IntegrationMessageSeverityLevel.Error, message);
                        }
                );
        }
        /// <summary>
        /// Every exception thrown while configuring or starting the client watcher goes to
        /// onException instead of propagating. With a null onException it is dropped. Callbacks
        /// from the client watcher are passed on only when the matching action is non-null.
        /// </summary>
        public void WatchMessages(string messageServer, List<string> serviceSourcesToWatch, int messageServerPort, Action<ServiceMessaging.AutomationMessage> onNewMessage, Action onMessagesClear,  Action<Exception> onException)
        {
            try
            {
                if (_clientMessageWatcher == null)
                {
                    _clientMessageWatcher = new ServiceMessaging.MessageWatcher();
                }

                _clientMessageWatcher.MessageServer = messageServer;
                _clientMessageWatcher.MessageServerPort = messageServerPort;

                // Sources are appended to the client watcher's list rather than replacing it, so
                // repeated calls on the same instance accumulate entries.
                foreach (var serviceSource in serviceSourcesToWatch)
                {
                    _clientMessageWatcher.ServiceSourcesToWatch.Add(serviceSource);
                }

                // Watch for new Message.
                //
                _clientMessageWatcher.NewMessageRecevied = (taskMessage) =>
                    {
                        // Null messages from the client watcher are dropped before reaching
                        // onNewMessage.
                        if (taskMessage == null)
                            return;

                        if (onNewMessage != null)
                        {
                            onNewMessage(taskMessage);
                        }
                    };

                //
                // Monitor errors.
                //
                _clientMessageWatcher.MessageExceptionOccurred = (exceptionMessage) =>
                    {
                        if (onException != null)
                        {
                            onException(exceptionMessage);
                        }
                    };

                //
                // Monitor cleared list.
                //
                if (onMessagesClear != null)
                {
                    // Left unassigned when onMessagesClear is null, so a handler set by an earlier
                    // call stays in place.
                    _clientMessageWatcher.MessagesClear = onMessagesClear;
                }
               
                //
                // The Messages Refreshed Action is here to maintain backways compatibility
                // with the client messaging library in the services.
                //
                _clientMessageWatcher.MessagesRefreshed = () => { };

                // Watch the Message Service for new messages.
                _clientMessageWatcher.WatchAsynchronous();
            }
            catch (Exception ex)
            {
                if (onException != null)
                {
                    onException(ex);
                }
            }
        }
    }
}
