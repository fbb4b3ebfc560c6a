/*
 * Listens on a TCP or UDP port and turns each client into its own child connection integration
 * that runs cloned copies of this integration's actions. OnRun binds the socket through
 * Initialize, then WaitForConnections loops, waiting for either cancellation or the
 * _acceptNextConnection event. Each signal of that event starts one asynchronous accept or
 * receive, and its completion handler creates or finds a child in _connectionMap, keyed by client
 * address and port, before setting the event again, so one operation is outstanding at a time.
 * Children report back through OnConnectionCompleted, which removes them and signals
 * ConnectionsEmptyEvent when the map is empty.
 */
namespace Seagull.Integrations.Integrations
{
    #region Using Directives

    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Text;
    using System.Xml.Serialization;

    using Seagull.BtSystem.Support;
    using Seagull.Framework.Serialization;
    using Seagull.Integrations.Actions;
    using Seagull.Integrations.Properties;

    #endregion

    /// <include file='Seagull.Integration.doc.xml' path='doc/class[@name="SocketIntegration" and not(@exclude)]/*' />

    [Serializable]
    [XmlRoot("SocketIntegration")]
    public class SocketIntegration : Integration, IDisposable
    {
        #region Constants

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.DefaultPort"]/*' />

        public const int DefaultPort = 1024;
        /// <summary>
        /// Size in bytes of the UDP receive buffer. It is read when _udpReadBuffer is initialized,
        /// so a change only affects instances created afterwards.
        /// </summary>
        internal static int BufferSize = 65536;

        #endregion

        #region Fields

        /// <summary>
        /// Gate for the loop in WaitForConnections. It starts unsignaled and is set by Initialize
        /// and at the end of each completion handler. Being auto-reset, each Set lets one WaitAny
        /// through, which starts one accept or receive.
        /// </summary>
        private AutoResetEvent _acceptNextConnection = new AutoResetEvent(false);
        /// <summary>
        /// One buffer is reused by every UDP receive. The next receive only starts after
        /// OnDataArrived has returned, so the data is not overwritten while that call runs.
        /// </summary>
        private byte[] _udpReadBuffer = new byte[BufferSize];
        /// <summary>
        /// Bound socket, created by Initialize and null again after CloseSocket.
        /// </summary>
        private Socket _listener;
        /// <summary>
        /// Live children keyed by their Name, which is built from the client IP and port. UDP
        /// packets from a known endpoint find their existing child here, and CurrentConnections is
        /// this map's count.
        /// </summary>
        private ConcurrentDictionary<string, TcpConnectionIntegration> _connectionMap;
        /// <summary>
        /// Endpoint chosen by Initialize; for UDP it also seeds RemoteEndPoint on the receive
        /// arguments.
        /// </summary>
        private IPEndPoint _localEndPoint;
        /// <summary>
        /// Set to parentPath/GUID in CreatePerformanceCounters and used as the parent path for each
        /// child's counters, so it is null until that method runs.
        /// </summary>
        private string _performanceCounterBaseName;

        #endregion

        #region Constructors and Destructors

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.SocketIntegration"]/*' />

        public SocketIntegration()
        {
            // *** NOTE ***
            // Do NOT move this code into an overloaded constructor. This method will be called
            // by the designer in Visual Studio.

            InitializeProperties_SocketIntegration();
            // The map and event are created here rather than in
            // InitializeProperties_SocketIntegration, so calling that method resets only the
            // configurable properties.
            _connectionMap = new ConcurrentDictionary<string, TcpConnectionIntegration>();
            // Starts unsignaled. Initialize resets it each run, and OnConnectionCompleted sets it
            // when the map becomes empty.
            ConnectionsEmptyEvent = new AutoResetEvent(false);
        }

        #endregion

        #region Public Properties

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.Port"]/*' />

