/*
 * Broadcasts integer codes on its own thread to every pipe connection in a list it shares with
 * SDSNotifier. NotifyClients pushes a code onto a locked stack and sets an auto-reset event. When
 * the thread wakes on that event, Execute drains the stack; when it wakes for any other reason, it
 * sends KeepAliveCode, and SyncroTimeout is set to 60 seconds. Connections whose write fails are
 * dropped from the list, and Shutdown closes whatever is left.
 */
using System;
using System.Threading;

using Seagull.Framework.Threading;
using Seagull.Framework.IPC;
using Seagull.Framework.IPC.NamedPipes;

namespace Seagull.BtSystem.Server
{
	internal class SDSPublisher : IThreadWorker
	{
		private const double cnStandardWakeup = 1.0 * 60.0;

		private TemplateThread _publishThread = null;
		private ManualResetEvent _SDSShutdownEvent = null;
		public ManualResetEvent SDSShutdownEvent
		{
			get { return _SDSShutdownEvent; }
		}
		private System.Collections.Generic.List<ServerPipeConnection> _connections = null;
		private AutoResetEvent _notifyClientsEvent = null;
		private System.Collections.Generic.Stack<int> _nofityCodes = null;

		public SDSPublisher(System.Collections.Generic.List<ServerPipeConnection> sharedConnections)
		{
			_connections = sharedConnections;
			_SDSShutdownEvent = new ManualResetEvent(false);
			_notifyClientsEvent = new AutoResetEvent(false);
			_publishThread = new TemplateThread();
			_nofityCodes = new System.Collections.Generic.Stack<int>();
			_publishThread.Worker = this;
			_publishThread.Name = "SDS Purge Publisher";
			_publishThread.AddWaitHandle(_notifyClientsEvent, false);	// do not share notifier event
		}

		public bool Start()
		{
			if (_publishThread.IsAlive)
				return true;
			_publishThread.SyncroTimeout = TimeSpan.FromSeconds(cnStandardWakeup);
			return _publishThread.Start();
		}
		public bool Stop()
		{
			if (_publishThread == null)
				return false;
			// This manual-reset event stays signalled, so the listen thread, which uses it as its
			// global shutdown event, also sees it.
			_SDSShutdownEvent.Set();
			return _publishThread.Stop(TimeSpan.FromSeconds(5));
		}
		public bool NotifyClients(int notifyCode)
		{
			if (_publishThread == null || !_publishThread.IsAlive)
				return false;
			AddCode(notifyCode);
			// Several calls made before the thread wakes collapse into one signal, but every code
			// stays on the stack and one pass drains them all.
			_notifyClientsEvent.Set();
			return true;
		}

		#region IThreadWorker Members
		public bool NeedsReset
		{
			get { return false; }
		}
		public bool Initialize(TemplateThread context)
		{
			return true;
		}
		public bool Execute(TemplateThread context)
		{
			if (context.ShutdownSignaled())
				return false;

			try
			{
				if (context.TriggeredHandle == _notifyClientsEvent)
				{
					// Codes come off the stack last-in first-out, so the newest code is sent
					// first; a pushed code equal to int.MinValue would end the loop, because that
					// value is also the empty marker.
					for (int message = GetNextCode(); message != int.MinValue; message = GetNextCode())
						MessageAllConnections(message);	// Been notified to send a message
				}
				else
					MessageAllConnections(SDSNotifier.KeepAliveCode);	// just let the clients know we're here
			}
			catch (Exception)
			{ // nothing
			}
			return true;
		}
		public bool Reset(TemplateThread context)
		{
			return false;
		}
		public bool Shutdown(TemplateThread context)
		{
			CloseAllConnections();
			return true;
		}
		public void OnException(Exception ex)
		{
			// nothing
		}
		#endregion

		private void CloseAllConnections()
		{
			ClientPipeConnection stopper;
			lock (_connections)
			{
				foreach (ServerPipeConnection client in _connections)
				{
					try
					{
						if (client.IsAlive)
						{
							client.Disconnect();
							client.Dispose();
						}
						else if (client.State == InterProcessConnectionState.Listening)
						{
							stopper = new ClientPipeConnection(SDSNotifier.PortName, SDSNotifier.LocalServer);
							stopper.Connect();
							stopper.Dispose();
						}
					}
					catch
					{ // nothing
					}
				}
				_connections.Clear();
			}
		}
		private void MessageAllConnections(int message)
		{
			System.Collections.Generic.List<ServerPipeConnection> lost;
			lock (_connections)
			{
				lost = new System.Collections.Generic.List<ServerPipeConnection>();
				foreach (ServerPipeConnection client in _connections)
				{
					if (client.IsAlive)
					{
						// Each code is written as the four bytes BitConverter produces in the
						// machine's byte order.
						try { client.WriteBytes(System.BitConverter.GetBytes(message)); }
						catch (Exception e)
						{
							string sError = e.Message;
							lost.Add(client);
						}
					}
				}
				// Failed clients are removed in a second loop because changing the list inside the
				// foreach over it would throw; removal sits in finally, so a failing Disconnect
				// still drops the entry.
				foreach (ServerPipeConnection client in lost)
				{	// clean up the closures
					try
					{
						client.Disconnect();
						client.Dispose();
					}
					catch
					{
					}
					finally
					{
						_connections.Remove(client);
					}
				}
			}
		}
		private void AddCode(int notifyCode)
		{
			lock (_nofityCodes)
			{
				_nofityCodes.Push(notifyCode);	// just want to push on the message to the threaded worker
			}
		}
		private int GetNextCode()
		{
			lock (_nofityCodes)
			{
				if (_nofityCodes.Count == 0)
					return int.MinValue;

                return _nofityCodes.Pop();// just want to pull off the next message(s) that the threaded worker has
			}
		}
	}
}
