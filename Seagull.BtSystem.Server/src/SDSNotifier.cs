/*
 * Listens on a named pipe and hands each pipe instance to an SDSPublisher, which broadcasts codes
 * to them. Start runs a worker thread whose Execute drives a small state machine. Each successful
 * InitializeConnection opens the next instance and adds it to a connection list shared with the
 * publisher, while failures lead into retry states and finally into Error. The publisher's
 * shutdown event also serves as the listen thread's global shutdown event.
 */
using System;

using Seagull.Framework.Threading;
using Seagull.Framework.IPC.NamedPipes;

using Seagull.BtSystem.BtStringResources;
using Seagull.BtSystem.Diagnostics;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Server
{
	internal class SDSNotifier : IThreadWorker
	{
		enum EServerState
		{
			InUse,
			InDenial,
			Error,
			Connecting
		}

		enum EServerError
		{
			PortInUse,
			PortConnected,
			Unknown
		}

		private const int cnBufferSize = 512;
		private const int cnMaxReadBytes = 5000;
		private const double cnServerRetrySeconds = 20.0;
		private const int cnServerRetries = 10;
		private const double cnServerStandardSeconds = 10.0;
		private const double cnServerStandardInitSeconds = 1.0;

		public static readonly string PortName = "SDSNotifierService";
		public static readonly string LocalServer = ".";
		public static readonly int KeepAliveCode = 37;

		public static SDSNotifier Instance
		{
			get { return _Instance; }
		}
		static SDSNotifier()
		{
			_Instance = new SDSNotifier();
		}

		private static readonly SDSNotifier _Instance = null;
		/// <summary>
		/// The _connections field initializer runs before this body, so the publisher receives the
		/// same list that InitializeConnection fills.
		/// </summary>
		private SDSNotifier()
		{
			_listenThread = new TemplateThread();
			_listenThread.Name = "SDS Purge Notifier";
			_publisher = new SDSPublisher(_connections);
		}

		public bool Start()
		{
			if (_listenThread == null)
				return false;

			if (_listenThread.IsAlive)
				return true;

			_listenThread.Worker = this;
			_listenThread.GlobalShutdownEvent = _publisher.SDSShutdownEvent;
			_listenThread.SyncroTimeout = TimeSpan.FromSeconds(cnServerStandardInitSeconds);
			return _listenThread.Start();
		}
		/// <summary>
		/// The publisher is stopped first; its Stop sets the shutdown event that Start gave the
		/// listen thread, so both threads see it before the listen thread gets its 5-second limit.
		/// </summary>
		public bool Stop()
		{
			if (_listenThread == null)
				return false;

			if (_publisher != null)
				_publisher.Stop();

			return _listenThread.Stop(TimeSpan.FromSeconds(5));
		}
		public bool NotifyClients(int notifyCode)
		{
			if (_listenThread == null || !_listenThread.IsAlive)
				return false;

			if (_publisher == null)
				return false;

			return _publisher.NotifyClients(notifyCode);
		}

		#region IThreadWorker Members
		public bool NeedsReset
		{
			get { return false; }
		}
		/// <summary>
		/// The publisher thread is started from here, so it runs only once the listen thread has
		/// initialized.
		/// </summary>
		public bool Initialize(TemplateThread context)
		{
			return _publisher.Start();
		}
		public bool Execute(TemplateThread context)
		{
			if (context.ShutdownSignaled())
				return false;

			try
			{
				switch (_state)
				{
					// Error is final: the cause is traced and false is returned instead of trying
					// again.
					case EServerState.Error:
                        if (_error == EServerError.PortConnected)
                            DataServiceTrace.TraceErrorNoDb(MsgNum.DataBaseConnectionError, string.Format(BtStrings.IDS_NOTIFIER_PORT_CONNECTED, PortName));
                        else if (_error == EServerError.PortInUse)
                            DataServiceTrace.TraceErrorNoDb(MsgNum.DataBaseConnectionError, string.Format(BtStrings.IDS_NOTIFIER_PORT_USED, PortName));
						return false;
					case EServerState.Connecting:
						if (InitializeConnection())
						{
							context.SyncroTimeout = TimeSpan.FromSeconds(cnServerStandardSeconds);
							_retries = 0;
						}
						break;
					// Failures are counted only from these states, and each one raises
					// SyncroTimeout to 20 seconds. For example, ten failures in a row make
					// _retries 10, which equals cnServerRetries and sets Error; any success resets
					// the count and restores 10 seconds.
					case EServerState.InUse:
					case EServerState.InDenial:
						if (InitializeConnection())
						{
							context.SyncroTimeout = TimeSpan.FromSeconds(cnServerStandardSeconds);
							_retries = 0;
						}
						else
						{
							context.SyncroTimeout = TimeSpan.FromSeconds(cnServerRetrySeconds);
							if (++_retries >= cnServerRetries)
								_state = EServerState.Error;
						}
						break;
				}
			}
			catch (Exception)
			{
				// nothing
			}
			return true;
		}
		public bool Reset(TemplateThread context)
		{
			return false;
		}
		/// <summary>
		/// Only the newest pipe instance is closed here; the rest of the shared list is closed by
		/// the publisher's Shutdown.
		/// </summary>
		public bool Shutdown(TemplateThread context)
		{
			if (_latestConnection != null && _latestConnection.IsAlive)
			{
				_latestConnection.Disconnect();
				_latestConnection.Dispose();
			}
			return true;
		}
		public void OnException(Exception ex)
		{
			// nothing
		}
		#endregion

		private ServerPipeConnection _latestConnection = null;
		private TemplateThread _listenThread = null;

		private SDSPublisher _publisher = null;
		private System.Collections.Generic.List<ServerPipeConnection> _connections = new System.Collections.Generic.List<ServerPipeConnection>();
		private int _retries = 0;
		private EServerState _state = EServerState.Connecting;
		private EServerError _error = EServerError.Unknown;

		private bool InitializeConnection()
		{
			bool result = true;
			try
			{
				_latestConnection = new ServerPipeConnection(PortName, cnBufferSize, cnBufferSize, cnMaxReadBytes);
				// Locked because the publisher thread iterates and edits the same list.
				lock (_connections)
					_connections.Add(_latestConnection);
				_latestConnection.Connect();
			}
			catch (NamedPipeIOException e)
			{
				// An unavailable server maps to InUse and error code 231 maps to InDenial; any
				// other failure leaves _state unchanged, so the same branch runs on the next pass.
				if (e.IsServerAvailable == false)
				{
					_state = EServerState.InUse;
					_error = EServerError.PortInUse;
				}
				else if(e.ErrorCode == 231)
				{
					_state = EServerState.InDenial;
					_error = EServerError.PortConnected;
				}
				result = false;
			}
			catch
			{
				result = false;
			}
			// A success returns the state to Connecting, which takes a recovered InUse or InDenial
			// server off the retry path.
			if (result)
				_state = EServerState.Connecting;
			return result;
		}

	}
}
