using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Seagull.Framework.Collections;
using Seagull.Framework.Serialization;
using Seagull.Integrations.Integrations;

namespace Seagull.Integrations.Actions
{
    [Serializable]
    [XmlRoot("ReadSocketClientAction")]
    public class ReadSocketClientAction : SocketAction
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ReadSocketClientAction()
        {
            InitializeProperties_ReadSocketClientAction();
        }

        /// <summary>
        /// Determines whether the action uses the inbound connection or establishes a new outbound connection.
        /// </summary>
        protected override bool UseInboundConnection()
        {
            // The base class calls this to choose between reusing the inbound socket and opening a
            // new outbound connection.
            return this.ReadFromInboundConnection;
        }

        /// <summary>
        /// Executes the connection process (sending welcome message, receiving and handling the response and sending the response message if any)
        /// </summary>
        /// <param name="connectedSocket">Connected socket.</param>
        /// <param name="remoteEndPointString">End point description.</param>
        /// <param name="actionContext">Current action context.</param>
        /// <param name="socketAction">This action itself can be null if the method is being run within an action group.</param>
        protected override void OnRunSocketOperations(Socket connectedSocket, string remoteEndPointString, ActionContext actionContext, SocketAction socketAction)
        {
            // May be null when run within an action group, and then every member access below
            // throws a NullReferenceException. The settings are read from this cast object rather
            // than from this instance.
            ReadSocketClientAction readSocketDataAction = socketAction as ReadSocketClientAction;
            // Stay 0 if reading the current sizes fails, so the finally block could then write 0
            // back to an inbound socket.
            int soReceiveBufferSize = 0;
            int soSendBufferSize = 0;

            try
            {
                Encoding encoding = readSocketDataAction.Encoding.ToSystemTextEncoding();

                // save current buffer sizes and try setting them to 1GB
                soReceiveBufferSize = connectedSocket.ReceiveBufferSize;
                soSendBufferSize = connectedSocket.SendBufferSize;
                // The buffers are enlarged before anything is sent or received, so the welcome
                // message, the read and the reply all run with the larger buffers.
                connectedSocket.ReceiveBufferSize = 1073741824;
                connectedSocket.SendBufferSize = 1073741824;

                // Both messages are substituted and validated before anything is sent. A UDP
                // action with an empty welcome message, or a TCP disconnect-triggered action with
                // a reply, throws here, before any bytes reach the peer.
                string welcomeMessage = actionContext.Variables.SubstituteTwice(readSocketDataAction.WelcomeMessage);
                ValidateWelcomeMessage(welcomeMessage, readSocketDataAction.Protocol, readSocketDataAction.DisplayName);

                string responseMessage = actionContext.Variables.SubstituteTwice(readSocketDataAction.ResponseMessage);
                ValidateResponseMessage(responseMessage, readSocketDataAction.Protocol, readSocketDataAction.TriggerEvent, readSocketDataAction.DisplayName);

                // send welcome message
                SocketActionUtility.SendMessage(connectedSocket, welcomeMessage, encoding, readSocketDataAction.SendTimeout, this._maxTransmissionUnit, this.CancelToken, remoteEndPointString);

                // read the input data
                string inputEventMessage = SocketActionUtility.ReceiveMessage(connectedSocket, readSocketDataAction.TriggerEvent, readSocketDataAction.Encoding.ToSystemTextEncoding(), readSocketDataAction.ReadTimeout, readSocketDataAction.ReadFromInboundConnection ? 1 : 0, this.CancelToken, (ActionMessageLevel msgLvl, string msg, object[] args) => { WriteMessage(actionContext, msgLvl, msg, args); }, remoteEndPointString);
                // parse the data and set the socket action variables
                SocketActionUtility.ParseReceivedData(readSocketDataAction.ContentData, inputEventMessage, actionContext, remoteEndPointString, encoding, readSocketDataAction.DataContentVariable);

                // if tcp protocol and the connection has not been closed then send response message otherwise skip sending
                if (readSocketDataAction.Protocol == SocketProtocol.Udp || connectedSocket.Connected)
                {
                    // send response message
                    SocketActionUtility.SendMessage(connectedSocket, responseMessage, encoding, readSocketDataAction.SendTimeout, this._maxTransmissionUnit, this.CancelToken, remoteEndPointString);
                }
            }
            finally
            {
                // restore the original buffer sizes
                if (readSocketDataAction.UseInboundConnection() == true)
                {
                    try
                    {
                        // Reached only when the action reuses an inbound connection; that socket
                        // outlives this run, so its buffer sizes are put back to the values saved
                        // before the 1GB request. If the peer has already closed the socket,
                        // setting them throws, and that exception is swallowed so it cannot
                        // replace an exception thrown from the try block.
                        connectedSocket.ReceiveBufferSize = soReceiveBufferSize;
                        connectedSocket.SendBufferSize = soSendBufferSize;
                    }
                    catch
                    {
                        // ignore any exception
                        // Connection forcibly closed by remote host. So, connectedSocket is not connected
                    }
                }
            }
        }

