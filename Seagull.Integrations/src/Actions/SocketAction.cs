using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using Seagull.BtSystem.Support;
using Seagull.Framework.Collections;
using Seagull.Framework.Extensions;
using Seagull.Framework.Utility;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations.Actions
	{
	/// <summary>
	/// A base class to derive the SendSocketAction and ReceiveSocketAction from.
	/// </summary>
	[Serializable()]
	public abstract class SocketAction : IntegrationAction
		{
		#region IntegrationAction Members
		/// <summary>
		/// For SocketAction this is always Enterprise.
		/// </summary>
		[XmlIgnore]
		public override BtEdition MinimumRequiredEdition
			{
			get
				{
				return BtEdition.Enterprise;
				}
			}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets the encoding that is used for sending and receiving messages.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(ActionTextEncoding.UnicodeUTF8)]
		public ActionTextEncoding Encoding { get; set; }

		/// <summary>
		/// Gets or sets the hostname to connect to.
		/// </summary>
		[DefaultValue("")]
		[XmlAttribute]
		public string HostName { get; set; }

		/// <summary>
		/// Gets or sets the port number to which the socket should be connected.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(0)]
		public int Port { get; set; }

		/// <summary>
		/// Gets or sets whether the connection should be Keep-Alive.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(true)]
		public bool KeepAlive { get; set; }

		/// <summary>
		/// Gets or sets the send timeout.
		/// </summary>
		[DefaultValue(0)]
		[XmlAttribute]
		public int SendTimeout { get; set; }

		/// <summary>
		/// Gets or sets the protocol which should be used for sending and receiving messages
		/// on socket connections.
		/// </summary>
		[DefaultValue(SocketProtocol.Tcp)]
		[XmlAttribute]
		public SocketProtocol Protocol { get; set; }

		/// <summary>
		/// Gets or sets the IP address which should be used locally on the machine for
		/// publishing connections.
		/// </summary>
		[DefaultValue("")]
		[XmlAttribute]
		public string ClientIPAddress { get; set; }

		/// <summary>
		/// Gets or sets the port number to which the client socket connection should bind.
		/// </summary>
		[DefaultValue(0)]
		[XmlAttribute]
		public int ClientPort { get; set; }
		#endregion

		#region Public Methods
		/// <summary>
		/// Initializes all of the properties of the SocketAction to the appropriate
		/// default values.
		/// </summary>
		public void InitializeProperties_SocketAction()
			{
			Encoding = ActionTextEncoding.UnicodeUTF8;
			HostName = string.Empty;
			Port = 0;
			KeepAlive = true;
			SendTimeout = 0;
			Protocol = SocketProtocol.Tcp;
			ClientIPAddress = string.Empty;
			ClientPort = 0;
			// This uses Name as it stands when called; the constructor assigns Name only after
			// this call.
			TypeName = MakeActionTypeName(Name);
			}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the SocketAction class.
		/// </summary>
		public SocketAction()
			{
			InitializeProperties_SocketAction();
			Name = "Socket Action";
			}
		#endregion

		#region Protected Properties
		/// <summary>
		/// If the method returns true, a connection socket has to been already present 
		/// in the actionContext.Connections objects in order to run the integration action.
		/// </summary>
		/// <returns>True if an inbound connection is used.</returns>
		protected abstract bool UseInboundConnection();
		#endregion

		#region Protected Virtual Methods
		/// <summary>
		/// Runs the socket action.
		/// </summary>
		/// <param name="actionContext"></param>
		/// <param name="actionProperties"></param>
		/// <returns></returns>
		protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
			{
			// Cancellation is checked before any variable substitution or DNS lookup.
			ThrowIfCanceled();

			SocketAction socketAction = actionProperties as SocketAction;

			// Substitute Remote Host Address
			string hostName = actionContext.Variables.SubstituteTwice(socketAction.HostName);

			if (socketAction.UseInboundConnection())
				{
				var vars = actionContext.Variables as VariableDictionary;

				// An inbound action requires this variable. It also supplies the endpoint text for
				// error messages.
				if (!vars.Contains("SocketClientIPAddress"))
					{
					throw new InvalidIntegrationActionException(
                        Resources.Msg_SocketAction_InvalidUseInboundConnection);
					}
				}
			else
				{
				// The host is validated after substitution, so names skipped in OnValidate are
				// checked here, including the DNS lookup.
				ValidateHostName(hostName, socketAction.DisplayName);
				}

			// Substitute Client IP Address
			IPAddress clientIPAddr = null;
			if (!string.IsNullOrEmpty(socketAction.ClientIPAddress))
				{
				string strClientIPAddr = actionContext.Variables.SubstituteTwice(socketAction.ClientIPAddress);
				clientIPAddr = ValidateClientIPAddress(strClientIPAddr, socketAction.DisplayName);
				}

			// Max Transmission Unit for UDP
			if (socketAction.Protocol == SocketProtocol.Udp)
				{
				// A UDP payload over IPv4 can be at most 65535 - 20 (IP header) - 8 (UDP header) =
				// 65507 bytes. Math.Min keeps any smaller limit, and nothing here raises it again.
				_maxTransmissionUnit = Math.Min(_maxTransmissionUnit, 65507);
				}

			// Client Port Number
			int clientPort = socketAction.ClientPort;

			string formattedOutput = GetFormattedOutputEndPoint(actionContext, socketAction, hostName);
			
			Socket socket = null;
			try
				{
				// Create and connect the socket, or use an existing open connection.
				socket = GetConnectionSocket(actionContext, socketAction, hostName, clientIPAddr, clientPort);

				// Null means either that the inbound entry was missing or was not a Socket, or
				// that no outbound connection could be made. Each case has its own message.
				if (socket == null)
					{
					if (socketAction.UseInboundConnection())
						{
						throw new ActionException(
							string.Format(
								Resources.Msg_SocketAction_InvalidInboundSocket,
								formattedOutput));
						}

					throw new ActionException(
						string.Format(
							Resources.Msg_SocketAction_CannotConnectToEndPoint,
							formattedOutput));
					}

				// If cancel requested then throw with socket still connected
				ThrowIfCanceled();

				// Execute derived class specific code.
				// NOTE: Cancel is supported.
				OnRunSocketOperations(socket, formattedOutput, actionContext, socketAction);
				}
			catch (Exception e)
				{
				// Cancellation and ActionException pass through unchanged. Anything else is
				// wrapped as a general failure that carries the flattened message.
				if (e is OperationCanceledException)
					{
					throw;
					}

				if (e is ActionException)
					{
					throw;
					}

				throw new ActionException(
					Resources.Msg_Action_GeneralFailure,
					DisplayName,
					e.FlattenMessage());
				}
			finally
				{
				// This runs after failures and cancellation as well. UDP sockets are always stored
				// for reuse, even when KeepAlive is off. Inbound sockets are neither stored again
				// nor closed, since they came from the connections collection.
				bool keepConnectionOpen = (socketAction.KeepAlive || socketAction.UseInboundConnection());

				if ((socketAction.Protocol == SocketProtocol.Udp) || (keepConnectionOpen))
					{
					if (!socketAction.UseInboundConnection())
						{
						// Update the connections collection with this specific socket connection
						actionContext.Connections.SetSocketConnection(hostName, socketAction.Port, socketAction.Protocol, socket);
						}
					}
				else
					{
					// Did not update the connections collection, close this specific socket connection
					SocketUtility.CloseConnectionSocket(ref socket);
					}
				}
			// This is reached only when the socket work completed without an exception.
			return base.OnRun(actionContext, actionProperties);
			}

		/// <summary>
		/// Validates the SocketAction configuration
		/// </summary>
		protected override void OnValidate()
			{
			base.OnValidate();

			try
				{
				// The result is discarded. This only checks that the encoding converts.
				Encoding.ToSystemTextEncoding();
				}
			catch (Exception e)
				{
				throw new InvalidIntegrationActionException(
                    Resources.Msg_Action_InvalidCodePage,
					DisplayName,
					Encoding,
					e.Message);
				}

			// Validate Presense of Host Name if outbound connection.
			if (!UseInboundConnection())
				{
				// A host name that still contains variables is checked only at run time, after
				// substitution.
				if (!DynamicConcurrentDictionary.HasUnresolvedVariables(HostName))
					{
					ValidateHostName(HostName, DisplayName);
					}

				// Validate Port Number
				if ((0 > Port) ||
					(Port > 65535))
					{
					throw new InvalidIntegrationActionException(
						Resources.Msg_SocketAction_InvalidPortNumber,
						DisplayName,
						Port,
						0,
						65535);
					}
				}

			// Validate Send Timeout
			if ((Protocol == SocketProtocol.Tcp) &&
				(SendTimeout < 0))
				{
				throw new InvalidIntegrationActionException(
					Resources.Msg_SocketAction_InvalidSendTimeout,
					DisplayName,
					SendTimeout);
				}

			// Validate Client IP Address
			if (!string.IsNullOrEmpty(ClientIPAddress) &&
				!DynamicConcurrentDictionary.HasUnresolvedVariables(ClientIPAddress))
				{
				ValidateClientIPAddress(ClientIPAddress, DisplayName);
				}

			// Validate Client Port Number
			if (ClientPort < 0 || 65535 < ClientPort)
				{
				throw new InvalidIntegrationActionException(
					Resources.Msg_SocketAction_InvalidClientPortNumber,
					DisplayName,
					ClientPort,
					0,
					65535);
				}
			}
		#endregion

		#region Private methods
		private Socket GetConnectionSocket(ActionContext actionContext, SocketAction socketAction, string hostName, IPAddress clientIPAddr, int clientPort)
			{
			if (socketAction.UseInboundConnection())
				{
				// Obtain last connected socket
				object socketObj = null;
				// The result of TryGetValue is ignored. A missing key or a non-Socket value
				// returns null, which the caller reports.
				actionContext.Connections.TryGetValue("Integration Connection", out socketObj);
				return socketObj as Socket;
				}
			else
				{
				Socket socket = actionContext.Connections.GetSocketConnection(hostName, socketAction.Port, socketAction.Protocol);

				// An open socket for the same host, port and protocol is reused. A new one is
				// created only when none is stored.
				if (socket == null)
					{
					socket = SocketUtility.CreateConnectionSocket(
						hostName,
						socketAction.Port,
						(ProtocolType)socketAction.Protocol,
						clientIPAddr,
						clientPort,
						CancelToken);
					}

				return socket;
				}
			}

		private string GetFormattedOutputEndPoint(ActionContext actionContext, SocketAction socketAction, string hostName)
			{
			string formattedOutput = string.Empty;
			// This text is only for messages, so any failure leaves it empty instead of throwing.
			try
				{
				if (socketAction.UseInboundConnection())
					{
					formattedOutput = actionContext.Variables["SocketClientIPAddress"];
					}
				else
					{
					formattedOutput = string.Format("{0}:{1}", hostName, socketAction.Port);
					}
				}
			catch
				{
				}
			return formattedOutput;
			}

		private void ValidateHostName(string hostName, string actionName)
			{
			if (string.IsNullOrEmpty(hostName))
				{
				throw new InvalidIntegrationActionException(
					Resources.Msg_SocketAction_InvalidHostName,
					actionName,
					hostName);
				}

			try
				{
				SocketUtility.GetDnsHostEntry(hostName, CancelToken);
				}
			catch
				{
				throw new InvalidIntegrationActionException(
					Resources.Msg_SocketAction_InvalidHostName,
					actionName,
					hostName);
				}
			}

		/// <summary>
		/// Only an address that parses and appears in this machine's own host entry is accepted.
		/// Parse and lookup failures end in the same exception as a non-local address.
		/// </summary>
		private IPAddress ValidateClientIPAddress(string clientIPAddress, string actionName)
			{
			try
				{
				var clientIPAddr = IPAddress.Parse(clientIPAddress);
				var localIP = SocketUtility.GetDnsHostEntry(Dns.GetHostName(), CancelToken);

				foreach (var ip in localIP.AddressList)
					{
					if (ip.Equals(clientIPAddr))
						{
						return clientIPAddr;
						}
					}
				}
			catch
				{
				}

			throw new InvalidIntegrationActionException(
                Resources.Msg_SocketAction_InvalidClientIPAddress,
				actionName,
				clientIPAddress);
			}
		#endregion

		#region Protected Abstract Methods
		
		protected abstract void OnRunSocketOperations(System.Net.Sockets.Socket socket, string remoteEndPointString, ActionContext actionContext, SocketAction socketAction);
		#endregion

		#region Internal Fields
		/// <summary>
		/// int.MaxValue means no limit until a UDP run lowers it.
		/// </summary>
		internal int _maxTransmissionUnit = int.MaxValue;
		#endregion
		}
	}
