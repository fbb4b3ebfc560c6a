/*
 * Holds everything one hosted callback endpoint needs in order to be pinged, resubscribed and torn
 * down: its host, timer, subscription ID, address, server location, watched sources, message log
 * and setup cancellation source.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using Seagull.Services.Integration.Client.Logging;

namespace Seagull.Services.Integration.Client.Messaging
{
    class ServiceHostCacheItem
    {
        /// <summary>
        /// MessageLog is created here so MessageWatcher's nested initializer can set Server and
        /// Port on this instance; ClientAddress and ServiceSourcesToWatch start as null.
        /// </summary>
        public ServiceHostCacheItem()
        {
            ServiceHost = null;
            PingTimer = null;
            SubscriptionID = Guid.Empty;
            MessageServer = string.Empty;
            MessageServerPort = 0;
            MessageLog = new LogMessages();
            CancelTokenSource = null;
        }

        public ServiceHost ServiceHost { get; set; }
        public System.Timers.Timer PingTimer { get; set; }
        /// <summary>
        /// Guid.Empty means there is no active subscription; the ping then skips the network call
        /// and reports failure.
        /// </summary>
        public Guid SubscriptionID { get; set; }
        public string ClientAddress { get; set; }
        public string MessageServer { get; set; }
        public int MessageServerPort { get; set; }
        public List<string> ServiceSourcesToWatch { get; set; }
        public LogMessages MessageLog { get; set; }
        public CancellationTokenSource CancelTokenSource { get; set; }
    }
}
