namespace Seagull.Services.Integration.Server.Logging.SystemDatabase
{
    /// <summary>
    /// Kind of a message the integration engine writes (AutomationMessageContract.MessageType: 1 an
    /// action's message, 2 an integration's event, 3 an action's event), numbered as the messaging
    /// module's IntegrationMessageType; its name is the message's type in the system database.
    /// </summary>
    enum MessageType
    {
        Integration,
        Action,
        IntegrationEvent,
        ActionEvent
    }
}