        /// <summary>
        /// Validate the various properties of this action.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();

            if (this.ReadTimeout < 0)
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_SocketAction_InvalidReadTimeout, this.DisplayName, this.ReadTimeout);
            }

            if (this.Protocol == SocketProtocol.Tcp)
            {
                // TCP needs a trigger to know when the input ends.
                if (this.TriggerEvent == null)
                {
                    throw new InvalidIntegrationActionException(Properties.Resources.Msg_SocketAction_InvalidTriggerEvent, this.DisplayName);
                }
            }
            else
            {
                // UDP has no connection to close, so a disconnect trigger could never fire.
                if (this.TriggerEvent is DisconnectedStreamDataEvent)
                {
                    throw new InvalidIntegrationActionException(Properties.Resources.Msg_SocketAction_InvalidDisconnectedStreamDataEvent, this.DisplayName);
                }

                // Only TCP can reuse an inbound connection.
                if (this.ReadFromInboundConnection)
                {
                    throw new InvalidIntegrationActionException(Properties.Resources.Msg_SocketAction_InvalidReadFromInboundConnection, this.DisplayName);
                }
            }

            // Messages that still contain variables can only be checked at run time, after
            // substitution. OnRunSocketOperations checks them again at that point.
            if (!((string)this.WelcomeMessage).HasUnresolvedVariables())
            {
                ValidateWelcomeMessage((string)this.WelcomeMessage, this.Protocol, this.DisplayName);
            }

            if (!((string)this.ResponseMessage).HasUnresolvedVariables())
            {
                ValidateResponseMessage((string)this.ResponseMessage, this.Protocol, this.TriggerEvent, this.DisplayName);
            }
        }

        /// <summary>
        /// Gets the complete list of variables that action might contribute.
        /// </summary>
        /// <param name="unconditional"></param>
        public override List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            /*
             * EventData contains the received data as a string.
             * SocketContentsBytes contains the received data as a byte array.
            */
            List<VariableInfo> variableInfoList = base.GetOutputVariableInfoList(false);
            variableInfoList.Add(new VariableInfo("EventData", typeof(string)));
            variableInfoList.Add(new VariableInfo("SocketContentsBytes", typeof(byte[])));
            // Sorted by name so that the base variables and the two added here appear in a stable,
            // alphabetical order.
            variableInfoList.Sort((VariableInfo info1, VariableInfo info2) => { return info1.VariableName.CompareTo(info2.VariableName); });
            return variableInfoList;
        }

        private void ValidateWelcomeMessage(string welcomeMessage, SocketProtocol protocol, string displayName)
        {
            if (welcomeMessage.HasUnresolvedVariables())
            {
                WriteMessage(null, ActionMessageLevel.Warning, Properties.Resources.Msg_SocketAction_WelcomeMessage_HasUnresolvedVariables, displayName, welcomeMessage);
            }
            // With UDP the welcome datagram is what contacts the peer, so an empty welcome message
            // is rejected.
            if (protocol == SocketProtocol.Udp && string.IsNullOrEmpty(welcomeMessage))
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_SocketAction_InvalidWelcomeMessage, displayName);
            }
        }

        private void ValidateResponseMessage(string responseMessage, SocketProtocol protocol, StreamDataEvent triggerEvent, string displayName)
        {
            if (responseMessage.HasUnresolvedVariables())
            {
                WriteMessage(null, ActionMessageLevel.Warning, Properties.Resources.Msg_SocketAction_ResponseMessage_HasUnresolvedVariables, displayName, responseMessage);
            }
            // A TCP read that waits for disconnection ends only when the peer closes, so there
            // would be no open connection left to carry a reply.
            if (protocol == SocketProtocol.Tcp && triggerEvent is DisconnectedStreamDataEvent && !string.IsNullOrEmpty(responseMessage))
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_SocketAction_InvalidResponseMessage, displayName);
            }
        }

        /// <summary>
        /// The method initializes default values for the properties of this class.
        /// </summary>
        public void InitializeProperties_ReadSocketClientAction()
        {
            this.Name = Properties.Resources.DefaultValue_ReadSocketDataAction_Name;
            this.TypeName = MakeActionTypeName(this.Name);

            this.ReadFromInboundConnection = false;

            this.ReadTimeout = 0;

            this.WelcomeMessage = (SerializableString)string.Empty;

            this.ResponseMessage = (SerializableString)string.Empty;

            // An idle trigger with the argument 200 by default, in the units IdleStreamDataEvent
            // uses.
            this.TriggerEvent = new IdleStreamDataEvent(200);

            this.ContentData = new ContentData();
            // Must match the "EventData" variable listed in GetOutputVariableInfoList and the
            // DefaultValue attribute below. If they differ, the default name is written to the XML
            // instead of being omitted.
            this.DataContentVariable = "EventData";
        }

        /// <summary>
        /// Gets or sets a value indicating whether it uses the inbound connection.
        /// </summary>
        /// <value>
        /// <c>true</c> if [read from inbound connection]; otherwise, <c>false</c>.
        /// </value>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool ReadFromInboundConnection { get; set; }

        /// <summary>
        /// Gets or sets the read timeout in milliseconds.
        /// </summary>
        /// <value>
        /// The read timeout.
        /// </value>
        [XmlAttribute]
        public int ReadTimeout { get; set; }

        /// <summary>
        /// Gets or sets the welcome message.
        /// </summary>
        /// <value>
        /// The welcome message.
        /// </value>
        [XmlElement]
        [DefaultValue("")]
        public SerializableString WelcomeMessage { get; set; }

        /// <summary>
        /// Gets or sets the response message.
        /// </summary>
        /// <value>
        /// The response message.
        /// </value>
        [DefaultValue("")]
        [XmlElement]
        public SerializableString ResponseMessage { get; set; }

        /// <summary>
        /// Gets or sets the stream data event.
        /// </summary>
        /// <value>
        /// The stream data event.
        /// </value>
        [XmlElement("TriggerEvent.Idle", typeof(IdleStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterSequence", typeof(CharacterSequenceStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterNumber", typeof(CharacterNumberStreamDataEvent))]
        [XmlElement("TriggerEvent.Disconnected", typeof(DisconnectedStreamDataEvent))]
        public StreamDataEvent TriggerEvent { get; set; }

        /// <summary>
        /// Gets or sets the content data binding configuration.
        /// </summary>
        /// <value>
        /// The content config.
        /// </value>
        [XmlElement]
        public ContentData ContentData { get; set; }

        /// <summary>
        /// Gets or sets the data content variable.
        /// </summary>
        /// <value>
        /// The data content variable.
        /// </value>
        [DefaultValue("EventData")]
        [XmlAttribute]
        public string DataContentVariable { get; set; }

        /// <summary>
        /// Used by XmlSerializer. An empty or null message is not written, and the constructor
        /// restores string.Empty when the object is deserialized.
        /// </summary>
        public bool ShouldSerializeWelcomeMessage()
        {
            return !String.IsNullOrEmpty((string)this.WelcomeMessage);
        }

        public bool ShouldSerializeResponseMessage()
        {
            return !String.IsNullOrEmpty((string)this.ResponseMessage);
        }
    }
}
