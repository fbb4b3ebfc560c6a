namespace Seagull.Integrations.Integrations {
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents data stream read end condition.
    /// </summary>
    [Serializable]
    [XmlRoot("DisconnectedStreamDataEvent")]
    public class DisconnectedStreamDataEvent : StreamDataEvent {
        /// <summary>
        /// Initializes a new instance of the <see cref="DisconnectedStreamDataEvent" /> class.
        /// </summary>
        public DisconnectedStreamDataEvent() {
            // Noop - intentionally blank
        }

        /// <summary>
        /// Process the incoming read buffer and determine if the Read should terminate.
        /// </summary>
        /// <param name="isConnected">Whether the connection is active (true) or has been disconnected (false).</param>
        /// <returns>True if the condition was met; false otherwise.</returns>
        internal override bool ProcessData(bool isConnected) {
            // Moving the buffered data under the lock lets producers keep appending without losing
            // chars between the append and the clear.
            lock (this.StringBuffer) {
                this.StringRead.Append(this.StringBuffer);
                this.StringBuffer.Clear();
            }

            // Data is collected on every call, but the condition holds only once the connection
            // has closed.
            this.ConditionMet = !isConnected;
            return this.ConditionMet;
        }
    }
}
