using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Seagull.Framework.Extensions;
using Seagull.Services.Integration.Contracts.Logging;
using Seagull.Services.Integration.Contracts.Messaging;
using Seagull.Services.Integration.Server.Data;
using Seagull.Services.Integration.Server.Logging.Data;

namespace Seagull.Services.Integration.Server.Logging
{
    /// <summary>
    /// The logging service: keeps the messages the integrations write (handed in by the queue
    /// services) in the integration database, and gives them back in pages of message IDs.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LoggingService : ILoggingService
    {
        private readonly LoggingDb _loggingDb = new LoggingDb();

        public void ClearMessages(ClearMessageRequest request)
        {
            try
            {
                _loggingDb.ClearMessages(request.IntegrationGUID, request.ServiceSourceInstanceName);
            }
            catch (Exception e)
            {
                throw new FaultException(e.FlattenMessage());
            }
        }

        public void Ping()
        {
        }

        /// <summary>
        /// Returns up to RecordsToRetrieve messages after StartMessageID, of the requested service
        /// sources (all of them when none is named).
        /// </summary>
        public GetMessagesResponse GetMessages(GetMessagesRequest request)
        {
            try
            {
                List<string> sources = request.ServiceSourcesToLoad ?? new List<string>();
                using (var context = new LoggingDbContext())
                {
                    var entities = context.Messages
                        .Where(x => x.MessageID > request.StartMessageID && (sources.Count == 0 || sources.Contains(x.ServiceSource)))
                        .OrderBy(x => x.MessageID)
                        .Take(request.RecordsToRetrieve)
                        .ToList();

                    return new GetMessagesResponse
                    {
                        Messages = entities.Select(ToContract).ToList(),
                        LastMessageID = entities.Count > 0 ? entities[entities.Count - 1].MessageID : request.StartMessageID,
                        TotalRetrievedMessages = entities.Count
                    };
                }
            }
            catch (Exception e)
            {
                throw new FaultException(e.FlattenMessage());
            }
        }

        public GetLogDatabaseConnectionStringResponse GetLogDatabaseConnectionString(GetLogDatabaseConnectionStringRequest request)
        {
            return new GetLogDatabaseConnectionStringResponse { ConnectionString = IntegrationDbConfigurationSingleton.Instance.ConnectionString };
        }

        /// <summary>
        /// Stores a message; one without a body is ignored.
        /// </summary>
        public void AddMessage(AutomationMessageHeaderContract header)
        {
            AutomationMessageContract m = header == null ? null : header.Message;
            if (m == null)
                return;

            using (var context = new LoggingDbContext())
            {
                context.Messages.Add(new MessageEntity
                {
                    InstanceID = m.InstanceID, MessageTimestampTicks = m.MessageTimestampTicks, MessageTimestamp = m.MessageTimestamp,
                    MessageNumber = m.MessageNumber, Severity = m.SeverityLevel.ToString(), Message = m.Message, User = m.User,
                    MachineName = m.MachineName, Source = m.Source, ServiceSource = m.ServiceSource, ServiceInstanceName = m.ServiceInstanceName,
                    MessageType = m.MessageType, IntegrationActionState = m.IntegrationActionState, ActionGUID = m.ActionGUID,
                    ParentGUID = m.ParentGUID, IntegrationGUID = m.IntegrationGUID, ConnectionGUID = m.ConnectionGUID,
                    IntegrationEventGUID = m.IntegrationEventGUID, IntegrationFileGUID = m.IntegrationFileGUID,
                    ActionName = m.ActionName, IntegrationName = m.IntegrationName, IntegrationFileName = m.IntegrationFileName
                });
                context.SaveChanges();
            }
        }

        private static AutomationMessageHeaderContract ToContract(MessageEntity e)
        {
            AutomationMessageSeverityLevelContract severity;
            Enum.TryParse(e.Severity, out severity);
            return new AutomationMessageHeaderContract
            {
                Message = new AutomationMessageContract
                {
                    MessageID = e.MessageID, InstanceID = e.InstanceID, MessageTimestampTicks = e.MessageTimestampTicks,
                    MessageTimestamp = e.MessageTimestamp, MessageNumber = e.MessageNumber, SeverityLevel = severity, Message = e.Message,
                    User = e.User, MachineName = e.MachineName, Source = e.Source, ServiceSource = e.ServiceSource,
                    ServiceInstanceName = e.ServiceInstanceName, MessageType = e.MessageType, IntegrationActionState = e.IntegrationActionState,
                    ActionGUID = e.ActionGUID, ParentGUID = e.ParentGUID, IntegrationGUID = e.IntegrationGUID, ConnectionGUID = e.ConnectionGUID,
                    IntegrationEventGUID = e.IntegrationEventGUID, IntegrationFileGUID = e.IntegrationFileGUID, ActionName = e.ActionName,
                    IntegrationName = e.IntegrationName, IntegrationFileName = e.IntegrationFileName
                }
            };
        }
    }
}
