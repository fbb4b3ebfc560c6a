/*
 * Serves one accepted TCP connection. It may send a welcome message, then keeps receiving bytes
 * into a buffer and hands them to the configured StreamDataEvent trigger. Each time the trigger
 * fires, it stores event variables, runs the child actions and sends a response. Run starts a
 * long-running task, and OnRun copies identity, log fields, socket, buffer, trigger and cancel
 * token onto the TcpConnectionIntegration passed in as actionProperties, then drives the read and
 * trigger loop on that copy. The optional outbound response socket is created on first use and
 * reused until Dispose, and the UdpConnectionIntegration subclass skips the TCP loop entirely.
 */
using System;
using Seagull.BtSystem.Support;
using Seagull.Framework;
using Seagull.Framework.Extensions;
using Seagull.Framework.Serialization;
using Seagull.Integrations.Actions;
using Seagull.Integrations.Properties;
using System.Net.Sockets;
using System.Threading.Tasks;
namespace Seagull.Integrations.Integrations
{
    public class TcpConnectionIntegration : Integration, IDisposable
    {
        #region Fields
        /// <summary>
        /// Pending receive kept across OnRunReadData calls. A wait can end on cancellation or the
        /// data-arrived signal before the receive completes, so the same operation is waited on
        /// again instead of starting a second receive into the same buffer region.
        /// </summary>
        private IAsyncResult _asyncReceiveResult = null;
        /// <summary>
        /// Outbound socket opened by GetResponseSocket when a response address and port are given;
        /// it is closed only by Dispose.
        /// </summary>
        protected Socket _responseSocket;
        /// <summary>
        /// Holds received bytes the trigger has not consumed yet; Position marks the end of that
        /// pending data and the next receive writes from there.
        /// </summary>
        protected System.IO.MemoryStream _bufferStream;
        /// <summary>
        /// Lazily cached result of HasReadSocketAction; null until the first read.
        /// </summary>
        private bool? _useSingleByteReadBuffer = null;
        #endregion Fields

        #region Constructors
        public TcpConnectionIntegration()
        {
            this.Encoding = System.Text.Encoding.UTF8;
            this.WelcomeMessage = string.Empty;
            this.ResponseMessage = string.Empty;
            this.ResponseAddress = string.Empty;
            // An empty address with port -1 makes GetResponseSocket send responses back over
            // ConnectedSocket.
            this.ResponsePort = -1;
            this.ConnectedSocket = null;
            this.OnCompleted = null;
            this.ClientEndPoint = null;
            this.TriggerEvent = null;
            this._bufferStream = new System.IO.MemoryStream(SocketIntegration.BufferSize);

            Name = "Tcp Connection Integration";
        }
        #endregion Constructors

