#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Diagnostics;
using System.Xml;
using System.Security.Permissions;
using System.Security;
using System.ComponentModel;
using System.Collections;
using Seagull.Framework.XML;

#endregion

namespace EventSystem.Router
{
    /// <summary>
    ///   Provides the functions to get event data from the application and
    ///   send it to the target channels.
    /// </summary>
    class EventTargetController
    {
        #region Private Constants

        /// <summary>
        ///   Constant for a Close event
        /// </summary>
        private const int EVENT_CLOSE = 0;
        /// <summary>
        ///   Constant for a Configuration Change event
        /// </summary>
        private const int EVENT_CHANNELCONFIGCHANGE = 1;
        /// <summary>
        ///   Constant for a Filter Change event
        /// </summary>
        private const int EVENT_CHANNELFILTERCHANGE = 2;
        /// <summary>
        ///   Constant for a Config Message change
        /// </summary>
        private const int EVENT_CHANNELMESSAGECHANGE = 3;
        /// <summary>
        ///   Constant for a New Message event
        /// </summary>
        private const int EVENT_CHANNELMESSAGE = 4;
        /// <summary>
        ///   Constant for a default idle time.
        /// </summary>
        private const int _defaultIdleTime = 5;
        #endregion

        #region Private Fields

        /// <summary>
        /// This is for the error lock 
        /// </summary>
        private static object errorLock = new object();
        /// <summary>
        ///   EventTarget Object
        /// </summary>
        private EventTarget _target;
        /// <summary>
        ///   Capabilities of the channel.
        /// </summary>
        private ChannelCapabilities _targetCapabilities;
        /// <summary>
        ///   The configuration for the target when it needs to be updated.
        /// </summary>
        private string _updateChannelConfig;
        /// <summary>
        ///   The filter for the target when it needs to be updated.
        /// </summary>
        private string _updateChannelFilter;
        /// <summary>
        ///   Close event to close thread
        /// </summary>
        private AutoResetEvent _eventClose;
        /// <summary>
        /// Configuration Change event to start thread close and open channel, and open channel
        /// </summary>
        private AutoResetEvent _eventChannelConfigChange;
        /// <summary>
        /// Filter Change event to start thread close and open channel, and open channel
        /// </summary>
        private AutoResetEvent _eventChannelFilterChange;
        /// <summary>
        /// Configuration Change event to start thread close and open channel, and open channel
        /// </summary>
        private AutoResetEvent _eventChannelMessageChange;
        /// <summary>
        ///   New Message event to start thread and process events
        /// </summary>
        private Semaphore _eventChannelMessage;
        /// <summary>
        ///   This is the thread that runs this object
        /// </summary>
        private Thread _processEventThread;
        /// <summary>
        ///   Queue containing events waiting to be sent to the target
        /// </summary>
        private Queue<EventData> _eventsQueue = new Queue<EventData>();
        /// <summary>
        ///   allows synchronization to the event queue.
        /// </summary>
        private object _syncEventsQueue = new object();
        /// <summary>
        ///   allows synchronization so there is only one update config that goes
        ///   to the thread.  Is only released after the update config function
        ///   is set back to null.
        /// </summary>
        private object _syncUpdateChannelConfig = new object();
        /// <summary>
        ///   allows synchronization so there is only one update filter that goes
        ///   to the thread.  Is only released after the update filter control is
        ///   set back to null.
        /// </summary>
        private object _syncUpdateChannelFilter = new object();
        /// <summary>
        ///   Whether the target channel is open or not
        /// </summary>
        private bool _targetOpen;
        /// <summary>
        /// if there was an error in the target's configuration.
        /// </summary>
        private bool _configError;
        /// <summary>
        /// If a connection error has occured to the target.
        /// </summary>
        private bool _connectionError;
        /// <summary>
        /// timer for if the connection errors happen
        /// </summary>
        private System.Timers.Timer _connectionTimer;
        /// <summary>
        /// the list of wait handles
        /// </summary>
        private WaitHandle[] _waitHandles = new WaitHandle[5];
        /// <summary>
        /// the maximum number of messages that can be in a time interval.
        /// </summary>
        private int _messageCountLimit = 5;
        /// <summary>
        /// Time interval to check for the limit of messages
        /// </summary>
        private int _messageTimeInterval = 60;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor to create an EventTargetController object
        /// </summary>
        public EventTargetController()
        {
            // Init the AutoResetEvent objects
            _eventClose = new AutoResetEvent(false);
            _eventChannelConfigChange = new AutoResetEvent(false);
            _eventChannelFilterChange = new AutoResetEvent(false);
            _eventChannelMessageChange = new AutoResetEvent(false);
            _eventChannelMessage = new Semaphore(0, Int32.MaxValue);
            // Setup the Wait Handles array
            // This is so we can index the handles with the definitions
            _waitHandles[EVENT_CLOSE] = _eventClose;
            _waitHandles[EVENT_CHANNELCONFIGCHANGE] = _eventChannelConfigChange;
            _waitHandles[EVENT_CHANNELFILTERCHANGE] = _eventChannelFilterChange;
            _waitHandles[EVENT_CHANNELMESSAGECHANGE] = _eventChannelMessageChange;
            _waitHandles[EVENT_CHANNELMESSAGE] = _eventChannelMessage;
            _processEventThread = new Thread(new ThreadStart(ProcessEventLoop));
            _processEventThread.IsBackground = true;
            _connectionTimer = new System.Timers.Timer();
            _connectionTimer.Elapsed += new ElapsedEventHandler(clearConnectionBlock);
            _connectionTimer.Interval = 60000;
            _connectionTimer.AutoReset = false;
        }

        #endregion

        #region Public Properties

        public EventTarget Target
        {
            get { return _target; }
            set { _target = value; }
        }

