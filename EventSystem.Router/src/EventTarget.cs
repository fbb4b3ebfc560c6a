using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Seagull.Framework.XML;

namespace EventSystem.Router
{
    /// <summary>
    ///   A named target of the router: the channel plug-in named by the channel XML and the filters
    ///   an event must pass to reach it.
    ///   Channel XML: &lt;Channel Assembly="EventSystem.Channels.SMTP" Type="EventSystem.Channels.SMTPChannel"&gt;
    ///   &lt;Configuration&gt;(channel settings)(message settings)&lt;/Configuration&gt;&lt;/Channel&gt;; the assembly
    ///   is loaded from the channels directory.
    ///   Filter XML: &lt;Filters&gt;&lt;Filter Field="Message.ID" Condition="Equals" Value="716, 717"/&gt;&lt;/Filters&gt;;
    ///   an event must pass every filter, and a target without filters takes every event.
    /// </summary>
    class EventTarget
    {
        private string _channelsDirectory;
        private string _name;
        private string _applicationName;
        private string _channelXml;
        private string _channelFilterXml;
        private IEventChannel _channel;
        private List<EventFilter> _filters = new List<EventFilter>();

        public EventTarget(string channelsDirectory, string name, string applicationName, string channelXml, string filterXml)
        {
            _channelsDirectory = channelsDirectory;
            _name = name;
            _applicationName = applicationName;
            _channelXml = channelXml;
            UpdateFilter(filterXml);
        }

        #region Public Properties

        public string Name
        {
            get { return _name; }
        }

        public string ChannelXml
        {
            get { return _channelXml; }
        }

        public string ChannelFilterXml
        {
            get { return _channelFilterXml; }
        }

        public ChannelCapabilities Capabilities
        {
            get { return _channel.Capabilities; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///   Creates the channel plug-in, if not yet done, and opens it with the channel XML.
        /// </summary>
        public void Open()
        {
            if (_channel == null)
            {
                XmlDocument channelDocument = new SafeXmlDocument();
                channelDocument.LoadXml(_channelXml);
                XmlElement channelNode = channelDocument["Channel"];
                Assembly channelAssembly = Assembly.LoadFrom(Path.Combine(_channelsDirectory, channelNode.GetAttribute("Assembly") + ".dll"));
                _channel = (IEventChannel)Activator.CreateInstance(channelAssembly.GetType(channelNode.GetAttribute("Type"), true));
            }
            _channel.Open(_channelXml, _applicationName);
        }

        public void Close()
        {
            if (_channel != null)
                _channel.Close();
        }

        public void ProcessEvent(EventData eventData)
        {
            _channel.ProcessEvent(eventData);
        }

        public bool IsEventAllowed(EventData eventData)
        {
            foreach (EventFilter filter in _filters)
            {
                if (!filter.IsAllowed(eventData))
                    return false;
            }
            return true;
        }

        /// <summary>
        ///   Takes a new channel XML; the closed channel is created anew on the next Open.
        /// </summary>
        public void UpdateChannelConfiguration(string channelXml)
        {
            _channelXml = channelXml;
            _channel = null;
        }

        public void UpdateMessageBody(string channelXml)
        {
            _channelXml = channelXml;
            if (_channel != null)
                _channel.UpdateMessage(channelXml);
        }

        public void UpdateFilter(string filterXml)
        {
            List<EventFilter> filters = new List<EventFilter>();
            if (!String.IsNullOrEmpty(filterXml))
            {
                XmlDocument filterDocument = new SafeXmlDocument();
                filterDocument.LoadXml(filterXml);
                foreach (XmlElement filterNode in filterDocument.GetElementsByTagName("Filter"))
                {
                    List<string> values = new List<string>();
                    foreach (string value in filterNode.GetAttribute("Value").Split(','))
                    {
                        if (value.Trim().Length > 0)
                            values.Add(value.Trim());
                    }
                    EventFilter.FilterCondition condition = (EventFilter.FilterCondition)Enum.Parse(typeof(EventFilter.FilterCondition), filterNode.GetAttribute("Condition"));
                    filters.Add(new EventFilter(condition, filterNode.GetAttribute("Field"), values));
                }
            }
            _filters = filters;
            _channelFilterXml = filterXml;
        }

        #endregion
    }
}
