namespace EventSystem.Router
{
    /// <summary>
    ///   A channel plug-in that delivers events to one kind of target (mail, instant messenger).
    ///   EventTarget creates it by reflection from the channel XML.
    /// </summary>
    public interface IEventChannel
    {
        ChannelCapabilities Capabilities { get; }

        /// <summary>Reads the channel XML and connects.</summary>
        void Open(string xmlConfig, string applicationName);

        void Close();

        void ProcessEvent(EventData eventData);

        /// <summary>Takes a new message part (recipients, body) of the channel XML.</summary>
        void UpdateMessage(string channelConfiguration);
    }

    /// <summary>
    ///   What the router must do for a channel: hold back messages (5 a minute) and how many events
    ///   may wait in its queue.
    /// </summary>
    public class ChannelCapabilities
    {
        private int _messageQueueLimit = 100;
        private bool _throttleMessages = true;

        public int MessageQueueLimit
        {
            get { return _messageQueueLimit; }
            set { _messageQueueLimit = value; }
        }

        public bool ThrottleMessages
        {
            get { return _throttleMessages; }
            set { _throttleMessages = value; }
        }
    }
}