        public String Name
        {
            get
            {
                if (_target != null)
                    return _target.Name;
                else
                    return "";
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///   Updates the target channel's configuration
        /// </summary>
        public void UpdateChannelConfiguration(string channelXml)
        {
            if (channelXml != _target.ChannelXml)
            {
                // The thread is started before the signal is set, so it can handle the change.
                // Thread.Start throws if the thread has already run and stopped, for example after
                // Close.
                StartThread();
                
                XmlDocument newConfiguration;
                newConfiguration = new SafeXmlDocument();
              
                XmlDocument oldConfiguration;
                oldConfiguration = new SafeXmlDocument();
                newConfiguration.LoadXml(channelXml);
                oldConfiguration.LoadXml(_target.ChannelXml);
                if (newConfiguration["Channel"]["Configuration"] != null)
                {
                    XmlNodeList newNodes = newConfiguration["Channel"]["Configuration"].ChildNodes;
                    XmlNodeList oldNodes = oldConfiguration["Channel"]["Configuration"].ChildNodes;
                    // Child 0 of Configuration holds the channel settings and child 1 the message
                    // body. A change to child 0 reopens the channel; a change to child 1 only
                    // updates the message body. Both documents must have at least two child nodes
                    // there, or the indexing throws.
                    if (newNodes[0].OuterXml != oldNodes[0].OuterXml)
                    {
                        lock (_eventChannelConfigChange)
                        {
                            _updateChannelConfig = channelXml;
                            // The config string is stored before the event is set, all inside the
                            // lock, so the thread never sees the signal without the value.
                            _eventChannelConfigChange.Set();
                        }
                        // if the configuration is changed in any way, the configuraiton error should be cleared
                        // so we will try to apply the new configuration to the channel again
                        lock (errorLock)
                        {
                            // Clearing the error lets the next send attempt reopen the channel
                            // with the new settings instead of waiting for the timer.
                            _configError = false;
                        }
                    }
                    else if (newNodes[1].OuterXml != oldNodes[1].OuterXml)
                    {
                        lock (_eventChannelConfigChange)
                        {
                            _updateChannelConfig = channelXml;
                            _eventChannelMessageChange.Set();
                        }
                    }
                }                
            }
        }

        /// <summary>
        ///   Update the filter on this target
        /// </summary>
        public void UpdateTargetFilter(String filterXml)
        {
            if (filterXml != _target.ChannelFilterXml)
            {
                StartThread();
                lock (_eventChannelFilterChange)
                {
                    _updateChannelFilter = filterXml;
                    _eventChannelFilterChange.Set();
                }
            }
        }

        /// <summary>
        ///   Determine whether to pass this event on to the target channel or not
        /// </summary>
        public void ProcessEvent(EventData eventData)
        {
            if (_target != null)
            {
                if (!_targetOpen)
                {
                    // A failed open is only traced, and the event is then discarded because
                    // _targetOpen stays false.
                    OpenTargetChannel();
                }
                // Only bother to queue the event if the target channel
                // is open
                if (_targetOpen)
                {
                    int messageQueueLimit = _targetCapabilities.MessageQueueLimit;
                    bool throttleMessages = _targetCapabilities.ThrottleMessages;
                    // Add the event to the queue to be processed
                    lock (_syncEventsQueue)
                    {
                        // we can add a new event if 
                        // we either are not throttling.  If we are then
                        // we need to make sure we don't go past the max queue amount
                        if (!throttleMessages || _eventsQueue.Count < messageQueueLimit)
                        {
                            // Queue the event
                            _eventsQueue.Enqueue(eventData);
                            // tell the thread there is a new event to process
                            _eventChannelMessage.Release();
                        }
                    }
                    StartThread();
                }
            }
        }

        /// <summary>
        /// Determines if the event fits within the filter
        /// </summary>
        public bool IsEventAllowed(EventData eventData)
        {
            bool lockTaken = false;
            bool returnable;
            try
            {
                // This shares a lock with the worker's UpdateFilter call, so a filter is never
                // evaluated while it is being replaced.
                Monitor.Enter(this._syncUpdateChannelFilter, ref lockTaken);
                returnable = this._target.IsEventAllowed(eventData);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this._syncUpdateChannelFilter);
                }
            }
            return returnable;
        }

        /// <summary>
        ///  Close down the thread
        /// </summary>
        public void Close()
        {
            // Signal the thread to stop
            _eventClose.Set();
        }

        #endregion

        #region Thread Methods

