using core = System;
using scg = System.Collections.Generic;
using net = System.Net;
using net_sock = System.Net.Sockets;
using text = System.Text;
using thrdg = System.Threading;
using xser = System.Xml.Serialization;
using ser = System.ComponentModel;
using fwk_util = Seagull.Framework.Utility;
using fwk_thrdg = Seagull.Framework.Threading;
using sys_sptchg = Seagull.BtSystem.Support;
using xsl_sl = Seagull.Framework.Serialization;
using evt_integrations = Seagull.Integrations.Integrations;
using Seagull.Framework.Collections;
using Seagull.Framework.Extensions;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// 'ReadSocketData' implementation for the socket read integration action
    /// </summary>
    [core::Serializable, xser::XmlRoot("ReadSocketAction")]
    public class ReadSocketAction : IntegrationAction
    {
        // The constructor initializing the ReadSocketAction object with default properties
        public ReadSocketAction()
        {
            // Initialize the properties
            InitializeProperties_ReadSocketAction();
        }
        /// <summary>
        /// Protocol decides more than transport: UDP rejects the Disconnected trigger and inbound
        /// reuse in OnValidate, and skips the write-timeout check.
        /// </summary>
        [ser::DefaultValue(SocketProtocol.Tcp), xser::XmlAttribute]
        public SocketProtocol Protocol { get; set; }
        [xser::XmlAttribute, ser::DefaultValue(1024)]
        public int Port { get; set; }
        /// <summary>
        /// Each element name maps to one concrete trigger type, so a saved action only reloads if
        /// its trigger is one of these four types.
        /// </summary>
        [xser::XmlElement("TriggerEvent.CharacterSequence", typeof(evt_integrations.CharacterSequenceStreamDataEvent)),
         xser::XmlElement("TriggerEvent.Idle", typeof(evt_integrations.IdleStreamDataEvent)),
         xser::XmlElement("TriggerEvent.CharacterNumber", typeof(evt_integrations.CharacterNumberStreamDataEvent)),
         xser::XmlElement("TriggerEvent.Disconnected", typeof(evt_integrations.DisconnectedStreamDataEvent))]
        public evt_integrations.StreamDataEvent TriggerEvent { get; set; }
        [xser::XmlAttribute, ser::DefaultValue(0)]
        public int ReadTimeout { get; set; }
        [xser::XmlAttribute, ser::DefaultValue(0)]
        public int WriteTimeout { get; set; }
        [xser::XmlElement, ser::DefaultValue("")]
        public xsl_sl::SerializableString WelcomeMessage { get; set; }
        [xser::XmlElement, ser::DefaultValue("")]
        public xsl_sl::SerializableString ResponseMessage { get; set; }
        [xser::XmlAttribute, ser::DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding Encoding { get; set; }
        [xser::XmlAttribute, ser::DefaultValue("")]
        public string ResponseAddress { get; set; }
        /// <summary>
        /// Minus one is outside the IPEndPoint port range, so it fails validation unless
        /// ResponseAddress is left empty.
        /// </summary>
        [xser::XmlAttribute, ser::DefaultValue(-1)]
        public int ResponsePort { get; set; }
        [xser::XmlAttribute, ser::DefaultValue("")]
        public string HostIPAddress { get; set; }
        [xser::XmlElement]
        public ContentData ContentData { get; set; }
        [xser::XmlAttribute, ser::DefaultValue(false)]
        public bool ReadFromInboundConnection { get; set; }
        [xser::XmlAttribute, ser::DefaultValue("EventData")]
        public string DataContentVariable { get; set; }
        // Opt out the serialization of the 'WelcomeMessage' property
        // if it has not set to a valid string message yet
        public bool ShouldSerializeWelcomeMessage()
        {
            // The cast lets null and empty both count as unset, so an empty message is left out of
            // the XML and reloads as the default.
            return !string.IsNullOrEmpty((string)WelcomeMessage);
        }
        // Opt out the serialization of the 'ResponseMessage' property
        // if it has not set to a valid string message yet
        public bool ShouldSerializeResponseMessage()
        {
            return !string.IsNullOrEmpty((string)ResponseMessage);
        }
        // Initializes the event properties of the ReadSocketData action object
        public void InitializeProperties_ReadSocketAction()
        {
            Name = Seagull.Integrations.Properties.Resources.DefaultValue_ReadSocketDataAction_Name;
            TypeName = MakeActionTypeName(Name);
            Protocol = SocketProtocol.Tcp;
            Port = 1024;
            // Disconnected is the default trigger, and with TCP it blocks any ResponseMessage
            // because no connection remains to answer on.
            TriggerEvent = new evt_integrations.DisconnectedStreamDataEvent();
            ReadTimeout = 0;
            WriteTimeout = 0;
            WelcomeMessage = (xsl_sl::SerializableString)string.Empty;
            ResponseMessage = (xsl_sl::SerializableString)string.Empty;
            Encoding = ActionTextEncoding.UnicodeUTF8;
            ResponseAddress = string.Empty;
            ResponsePort = -1;
            HostIPAddress = string.Empty;
            ContentData = new ContentData();
            ReadFromInboundConnection = false;
            DataContentVariable = "EventData";
        }
        
        #region Properties

        [xser::XmlIgnore]
        public override sys_sptchg.BtEdition MinimumRequiredEdition
        {
            get
            {
                return sys_sptchg.BtEdition.Automation;
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Order matters: get the socket, enlarge its buffers, greet, receive until the trigger
        /// fires, store the data, then reply. The socket is closed only when this call opened it.
        /// </summary>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            ThrowIfCanceled();

            // Cast the base type 'IntegrationAction' to the actionProperties object
            ReadSocketAction socketAction = actionProperties as ReadSocketAction;
            
            // Setup max datagram size to 65,507 bytes for UDP
            if (socketAction.Protocol == SocketProtocol.Udp)
            {
                // 65,507 is 65,535 minus the 8-byte UDP header and 20-byte IPv4 header. Math.Min
                // keeps any smaller limit set earlier.
                _maxTransmissionUnit = core::Math.Min(_maxTransmissionUnit, 65507);
            }

            // Initialize the socket variables
            net_sock::Socket _actionSocket = null;
            int originalReceiveBufferSize = 0;
            int originalSendBufferSize = 0;

            // The SocketClientIPAddress variable marks a run started by an inbound stream. Without
            // it there is no connection to reuse, so the action fails before touching a socket.
            if (socketAction.ReadFromInboundConnection)
            {
                // Obtain the variables of the action context
                VariableDictionary actionVariables = actionContext.Variables as VariableDictionary;

                // Check if the ReadSocketData is executed in an inbound stream
                if (!actionVariables.Contains("SocketClientIPAddress"))
                {
                    throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_SocketAction_InvalidUseInboundConnection);
                }
            }

            // Execute the action
            try
            {
                // Obtain a socket object
                _actionSocket = this.GetConnectionSocket(actionContext, socketAction);
                // A null socket means the inbound connection was missing or nothing was accepted
                // on Port. The message differs by mode.
                if (_actionSocket == null)
                {
                    if (socketAction.ReadFromInboundConnection)
                    {
                        // The inbound socket is not available
                        throw new ActionException(
                                string.Format(Seagull.Integrations.Properties.Resources.Msg_SocketAction_InvalidInboundSocket,
                                    actionContext.Variables["SocketClientIPAddress"] as string));
                    }
                    else
                    {
                        throw new ActionException(
                                string.Format("Failed to start a server at port {0}.", socketAction.Port));
                    }
                }

                // Change the underlying layer buffer for better performance
                originalReceiveBufferSize = _actionSocket.ReceiveBufferSize;
                originalSendBufferSize = _actionSocket.SendBufferSize;
                // Both buffers are set to 1 GiB (1,073,741,824 bytes). The originals are saved
                // first so a reused inbound socket can be put back in finally.
                _actionSocket.ReceiveBufferSize = 1073741824;
                _actionSocket.SendBufferSize = 1073741824;

                ThrowIfCanceled();

                text::Encoding encode = socketAction.Encoding.ToSystemTextEncoding();

                // Handles welcome message
                string welcomeMessage = actionContext.Variables.SubstituteTwice(socketAction.WelcomeMessage);
                ValidateWelcomeMessage(welcomeMessage, socketAction.DisplayName);

                // Handles response message
                string responseMessage = actionContext.Variables.SubstituteTwice(socketAction.ResponseMessage);
                ValidateResponseMessage(responseMessage, socketAction.Protocol, socketAction.TriggerEvent, socketAction.DisplayName);
                
                // Handles response IP address
                string responseAddress = string.Empty;
                // The address and port are checked only when there is a reply to send. An empty
                // address means the reply goes back on the same socket.
                if (!string.IsNullOrEmpty(responseMessage))
                {
                    responseAddress = actionContext.Variables.SubstituteTwice(socketAction.ResponseAddress);
                    ValidateResponseAddress(responseAddress, socketAction.DisplayName, CancelToken);
                
                    if(!string.IsNullOrEmpty(responseAddress))
                    {
                        ValidatePortRange(socketAction.ResponsePort, Resources.Msg_SocketAction_InvalidResponsePortNumber, DisplayName);
                    }
                }

                // Read before any send or receive so every log and parse call names the same peer.
                string remoteEndPoint = _actionSocket.RemoteEndPoint.ToString();

                SocketActionUtility.SendMessage(_actionSocket, welcomeMessage, encode,
                                          socketAction.WriteTimeout, _maxTransmissionUnit, CancelToken, remoteEndPoint);

                SocketActionUtility.WriteMessage messageWriter =
                    (ActionMessageLevel msgLvl, string msg, object[] args) =>
                    {
                        WriteMessage(actionContext, msgLvl, msg, args);
                    };
                
                // The fifth argument is 1 for a reused inbound socket and 0 for a freshly accepted
                // one.
                var content = SocketActionUtility.ReceiveMessage(_actionSocket, socketAction.TriggerEvent, encode,
                                            socketAction.ReadTimeout,
                                            socketAction.ReadFromInboundConnection ? 1 : 0,
                                            CancelToken, messageWriter, remoteEndPoint);

                // Parse the received data
                SocketActionUtility.ParseReceivedData(
                            socketAction.ContentData, content, actionContext, remoteEndPoint, encode, 
                            socketAction.DataContentVariable);

                // Handle the response
                if (!string.IsNullOrEmpty(responseMessage))
                {
                    if (string.IsNullOrEmpty(responseAddress))
                    {
                        // A TCP reply goes out only if the peer is still connected. Otherwise it
                        // is dropped without error.
                        if (socketAction.Protocol == SocketProtocol.Udp ||
                            _actionSocket.Connected)
                        {
                            SocketActionUtility.SendMessage(_actionSocket, responseMessage, encode,
                                                      socketAction.WriteTimeout, _maxTransmissionUnit, CancelToken, remoteEndPoint);
                        }
                    }
                    else
                    {
                        // The port is read from socketAction, like the address above.
                        string respEndPoint = $"{responseAddress}:{socketAction.ResponsePort}";

                        net_sock::Socket respSocket = fwk_util.SocketUtility.CreateConnectionSocket(responseAddress, socketAction.ResponsePort,
                                socketAction.Protocol == SocketProtocol.Tcp ? net_sock::ProtocolType.Tcp : net_sock::ProtocolType.Udp,
                                null, 0, CancelToken);

                        if (respSocket != null)
                        {
                            SocketActionUtility.SendMessage(respSocket, responseMessage, encode,
                                                    socketAction.WriteTimeout, _maxTransmissionUnit, CancelToken, respEndPoint);
                            // The reply socket is opened and closed for this one message.
                            fwk_util.SocketUtility.CloseConnectionSocket(ref respSocket);
                        }
                        else
                        {
                            throw new ActionException(
                                string.Format(Resources.Msg_SocketAction_CannotConnectToEndPoint, respEndPoint));
                        }
                    }
                }
            }
            catch (core::Exception ex)
            {
                // Cancellation and ActionException pass through unchanged. Anything else is
                // wrapped in a general failure message with the action's display name.
                switch (ex)
                {
                    // Cancelling is an expected exception
                    case core::OperationCanceledException _:
                        throw;

                    // ActionException is an expected exception
                    case ActionException _:
                        throw;

                    default:
                        throw new ActionException(Seagull.Integrations.Properties.Resources.Msg_Action_GeneralFailure,
                                DisplayName, ex.FlattenMessage());
                }
            }
            finally
            {
                // Close the socket
                if (socketAction.ReadFromInboundConnection)
                {
                    // Recover the original buffer size
                    try
                    {
                        _actionSocket.ReceiveBufferSize = originalReceiveBufferSize;
                        _actionSocket.SendBufferSize = originalSendBufferSize;
                    }
                    catch
                    {
                        // Do nothing
                    }
                }
                else
                {
                    // Close the outbound socket
                    fwk_util.SocketUtility.CloseConnectionSocket(ref _actionSocket);
                }
            }

            return base.OnRun(actionContext, actionProperties);
        }
        
        #region Validation Methods

        /// <summary>
        /// Settings checks run at design time. Any text with unresolved variables is skipped here
        /// and checked again at run time in OnRun.
        /// </summary>
        protected override void OnValidate()
        {
            // Call the base OnValidate to initialize the CancelToken
            base.OnValidate();

            // Validate the port number if the socket is not read from an inbound connection
            if (!ReadFromInboundConnection)
            {
                ValidatePortRange(Port, Resources.Msg_SocketAction_InvalidPortNumber, DisplayName);
            }

            // Validate the trigger event
            if (Protocol == SocketProtocol.Tcp)
            {
                if (TriggerEvent == null)
                {
                    throw new InvalidIntegrationActionException(Resources.Msg_SocketAction_InvalidTriggerEvent, DisplayName);
                }
            }
            else
            {
                // UDP has no connection to close, so the Disconnected trigger could never fire,
                // and there is no inbound connection to reuse.
                if (TriggerEvent is evt_integrations.DisconnectedStreamDataEvent)
                {
                    throw new InvalidIntegrationActionException(
                        Resources.Msg_SocketAction_InvalidDisconnectedStreamDataEvent, DisplayName);
                }
                else if (ReadFromInboundConnection)
                {
                    throw new InvalidIntegrationActionException(Resources.Msg_SocketAction_InvalidReadFromInboundConnection, DisplayName);
                }
            }

            // Validate the read/write timeouts
            if (ReadTimeout < 0)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_SocketAction_InvalidReadTimeout,
                                                            DisplayName, ReadTimeout);
            }
            // Write timeout is only checked for TCP, so a negative value passes for UDP.
            if (Protocol == SocketProtocol.Tcp && WriteTimeout < 0)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_SocketAction_InvalidSendTimeout,
                                                            DisplayName, WriteTimeout);
            }

            // Validate the response message
            if (!string.IsNullOrEmpty((string)ResponseMessage))
            {
                if (!((string)ResponseMessage).HasUnresolvedVariables())
                {
                    ValidateResponseMessage((string)ResponseMessage, Protocol, TriggerEvent, DisplayName);
                    
                    // Validate the response address only when the resopnseMessage is not empty
                    if (!ResponseAddress.HasUnresolvedVariables())
                    {
                        ValidateResponseAddress(ResponseAddress, DisplayName, CancelToken);
                        
                        // Validate the response port only when the responseAddress is not empty
                        if (!string.IsNullOrEmpty(ResponseAddress))
                        {
                            ValidatePortRange(ResponsePort, Resources.Msg_SocketAction_InvalidResponsePortNumber, DisplayName);
                        }
                    }
                }
            }

            // Validate the host IP address if the read socket is not from an inbound receiver
            if (!ReadFromInboundConnection && !HostIPAddress.HasUnresolvedVariables())
            {
                ValidateHostIPAddress(HostIPAddress, DisplayName, CancelToken);
            }

            // Validate if the code page ID is valid
            try
            {
                // Called only to see if it throws, which catches an unusable code page before
                // running.
                Encoding.ToSystemTextEncoding();
            }
            catch (core::Exception ex)
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_Action_InvalidCodePage,
                    DisplayName, Encoding, ex.Message);
            }
        }

        /// <summary>
        /// In inbound mode the socket is taken from the context connection named "Integration
        /// Connection". Otherwise one incoming connection is accepted on Port, which may be null.
        /// </summary>
        private net_sock::Socket GetConnectionSocket(ActionContext actionContext, ReadSocketAction socketAction)
        {
            if (socketAction.ReadFromInboundConnection)
            {
                object val = null;
                actionContext.Connections.TryGetValue("Integration Connection", out val);
                return val as net_sock::Socket;
            }

            string hostAddressString = actionContext.Variables.SubstituteTwice(socketAction.HostIPAddress);
            ValidateHostIPAddress(hostAddressString, socketAction.DisplayName, CancelToken);

            return SocketActionUtility.AcceptOneIncomingConnection(hostAddressString, socketAction.Port,
                                                            socketAction.Protocol == SocketProtocol.Tcp,
                                                            CancelToken, _startReading);
        }

        public override scg::List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            var infoList = base.GetOutputVariableInfoList(false);

            if (!string.IsNullOrWhiteSpace(DataContentVariable))
            {
                infoList.Add(new VariableInfo(DataContentVariable, typeof(string)));
            }

            // Sorted by name so the variable list stays in the same order whatever the base
            // returns.
            infoList.Sort((VariableInfo info1, VariableInfo info2) => info1.VariableName.CompareTo(info2.VariableName));

            return infoList;
        }

        private void ValidateWelcomeMessage(string welcomeMessage, string displayName)
        {
            // Do not enforce an exception if the welcome message contains unresolved variables.
            // It should only be a warning in case partial run exports a variable from an upstream action but the
            // variable is not defined in the global context right after the validate phase
            if (welcomeMessage.HasUnresolvedVariables())
            {
                WriteMessage(null, ActionMessageLevel.Warning, Resources.Msg_SocketAction_WelcomeMessage_HasUnresolvedVariables, displayName, welcomeMessage);
            }
        }

        private void ValidateResponseMessage(string responseMessage, SocketProtocol protocol, 
                                    evt_integrations.StreamDataEvent triggerEvent, string displayName)
        {
            // Do not enforce an exception if the response message contains unresolved variables.
            // It should only be a warning in case partial run exports a variable from an upstream action but the
            // variable is not defined in the global context right after the validate phase
            if (responseMessage.HasUnresolvedVariables())
            {
                WriteMessage(null, ActionMessageLevel.Warning, Resources.Msg_SocketAction_ResponseMessage_HasUnresolvedVariables, displayName, responseMessage);
            }

            // A response message is not allowed if the protocol is TCP and triggerEvent is set to DisconnectedStreamDataEvent
            if (protocol == SocketProtocol.Tcp && triggerEvent is evt_integrations.DisconnectedStreamDataEvent 
                && !string.IsNullOrEmpty(responseMessage))
            {
                throw new InvalidIntegrationActionException(Resources.Msg_SocketAction_InvalidResponseMessage, 
                                                    displayName);
            }
        }

        /// <summary>
        /// An empty address skips the checks. A parsed address must belong to this machine, but a
        /// DNS failure or timeout lets it through so listening can still be tried.
        /// </summary>
        private static void ValidateHostIPAddress(string hostIPAddressString, string displayName, thrdg::CancellationToken cancelToken)
        {
            // We do not have to validate if the string is an empty string or null
            if (string.IsNullOrEmpty(hostIPAddressString))
            {
                return;
            }

            if (hostIPAddressString.HasUnresolvedVariables())
            {
                throw new InvalidIntegrationActionException(Resources.Msg_SocketAction_HostIPAddress_HasUnresolvedVariables, displayName, hostIPAddressString);
            }

            // Check if the string is an IPV4 or IPV6 address
            net.IPAddress hostAddress = null;
            if (!net.IPAddress.TryParse(hostIPAddressString, out hostAddress))
            {
                throw new InvalidIntegrationActionException(Resources.Msg_SocketAction_InvalidHostIPAddress, displayName, hostIPAddressString);
            }

            // No validation for the loopback address since it will (and has to) fail the 'GetHostEntry'
            if (net.IPAddress.Loopback.Equals(hostAddress) || net.IPAddress.IPv6Loopback.Equals(hostAddress))
            {
                return;
            }

            net.IPAddress[] hostIPAddressFromDns = null;
            try
            {
                fwk_thrdg.CancellableAction.Run(() =>
                {
                    hostIPAddressFromDns = net.Dns.GetHostEntry(net.Dns.GetHostName()).AddressList;
                }, null, cancelToken, 1000, -1);
            }
            catch
            {
                // When the DNS lookup fails, assuming the address is valid for give another chance to listen on the IP
                return;
            }

            // The lookup did not finish in time, assuming the address is valid
            if (hostIPAddressFromDns == null)
            {
                return;
            }

            // We only validate if the IP address is found at the local host
            for (int i = 0; i < hostIPAddressFromDns.Length; ++i)
            {
                if (hostIPAddressFromDns[i].Equals(hostAddress))
                {
                    return;
                }
            }

            // The host IP address is not found at the current listening local host
            throw new InvalidIntegrationActionException(Resources.Msg_SocketAction_InvalidHostIPAddress, 
                                                        displayName, hostIPAddressString);
        }

        /// <summary>
        /// A response address is checked by DNS lookup. Lookup and argument errors reject it, and
        /// any other failure, such as a timeout, lets it through to the send.
        /// </summary>
        private static void ValidateResponseAddress(string responseAddress, string displayName, thrdg::CancellationToken cancelToken)
        {
            // We do not have to validate if the string is an empty string or null
            if (string.IsNullOrEmpty(responseAddress))
            {
                return;
            }

            if (responseAddress.HasUnresolvedVariables())
            {
                throw new InvalidIntegrationActionException(Resources.Msg_SocketAction_ResponseAddress_HasUnresolvedVariables, displayName, responseAddress);
            }

            try
            {
                fwk_thrdg.CancellableAction.Run(() =>
                {
                    net.Dns.GetHostEntry(responseAddress);
                }, null, cancelToken, 1000, -1);
            }
            catch(net_sock::SocketException)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_SocketAction_InvalidResponseAddress, displayName, responseAddress);
            }
            catch(core::ArgumentException)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_SocketAction_InvalidResponseAddress, displayName, responseAddress);
            }
            catch
            {
                // When checking the address failed due to the timeout, leave it to the Send to validate
                return;
            }
        }

        private static void ValidatePortRange(int port, string exceptionMessage, string displayName)
        {
            // The range is inclusive, from IPEndPoint.MinPort (0) to MaxPort (65535), so 0 passes.
            if (port < net.IPEndPoint.MinPort || net.IPEndPoint.MaxPort < port)
            {
                throw new InvalidIntegrationActionException(exceptionMessage, displayName, port, net.IPEndPoint.MinPort, net.IPEndPoint.MaxPort);
            }
        }

        #endregion

        // Maximum transmission unit
        internal int _maxTransmissionUnit = int.MaxValue;

        #endregion

        internal thrdg::ManualResetEvent _startReading = new thrdg::ManualResetEvent(false);
    }
}
