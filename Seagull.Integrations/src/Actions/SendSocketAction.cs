using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;

using Seagull.Integrations.Properties;


namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// Represents an Integration Action that sends data to remote end point through TCP or UDP protocol.
    /// </summary>
    [XmlRoot("SendSocketAction")]
    [Serializable]
    public class SendSocketAction : SocketAction
    {
        // DefaultValues
        public void InitializeProperties_SendSocketAction()
        {
            // Each SendSocketAction starts with an empty data target, sends on its own connection
            // rather than the inbound one, and uses an 8192-byte send buffer for TCP.
            Source = new DataTarget();
            SendToInboundConnection = false;
            SendBufferSize = 8192;

            Name = Resources.DefaultValue_SendSocketDataAction_Name;
            // The type name is built from the default display name, so Name must be set before
            // this call.
            TypeName = MakeActionTypeName(Name);
        }


        /// <summary>
        /// Gets or sets the source of the data to send.
        /// </summary>
        [XmlElement]
        public DataTarget Source { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether sends data to the connection created by sender.
        /// </summary>
        /// <value>
        /// true if sends data to the connection created by the receiver; otherwise, false. 
        /// </value>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool SendToInboundConnection { get; set; }

        /// <summary>
        /// Gets or sets the amount of sender buffer size allocated for sending TCP packet.
        /// </summary>
        /// <value>
        /// The size of the buffer.
        /// </value>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(8192)]
        public int SendBufferSize { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="SendSocketAction"/> class.
        /// </summary>
        public SendSocketAction()
        {
            // The defaults are set here rather than in field initializers, and XML deserialization
            // overwrites only the attributes present in the document.
            InitializeProperties_SendSocketAction();
        }


        /// <summary>
        /// Indicates whether the connection established by the listening remote host should be used.
        /// </summary>
        /// <returns>true if using the connection established by remote host; otherwise, false.</returns>
        protected override bool UseInboundConnection()
        {
            // When true, the base class sends over the connection the remote host opened instead
            // of creating an outbound one.
            return SendToInboundConnection;
        }


        /// <summary>
        /// Runs socket operations such as send and receive data with the remote end point.
        /// </summary>
        /// <param name="connectedSocket">The socket with which to send and receive data.</param>
        /// <param name="remoteEndPointString">A string that represents the remote end point.</param>
        /// <param name="actionContext">The runtime context.</param>
        /// <param name="socketAction">The SocketAction object.</param>
        /// <exception cref="SocketException">An error occurred when sending data to remote host.</exception>
        protected override void OnRunSocketOperations(Socket connectedSocket, string remoteEndPointString,
            ActionContext actionContext, SocketAction socketAction)
        {
            // The settings are read from the socketAction argument, not from this instance, and a
            // null argument makes the next lines throw.
            var sendDataAction = socketAction as SendSocketAction;
            // The socket's current buffer sizes are saved so they can be put back after the send.
            int oldSendBufferSize = connectedSocket.SendBufferSize;
            int oldReceiveBufferSize = connectedSocket.ReceiveBufferSize;
            connectedSocket.SendBufferSize = sendDataAction.SendBufferSize;
            // The receive buffer is set to 1073741824 bytes, which is 1 GiB.
            connectedSocket.ReceiveBufferSize = 1073741824;

            // The variables are cast to dynamic, so the overload of GetOutputBytes is chosen at
            // run time by the dynamic binder.
            byte[] outputBytes = sendDataAction.GetOutputBytes(actionContext.Variables, CancelToken);
            WriteTraceMessageForSentData(outputBytes, actionContext);

            SocketActionUtility.SendData(connectedSocket, outputBytes,
                                         socketAction.SendTimeout, _maxTransmissionUnit, CancelToken, remoteEndPointString);

            // The buffer sizes are restored only when SendData returns normally; if it throws, the
            // socket keeps the changed sizes.
            connectedSocket.SendBufferSize = oldSendBufferSize;
            connectedSocket.ReceiveBufferSize = oldReceiveBufferSize;

            WriteMessage(actionContext, ActionMessageLevel.Trace,
                         "End sending {0} bytes of data to output socket.", outputBytes.Length);
        }


        /// <summary>
        /// Validate the property values of this class.
        /// </summary>
        /// <exception cref="InvalidIntegrationActionException"></exception>
        protected override void OnValidate()
        {
            base.OnValidate();

            try
            {
                // A null Source raises ArgumentNullException and is reported as an empty source;
                // any other failure is reported as an invalid source together with its message.
                DataTarget.Validate(Source);
            }
            catch (ArgumentNullException)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_Action_SourceIsEmpty, this.DisplayName);
            }   
            catch (Exception ex)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_Action_SourceIsInvalid, this.DisplayName, ex.Message);
            }

            // The buffer size is checked only for TCP, so a UDP action may keep a zero or negative
            // value.
            if (Protocol == SocketProtocol.Tcp && SendBufferSize <= 0)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_SocketAction_InvalidSendBufferSize,
                                                            this.DisplayName, SendBufferSize);
            }
        }


        /// <summary>
        /// Gets output bytes.
        /// </summary>
        /// <param name="variables">values of variables, or null if not used.</param>
        /// <param name="cancelToken">The cancellation token.</param>
        /// <returns></returns>
        private byte[] GetOutputBytes(VariableDictionary variables, CancellationToken cancelToken)
        {
            var encoding = Encoding.ToSystemTextEncoding();
            // The source is tried first as text in the configured encoding. A null result means it
            // is not a string value, and the raw value bytes are used instead.
            var outputBytes = this.Source.ToStringValueBytes(encoding, variables, 2, cancelToken);
            if(outputBytes == null)
            {
                outputBytes = this.Source.ToValueBytes(variables, cancelToken);
            }
            return outputBytes;
        }


        /// <summary>
        /// Writes the trace message for the sent data.
        /// </summary>
        /// <param name="outputBytes">The output bytes.</param>
        /// <param name="actionContext">The runtime context.</param>
        private void WriteTraceMessageForSentData(byte[] outputBytes, ActionContext actionContext)
        {
            var builder = new StringBuilder("Start sending:");
            // Only the first 15 bytes are written to the trace, in hex. A 4-byte payload gives "
            // 0x1 0x2 0x3 0x4 ...", and the " ..." is always appended.
            for (int i = 0; i < Math.Min(15, outputBytes.Length); i++)
            {
                builder.AppendFormat(" 0x{0:X}", outputBytes[i]);
            }
            builder.Append(" ...");

            WriteMessage(actionContext, ActionMessageLevel.Trace,
                         "Begin sending {0} bytes of data to output socket. {1}", outputBytes.Length, builder);
        }
    }
}
