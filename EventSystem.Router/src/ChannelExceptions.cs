using System;

namespace EventSystem.Router
{
    /// <summary>
    ///   A channel could not connect; the router stops sending to it for a minute.
    /// </summary>
    public class ChannelsConnectionException : Exception
    {
        public enum Status
        {
            InvalidUser,
            InvalidPassword,
            ClientExpired,
            UnknownChannelState
        }

        private string _client;
        private Status _connectionStatus;

        public ChannelsConnectionException(string client, string message)
            : this(client, message, Status.UnknownChannelState)
        {
        }

        public ChannelsConnectionException(string client, string message, Status connectionStatus)
            : base(message)
        {
            _client = client;
            _connectionStatus = connectionStatus;
        }

        public string Client
        {
            get { return _client; }
        }

        public Status ConnectionStatus
        {
            get { return _connectionStatus; }
        }
    }

    /// <summary>
    ///   A channel may not connect again before TimeToWait milliseconds have passed.
    /// </summary>
    public class ChannelConnectionWaitException : ChannelsConnectionException
    {
        private int _timeToWait;

        public ChannelConnectionWaitException(string client, string message, int timeToWait)
            : base(client, message)
        {
            _timeToWait = timeToWait;
        }

        public int TimeToWait
        {
            get { return _timeToWait; }
        }
    }

    /// <summary>
    ///   The channel configuration is wrong (user, password, recipients).
    /// </summary>
    public class ChannelsConfigurationException : Exception
    {
        private string _client;

        public ChannelsConfigurationException(string client, string message)
            : base(message)
        {
            _client = client;
        }

        public string Client
        {
            get { return _client; }
        }
    }
}
