using System;

namespace Seagull.IntegrationUI.Messaging.Models.Interfaces
{
    /// <summary>
    /// An integration message as the lists, grids and exports read it (IntegrationMessage holds it).
    /// </summary>
    public interface IIntegrationMessage
    {
        long MessageID { get; set; }
        string SeverityLevelString { get; set; }
        IntegrationMessageSeverityLevel SeverityLevel { get; set; }
        DateTime MessageTimestamp { get; set; }
        int MessageNumber { get; set; }
        string Message { get; set; }
        string IntegrationName { get; set; }
        string ActionName { get; set; }
        string User { get; set; }
        string Source { get; set; }
        long MessageTimestampTicks { get; set; }
        Guid ActionGUID { get; set; }
        Guid ParentGUID { get; set; }
        Guid IntegrationGUID { get; set; }
        Guid ConnectionGUID { get; set; }
        Guid IntegrationEventGUID { get; set; }
        Guid IntegrationFileGUID { get; set; }
        string IntegrationFileName { get; set; }
        bool IgnoreFiltering { get; set; }
        string ServiceSource { get; set; }
        string ServiceInstanceName { get; set; }
        IntegrationMessageType MessageType { get; set; }
        string MachineName { get; set; }
        string IntegrationActionStateCompressed { get; set; }
        string IntegrationActionState { get; set; }
        bool HasMessageState { get; }
        bool IsIntegrationEvent { get; }
        bool IsActionEvent { get; }
        bool IsIntegrationOrActionEvent { get; }
    }
}
