/*
 * Receives pushed automation messages by hosting a local WCF callback service, subscribing it with
 * the messaging server and keeping that subscription alive. WatchAsynchronous runs on a task that,
 * under a static lock, opens a host on the first free port in a configured range, subscribes it,
 * and records it in a static cache keyed by callback address, together with a 15-second ping
 * timer. Each timer tick pings the server; on failure it unsubscribes, checks whether the log
 * service answers and, if so, clears messages and subscribes again. Incoming calls are turned into
 * AutomationMessage objects and handed to the caller's callbacks, and DisposeMessageWatchServices
 * tears down every cached host.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Seagull.Framework.Logging;
using Seagull.Framework.Services;
using Seagull.Framework.Extensions;
using Seagull.Services.Integration.Client.Logging;
using Seagull.Services.Integration.Contracts.Messaging;

namespace Seagull.Services.Integration.Client.Messaging
{
    public class MessageWatcher
    {
        static Log _log = new Log();
        /// <summary>
        /// Shared by all watcher instances and keyed by the formatted callback URI; the matching
        /// lock serializes host creation and teardown across them.
        /// </summary>
        static ConcurrentDictionary<string, ServiceHostCacheItem> _serviceHostCache = new ConcurrentDictionary<string, ServiceHostCacheItem>();
        static object _serviceHostCacheLock = new object();

        /// <summary>
        /// Every setting comes from appSettings with a default; MessageReceiveServiceAddress is a
        /// format string whose {0} receives the machine name and {1} the port.
        /// </summary>
        public MessageWatcher()
        {
            ServiceSourcesToWatch = new List<string>();

            var defaultServer = "localhost";
            MessageServer = AppConfigExtensions.Get<string>("MessagingClient.MessageServer", defaultServer);
            MessageServerPort = AppConfigExtensions.Get("MessagingClient.MessageServerPort", ServiceConstants.DefaultServicePort);
            var serviceAddress = "net.tcp://{0}:{1}/MessagingClientService";
            MessageReceiveServiceAddress = AppConfigExtensions.Get<string>("MessagingClient.ServiceAddress", serviceAddress);
            MessageReceiveServiceBeginPort = AppConfigExtensions.Get("MessagingClient.ServicePort", 5120);
            MessageReceiveServiceMaxClients = AppConfigExtensions.Get("MessagingClient.NumberOfClients", 3);
        }

        public string MessageServer { get; set; }
        public int MessageServerPort { get; set; }
        public string MessageReceiveServiceAddress { get; set; }
        public int MessageReceiveServiceBeginPort { get; set; }
        public int MessageReceiveServiceMaxClients { get; set; }
        public List<string> ServiceSourcesToWatch { get; set; }
        /// <summary>
        /// Any of these callbacks may be left null; each is checked before it is invoked.
        /// </summary>
        public Action<AutomationMessage> NewMessageRecevied { get; set; }
        public Action MessagesRefreshed { get; set; }
        public Action MessagesClear { get; set; }
        public Action<Exception> MessageExceptionOccurred { get; set; }

        /// <summary>
        /// The LogMessages exists only for this call and is disposed afterwards; a failure is
        /// written to the local log with the flattened exception message.
        /// </summary>
        public string GetLogDatabaseConnectionString()
        {
            using (var messageLog = new LogMessages())
            {
                return messageLog.GetLogDatabaseConnectionString(true, exception => _log.Error("Unable to get system database log connection string. Details: {0}", exception.FlattenMessage()));
            }
        }

        /// <summary>
        /// Returns at once; the setup runs on a task that does not start if its token is canceled
        /// first.
        /// </summary>
        public void WatchAsynchronous()
        {
            // One token source per call, stored in the cache item so DisposeMessageWatchServices
            // can cancel it.
            var cancelTokenSource = new CancellationTokenSource();
            var cancelToken = cancelTokenSource.Token;

            Task.Factory.StartNew(() =>
                {
                    lock (_serviceHostCacheLock)
                    {
                        // Ports are tried in order and the loop stops after the first host opens;
                        // with begin port 5120 and three clients the candidates are 5120, 5121 and
                        // 5122.
                        for (int i = 0; i < MessageReceiveServiceMaxClients; i++)
                        {
                            try
                            {
                                Uri[] baseAddresses = new Uri[1];
                                var uri = string.Format(MessageReceiveServiceAddress, Environment.MachineName, MessageReceiveServiceBeginPort + i);
                                baseAddresses[0] = new Uri(uri);

                                // An address already in the cache is already hosted by this
                                // process, so the loop stops instead of trying the next port.
                                if (_serviceHostCache.ContainsKey(uri)) break;

                                // The lambda reads NewMessageRecevied each time a message arrives,
                                // so a later change to that callback takes effect; Refreshed, by
                                // contrast, is copied once below.
                                var messageReceiveService = new MessagingClientService {MessageReceived = message => ProcessMessage(NewMessageRecevied, message)};
                                if (MessagesRefreshed != null)
                                {
                                    messageReceiveService.Refreshed = MessagesRefreshed;
                                }

                                // Passing a ready instance to ServiceHost requires
                                // InstanceContextMode.Single, which MessagingClientService
                                // declares.
                                var serviceHost = new ServiceHost(messageReceiveService, baseAddresses);
                                serviceHost.Open();

                                var serviceHostCacheItem = new ServiceHostCacheItem
                                {
                                    CancelTokenSource = cancelTokenSource,
                                    ClientAddress = uri,
                                    ServiceHost = serviceHost,
                                    MessageServer = MessageServer,
                                    MessageServerPort = MessageServerPort,
                                    MessageLog = {Server = MessageServer, Port = MessageServerPort},
                                    ServiceSourcesToWatch = ServiceSourcesToWatch.ToList()
                                };

                                // Subscribe returns Guid.Empty on failure; the item is still
                                // cached, and its first ping tick then goes straight to recovery,
                                // which resubscribes once the log service answers.
                                serviceHostCacheItem.SubscriptionID = Subscribe(serviceHostCacheItem);

                                // Ticks every 15 seconds; the handler is given this item so each
                                // host keeps its own subscription alive.
                                serviceHostCacheItem.PingTimer = new System.Timers.Timer {Interval = 15000};
                                serviceHostCacheItem.PingTimer.Elapsed += (sender, e) => PingTimer_Elapsed(sender, e, serviceHostCacheItem);
                                serviceHostCacheItem.PingTimer.Start();

                                _serviceHostCache.TryAdd(uri, serviceHostCacheItem);

                                break;
                            }
                            catch (AddressAlreadyInUseException exception)
                            {
                                if ((MessageExceptionOccurred != null) && (i == (MessageReceiveServiceMaxClients - 1)))
                                {
                                    MessageExceptionOccurred(exception);
                                }
                            }
                            catch (Exception exception)
                            {
                                if (MessageExceptionOccurred != null)
                                {
                                    MessageExceptionOccurred(exception);
                                }
                                break;
                            }
                        }
                    }
                },
                         cancelToken);
        }

        void PingTimer_Elapsed(object sender, ElapsedEventArgs e, object state)
        {
            PingTimer(state);
        }

        bool LoadAsynchronous(LogMessages messageLog, List<string> serviceSourcesToWatch)
        {
            return messageLog.RetrieveAsync(NewMessageRecevied, MessageExceptionOccurred, serviceSourcesToWatch);
        }

        void ProcessEachMessage(Action<AutomationMessage> messageAction, IList<AutomationMessageHeaderContract> messages)
        {
            foreach (var message in messages)
            {
                ProcessMessage(messageAction, message);
            }
        }

        /// <summary>
        /// Does nothing when no callback is set; otherwise copies each field of the inner message,
        /// casting the numeric severity to AutomationMessageSeverityLevel.
        /// </summary>
        void ProcessMessage(Action<AutomationMessage> messageAction, AutomationMessageHeaderContract message)
        {
            if (messageAction == null) return;
            var automationMessage = new AutomationMessage
            {
                MessageType = message.Message.MessageType,
                MessageTimestampTicks = message.Message.MessageTimestampTicks,
                SeverityLevel = (AutomationMessageSeverityLevel)message.Message.SeverityLevel,
                MachineName = message.Message.MachineName,
                MessageNumber = message.Message.MessageNumber,
                Source = message.Message.Source,
                Message = message.Message.Message,
                User = message.Message.User,
                ParentGUID = message.Message.ParentGUID,
                ActionGUID = message.Message.ActionGUID,
                ActionName = message.Message.ActionName,
                IntegrationGUID = message.Message.IntegrationGUID,
                IntegrationName = message.Message.IntegrationName,
                ConnectionGUID = message.Message.ConnectionGUID,
                IntegrationEventGUID = message.Message.IntegrationEventGUID,
                IntegrationFileGUID = message.Message.IntegrationFileGUID,
                IntegrationFileName = message.Message.IntegrationFileName,
                ServiceInstanceName = message.Message.ServiceInstanceName,
                ServiceSource = message.Message.ServiceSource,
                IntegrationActionState = message.Message.IntegrationActionState
            };
            messageAction(automationMessage);
        }

        /// <summary>
        /// Opens a short-lived client to the item's messaging server and registers this machine's
        /// name, the callback address and the item's copy of the watched sources. Any exception is
        /// swallowed and yields Guid.Empty.
        /// </summary>
        Guid Subscribe(ServiceHostCacheItem item)
        {
            var subscriptionID = Guid.Empty;
            try
            {
                using (
                    var loggingService = new MessagingServiceClient(item.MessageServer, item.MessageServerPort)
                    {
                    })
                {
                    var subscribeRequest = new SubscribeRequest
                    {
                        ClientName = Environment.MachineName,
                        Address = item.ClientAddress,
                        ServiceSourcesToWatch = item.ServiceSourcesToWatch
                    };

                    var subscribeReply = loggingService.Subscribe(subscribeRequest);
                    subscriptionID = subscribeReply.SubscriptionID;
                    _log.Trace("Client Message Watch Service: Subscribed. ID={0}", subscriptionID.ToString());
                }
            }
            catch
            {
                subscriptionID = Guid.Empty;
            }
            return subscriptionID;
        }

        /// <summary>
        /// Static so the static teardown can call it; returns the server's success flag, or false
        /// on any exception.
        /// </summary>
        static bool Unsubscribe(ServiceHostCacheItem item)
        {
            var isSuccess = false;
            try
            {
                using (
                    var loggingService = new MessagingServiceClient(item.MessageServer, item.MessageServerPort)
                    {
                    })
                {
                    var unsubscribeRequest = new UnsubscribeRequest
                    {
                        SubscriptionID = item.SubscriptionID
                    };

                    var unsubscribeReply = loggingService.Unsubscribe(unsubscribeRequest);
                    isSuccess = unsubscribeReply.Success;
                    _log.Trace("Client Message Watch Service: Unsubscribed ID={0}", item.SubscriptionID.ToString());
                }
            }
            catch
            {
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Per watcher instance; serializes ping handling across all items this watcher created.
        /// </summary>
        readonly object _pingLockObject = new object();

        /// <summary>
        /// Returns false without any network call when the item has no address or no subscription,
        /// so such an item always takes the recovery path in PingTimer.
        /// </summary>
        bool PingService(ServiceHostCacheItem item)
        {
            if (string.IsNullOrEmpty(item.ClientAddress))
            {
                return false;
            }

            if (item.SubscriptionID == Guid.Empty)
            {
                return false;
            }

            try
            {
                using (
                    var loggingService = new MessagingServiceClient(MessageServer, MessageServerPort)
                    {
                    })
                {
                    var pingRequest = new PingRequest
                    {
                        SubscriptionID = item.SubscriptionID,
                        Address = item.ClientAddress,
                        ServiceSourcesToWatch = ServiceSourcesToWatch
                    };
                    loggingService.Ping(pingRequest);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The timer is stopped before the lock is taken, so ticks do not pile up while a slow ping
        /// or resubscribe runs; the finally block restarts it on every exit, including the early
        /// return.
        /// </summary>
        void PingTimer(object state)
        {
            var item = state as ServiceHostCacheItem;
            try
            {
                // This could potentially be called by two or more threads...
                // Therefore to prevent this race condition...
                item.PingTimer.Stop();
                lock (_pingLockObject)
                {
                    if (!PingService(item))
                    {
                        // The unsubscribe result is ignored; the old subscription is dropped
                        // whether or not the server still knew it.
                        Unsubscribe(item);
                        bool isSuccess;
                        // If the liveness check throws, the error is reported and this tick ends;
                        // the next tick tries again.
                        try
                        {
                            var messageLog = item.MessageLog;
                            const bool flushMessagesIfRestart = false;
                            isSuccess = messageLog.IsLogServiceAlive(flushMessagesIfRestart);
                        }
                        catch (Exception exception)
                        {
                            if (MessageExceptionOccurred != null)
                            {
                                MessageExceptionOccurred(exception);
                            }
                            return;
                        }

                        // When the log service answers, the client's message list is cleared
                        // through MessagesClear and a fresh subscription replaces the old ID.
                        // Otherwise the ID is left as it is and the next tick repeats the whole
                        // check.
                        if (isSuccess)
                        {
                            _log.Trace("Client Message Watch Service: Message Service restart.");

                            if (MessagesClear != null)
                            {
                                _log.Trace("Client Message Watch Service: Clearing messages");
                                MessagesClear();
                            }
                            item.SubscriptionID = Subscribe(item);
                        }
                    }
                }
            }
            finally
            {
                item.PingTimer.Start();
            }
        }

        /// <summary>
        /// Static and process-wide: for each cached entry it disposes the message log, unsubscribes
        /// if a subscription exists, disposes the timer, closes the host and cancels the setup
        /// token, in that order. Entries are not removed from the cache.
        /// </summary>
        public static void DisposeMessageWatchServices()
        {
            lock (_serviceHostCacheLock)
            {
                if (_serviceHostCache != null)
                {
                    foreach (var serviceHost in _serviceHostCache)
                    {
                        if (serviceHost.Value != null)
                        {
                            if (serviceHost.Value.MessageLog != null)
                            {
                                serviceHost.Value.MessageLog.Dispose();
                            }

                            if (serviceHost.Value.SubscriptionID != Guid.Empty)
                            {
                                Unsubscribe(serviceHost.Value);
                            }

                            if (serviceHost.Value.PingTimer != null)
                            {
                                serviceHost.Value.PingTimer.Dispose();
                            }

                            if (serviceHost.Value.ServiceHost != null)
                            {
                                serviceHost.Value.ServiceHost.Close();
                            }

                            if (serviceHost.Value.CancelTokenSource != null)
                            {
                                serviceHost.Value.CancelTokenSource.Cancel();
                            }
                        }
                    }
                }
            }
        }
    }
}