        [DefaultValue(DefaultPort)]
        [XmlAttribute]
        public int Port
        {
            get; set;
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.ReadTimeout"]/*' />

        [XmlAttribute]
        [DefaultValue(0)]
        public int ReadTimeout
        {
            get; set;
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.WriteTimeout"]/*' />

        [DefaultValue(0)]
        [XmlAttribute]
        public int WriteTimeout
        {
            get; set;
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.MaximumConnections"]/*' />

        [DefaultValue(128)]
        [XmlAttribute]
        public int MaximumConnections
        {
            get; set;
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.WelcomeMessage"]/*' />

        [DefaultValue("")]
        [XmlElement]
        public SerializableString WelcomeMessage
        {
            get; set;
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.ResponseMessage"]/*' />

        [XmlElement]
        [DefaultValue("")]
        public SerializableString ResponseMessage
        {
            get; set;
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.Encoding"]/*' />

        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        [XmlAttribute]
        public ActionTextEncoding Encoding
        {
            get; set;
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.TriggerEvent"]/*' />

        [XmlElement("TriggerEvent.Idle", typeof(IdleStreamDataEvent))]
        [XmlElement("TriggerEvent.Disconnected", typeof(DisconnectedStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterSequence", typeof(CharacterSequenceStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterNumber", typeof(CharacterNumberStreamDataEvent))]
        public StreamDataEvent TriggerEvent
        {
            get; set;
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.Protocol"]/*' />

        [XmlAttribute]
        [DefaultValue(SocketProtocol.Tcp)]
        public SocketProtocol Protocol
        {
            get; set;
        }

        /// <summary>
        /// Number of children currently in _connectionMap; OnTcpConnectionAccepted compares it with
        /// MaximumConnections.
        /// </summary>
        [XmlIgnore]
        private int CurrentConnections
        {
            get
            {
                return _connectionMap.Count;
            }
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.ResponseAddress"]/*' />

        [DefaultValue("")]
        [XmlAttribute]
        public string ResponseAddress
        {
            get; set;
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.ResponsePort"]/*' />

        [DefaultValue(-1)]
        [XmlAttribute]
        public int ResponsePort
        {
            get; set;
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.HostIPAddress"]/*' />

        [XmlAttribute]
        [DefaultValue("")]
        public string HostIPAddress
        {
            get; set;
        }

        /// <summary>
        /// Signalled when the last child completes and awaited by WaitAllConnectionsCompleted.
        /// Auto-reset, so each signal releases one wait.
        /// </summary>
        [XmlIgnore]
        internal AutoResetEvent ConnectionsEmptyEvent { get; private set; }

        [XmlIgnore]
        internal bool IsTcp
        {
            get
            {
                // Every Protocol value other than Tcp takes the UDP paths in this class.
                return Protocol == SocketProtocol.Tcp;
            }
        }

        [XmlIgnore]
        public override BtEdition MinimumRequiredEdition
        {
            get
            {
                return BtEdition.EntSrv;
            }
        }

        #endregion

        #region Public Methods

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.OnRun"]/*' />

        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            // Protocol and HostIPAddress are read from actionProps, while Port and the settings
            // copied into each child come from this instance.
            var actionProps = actionProperties as SocketIntegration;
            WriteMessage(actionContext, ActionMessageLevel.Info, Resources.Msg_SocketIntegration_Started,
                actionProps.IsTcp ? "TCP" : "UDP", DisplayName);
            var variables = actionContext.Variables;
            // Publishes the configured port as SocketPort before binding, matching the variable
            // declared in GetBuiltInVariableInfoList.
            variables["SocketPort"] = Port;
            try
            {
                // HostIPAddress may hold variable references. After substitution, blank means
                // listen on all addresses; any other text must parse as an IP address, or
                // IPAddress.Parse throws a FormatException that is not remapped.
                Initialize(variables.Substitute(actionProps.HostIPAddress), actionProps.IsTcp, actionContext);
                // Blocks until KeepRunning turns false or cancellation throws; the base OnRun only
                // runs after that loop ends.
                WaitForConnections(actionContext, actionProps.Protocol);
                return base.OnRun(actionContext, actionProperties);
            }
            finally
            {
                // The listener is closed on normal exit and on exceptions, which also ends any
                // pending accept or receive.
                CloseSocket();
            }
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.OnValidate"]/*' />

        protected override void OnValidate()
        {
            base.OnValidate();

            // Validate Port
            if (Port < IPEndPoint.MinPort || Port > IPEndPoint.MaxPort)
                throw new InvalidIntegrationActionException(Resources.Msg_SocketIntegration_InvalidPort,
                    DisplayName, Port, IPEndPoint.MinPort, IPEndPoint.MaxPort);

            // Validate MaximumConnections
            if (MaximumConnections <= 0)
                throw new InvalidIntegrationActionException(Resources.Msg_SocketIntegration_InvalidMaxConnections,
                    DisplayName, MaximumConnections);

            if (IsTcp)
            {
                // Validate MaximumConnections
                if (MaximumConnections <= 0)
                    throw new InvalidIntegrationActionException(Resources.Msg_SocketIntegration_InvalidMaxConnections,
                        DisplayName, MaximumConnections);
            }
            else
            {
                // UDP has no connection to close, so a Disconnected trigger is rejected for it. A
                // TCP integration may use any trigger type.
                if (TriggerEvent is DisconnectedStreamDataEvent)
                    throw new InvalidIntegrationActionException(Resources.Msg_SocketIntegration_InvalidDisconnectedStreamDataEvent, DisplayName);
            }
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.Dispose"]/*' />

        public void Dispose()
        {
            // The listener is closed first so no further accept or receive adds children while
            // each one already in the map is cancelled.
            CloseSocket();
            foreach (var integration in _connectionMap.Values)
                integration.Cancel();
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.CloseSocket"]/*' />

        public void CloseSocket()
        {
            // Once _listener is null, further calls do nothing, so OnRun, Cancel, Dispose and
            // Initialize can all call it.
            if (_listener != null)
            {
                _listener.Close();
                _listener = null;
            }
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.Cancel"]/*' />

        public override void Cancel()
        {
            // Closing the socket ends any pending accept or receive before the base cancellation
            // runs.
            CloseSocket();
            base.Cancel();
        }

        /// <include file='Seagull.Integration.doc.xml' path='doc/member[@name="SocketIntegration.CreatePerformanceCounters"]/*' />

        protected internal override void CreatePerformanceCounters(string parentPath, StringBuilder log = null)
        {
            if (log != null)
            {
                log.Append("- Socket Integration Begin: Name = " + Name + "\n");
            }

            // Stored for CreateSocketConnectionIntegration, which nests each child's counters
            // under it. For example, parentPath "root" and GUID g give "root/g".
            _performanceCounterBaseName = parentPath + "/" + GUID;
            base.CreatePerformanceCounters(parentPath, log);

            if (log != null)
            {
                log.Append("- Socket Integration End: Name = " + Name + "\n");
            }
        }

        public override List<VariableInfo> GetBuiltInVariableInfoList()
        {
            var variableList = base.GetBuiltInVariableInfoList();
            // Adds the event-data variables for the configured content data type. The two socket
            // variables follow, and SocketClientIPAddress gets no default value here.
            var eventDataList = GetBuiltInEventDataVariableInfoList(ContentData.ContentDataType);
            variableList.AddRange(eventDataList);
            variableList.Add(new VariableInfo("SocketPort", typeof(int), Port));
            variableList.Add(new VariableInfo("SocketClientIPAddress", typeof(string)));

            // Sorting by name interleaves the inherited and added entries alphabetically.
            variableList.Sort((info1, info2) => info1.VariableName.CompareTo(info2.VariableName));

            return variableList;
        }

        #endregion

        #region Private Methods

        private void Initialize(string hostIPAddr, bool isTcp, ActionContext actionContext)
        {
            // Clears any signal left from an earlier run, so WaitAllConnectionsCompleted only
            // returns for children of this run.
            ConnectionsEmptyEvent.Reset();
            ResetTriggerCount();
            // A blank or whitespace host gives null, which later selects a wildcard address.
            IPAddress ipAddress = string.IsNullOrWhiteSpace(hostIPAddr) ? null : IPAddress.Parse(hostIPAddr);
            try
            {
                CloseSocket();

                var isIpv4HostAddress = ipAddress != null && ipAddress.AddressFamily == AddressFamily.InterNetwork;

                // Note that IPv6Only is set to false (must be called before Bind)
                // which means that an IPv6 socket is created the the client can
                // connect by either using an IPv4 or IPv6 address.
                if (Socket.OSSupportsIPv6 && !isIpv4HostAddress) // IPv6 supported and host ip address is not explicitly IPv4
                {
                    // "::" is treated as IPv6 address as well as "10.1.1.1" a valid IPv4 address.
                    _listener = isTcp ?
                        new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp) :
                        new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);

                    // With dual mode, IPv4 clients arrive as IPv4-mapped IPv6 addresses, and that
                    // form appears in the child names built by GetIPAddressAndPort.
                    _listener.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);

                    // Here ipAddress is either null or IPv6, since IPv4 hosts took the other
                    // branch. Null binds IPv6Any, which through dual mode also accepts IPv4.
                    if (ipAddress != null && ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        _localEndPoint = new IPEndPoint(ipAddress, Port);
                    }
                    else
                    {
                        _localEndPoint = new IPEndPoint(IPAddress.IPv6Any, Port);
                    }

                    WriteMessage(actionContext, ActionMessageLevel.Trace, "We are now using IPv6.");
                }
                else // IPv6 not supported or host IP address is explicitly IPv4
                {
                    // Reached with an explicit IPv4 host, or when the OS lacks IPv6. In the latter
                    // case an IPv6 host address is not used, and IPAddress.Any is bound instead.
                    _listener = isTcp ?
                        new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) :
                        new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                    _localEndPoint = isIpv4HostAddress ?
                        new IPEndPoint(ipAddress, Port) :
                        new IPEndPoint(IPAddress.Any, Port);

                    if (isIpv4HostAddress)
                    {
                        WriteMessage(actionContext, ActionMessageLevel.Trace, "We are now using IPv4 because host address is IPv4.");
                    }
                    else
                    {
                        WriteMessage(actionContext, ActionMessageLevel.Trace, "IPv6 is not supported on this system. We are now using IPv4.");
                    }
                }

                // If the port is already in use, Bind throws a SocketException, which the catch
                // below turns into an ActionException.
                _listener.Bind(_localEndPoint);    // -- starts listener
                if (isTcp)
                {
                    // The backlog is capped at 100: MaximumConnections 128 gives 100 and 20 gives
                    // 20. It only limits pending connections; the limit on active ones is enforced
                    // in OnTcpConnectionAccepted. UDP sockets do not listen.
                    _listener.Listen(Math.Min(100, MaximumConnections));
                }

                // Ensures we are ready to accept at least one connection.
                _acceptNextConnection.Set();
            }
            catch (SocketException socketError)
            {
                // Remap socket related errors to ActionException
                var errorMessage = string.Format(Resources.Msg_SocketIntegration_SocketError, socketError.Message,
                    socketError.ErrorCode);
                // The message carries both the socket error text and its error code.
                throw new ActionException(errorMessage);
            }
            // All other exceptions are passed thru.
        }

        /// <summary>
        /// Also called directly by WaitForConnections when AcceptAsync completes synchronously. On
        /// cancellation it returns before the try, so the finally does not run and
        /// _acceptNextConnection stays unset.
        /// </summary>
        private void OnTcpConnectionAccepted(object sender, SocketAsyncEventArgs eventArgs)
        {
            // This function hooked on the eventArgs completion event runs on thread of I/O Pending.
            // The next connection is not accepted until one connection is processed.

            if (CancelToken.IsCancellationRequested)
                return;

            try
            {
                // Failed accepts, such as those aborted when the listener closes, skip this block,
                // but the finally still lets the next accept start.
                if (eventArgs.SocketError == SocketError.Success && eventArgs.LastOperation == SocketAsyncOperation.Accept)
                {
                    // The same GUID marks this integration and the new child, linking the event on
                    // both.
                    var integrationEvent = Guid.NewGuid();
                    MarkIntegrationEvent(integrationEvent);

                    // A incoming connection established just now. Create a TcpConnectionIntegration for it.
                    var globalContext = eventArgs.UserToken as ActionContext;
                    // Example: with MaximumConnections 128 and 128 children in the map, the 129th
                    // client is shut down and closed instead of getting a child.
                    if (CurrentConnections < MaximumConnections)
                    {
                        const bool IsTcp = true;
                        var socketConnection = CreateSocketConnectionIntegration(IsTcp);

                        // Note: Completed event handler is added in caller.
                        socketConnection.ConnectedSocket = eventArgs.AcceptSocket;
                        // OnConnectionCompleted uses ClientEndPoint for its completion message.
                        socketConnection.ClientEndPoint = eventArgs.AcceptSocket.RemoteEndPoint;
                        string clientIPAndPort = GetIPAddressAndPort(socketConnection.ConnectedSocket.RemoteEndPoint);

                        socketConnection.Name = string.Format(Resources.Msg_SocketIntegration_ConnectionName, clientIPAndPort);
                        // The key equals the child's Name, so a new client with the same address
                        // and port replaces the existing entry.
                        _connectionMap[socketConnection.Name] = socketConnection;

                        socketConnection.MarkIntegrationEvent(integrationEvent);

                        // Go ahead to run it.
                        WriteMessage(globalContext, ActionMessageLevel.Info, Resources.Msg_SocketIntegration_AcceptedConnection,
                            DisplayName, clientIPAndPort);
                        // Each child runs with its own clone of the listener's context.
                        socketConnection.Run(globalContext.Clone(), false);
                    }
                    else
                    {
                        // Dispose the connection because maximum connection exceeded.
                        WriteMessage(globalContext, ActionMessageLevel.Warning, Resources.Msg_SocketIntegration_ExceedMaxConnections,
                            GetIPAddressAndPort(eventArgs.AcceptSocket.RemoteEndPoint), MaximumConnections);

                        // Shutdown before Close ends both directions of the connection before the
                        // socket is released.
                        eventArgs.AcceptSocket.Shutdown(SocketShutdown.Both);
                        eventArgs.AcceptSocket.Close();
                    }
                }
            }
            finally
            {
                // ready for next connection
                _acceptNextConnection.Set();
            }
        }

        /// <summary>
        /// Also called directly when ReceiveFromAsync completes synchronously. Failed or zero-byte
        /// receives are ignored, but the gate is still set at the end. On cancellation the early
        /// return leaves it unset.
        /// </summary>
        private void OnUdpDataArrived(object sender, SocketAsyncEventArgs eventArgs)
        {
            // This function hooked on the eventArgs completion event runs on thread of I/O Pending.
            // The next client packet is not received until one packet is processed.

            if (CancelToken.IsCancellationRequested)
                return;

            if (eventArgs.SocketError == SocketError.Success && eventArgs.BytesTransferred > 0)
            {
                var integrationEvent = Guid.NewGuid();
                MarkIntegrationEvent(integrationEvent);

                // A incoming packet from any host on the local network.
                var globalContext = eventArgs.UserToken as ActionContext;
                // The sender's endpoint names the child, so all packets from one IP and port go to
                // the same UdpConnectionIntegration.
                string clientIPAndPortAsName = string.Format(Resources.Msg_SocketIntegration_ConnectionName, GetIPAddressAndPort(eventArgs.RemoteEndPoint));

                UdpConnectionIntegration udpConnection;
                if (!_connectionMap.ContainsKey(clientIPAndPortAsName))
                {
                    const bool IsTcp = false;
                    VariableDictionary variables = globalContext.Variables;
                    udpConnection = CreateSocketConnectionIntegration(IsTcp) as UdpConnectionIntegration;
                    // The child gets no socket of its own; packets reach it through OnDataArrived
                    // below.
                    udpConnection.ConnectedSocket = null;   // important, because UDP socket is initially created only once.
                    udpConnection.ClientEndPoint = eventArgs.RemoteEndPoint;

                    udpConnection.Name = clientIPAndPortAsName;
                    // UDP children get the context variables merged in here, because the Run call
                    // below takes no context.
                    if (variables != null)
                        udpConnection.Variables.MergeFrom(variables);
                    _connectionMap[udpConnection.Name] = udpConnection;

                    udpConnection.MarkIntegrationEvent(integrationEvent);

                    // Go ahead to run it.
                    var clientIPAndPort = GetIPAddressAndPort(udpConnection.ClientEndPoint);
                    WriteMessage(globalContext, ActionMessageLevel.Info, Resources.Msg_SocketIntegration_AcceptedConnection, DisplayName, clientIPAndPort);

                    // Run and trigger
                    udpConnection.Run(true);
                }
                else
                {
                    // The connection is already established. Just trigger the integration action
                    // to run by a data event
                    udpConnection = _connectionMap[clientIPAndPortAsName] as UdpConnectionIntegration;
                    // An existing child is only marked with the event; the data is delivered
                    // below.
                    udpConnection.MarkIntegrationEvent(integrationEvent);
                }

                // Step 2 - Distribute the packet data to the runing integration (Trigger)
                udpConnection.OnDataArrived(eventArgs.Buffer, eventArgs.BytesTransferred);
            }

            // ready for next packet from local network.
            _acceptNextConnection.Set();
        }

        /// <summary>
        /// Handler for each child's OnCompleted, attached in CreateSocketConnectionIntegration. The
        /// using block disposes the child after it is removed from the map and logged.
        /// </summary>
        private void OnConnectionCompleted(object sender, EventArgs eventArgs)
        {
            using (var completedIntegration = sender as TcpConnectionIntegration)
            {
                if (completedIntegration.Result != null)
                {
                    // The child's result variables are copied back only when
                    // __unit_test_merge_variables__ exists and is true; otherwise they are
                    // discarded.
                    if (Variables.Contains("__unit_test_merge_variables__") && Variables.__unit_test_merge_variables__ == true)
                    {
                        Variables.MergeFrom(completedIntegration.Result.Variables);
                    }
                }
                TcpConnectionIntegration removedIntegration;
                // TryRemove leaves the map unchanged if the name is already gone.
                _connectionMap.TryRemove(completedIntegration.Name, out removedIntegration);

                var clientIPAndPort = GetIPAddressAndPort(completedIntegration.ClientEndPoint);
                WriteMessage(null, ActionMessageLevel.Info, Resources.Msg_SocketIntegration_ConnectionCompleted, DisplayName, clientIPAndPort);
            }
            // When children complete concurrently, more than one handler may see zero, and the
            // auto-reset event merges those Sets into one signal.
            if (CurrentConnections == 0)
                ConnectionsEmptyEvent.Set();
        }

        /// <summary>
        /// Builds a child that copies this integration's connection settings, clones its trigger
        /// and its actions, and links back to this instance for results and logging. UDP children
        /// are UdpConnectionIntegration objects returned through this TcpConnectionIntegration
        /// type, and the UDP path casts them back.
        /// </summary>
        private TcpConnectionIntegration CreateSocketConnectionIntegration(bool isTcp)
        {
            var socketConnection = isTcp ? new TcpConnectionIntegration() : new UdpConnectionIntegration();
            socketConnection.OnCompleted += OnConnectionCompleted;
            socketConnection.Encoding = Encoding.ToSystemTextEncoding();
            socketConnection.WelcomeMessage = WelcomeMessage;
            socketConnection.ResponseMessage = ResponseMessage;
            socketConnection.ReadTimeout = ReadTimeout;
            socketConnection.WriteTimeout = WriteTimeout;
            // Each child gets its own trigger object rather than sharing this one.
            socketConnection.TriggerEvent = (StreamDataEvent)TriggerEvent.Clone();
            socketConnection.ResponseAddress = ResponseAddress;
            socketConnection.ResponsePort = ResponsePort;
            socketConnection.ContentData.ContentDataType = ContentData.ContentDataType;
            socketConnection.ContentData.DataInSoapMessage = ContentData.DataInSoapMessage;
            socketConnection.ParentGUID = GUID;
            socketConnection.Parent = this;
            socketConnection.SourceReplica = this;

            socketConnection.Actions.Name = this.Name;
            socketConnection.Actions.GUID = this.Actions.GUID;

            // This is temporary.  It will be reset for each integration request.
            socketConnection.LogFields.IntegrationName = new Func<string>(() => Name);
            // These lambdas capture this, so the child's log fields read the listener's Name and
            // GUID when each entry is logged.
            socketConnection.LogFields.IntegrationGUID = new Func<string>(() => GUID.ToString());
            socketConnection.Actions.LogFields.IntegrationName = new Func<string>(() => Name);
            socketConnection.Actions.LogFields.IntegrationGUID = new Func<string>(() => GUID.ToString());

            socketConnection.Actions.IntegrationLogFields.IntegrationName = new Func<string>(() => Name);
            socketConnection.Actions.IntegrationLogFields.IntegrationGUID = new Func<string>(() => GUID.ToString());

            socketConnection.Actions.SourceReplica = this.Actions;

            // Every action is cloned into the child, and the next line points each clone's
            // SourceReplica at the original in Actions with the same GUID.
            foreach (IntegrationAction actionCopy in Actions)
            {
                socketConnection.Actions.Add(Clone(actionCopy));
            }
            socketConnection.Actions.ForEach(action => action.SourceReplica = Actions.Find(action.GUID));

            StringBuilder log = new StringBuilder();
            // Uses _performanceCounterBaseName, so CreatePerformanceCounters must have run on this
            // instance first; the collected log is traced below.
            socketConnection.CreatePerformanceCounters(_performanceCounterBaseName, log);
            // File identity fields are copied only when this integration has them.
            if (LogFields.Contains("IntegrationFileGUID"))
            {
                socketConnection.SetLogField("IntegrationFileGUID", LogFields.IntegrationFileGUID);
            }

            if (LogFields.Contains("IntegrationFileName"))
            {
                socketConnection.SetLogField("IntegrationFileName", LogFields.IntegrationFileName);
            }

            WriteMessage(null, ActionMessageLevel.Trace, "Performance Counter Creation Log:\n{0}", log.ToString());

            return socketConnection;
        }

        /// <summary>
        /// A 200 ms timeout returns neither index, so the loop re-checks KeepRunning and notices it
        /// turning false within about that time. Index 0 means cancellation, and ThrowIfCanceled
        /// ends the loop with an exception. Index 1 starts one accept or receive, whose handler
        /// sets the gate again when it finishes.
        /// </summary>
        private void WaitForConnections(ActionContext actionContext, SocketProtocol protocolType)
        {
            // One SocketAsyncEventArgs is reused for every operation, which works because the gate
            // allows only one outstanding operation at a time.
            var eventArgs = new SocketAsyncEventArgs();
            eventArgs.UserToken = actionContext;
            if (protocolType == SocketProtocol.Tcp)
            {
                eventArgs.Completed += OnTcpConnectionAccepted; // invoked by BeginConnect event
            }
            else
            {
                eventArgs.Completed += OnUdpDataArrived; // invoked by BeginConnect event
                // ReceiveFromAsync needs a non-null RemoteEndPoint of the socket's family. The
                // local endpoint serves as that, and each receive overwrites it with the sender's
                // endpoint.
                eventArgs.RemoteEndPoint = _localEndPoint;
                eventArgs.SetBuffer(_udpReadBuffer, 0, _udpReadBuffer.Length);
            }

            // WaitAny returns the lowest signalled index, so cancellation wins when both handles
            // are set.
            var waitHandles = new WaitHandle[] { CancelToken.WaitHandle, _acceptNextConnection };

            while (KeepRunning)
            {
                switch (WaitHandle.WaitAny(waitHandles, TimeSpan.FromMilliseconds( 200)))
                {
                    case 0:
                        ThrowIfCanceled();
                        break;
                    case 1:
                        if (protocolType == SocketProtocol.Tcp)
                        {
                            eventArgs.AcceptSocket = null;  // important, because this eventArgs is repeatedly used.
                            // A false return means the operation already finished and Completed
                            // will not fire, so the handler is called directly; the UDP branch
                            // below works the same way.
                            if (!_listener.AcceptAsync(eventArgs)) // begin to accept a connection, and process it to a connection integration.
                                OnTcpConnectionAccepted(this, eventArgs);
                        }
                        else  // UDP
                        {
                            if (!_listener.ReceiveFromAsync(eventArgs)) // begin to receive a packet from local network. Create connection integration if not exist.
                                OnUdpDataArrived(this, eventArgs);
                        }
                        break;
                }
            }
        }

        internal static string GetIPAddressAndPort(EndPoint endPoint)
        {
            var port = string.Empty;
            var ipAddress = string.Empty;

            if (endPoint is IPEndPoint)
            {
                var ipEndPoint = endPoint as IPEndPoint;
                port = ipEndPoint.Port.ToString();
                ipAddress = ipEndPoint.Address.ToString();
                if (ipAddress == "::1")  // loop-back
                {
                    ipAddress = System.Net.Dns.GetHostName();
                }

                return ipAddress + ":" + port;
            }

            return string.Empty;
        }

        /// <summary>
        /// A timeout of -1 waits indefinitely, and false means the timeout elapsed first. The
        /// auto-reset event means one signal satisfies only one waiter.
        /// </summary>
        internal bool WaitAllConnectionsCompleted(int timeOut = -1)
        {
            return ConnectionsEmptyEvent.WaitOne(timeOut);
        }

        /// <summary>
        /// This method is used by designers, the designer will call this method after creating the instance of the control.
        /// </summary>

        public void InitializeProperties_SocketIntegration()
        {
            Port = DefaultPort;
            ReadTimeout = 0;
            WriteTimeout = 0;
            MaximumConnections = 128;
            // Disconnected is the default trigger, which OnValidate rejects for UDP, so switching
            // Protocol to UDP also needs another trigger.
            TriggerEvent = new DisconnectedStreamDataEvent();
            Encoding = ActionTextEncoding.UnicodeUTF8;
            Protocol = SocketProtocol.Tcp;

            ResponseAddress = String.Empty;
            ResponsePort = -1;
            HostIPAddress = String.Empty;

            WelcomeMessage = String.Empty;
            ResponseMessage = String.Empty;

            Name = Resources.DefaultValue_SocketIntegration_Name;
            // TypeName is derived from the default Name set on the line above.
            TypeName = MakeIntegrationTypeName(Name);
        }

        public bool ShouldSerializeWelcomeMessage()
        {
            // XmlSerializer calls this ShouldSerialize method and omits WelcomeMessage when it is
            // null or empty; the method below does the same for ResponseMessage.
            return !String.IsNullOrEmpty(WelcomeMessage);
        }

        public bool ShouldSerializeResponseMessage()
        {
            return !String.IsNullOrEmpty(ResponseMessage);
        }

        #endregion
    }
}
