/*
 * Writes an automation message to a system database message log. LogMessage connects locally
 * through the helper's data service connection, gets the IMessageLog service and passes it XML
 * built from the message. The XML comes from an XmlMessage whose fields are copied from the
 * message contract, along with fixed application values, the current process id and a new GUID.
 */
using Seagull.BtSystem;
using Seagull.BtSystem.Client;
using Seagull.BtSystem.Server;
using Seagull.Framework.Extensions;
using Seagull.Integrations;
using Seagull.Services.Integration.Contracts;
using Seagull.Services.Integration.Contracts.Messaging;
using System;
using System.Diagnostics;

namespace Seagull.Services.Integration.Server.Logging.SystemDatabase
{
    class SystemDatabaseMessageLogger
    {
        private ServiceClientHelper _helper;

        // Constructors
        public SystemDatabaseMessageLogger()
        {
            _helper = new ServiceClientHelper();
        }

        public void LogMessage(AutomationMessageHeaderContract message)
        {
            // A message with no inner message is dropped without any notice; connection and
            // service exceptions are not caught and reach the caller.
            if (message.Message != null && _helper != null)
            {
                // Connect to data service
                ServerStatelessConnection connection = _helper.DataServiceConnection;

                // Connect to system database
                connection.ConnectLocal();

                // Get data service
                IMessageLog messageLog = connection.GetDataService<IMessageLog>();

                // A new local connection is made on every call, and the second argument is passed
                // as null.
                messageLog.LogMessageXml(BuildLogMessageXml(message), null);
            }
        }

        private string BuildLogMessageXml(AutomationMessageHeaderContract eventData)
        {
            XmlMessage logRecord = CreateMessageObject(eventData.Message);
            string logMessageXmlValue = XmlMessage.Serialize(logRecord);

            // Replaces each occurrence of the text utf-16 with utf-8, so an XML declaration naming
            // utf-16 will name utf-8 instead.
            logMessageXmlValue = logMessageXmlValue.Replace("utf-16", "utf-8");

            return logMessageXmlValue;
        }

        /// <summary>
        /// Creates XmlMessage object that is used to save log message to System Database. This method uses AutomationMessageContract.InstanceID as XmlMessage.AppInstanceGuid
        /// </summary>
        /// <param name="messageContract"></param>
        /// <returns></returns>
        private XmlMessage CreateMessageObject(AutomationMessageContract messageContract)
        {
            // Every call gets a new Guid; Id casts MessageID to int, so MessageID must fit the int
            // range to keep its value.
            XmlMessage xmlMessage = new XmlMessage
            {
                AppInstanceGuid = messageContract.InstanceID,
                AppName = "BarTender Integration Service",
                AppVersion = "1.0",
                AppInstancePid = Process.GetCurrentProcess().Id,
                Guid = Guid.NewGuid(),
                Id = (int)messageContract.MessageID,
                Text = messageContract.Message,
                Severity = messageContract.SeverityLevel.ToString(),
                Type = ((MessageType)messageContract.MessageType).ToUserString(),
                Version = 1.0F
            };

            return xmlMessage;
        }


    }
}