        #region Properties
        [System.Xml.Serialization.XmlIgnore]
        public System.EventHandler<System.EventArgs> OnCompleted { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public Socket ConnectedSocket { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public System.Text.Encoding Encoding { get; set; }
        [System.Xml.Serialization.XmlElement]
        public SerializableString WelcomeMessage { get; set; }
        [System.Xml.Serialization.XmlElement]
        public SerializableString ResponseMessage { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public int ReadTimeout { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public int WriteTimeout { get; set; }
        [System.Xml.Serialization.XmlElement("TriggerEvent.CharacterSequence", typeof(CharacterSequenceStreamDataEvent))]
        [System.Xml.Serialization.XmlElement("TriggerEvent.Idle", typeof(IdleStreamDataEvent))]
        [System.Xml.Serialization.XmlElement("TriggerEvent.Disconnected", typeof(DisconnectedStreamDataEvent))]
        [System.Xml.Serialization.XmlElement("TriggerEvent.CharacterNumber", typeof(CharacterNumberStreamDataEvent))]
        public StreamDataEvent TriggerEvent { get; set; }
        [System.Xml.Serialization.XmlElement]
        public string ResponseAddress { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public int ResponsePort { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public System.Net.EndPoint ClientEndPoint { get; set; }
        #endregion Properties

        #region Public Methods
        /// <summary>
        /// Only the outbound response socket is closed here; ConnectedSocket is left as is.
        /// </summary>
        public void Dispose()
        {
            if (_responseSocket != null)
            {
                _responseSocket.Close();
                _responseSocket = null;
            }
        }

        private bool IsConnected()
        {
            // Poll with SelectRead is true both when data is readable and when the peer has
            // closed, so true with zero Available bytes means the connection is gone.
            return ConnectedSocket != null && (!ConnectedSocket.Poll(1, SelectMode.SelectRead) || ConnectedSocket.Available != 0);
        }

        /// <summary>
        /// Waits on the cancel handle (index 0) or the async operation (index 1). It returns false
        /// only when the timeout elapses, where -1 means no timeout. After any other wake-up,
        /// ThrowIfCanceled runs, so a cancellation can surface as an exception.
        /// </summary>
        private bool WaitAsyncResult(IAsyncResult asyncResult, int timeout = -1)
        {
            var waitHandles = new System.Threading.WaitHandle[] { CancelToken.WaitHandle, asyncResult.AsyncWaitHandle };
            int index = System.Threading.WaitHandle.WaitAny(waitHandles, timeout);
            if (index == System.Threading.WaitHandle.WaitTimeout)
            {
                return false;
            }
            ThrowIfCanceled();
            return true;
        }

        /// <summary>
        /// Registered as a continuation of TplTask, so it runs however the task ended. An exception
        /// from the OnCompleted handler is logged instead of propagated.
        /// </summary>
        protected virtual void OnRunEnd(Task<ActionContext> tplTask)
        {
            try
            {
                var handler = this.OnCompleted;
                if (handler != null)
                    handler(this, null);
            }
            catch (System.Exception ex)
            {
                WriteMessage(null, ActionMessageLevel.Error, ex.Message);
            }
        }

        protected Socket GetResponseSocket(string responseAddress, int port)
        {
            if (!string.IsNullOrWhiteSpace(responseAddress) && port > 0)
            {
                if (_responseSocket == null)
                {
                    System.Net.IPAddress ipAddress = null;
                    if (!System.Net.IPAddress.TryParse(responseAddress, out ipAddress))
                    {
                        IAsyncResult ar = System.Net.Dns.BeginGetHostEntry(responseAddress, null, null);
                        WaitAsyncResult(ar);

                        // EndGetHostEntry blocks until the lookup finishes, so this works even
                        // when the wait above timed out or was cancelled.
                        var hostEntry = System.Net.Dns.EndGetHostEntry(ar);
                        if (hostEntry.AddressList.Length > 0)
                        {
                            ipAddress = hostEntry.AddressList[0];
                        }
                        else
                        {
                            // A name that resolves to no addresses yields null, which
                            // OnRunSendData treats as a failed send.
                            return null;
                        }
                    }
                    // The socket type follows the runtime class: datagram/UDP for the UDP
                    // subclass, stream/TCP otherwise.
                    if (this is UdpConnectionIntegration)
                    {
                        _responseSocket = new Socket(ipAddress.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                    }
                    else
                    {
                        _responseSocket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    }
                    try
                    {
                        _responseSocket.Connect(ipAddress, port);
                    }
                    catch
                    {
                        // A failed connect clears the field so a later call retries, and the
                        // exception still reaches the caller.
                        _responseSocket.Close();
                        _responseSocket = null;
                        throw;
                    }
                    return _responseSocket;
                }
                return _responseSocket;
            }
            else
            {
                return ConnectedSocket;
            }
        }

        /// <summary>
        /// Encodes the unescaped message with Encoding and sends it on the socket chosen by
        /// GetResponseSocket. A null or empty message counts as success without touching any
        /// socket.
        /// </summary>
        protected virtual bool OnRunSendData(ActionContext actionContext, string messageToSend, string responseAddress = "", int port = -1)
        {
            if (string.IsNullOrEmpty(messageToSend))
            {
                return true;
            }

            SocketError error = SocketError.Success;
            int bytesRead = 0;

            byte[] sendBuffer = this.Encoding.GetBytes(messageToSend.Unescape());
            try
            {
                var connection = GetResponseSocket(responseAddress, port);
                if (connection == null)
                    return false;

                // A WriteTimeout of zero or less means wait without limit.
                int timeout = (this.WriteTimeout > 0) ? this.WriteTimeout : -1;

                IAsyncResult ar = connection.BeginSend(
                    sendBuffer,
                    0,
                    sendBuffer.Length,
                    SocketFlags.None,
                    null,
                    null);

                // On timeout it logs and waits again on the same pending send, so only
                // cancellation or an exception ends the wait early.
                while (true)
                {
                    if (!WaitAsyncResult(ar, timeout))
                    {
                        WriteMessage(actionContext, ActionMessageLevel.Error, Resources.Msg_SocketIntegration_TimedoutWhenSending, new object[] { SocketIntegration.GetIPAddressAndPort(connection.RemoteEndPoint), messageToSend });
                        continue;
                    }
                    else
                    {
                        bytesRead = connection.EndSend(ar, out error);
                    }
                    break;
                }
            }
            catch
            {
                // Any failure, including DNS, connect or cancellation exceptions, is reported as
                // false.
                return false;
            }
            // Success needs both a nonzero byte count from EndSend and a Success error code.
            if (bytesRead != 0)
                return ((error == SocketError.Success) ? true : false);
            else
                return false;
        }

        private bool GetUseSingleByteReadBuffer()
        {
            if (_useSingleByteReadBuffer == null)
            {
                _useSingleByteReadBuffer = HasReadSocketAction(this.Actions);
            }
            return _useSingleByteReadBuffer.Value;
        }

        /// <summary>
        /// Searches nested action groups depth first. It returns true as soon as any
        /// ReadSocketAction or ReadSocketClientAction reads from the inbound connection.
        /// </summary>
        private static bool HasReadSocketAction(ActionGroup actionGroup)
        {
            foreach (var action in actionGroup)
            {
                if (action is ActionGroup)
                {
                    if (!HasReadSocketAction(action as ActionGroup))
                        continue;

                    return true;
                }
                else if (action is ReadSocketAction && (action as ReadSocketAction).ReadFromInboundConnection)
                {
                    return true;
                }
                else if (action is ReadSocketClientAction && (action as ReadSocketClientAction).ReadFromInboundConnection)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Receives one chunk into _bufferStream and passes it to the trigger. Returns true when
        /// bytes arrived, or when the wait ended through cancellation or the data-arrived signal.
        /// Returns false when the peer closed (zero bytes), the socket reported an error, or an
        /// exception was thrown.
        /// </summary>
        protected virtual bool OnRunReadData(ActionContext actionContext)
        {
            SocketError error = SocketError.Success;

            // Single-byte mode is used when an action reads from the inbound connection, so later
            // bytes stay in the socket. Otherwise the receive fills the rest of the buffer; for
            // example, capacity 4096 with 100 pending bytes gives 3996.
            int bufferSize = (GetUseSingleByteReadBuffer()) ? 1 : _bufferStream.Capacity - (int)_bufferStream.Position;
            int bytesRead = 0;

            try
            {
                if (_asyncReceiveResult == null || _asyncReceiveResult.IsCompleted)
                {
                    _asyncReceiveResult = this.ConnectedSocket.BeginReceive(
                                _bufferStream.GetBuffer(),
                                (int)_bufferStream.Position,
                                bufferSize,
                                SocketFlags.None,
                                null,
                                null);
                }

                int timeout = 0;
                int waitIndex = 0;
                System.Threading.WaitHandle[] waitHandles;
                // For an idle trigger, the wait has no timeout because the trigger's
                // DataArrivedEvent, at index 2, ends it.
                if (TriggerEvent is IdleStreamDataEvent)
                {
                    waitHandles = new System.Threading.WaitHandle[] { CancelToken.WaitHandle, _asyncReceiveResult.AsyncWaitHandle, this.TriggerEvent.DataArrivedEvent };
                    timeout = -1;
                }
                else
                {
                    waitHandles = new System.Threading.WaitHandle[] { CancelToken.WaitHandle, _asyncReceiveResult.AsyncWaitHandle };
                    // A ReadTimeout of zero or less means wait without limit.
                    timeout = (this.ReadTimeout > 0) ? this.ReadTimeout : -1;
                }
                do
                {
                    waitIndex = System.Threading.WaitHandle.WaitAny(waitHandles, timeout);
                    switch (waitIndex)
                    {
                        case 1: // AsyncReceiveResult
                            bytesRead = this.ConnectedSocket.EndReceive(_asyncReceiveResult, out error);
                            break;
                        // Cancellation and the data-arrived signal both report TimedOut, which the
                        // method returns as true while the receive stays pending.
                        case 0:
                        case 2: // DataArrived(IdleStreamDataEvent)
                            error = SocketError.TimedOut;
                            break;
                        // A timeout only logs, and the loop waits again on the same receive.
                        case System.Threading.WaitHandle.WaitTimeout: // Timeout
                            WriteMessage(actionContext, ActionMessageLevel.Error, Resources.Msg_SocketIntegration_TimedoutWhenReading, new object[] { SocketIntegration.GetIPAddressAndPort(this.ConnectedSocket.RemoteEndPoint) });
                            break;
                    }
                } while (waitIndex == System.Threading.WaitHandle.WaitTimeout);
            }
            catch
            {
                return false;
            }

            if (bytesRead > 0)
            {
                // Advances Position past the new bytes, so Position equals the total pending byte
                // count.
                _bufferStream.Seek(bytesRead, System.IO.SeekOrigin.Current);

                // Fewer bytes than requested means nothing more was queued. In single-byte mode
                // bytesRead always equals bufferSize, so this stays false.
                bool messageComplete = bytesRead < bufferSize;

                int messageStart = 0;
                // The trigger sees all pending bytes and returns messageStart, the offset of the
                // first byte it did not consume.
                TriggerEvent.AppendBuffer(
                    _bufferStream.GetBuffer(),
                    (int)_bufferStream.Position,
                    messageComplete,
                    out messageStart);

                // Unconsumed bytes are moved to the front. For example, with Position 120 and
                // messageStart 100, 20 bytes are copied to offset 0 and Position becomes 20; with
                // messageStart equal to Position, Position resets to 0.
                int bufferLength = (int)(_bufferStream.Position - messageStart);
                if (bufferLength > 0)
                {
                    Array.Copy(_bufferStream.GetBuffer(), messageStart, _bufferStream.GetBuffer(), 0, bufferLength);
                }
                _bufferStream.Seek(bufferLength, System.IO.SeekOrigin.Begin);
            }

            // A zero-byte successful read (peer closed) returns false. A TimedOut error returns
            // true so the caller keeps looping.
            return (error == SocketError.Success && bytesRead != 0) ? true : error == SocketError.TimedOut;
        }

        /// <summary>
        /// Publishes the triggered text, date, time and client address as variables. ContentData
        /// fills the "EventData" variables from the text, then the child actions run if there are
        /// any.
        /// </summary>
        protected void OnRunProcessTrigger(ActionContext actionContext)
        {
            string initialEventData = this.TriggerEvent.StringRead.ToString();
            actionContext.Variables["InitialEventData"] = initialEventData;
            // Both values are taken from separate DateTime.Now calls, formatted as for example
            // "3/7/2024" and "9:05:12".
            actionContext.Variables["EventDate"] = System.DateTime.Now.ToString("M/d/yyyy");
            actionContext.Variables["EventTime"] = System.DateTime.Now.ToString("H:mm:ss");
            actionContext.Variables["SocketClientIPAddress"] = (this.ClientEndPoint != null) ? this.ClientEndPoint.ToString() : string.Empty;

            this.ContentData.SaveToVariables(initialEventData, actionContext.Variables, "EventData");

            WriteMessage(null, ActionMessageLevel.Debug, "{0}={1}", "InitialEventData", actionContext.Variables["InitialEventData"]);
            WriteMessage(null, ActionMessageLevel.Debug, "{0}={1}", "EventData", actionContext.Variables["EventData"]);
            WriteMessage(null, ActionMessageLevel.Debug, "{0}={1}", "IntegrationName", actionContext.Variables["IntegrationName"]);
            WriteMessage(null, ActionMessageLevel.Debug, "{0}={1}", "IntegrationDescription", actionContext.Variables["IntegrationDescription"]);
            WriteMessage(null, ActionMessageLevel.Debug, "{0}={1}", "EventDate", actionContext.Variables["EventDate"]);
            WriteMessage(null, ActionMessageLevel.Debug, "{0}={1}", "EventTime", actionContext.Variables["EventTime"]);
            WriteMessage(null, ActionMessageLevel.Debug, "{0}={1}", "SocketClientIPAddress", actionContext.Variables["SocketClientIPAddress"]);
            // SocketPort is not set in this method; the log shows whatever the context already
            // holds.
            WriteMessage(null, ActionMessageLevel.Debug, "{0}={1}", "SocketPort", actionContext.Variables["SocketPort"]);

            if (this.Actions.Count > 0)
            {
                this.RunActions(actionContext);
            }
        }

        /// <summary>
        /// Clears cancel state, trigger count and counters before starting, and supplies an empty
        /// context when none is given. The task options request a long-running, fairness-preferring
        /// task.
        /// </summary>
        public override void Run(ActionContext integrationActionContext, bool validate = true)
        {
            ResetCancel();
            Actions.ResetCancel();
            ResetTriggerCount();
            ResetPerformanceCounters();
            if (integrationActionContext == null)
                integrationActionContext = new ActionContext();

            StartNewTask(CancelToken, integrationActionContext, (TaskCreationOptions.PreferFairness | TaskCreationOptions.LongRunning), validate);
        }

        /// <summary>
        /// Everything below runs on the actionProperties copy, which must be a
        /// TcpConnectionIntegration. The cast result is used without a null check.
        /// </summary>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            if (this is UdpConnectionIntegration)
            {
                return base.OnRun(actionContext, actionProperties);
            }

            TplTask.ContinueWith(e =>
            {
                OnRunEnd(e);
            });

            TcpConnectionIntegration socketConnection = actionProperties as TcpConnectionIntegration;
            // Adopting the parent's token lets cancelling the parent integration stop this
            // connection.
            var aParent = this.Parent as Integration;
            if (aParent != null)
                this.CancelToken = aParent.CancelToken;
            ThrowIfCanceled();

            socketConnection.GUID = this.GUID;
            socketConnection.ParentGUID = this.ParentGUID;
            socketConnection.Parent = this.Parent;
            socketConnection.SourceReplica = this.SourceReplica;
            socketConnection.Actions.GUID = this.Actions.GUID;
            socketConnection.Actions.ParentGUID = this.Actions.ParentGUID;
            socketConnection.Actions.Parent = this.Actions.Parent;
            socketConnection.Actions.SourceReplica = this.Actions.SourceReplica;
            // Each copied action takes its SourceReplica from the action with the same GUID in
            // this instance's Actions.
            socketConnection.Actions.ForEach(action =>
            {
                action.SourceReplica = this.Actions.Find(action.GUID).SourceReplica;
            });

            // Log fields are lambdas, so they read this instance's Name and GUIDs at the moment
            // each message is logged.
            socketConnection.SetLogField("IntegrationName", () =>
            {
                return Name;
            });
            socketConnection.SetLogField("IntegrationGUID", () =>
            {
                return ParentGUID.ToString();
            });
            socketConnection.SetLogField("ConnectionGUID", () =>
            {
                return GUID.ToString();
            });
            // Both instances are marked with the same event GUID, so their log entries share one
            // event.
            var eventGuid = MarkIntegrationEvent();
            socketConnection.MarkIntegrationEvent(eventGuid);
            if (LogFields.Contains("IntegrationFileGUID"))
            {
                socketConnection.SetLogField("IntegrationFileGUID", LogFields.IntegrationFileGUID);
            }
            if (LogFields.Contains("IntegrationFileName"))
            {
                socketConnection.SetLogField("IntegrationFileName", LogFields.IntegrationFileName);
            }
            socketConnection.Name = this.Name;
            socketConnection.TriggerEvent = this.TriggerEvent;
            socketConnection.ConnectedSocket = this.ConnectedSocket;
            socketConnection.Encoding = this.Encoding;
            socketConnection.ClientEndPoint = this.ClientEndPoint;
            // The copy shares this buffer, and seeking to 0 discards any bytes left from an
            // earlier run before reading starts.
            socketConnection._bufferStream = this._bufferStream;
            socketConnection.CancelToken = this.CancelToken;

            socketConnection._bufferStream.Seek(0, System.IO.SeekOrigin.Begin);
            // A fresh decoder per run keeps multi-byte characters split across reads from mixing
            // with earlier state.
            socketConnection.TriggerEvent.Decoder = socketConnection.Encoding.GetDecoder();
            socketConnection.TriggerEvent.Initialize();

            // Exposes the inbound socket to actions under this fixed connection name.
            actionContext.Connections["Integration Connection"] = socketConnection.ConnectedSocket;

            string response = ((string)actionContext.Variables.Substitute(socketConnection.WelcomeMessage));
            string responseAddress = ((string)actionContext.Variables.Substitute(socketConnection.ResponseAddress));
            // No address is passed, so the welcome message goes back over ConnectedSocket; an
            // empty message sends nothing, and the result is ignored.
            socketConnection.OnRunSendData(actionContext, response.Unescape());

            bool hasReadData = true;
            // The outer loop reads once per pass, and the inner loop drains every message the
            // trigger can form from the buffer, since one read may hold several. After a failed
            // read, the inner loop still runs with hasReadData false, so the trigger is told no
            // more data is coming.
            do
            {
                hasReadData = socketConnection.OnRunReadData(actionContext);
                ThrowIfCanceled();

                do
                {
                    if (socketConnection.TriggerEvent.ProcessData(hasReadData))
                    {
                        // A trigger counts as successful only if the response send succeeded and
                        // all actions ran successfully. An exception counts as a failure and is
                        // rethrown, and the parent is told the outcome in every case.
                        bool triggered = false;
                        try
                        {
                            socketConnection.OnRunProcessTrigger(actionContext);
                            response = ((string)actionContext.Variables.Substitute(socketConnection.ResponseMessage));
                            triggered = socketConnection.OnRunSendData(actionContext, response.Unescape(), responseAddress, socketConnection.ResponsePort);
                            // Reset follows the response so the next message starts with a clean
                            // trigger state.
                            socketConnection.TriggerEvent.Reset();
                            triggered &= socketConnection.Actions.RunSuccessfully;
                        }
                        catch
                        {
                            triggered = false;
                            throw;
                        }
                        finally
                        {
                            if (aParent != null)
                                aParent.IncreaseTriggerCount(triggered);
                        }
                    }
                } while (socketConnection.TriggerEvent.HasMoreData() && (aParent == null || aParent.KeepRunning));
            } while (hasReadData && (aParent == null || aParent.KeepRunning));

            // After the connection ends, "connection closed" is logged only when the trigger never
            // fired and there was leftover text or an idle trigger.
            if (!socketConnection.TriggerEvent.ConditionMet)
            {
                if (socketConnection.TriggerEvent.StringRead.Length != 0 || socketConnection.TriggerEvent is IdleStreamDataEvent)
                {
                    WriteMessage(actionContext, ActionMessageLevel.Info, Resources.Msg_SocketIntegration_ConnectionClosed, new object[] { SocketIntegration.GetIPAddressAndPort(socketConnection.ConnectedSocket.RemoteEndPoint) });
                }
            }

            return base.OnRun(actionContext, actionProperties);
        }

        /// <summary>
        /// Checks the settings in order and throws for the first one that is null. The UDP subclass
        /// is exempt from the ConnectedSocket check.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            if (!(this is UdpConnectionIntegration) && ConnectedSocket == null)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_SocketIntegration_InvalidSetting, this.DisplayName, "ConnectedSocket", "null");
            }
            else if (TriggerEvent == null)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_SocketIntegration_InvalidSetting, this.DisplayName, "StreamDataEvent", "null");
            }
            else if (Encoding == null)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_SocketIntegration_InvalidSetting, this.DisplayName, "Encoding", "null");
            }
            else if (OnCompleted == null)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_SocketIntegration_InvalidSetting, this.DisplayName, "OnCompleted", "null");
            }
        }
        #endregion Public Methods

        /// <summary>
        /// Per-connection counters are intentionally not created; this override returns
        /// immediately.
        /// </summary>
        protected internal override void CreatePerformanceCounters(string parentPath, System.Text.StringBuilder log = null)
        {
            return;
        }

        /// <summary>
        /// Nothing to reset, since CreatePerformanceCounters creates no counters.
        /// </summary>
        public override void ResetPerformanceCounters()
        {
            return;
        }

        [System.Xml.Serialization.XmlIgnore]
        public override BtEdition MinimumRequiredEdition
        {
            get
            {
                return BtEdition.EnterpriseXXLrg2_10;
            }
        }
    }
}