        /// <summary>
        ///  The thread loop that will wait for a new event and process them sending
        ///  the events to the target channel.
        /// </summary>
        private void ProcessEventLoop()
        {
            List<System.DateTime> lastPostTimes = new List<System.DateTime>();
            // this is for if we have more messages than what the limit allows, then we can wait until
            // how much time we can allow the messages to be sent
            TimeSpan defaultIdleTime = new TimeSpan(0, _defaultIdleTime, 0);
            TimeSpan spaceClearTime = new TimeSpan(0, 0, _messageTimeInterval);
            TimeSpan waitTime = defaultIdleTime;
            Boolean showWarnings = true;
            Boolean running = true;
            int index;
            while (running)
            {
                // Determine if there any messages in the queue.
                // If there are no messages then you idle for a while
                int messageCount = 0;
                lock (_syncEventsQueue)
                    messageCount = _eventsQueue.Count;
                // An empty queue resets the wait to the 5 minute idle time; otherwise the throttle
                // wait computed on the last pass is kept so queued events are retried when the
                // window frees up.
                if (messageCount == 0)
                    waitTime = defaultIdleTime;
                // The array order matches the EVENT_* constants, so the returned index picks the
                // branch. A timeout returns WaitHandle.WaitTimeout, which matches no branch but
                // still runs the send step below.
                index = WaitHandle.WaitAny(_waitHandles, waitTime, false);
                showWarnings = true;
                // On close the loop ends and the send step is skipped, so anything still queued is
                // not delivered.
                if (index == EVENT_CLOSE)
                {
                    // Close the target channel
                    CloseTargetChannel();
                    running = false;
                    showWarnings = false;// We do not want to send messages out during a close
                }
                else if (index == EVENT_CHANNELCONFIGCHANGE)
                {
                    // Change the target configuration
                    string updateChannelConfig = null;
                    lock (_eventChannelConfigChange)
                    {
                        updateChannelConfig = _updateChannelConfig;
                        _updateChannelConfig = null;
                    }
                    // if the config exists, we perform the configuration
                    if (updateChannelConfig != null)
                    {
                        // If the target has changes, close channel
                        CloseTargetChannel();
                        _target.UpdateChannelConfiguration(updateChannelConfig);
                    }
                }
                else if (index == EVENT_CHANNELFILTERCHANGE)
                {
                    // Change the target filter
                    string updateChannelFilter = null;
                    lock (_eventChannelFilterChange)
                    {
                        updateChannelFilter = _updateChannelFilter;
                        _updateChannelFilter = null;
                    }
                    if (updateChannelFilter != null)
                    {
                        lock (this._syncUpdateChannelFilter)
                            _target.UpdateFilter(updateChannelFilter);
                    }
                }
                else if (index == EVENT_CHANNELMESSAGECHANGE)
                {
                    string updateChannelConfig = null;
                    // This locks a different object than UpdateChannelConfiguration, which sets
                    // _updateChannelConfig under the _eventChannelConfigChange lock.
                    lock (_eventChannelMessageChange)
                    {
                        updateChannelConfig = _updateChannelConfig;
                        _updateChannelConfig = null;
                    }
                    if (updateChannelConfig != null)
                    {
                        _target.UpdateMessageBody(updateChannelConfig);
                    }
                }

                // if the wait causes a timeout operation (EVENT_CLOSE, for example)
                // this will skip this in case we are getting ready to close, but if
                // there is just a new message or a change to the filter or a change
                // to the configuration, this can be executed.
                if (showWarnings)
                {
                    try
                    {
                        // While a configuration or connection error is set nothing is sent, and
                        // the queue keeps growing up to the throttle limit until
                        // clearConnectionBlock clears the flags.
                        if (!_targetOpen && messageCount > 0)
                        {
                            OpenTargetChannel();
                        }
                        if (!(_configError || _connectionError) && _targetOpen)
                        {
                            DateTime now = DateTime.UtcNow;

                            bool throttleMessages = _targetCapabilities.ThrottleMessages;
                            if (throttleMessages)
                            {
                                // this is another subtract of the time interval.  This should
                                // clear everything that matches before the wait time.
                                DateTime oldWaitTime = now.Subtract(spaceClearTime);
                                // Drop post times at or older than now minus the interval, so
                                // lastPostTimes holds only posts inside the sliding window, oldest
                                // first.
                                while (lastPostTimes.Count > 0 && lastPostTimes[0].Ticks <= oldWaitTime.Ticks)
                                {
                                    lastPostTimes.RemoveAt(0);
                                }
                                if (lastPostTimes.Count > 0)
                                {
                                    // Wait only until the oldest post leaves the window. Example:
                                    // interval 60 s, oldest post 45 s ago, so waitTime is 60 - 45
                                    // = 15 s.
                                    waitTime = spaceClearTime - (now - lastPostTimes[0]);
                                }
                                else
                                {
                                    waitTime = spaceClearTime;
                                }
                            }
                            // see if you can manage all the messages as determined by the last post time
                            // in the LastPostTimes list. This can be calculated by the number of ms between
                            // when the first one comes off and the message timeinterval.
                            if (!throttleMessages || lastPostTimes.Count <= _messageCountLimit)
                            {
                                lock (_syncEventsQueue)
                                {
                                    // Process all waiting events while the channel is open
                                    EventData eventData = null;
                                    // With throttling, the loop stops once the window holds
                                    // _messageCountLimit posts; the remaining events stay queued
                                    // until waitTime lets older post times expire.
                                    while (_eventsQueue.Count > 0 && (!throttleMessages || lastPostTimes.Count < _messageCountLimit))
                                    {
                                        // if we can post, then we need to do the code that we have here
                                        eventData = _eventsQueue.Peek();
                                        if (eventData != null)
                                        {
                                            if (!_targetOpen)
                                            {
                                                OpenTargetChannel();
                                            }
                                            if (_targetOpen)
                                            {
                                                _target.ProcessEvent(eventData);
                                            }
                                            // Every dequeued entry counts against the throttle
                                            // window, even when the channel could not be opened
                                            // and nothing was sent.
                                            lastPostTimes.Add(now);
                                        }
                                        eventData = _eventsQueue.Dequeue();
                                    }
                                }
                            }
                        }
                    }
                    catch (ChannelsConfigurationException ccE)
                    {
                        configurationError(ccE);
                    }
                    catch (ChannelsConnectionException eCE)
                    {
                        // if we got the Connection Wait Exception we perform a different way of handling errors 
                        if (eCE is ChannelConnectionWaitException)
                            connectionWaitError(eCE as ChannelConnectionWaitException);
                        else
                            connectionError(eCE);
                    }
                    catch (Exception e)
                    {
                        // If there are errors, just ignore them and
                        // let the next event occur
                        if (EventRouter.TraceLevelSwitch.TraceError)
                        {
                            System.Diagnostics.Trace.TraceError("EventTargetController.ProcessEventLoop" +
                                                                "   Exception message: {0}\n", e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits for the close event to close.
        /// </summary>
        public void WaitForClose()
        {
            if (_processEventThread.IsAlive)
            {
                // Waits at most one second; the thread may still be running when this returns.
                _processEventThread.Join(1000);
            }
        }

        /// <summary>
        /// Starts the process event thread if it has not been started
        /// </summary>
        private void StartThread()
        {
            if (!_processEventThread.IsAlive)
            {
                _processEventThread.Start();
            }
        }

        /// <summary>
        /// Stop the thread.
        /// </summary>
        private void StopThread()
        {
            if (_processEventThread.IsAlive)
            {
                Close();
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        ///   Open the target channel if it is not open
        /// </summary>
        private void OpenTargetChannel()
        {
            // Opening is skipped while either error flag is set, so a blocked channel is not
            // retried until the timer clears the flags.
            if (!_targetOpen && !_configError && !_connectionError)
            {
                try
                {
                    _target.Open();
                    // Capabilities are read only after a successful open; both the router thread
                    // and the worker read them.
                    _targetCapabilities = _target.Capabilities;
                    _targetOpen = true;
                }
                catch (Exception e)
                {
                    _targetCapabilities = null;
                    _targetOpen = false;
                    if (EventRouter.TraceLevelSwitch.TraceError)
                    {
                        System.Diagnostics.Trace.TraceError("EventTargetController.OpenTargetChannel" +
                                                            "    Exception message: {0}\n", e.Message);
                    }
                }
            }
        }

        /// <summary>
        ///   Close the target channel if it is open
        /// </summary>
        private void CloseTargetChannel()
        {
            if (_targetOpen)
            {
                try
                {
                    _target.Close();
                }
                catch (Exception e)
                {
                    if (EventRouter.TraceLevelSwitch.TraceError)
                    {
                        System.Diagnostics.Trace.TraceError("EventTargetController.CloseTargetChannel" +
                                                            "    Exception message: {0}\n", e.Message);
                    }
                }
                // Capabilities are cleared even when Close throws, so the channel is always
                // treated as closed afterwards.
                _targetCapabilities = null;
                _targetOpen = false;
            }
        }

        /// <summary>
        /// This function is an elapsed event which will be called for a connection error
        /// or a configuration error. It will clear the configuration error and the connection
        /// error fields.
        /// </summary>
        private void clearConnectionBlock(object source, ElapsedEventArgs eventArgs)
        {
            // This runs on a timer thread, so the flags are changed under errorLock. It clears
            // both flags whichever error caused the block.
            _connectionTimer.Stop();
            lock (errorLock)
            {
                this._connectionError = false;
                this._configError = false;
            }
        }

        /// <summary>
        /// This routine is for when there is a connection error that cannot be
        /// handled by the channel.
        /// </summary>
        private void connectionError(ChannelsConnectionException e)
        {
            lock (errorLock)
                this._connectionError = true;
            
            _connectionTimer.Interval = 60000;
            _connectionTimer.Start();
            if (EventRouter.TraceLevelSwitch.TraceError)
            {
                System.Diagnostics.Trace.TraceError("EventTargetController.connectionError {0} has a connection error: {1}\n", e.Client, e.Message);
            }
        }
        
        /// <summary>
        /// This is for a connection wait error, where the connection has been suspended from 
        /// sending messages because of too many errors, and the connection will eventually
        /// release after the Timeout period.
        /// </summary>
        /// <param name="e"></param>
        private void connectionWaitError(ChannelConnectionWaitException e)
        {
            lock (errorLock)
                this._connectionError = true;
            // TimeToWait is in milliseconds; the trace below divides it by 60000 to report
            // minutes.
            _connectionTimer.Interval = e.TimeToWait;
            _connectionTimer.Start();
            if (EventRouter.TraceLevelSwitch.TraceInfo)
            {
                System.Diagnostics.Trace.TraceInformation("EventTargetController.connectionWaitError {0} has told " +
                        "us we need to wait, so we will wait for {1} minutes\n", e.Client, e.TimeToWait / 60000);
            }                
        }
        
        /// <summary>
        /// An error has occured in the configuration to the channel so we cannot count on the 
        /// configuration anymore.  We will stop the process until someone sends us a new and correct
        /// sequence
        /// </summary>
        /// <param name="e"></param>
        private void configurationError(ChannelsConfigurationException e)
        {
            lock (errorLock)
                this._configError = true;
            _connectionTimer.Interval = 60000;
            _connectionTimer.Start();
            if (EventRouter.TraceLevelSwitch.TraceError)
            {
                System.Diagnostics.Trace.TraceError("EventTargetController.configurationError {0} has a connection error: {1}\n", e.Client, e.Message);
            }
        }
        #endregion
    }

    class EventFilter
    {   
        // private variables
        private String _field = "";
        private FilterCondition _type;
        private List<String> _values = new List<string>();

        #region Public Properties

        public FilterCondition Type
        {
            get { return _type; }
        }

        #endregion Public Properties

        #region Public Methods

        public EventFilter(FilterCondition filter, String field, List<String> values)
        {
            _field = field;
            _type = filter;
            _values = values;
        }

        public bool IsAllowed(EventData eventData)
        {
            // An empty field name or an empty value list always rejects the event, whatever the
            // condition.
            bool verify = ((this._field.Length != 0) && (this._values.Count != 0));
            bool returnable = false;

            if (verify)
            {
                // This assumes GetProperty returns a non-null string; the Contains and Equals
                // calls below use it directly.
                string field = eventData.GetProperty(this._field);
                switch (this._type)
                {
                    case FilterCondition.Contains:
                        foreach (string item in this._values)
                        {
                            if (field.Contains(item))
                            {
                                returnable = true;
                            }
                        }
                        break;
                    case FilterCondition.NotContains:
                        returnable = true;
                        foreach (string item in this._values)
                        {
                            if (field.Contains(item))
                            {
                                returnable = false;
                            }
                        }
                        break;
                    case FilterCondition.Equals:
                        // The literal value "All" matches every event, whatever the field holds.
                        if( this._values.Contains("All") )
                        {
                            returnable = true;
                        }
                        else
                        {
                            foreach (string item in this._values)
                            {
                                if (field.Equals(item))
                                {
                                    returnable = true;
                                }
                            }
                        }
                        break;
                    case FilterCondition.NotEquals:
                        returnable = true;
                        // "All" here rejects every event.
                        if ( this._values.Contains("All") )
                        {
                            returnable = false;
                        }
                        else
                        {
                            foreach (string item in this._values)
                            {
                                if (field.Equals(item))
                                {
                                    returnable = false;
                                }
                            }
                        }
                        break;
                    case FilterCondition.Regex:
                        foreach (string item in this._values)
                        {
                            // Each pattern is compiled on every call; an invalid pattern throws
                            // ArgumentException to the caller.
                            Regex pattern = new Regex(item);
                            if (pattern.IsMatch(field))
                            {
                                returnable = true;
                            }
                        }
                        break;
                    case FilterCondition.None:
                    // None, and any value outside the enum, always rejects the event.
                    default:
                        returnable = false;
                        break;
                }
            }
            return returnable;
        }

        #endregion Public Methods

        /// <summary>
        /// The filter condition enum which holds all of the available options.
        /// This is very useful when processing the filters.
        /// </summary>
        public enum FilterCondition
        {
            Equals = 1,
            NotEquals = 2,
            Contains = 3,
            NotContains = 4,
            Regex = 5,
            None = 6
        }
    } 
    

    /// <summary>
    /// This is the Event Data to be added to the event args 
    /// which are processed through the events in the Event
    /// Router
    /// </summary>
    public class EventDataArgs : EventArgs
    {
        private EventData _eventData;

        public EventDataArgs(EventData eventData)
        {
            this._eventData = eventData;
        }

        #region Properties

        public EventData EventData
        {
            get
            {
                return this._eventData;
            }
        }

        #endregion

    }

    /// <summary>
    ///   This class routes events to event targets(e.g., channel service),
    ///   based on configuration.
    /// </summary>
    public class EventRouter
    {
        #region delegates
        /// <summary>
        /// sets up the event handler for the EventReceivedHandler routine
        /// </summary>
        public delegate void EventReceivedHandler(object sender, EventDataArgs eventDataArgs);
        #endregion

        #region Private Static Fields

        /// <summary>
        ///   Switch level for trace messages from this class
        /// </summary>
        private static TraceSwitch _traceLevelSwitch =
            new TraceSwitch("eventSystemTraceLevelSwitch", "Event system trace level switch", "2");

        #endregion

        #region Private Constants

        /// <summary>
        ///   Constant for a close event
        /// </summary>
        private const int EVENT_CLOSE = 0;
        /// <summary>
        ///  Constant for a new message event
        /// </summary>
        private const int NEW_EVENT = 1;

        #endregion

        #region Private Fields

        private Assembly _messagesAssembly;
        private ResourceManager _messagesResx;
        private XmlNodeList _messagesNodeList;
        /// <summary>
        /// This is for the configuration
        /// </summary>
        private XmlDocument _configDocument = new XmlDocument();
        /// <summary>
        ///   List of event handlers
        /// </summary>
        private Dictionary<string, EventTargetController> _eventHandlers = new Dictionary<string, EventTargetController>();
        /// <summary>
        /// This is the directory where the channels are hopefully temporarily stored
        /// </summary>
        private string _channelsDirectory;
        /// <summary>
        ///   The event handler for when an event has been received by the event router
        /// </summary>
        private EventReceivedHandler _eventReceived;
        /// <summary>
        ///   XmlDocument object holding the messages definitions
        /// </summary>
        private XmlDocument _messagesXmlDoc = new SafeXmlDocument();
        /// <summary>
        ///   Close event to close thread
        /// </summary>
        private AutoResetEvent _eventClose;
        /// <summary>
        ///   New Message event to start thread and process events
        /// </summary>
        private Semaphore _newEvent;
        /// <summary>
        ///   This is the thread that runs this object
        /// </summary>
        private Thread _processEventThread;
        /// <summary>
        /// This is to allow the thread to wait for the 
        /// close event along with the new message event.  This is
        /// better than just sending a interrupt to the event because
        /// we can safely wait for the event to timeout and it will drop out
        /// of the WaitAny function but continue to repeat in a loop until
        /// we are ready to clean up and close.
        /// </summary>
        private WaitHandle[] _waitHandles = new WaitHandle[2];
        /// <summary>
        ///   Queue containing events waiting to be sent to the target(s)
        /// </summary>
        private Queue<EventData> _eventsQueue = new Queue<EventData>();
        /// <summary>
        ///   if the event handlers have been initialized then this says
        ///   whether there are events there or not.
        /// </summary>
        private bool _eventHandlersInitialized = false;
        /// <summary>
        /// This is the application name, used to store these important data items in the eventdata
        /// </summary>
        private string _applicationName;
        /// <summary>
        /// this is the application version, used to store these important data items in the eventdata
        /// </summary>
        private string _applicationVersion;
        /// <summary>
        /// this is the application guid, used to store these important data items in the eventdata
        /// </summary>
        private string _applicationGuid;
        /// <summary>
        /// this is the application pid, used to store these important data items in the eventdata
        /// </summary>
        private string _applicationPid;

        #endregion
        #region Constructors

        /// <summary>
        ///   Create an EventRouter object
        /// </summary>
        public EventRouter()
        {
            // Get the working directory where the source is located and set
            // the channels directory to it.
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            _channelsDirectory = Path.GetDirectoryName(entryAssembly.Location);


            // Init the AutoResetEvent objects
            _eventClose = new AutoResetEvent(false);
            _newEvent = new Semaphore(0, Int32.MaxValue);
            // Setup the Wait Handles array
            // This is so we can index the handles with the definitions
            _waitHandles[EVENT_CLOSE] = _eventClose;
            _waitHandles[NEW_EVENT] = _newEvent;
            // Create the process event thread and start it
            _processEventThread = new Thread(new ThreadStart(ProcessEventLoop));
            _processEventThread.IsBackground = true;
            _processEventThread.Start();
        }
        #endregion
        #region Public Events

        /// <summary>
        /// the event handler allowing for the modification of the event and setting up the
        /// event as such, but the logic has been called from a function call and the calls to 
        /// the event received handler needs to be changed.
        /// </summary>
        public event EventReceivedHandler OnEventReceived
        {
            // A compare-and-swap loop: if another thread changed the delegate between reading and
            // combining, the loop retries, so no subscription is lost without a lock.
            add
            {
                EventReceivedHandler original = null;
                EventReceivedHandler newHandler = null;
                do
                {
                    original = this._eventReceived;
                    newHandler = (EventReceivedHandler)System.Delegate.Combine(original, value);
                }
                while (System.Threading.Interlocked.CompareExchange<EventReceivedHandler>(ref this._eventReceived, newHandler, original) != original);
            }
            remove
            {
                EventReceivedHandler original = null;
                EventReceivedHandler newHandler = null;
                do
                {
                    original = this._eventReceived;
                    newHandler = (EventReceivedHandler)System.Delegate.Remove(original, value);
                }
                while (System.Threading.Interlocked.CompareExchange<EventReceivedHandler>(ref this._eventReceived, newHandler, original) != original);
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        ///   The assembly whose resources contain all the message definitions
        /// </summary>
        public Assembly MessagesAssembly
        {
            get
            {
                return _messagesAssembly;
            }
            set
            {
                _messagesAssembly = value;
                string[] names = _messagesAssembly.GetManifestResourceNames();
                // The resource base name comes from the first manifest resource, cut at
                // ".resources". The assembly must have at least one resource, and the first one's
                // name must contain that suffix.
                string resourceBaseName = names[0].Remove(names[0].IndexOf(".resources"));
                _messagesResx = new ResourceManager(resourceBaseName, _messagesAssembly);
                string messagesXmlText = _messagesResx.GetObject("Messages.Xml") as string;
                _messagesXmlDoc.LoadXml(messagesXmlText);

                // The node list is kept live and searched by GetMessageNode for each event.
                _messagesNodeList = _messagesXmlDoc.GetElementsByTagName("Message");
            }
        }

        /// <summary>
        /// Gets or sets whether the event handlers have been initialized.
        /// </summary>
        public bool EventHandlersInitialized
        {
            get
            {
                return _eventHandlersInitialized;
            }
            set
            {
                _eventHandlersInitialized = value;
            }
        }

        /// <summary>
        ///   Gets the trace switch level to control diagnostic output
        /// </summary>
        public static TraceSwitch TraceLevelSwitch
        {
            get
            {
                return _traceLevelSwitch;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        ///   The method to instruct the EventRouter to stop and close
        /// </summary>
        public void Shutdown()
        {
            // Signal the worker thread to close
            _eventClose.Set();
            // Give EventRouter 5 seconds to complete
            _processEventThread.Join(5000);

        }

        #endregion

        #region ThreadMethods

        /// <summary>
        ///   The thread method that processes events and handles the closing
        ///   of the event router instance.
        /// </summary>
        private void ProcessEventLoop()
        {
            while (true)
            {
                try
                {
                    // Wait for either notification from the event handler of a
                    // new event to process or a close signal from Shutdown,
                    // or otherwise just wait for 1 second.
                    int handle = WaitHandle.WaitAny(_waitHandles, 1000, false);
                    // If close event, break out of loop
                    if (handle == EVENT_CLOSE)
                        break;
                    // Process the events only if the event handlers are initialized
                    // otherwise this would result in failures and flooding the log
                    if (this._eventHandlersInitialized)
                    {
                        // Get the next event in the queue
                        EventData eventData = null;
                        lock (_eventsQueue)
                        {
                            if (_eventsQueue.Count > 0)
                            {
                                eventData = _eventsQueue.Dequeue();
                            }
                        }

                        // If there is an event then go through all event handlers
                        // (channels) to see if it should be dispatched. An event is dispatched
                        // if there is no active filter or the filter evaluates to true for
                        // the event. Also call ProcessEvent to allow the channel to process
                        // the event.
                        if (eventData != null)
                        {
                            // Holding this lock during dispatch keeps AddTarget and RemoveTarget
                            // from changing the dictionary mid-enumeration.
                            lock (_eventHandlers)
                            {
                                foreach (EventTargetController eventHandler in _eventHandlers.Values)
                                {
                                    try
                                    {
                                        // Determine if the event goes to the channel, or not.
                                        if (eventHandler.IsEventAllowed(eventData))
                                        {
                                            // Pass the event on to the event handler
                                            eventHandler.ProcessEvent(eventData);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        if (_traceLevelSwitch.TraceError)
                                        {
                                            System.Diagnostics.Trace.TraceError("EventRouter.ProcessEventLoop" +
                                                                                "   Handler {0} failed while processing message '{1}'.  Exception message: {2}\n",
                                                                                eventHandler.Name, eventData.Message,
                                                                                e.Message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    if (_traceLevelSwitch.TraceError)
                    {
                        System.Diagnostics.Trace.TraceError("EventRouter.ProcessEventLoop" +
                                                            "   Failed in main loop. Exception message: {0}\n",
                                                            e.Message);
                    }
                }
            }
            // Close all of the event handlers
            foreach (EventTargetController eventHandler in _eventHandlers.Values)
            {
                try
                {
                    eventHandler.Close();
                }
                catch (Exception e)
                {
                    if (_traceLevelSwitch.TraceError)
                    {
                        System.Diagnostics.Trace.TraceError("EventRouter.ProcessEventLoop" +
                                                            "   Failed while closing {0}.  Exception message: {1}\n",
                                                            eventHandler.Name, e.Message);
                    }
                }
            }
            foreach (EventTargetController eventHandler in _eventHandlers.Values)
            {
                try
                {
                    eventHandler.WaitForClose();
                }
                catch (Exception e)
                {
                    if (_traceLevelSwitch.TraceError)
                    {
                        System.Diagnostics.Trace.TraceError("EventRouter.ProcessEventLoop" +
                                                            "   Failed while waiting to close {0}.  Exception message: {1}\n",
                                                            eventHandler.Name, e.Message);
                    }
                }
            }
        }
        #endregion

        #region Public Methods to Send Events

        /// <summary>
        ///   Queue an Event
        /// </summary>
        /// <param name="messageID">Message ID</param>
        /// <param name="context">Byte string of context info</param>
        public void Event(int messageID, byte[] context)
        {
            string eventXml = GenerateEventXml(messageID, context);
            // Add in the application name, version, etc.
            EventData eventData = new EventData(eventXml);
            eventData.ApplicationName = this.ApplicationName;
            eventData.ApplicationVersion = this.ApplicationVersion;
            eventData.ApplicationGuid = this.ApplicationGuid;
            eventData.ApplicationPid = this.ApplicationPid;
            // send the event up to the application that wants to handle the events before they get queued
            if (_eventReceived != null)
            {
                _eventReceived(this, new EventDataArgs(eventData));
            }
            // Add the event to the queue to be processed
            lock (_eventsQueue)
            {
                // Queue the event
                _eventsQueue.Enqueue(eventData);
                // Signal the class the there is a new event to process
                _newEvent.Release();
            }
        }

        #endregion

        #region Target Methods

    /// <summary>
    ///  This function will add an event target into the event router which will be controlled by
    ///  an EventTargetController because the EventTargetControllers should control their own
    ///  private event handlers.
    /// </summary>
        public void AddTarget(string targetName, string targetChannelConfiguration, string targetChannelFilter)
        {
            string channelsDirectory = _channelsDirectory;
            // need to see if the name of the target from the channelConfiguration xml string already exists
            // we do not want to add a target that keeps listening on the same channel
            if(!this._eventHandlers.ContainsKey(targetName))
            {
                EventTargetController newController = new EventTargetController();
                // The new controller's thread is not started here; it starts on the first event,
                // configuration change or filter change.
                newController.Target = new EventTarget(channelsDirectory, targetName, this._applicationName, targetChannelConfiguration, targetChannelFilter);
                lock (_eventHandlers)
                {
                    _eventHandlers.Add(targetName, newController);
                }
            }
        }

        /// <summary>
        /// this function will remove a target from the event router and
        /// close the event handler and wait until the event handler
        /// closes itself properly.
        /// </summary>
        /// <param name="targetName"></param>
        public void RemoveTarget(string targetName)
        {
            EventTargetController eventTarget;
            if (_eventHandlers.TryGetValue(targetName, out eventTarget))
            {
                // Close is called before removal, so the worker stops and closes its channel.
                eventTarget.Close();
                eventTarget.WaitForClose();
            }

            lock (_eventHandlers)
            {
                _eventHandlers.Remove(targetName);
            }
        }

        /// <summary>
        /// This function will update the target that is listening in the Event router.
        /// </summary>
        public void UpdateTargetChannelConfiguration(string targetName, string channelConfigurationXml)
        {
            EventTargetController eventController;
            if (_eventHandlers.TryGetValue(targetName, out eventController))
            {
                eventController.UpdateChannelConfiguration(channelConfigurationXml);
            }
        }

        /// <summary>
        /// This function will update the filter of the target that is listening in the Event router.
        /// </summary>
        public void UpdateTargetChannelFilter(string targetName, string targetFilterXml)
        {
            EventTargetController eventController;
            if (_eventHandlers.TryGetValue(targetName, out eventController))
            {
                eventController.UpdateTargetFilter(targetFilterXml);
            }
        }

        /// <summary>
        /// This is a quick function to test if the targetName is already
        /// in the list.
        /// </summary>
        public bool ContainsTarget(string targetName)
        {
            return this._eventHandlers.ContainsKey(targetName);
        }
        #endregion
        #region Private Methods

        /// <summary>
        ///   Generate exception XML based on the Message ID and context
        /// </summary>
        /// <param name="messageID">Message ID</param>
        /// <param name="context">Byte string of context info</param>
        public string GenerateExceptionXml(int messageID, byte[] context)
        {
            return GenerateXmlMessage("Exception", messageID, context);
        }

        /// <summary>
        ///   Generate event XML based on the Message ID and context
        /// </summary>
        /// <param name="messageID">Message ID</param>
        /// <param name="context">Byte string of context info</param>
        private string GenerateEventXml(int messageID, byte[] context)
        {
            return GenerateXmlMessage("Event", messageID, context);
        }

        private string GenerateXmlMessage(string rootNodeName, int messageID, byte[] context)
        {
            string xmlMessage = "";
            try
            {
                // The context must be a complete XML document containing a root element named
                // rootNodeName; otherwise the error is traced and an empty string is returned.
                using (MemoryStream ms = new MemoryStream(context))
                {
                    XmlDocument messageDoc = new SafeXmlDocument();
                    messageDoc.Load(ms);
                    // Get Event node from document. This is the node 
                    // that will eventually get returned.
                    XmlNode rootNode = messageDoc.GetElementsByTagName(rootNodeName)[0];
                    // Retrieve the message node from the message definition
                    XmlNode messageNode = GetMessageNode(messageID);
                    // An unknown messageID returns the context root unchanged, without Category,
                    // Severity or Message nodes.
                    if (messageNode != null)
                    {
                        // Get message name
                        string messageName = GetMessageName(messageNode);
                        // create the category node
                        string categoryStringID = GetCategoryStringID(messageNode);
                        XmlElement categoryNode = messageDoc.CreateElement("Category");
                        // store the string id for the category and then we can find the actual localized
                        // string above in this node and the id information if someone wants it.
                        categoryNode.SetAttribute("ID", categoryStringID);
                        // Category text is the localized string looked up by the Category
                        // attribute, and the raw ID is kept in the ID attribute.
                        categoryNode.InnerText = _messagesResx.GetString(categoryStringID);
                        // create the serverity node
                        XmlElement severityNode = messageDoc.CreateElement("Severity");
                        severityNode.SetAttribute("ID", messageNode.Attributes["Severity"].InnerText);
                        severityNode.InnerText = messageNode.Attributes["Severity"].InnerText;
                        // create the message node
                        string messageBody = _messagesResx.GetString(messageName);
                        // create the message and make the substitutions
                        messageBody = Substitute(messageBody, messageDoc);
                        XmlElement messageElementNode = messageDoc.CreateElement("Message");

                        messageElementNode.SetAttribute("ID", messageID.ToString());
                        messageElementNode.SetAttribute("Name", messageName);
                        messageElementNode.InnerText = messageBody;

                        rootNode.AppendChild(categoryNode);
                        rootNode.AppendChild(severityNode);
                        rootNode.AppendChild(messageElementNode);
                    }
                    xmlMessage = rootNode.OuterXml;
                }
            }
            catch (Exception e)
            {
                if (_traceLevelSwitch.TraceError)
                {
                    System.Diagnostics.Trace.TraceError("EventRouter.GenerateXmlMessage" +
                                                        "     Exception message: {0}\n", e.Message);
                }
            }
            return xmlMessage;
        }

        private String GetCategoryStringID(XmlNode messageNode)
        {
            return messageNode.Attributes["Category"].InnerText;
        }

        private string GetMessageName(XmlNode messageNode)
        {
            string category = messageNode.Attributes["Category"].InnerText;
            string messageName = messageNode.Attributes["Name"].InnerText;
            // The resource key is Category + "_" + Name. For example, Category "Net" and Name
            // "Down" give "Net_Down".
            return (category + "_" + messageName);
        }

        private XmlNode GetMessageNode(int messageID)
        {
            foreach (XmlNode messageNode in _messagesNodeList)
            {
                string messageIDText = messageNode.Attributes["ID"].InnerText;
                if (messageIDText == messageID.ToString())
                {
                    return messageNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Substitues fields looking for matches between the message String and the fields within the context.
        /// </summary>
        /// <param name="messageString"></param>
        /// <param name="context"></param>
        private string Substitute(string messageString, XmlDocument context)
        {
            string message = messageString;
            // need to check and see if there are any tags in the proposed message.
            List<string> tags = GetTags(message);
            foreach (string tag in tags)
            {
                // This function returns the information stored within the context with
                // the information retrieved from the popsed message input.
                string tagInfo = GetTagInformation(tag, context);
                // Every occurrence of "{tag}" is replaced. For example, "{Server.Name}" becomes
                // the Name attribute of the first Server element in the context.
                message = message.Replace("{" + tag + "}", tagInfo);
            }
            return message;
        }


        /// <summary>
        /// This function will change the First and Property to the actual tag
        /// values that will self replace the substituion using the substitute function
        /// </summary>
        private string GetTagInformation(string tag, XmlDocument context)
        {
            string[] parts = tag.Split('.');
            // t there should be 2 parts to the tag.  anythign more is assumed to be a mistake and we can pretend it isn't there at all.
            XmlNodeList nodes = context.GetElementsByTagName(parts[0]);
            // Only the first two dot-separated parts are used. A tag with no dot, a missing
            // element or a missing attribute throws, and the whole message generation fails.
            return nodes[0].Attributes[parts[1]].InnerText;
        }


        /// <summary>
        /// This function will allow the substituion of any {Element.Field} information into the
        /// log message.  This allows for a plethora of useful logging information into the logs 
        /// as needed.
        /// </summary>
        /// <param name="messageText"></param>
        /// <returns></returns>
        private List<string> GetTags(string messageText)
        {
            // allow declaration of variables
            List<string> tags = new List<string>();
            int location = 0;
            // index for the first start of the tag.
            int index = 0;
            // index for the end of the tag
            int endIndex = 0;
            // index starts at 0 so the loop runs at least once; it stops when no '{' is left or
            // when the last one has no closing '}'.
            while (location < messageText.Length && index > -1)
            {
                index = messageText.IndexOf('{', location);
                if (index >= 0)
                {
                    // find the end of the tag
                    endIndex = messageText.IndexOf('}', index + 1);
                    // if these is no end, we cannot handle it anyway, so we will just get out of here
                    if (endIndex <= -1)
                        break;
                    // get the substring
                    String message = messageText.Substring(index + 1, endIndex - index - 1);
                    // and add it to the list
                    tags.Add(message);
                    // set the new location of the new search for more tags
                    location = endIndex + 1;
                }
            }
            return tags;
        }

        #endregion
        #region public Properties
        /// <summary>
        /// Gets or sets the application name
        /// </summary>
        public String ApplicationName
        {
            get
            { 
                return this._applicationName;
            }
            set
            {
                this._applicationName = value;
            }
        }
        /// <summary>
        /// Gets or sets the application version
        /// </summary>
        public String ApplicationVersion
        {
            get
            {
                return this._applicationVersion;
            }
            set
            {
                this._applicationVersion = value;
            }
        }
        /// <summary>
        /// Gets or sets the application GUID
        /// </summary>
        public String ApplicationGuid
        {
            get
            {
                return this._applicationGuid;
            }
            set
            {
                this._applicationGuid = value;
            }
        }
        /// <summary>
        /// Gets or sets the current application PID
        /// </summary>
        public String ApplicationPid
        {
            get
            {
                return this._applicationPid;
            }
            set
            {
                this._applicationPid = value;
            }
        }

        #endregion
    } // end class EventRouter
} // end namespace
