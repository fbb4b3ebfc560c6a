/*
 * A stream condition that collects all buffered text and is met only once the connection has
 * closed.
 */
using System;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations.Integrations
{
    [Serializable]
    [XmlRoot("DisconnectedStreamDataEvent")]
    public class DisconnectedStreamDataEvent : StreamDataEvent
    {
        public DisconnectedStreamDataEvent()
        {
        }

        internal override bool ProcessData(bool isConnected)
        {
            lock (StringBuffer)
            {
                // Each call drains the whole buffer into the read text under the buffer lock, so
                // text keeps accumulating until the disconnect is seen.
                StringRead.Append((object)StringBuffer);
                StringBuffer.Clear();
            }

            // the condition is met once the connection has closed.
            ConditionMet = !isConnected;
            return ConditionMet;
        }
    }
}
