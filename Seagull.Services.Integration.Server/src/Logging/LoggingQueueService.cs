using System;
using System.ServiceModel;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Services.Integration.Contracts.Logging;
using Seagull.Services.Integration.Contracts.Messaging;

namespace Seagull.Services.Integration.Server.Logging
{
    /// <summary>
    /// The logging queue's listener: each submitted message is stored by the logging service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class LoggingQueueService : ILoggingQueueService
    {
        private static Log _log = new Log();
        private readonly LoggingService _loggingService;

        public LoggingQueueService(LoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        public void SubmitMessage(AutomationMessageHeaderContract message)
        {
            try
            {
                _loggingService.AddMessage(message);
            }
            catch (Exception exc)
            {
                _log.Error("Unable to store the logged message. Details: {0}", exc.FlattenMessage());
            }
        }
    }
}
