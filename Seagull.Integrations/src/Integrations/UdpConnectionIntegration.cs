/*
 * Runs one UDP conversation through a clone of a configured integration. OnRun copies identity,
 * logging and connection state into the clone passed as the action properties, opens a datagram
 * socket connected to the client endpoint and sends a welcome message. It then loops, reading data
 * and processing triggers. Incoming bytes reach a shared buffer stream through OnDataArrived,
 * which signals an AutoResetEvent that OnRunReadData waits on. The clone shares that buffer and
 * event with this object, so data delivered here is seen by the clone's reading loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Seagull.Framework.Extensions;


namespace Seagull.Integrations.Integrations
{
  public class UdpConnectionIntegration : TcpConnectionIntegration
  {
    /// <summary>
    /// Largest UDP payload over IPv4 (65535 minus the 8-byte UDP header and 20-byte IP header);
    /// longer messages are split into sends of at most this size.
    /// </summary>
    private const int MaxUDPSegmentSize = 65507;
    
    /// <summary>
    /// Auto-reset, so each Set releases a single wait in OnRunReadData and then clears itself.
    /// </summary>
    private AutoResetEvent _dataArrived;

    public UdpConnectionIntegration()
    {
      this._dataArrived = new AutoResetEvent(false);
      // Sizes the shared buffer to BufferSize plus 10 bytes before any data arrives; OnRunReadData
      // measures free room from the stream's Capacity.
      this._bufferStream.SetLength((long) (SocketIntegration.BufferSize + 10));

      this.Name = "Udp Connection Integration";
    }

    public void Dispose()
    {
      if(_responseSocket != null)
      {
        _responseSocket.Dispose();
        _responseSocket = null;
      }

      base.Dispose();
    }

    /// <summary>
    /// Writes under the same lock that OnRunReadData uses to compact the buffer, and signals only
    /// after the bytes are written, so the woken reader always finds them.
    /// </summary>
    public void OnDataArrived(byte[] dataBytes, int length)
    {
      lock (_bufferStream)
      {
        _bufferStream.Write(dataBytes, 0, length);
      }

      _dataArrived.Set();
    }    

    /// <summary>
    /// Sends in chunks until every byte is out, e.g. 150000 bytes go as 65507, 65507 and 34986;
    /// bytesSent advances by whatever Send reports. An empty message returns true without touching
    /// a socket.
    /// </summary>
    protected override bool OnRunSendData(ActionContext actionContext, string messageToSend, string responseAddress="", int port = -1)
    {
      if (string.IsNullOrEmpty(messageToSend))
        return true;      

      Socket responseSocket = GetResponseSocket(responseAddress, port);
      int bytesSent = 0;
      byte[] bytesToSend = Encoding.GetBytes(messageToSend.Unescape());

      while (bytesSent < bytesToSend.Length)
      {
        int remainingBytes = Math.Min(MaxUDPSegmentSize, bytesToSend.Length - bytesSent);
        bytesSent += responseSocket.Send(bytesToSend, bytesSent, remainingBytes, SocketFlags.None);
      }

      return true;
    }    

    /// <summary>
    /// Returns false on timeout so the caller stops looping, and true while data remains or the
    /// trigger's condition is unmet.
    /// </summary>
    protected override bool OnRunReadData(ActionContext actionContext)
    {
      WaitHandle[] handles = TriggerEvent is IdleStreamDataEvent ? new WaitHandle[] { CancelToken.WaitHandle, _dataArrived, TriggerEvent.DataArrivedEvent } :
                                                                   new WaitHandle[] { CancelToken.WaitHandle, _dataArrived };

      //if there's no idle time specified, let the aprox. max. idle time be 1 second
      int maxIdleTime = 1000;
      if (TriggerEvent is IdleStreamDataEvent)
        maxIdleTime = Math.Max((TriggerEvent as IdleStreamDataEvent).IdleUntilMilliSeconds * 2, 1000);

      int index = WaitHandle.WaitAny(handles, maxIdleTime);

      //If it is timeout, we return false so the connection is closed.
      if (index == WaitHandle.WaitTimeout)
        return false;

      // Index 2 exists only for idle triggers; the trigger's own signal returns without reading
      // the buffer.
      if (index == 2)
        return true;

      ThrowIfCanceled();

      int dataLength;
      lock (_bufferStream)
      {
        // Room left after the bytes already held; e.g. capacity 1034 with Position 200 gives 834,
        // making condition true.
        dataLength = _bufferStream.Capacity - (int) _bufferStream.Position;

        if (_bufferStream.Position > 0)
        {
          bool condition = (int) _bufferStream.Position < dataLength;

          int unProcessedBytes;
          TriggerEvent.AppendBuffer(_bufferStream.GetBuffer(), (int) _bufferStream.Position, condition, out unProcessedBytes);
          // Moves bytes from offset unProcessedBytes up to Position to the front, e.g. Position
          // 200 with unProcessedBytes 150 copies 50 bytes to offset 0 and leaves Position at 50.
          int rest = (int) _bufferStream.Position - unProcessedBytes;

          if (rest > 0)
          {
            Array.Copy(_bufferStream.GetBuffer(), unProcessedBytes, _bufferStream.GetBuffer(), 0, rest);
          }

          _bufferStream.Seek(rest, SeekOrigin.Begin);
        }
        
        return _bufferStream.Position != 0 || !TriggerEvent.ConditionMet;
      }
    }


    protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
    {
      TplTask.ContinueWith(task => OnRunEnd(task));

      UdpConnectionIntegration newIntegration = actionProperties as UdpConnectionIntegration;
      Integration integration = Parent as Integration;

      if (integration != null)
        CancelToken = integration.CancelToken;

      ThrowIfCanceled();

      MaxTriggerCount = 1; //connection works in a 1 to 1 basis. Ignore this property

      //Copy all the Integration's connection specific properties across the integration's connection clone
      newIntegration.GUID = GUID;
      newIntegration.ParentGUID = ParentGUID;
      newIntegration.Parent = Parent;
      newIntegration.SourceReplica = SourceReplica;

      newIntegration.Actions.GUID = Actions.GUID;
      newIntegration.Actions.ParentGUID = Actions.ParentGUID;
      newIntegration.Actions.Parent = Actions.Parent;
      newIntegration.Actions.SourceReplica = Actions.SourceReplica;
      // Each cloned action takes SourceReplica from the original action with the same GUID.
      newIntegration.Actions.ForEach(action => action.SourceReplica = Actions.Find(action.GUID).SourceReplica);

      newIntegration.SetLogField("IntegrationName", () => Name);
      newIntegration.SetLogField("IntegrationGUID", () => ParentGUID.ToString());
      newIntegration.SetLogField("ConnectionGUID", () => GUID.ToString());;

      // Marking both objects with one event id ties their log entries together.
      Guid eventId = MarkIntegrationEvent();
      newIntegration.MarkIntegrationEvent(eventId);

      if (LogFields.Contains("IntegrationFileGUID"))
        newIntegration.SetLogField("IntegrationFileGUID", LogFields.IntegrationFileGUID);

      if (LogFields.Contains("IntegrationFileName"))
        newIntegration.SetLogField("IntegrationFileName", LogFields.IntegrationFileName);

      newIntegration.Name = Name;
      newIntegration.TriggerEvent = TriggerEvent;
      newIntegration.ConnectedSocket = ConnectedSocket;
      newIntegration.Encoding = Encoding;
      newIntegration.ClientEndPoint = ClientEndPoint;
      // Sharing the buffer and event lets OnDataArrived calls on this object feed the clone's
      // reads.
      newIntegration._bufferStream = _bufferStream;
      newIntegration.CancelToken = CancelToken;
      newIntegration._dataArrived = _dataArrived;

      newIntegration.TriggerEvent.Decoder = newIntegration.Encoding.GetDecoder();
      newIntegration.TriggerEvent.Initialize();
      // Needs ClientEndPoint copied first, because the new socket connects to it; the connections
      // map then exposes that socket.
      newIntegration.InitializeConnectedSocket();
      actionContext.Connections["Integration Connection"] = newIntegration.ConnectedSocket;

      string messageToSend = actionContext.Variables.Substitute(newIntegration.WelcomeMessage);

      string responseAddress = actionContext.Variables.Substitute(newIntegration.ResponseAddress);
      // The welcome message goes without the response address and port, so GetResponseSocket gets
      // their defaults.
      newIntegration.OnRunSendData(actionContext, messageToSend.Unescape());

      bool connInProgress;
      // Each pass reads once, then handles every trigger ProcessData reports complete. The loop
      // ends when the condition is met, a read returns false, or the parent stops running.
      do
      {
        connInProgress = newIntegration.OnRunReadData(actionContext);

        while (newIntegration.TriggerEvent.ProcessData(true))
        {
          bool success = false;

          try
          {
            newIntegration.OnRunProcessTrigger(actionContext);
            messageToSend = actionContext.Variables.Substitute(newIntegration.ResponseMessage);
            success = newIntegration.OnRunSendData(actionContext, messageToSend.Unescape(), responseAddress, newIntegration.ResponsePort);
            newIntegration.TriggerEvent.Reset();
            success = success && newIntegration.Actions.RunSuccessfully;
          }
          catch
          {
            success = false;
            throw;
          }
          finally
          {
            // Runs even when processing throws, so the parent's trigger count always reflects each
            // attempt before the exception is rethrown.
            if (integration != null)
              integration.IncreaseTriggerCount(success);
          }
        }

        //No need to check keep running if this is not a connection pool here
        if (integration != null && !integration.KeepRunning)
          break;
      } while (!newIntegration.TriggerEvent.ConditionMet && connInProgress != false);

      if (!newIntegration.TriggerEvent.ConditionMet)
      {
        // The closed message is logged only if text was read or the trigger is idle-based.
        if (newIntegration.TriggerEvent.StringRead.Length != 0 || newIntegration.TriggerEvent is IdleStreamDataEvent)
        {
          WriteMessage(actionContext, ActionMessageLevel.Info, Properties.Resources.Msg_SocketIntegration_ConnectionClosed,
                       SocketIntegration.GetIPAddressAndPort(newIntegration.ClientEndPoint));
        }
      }

      return base.OnRun(actionContext, actionProperties);
    }
    
    protected internal override void CreatePerformanceCounters(string parentPath, StringBuilder log = null)
    {
      //Don't do anything here. If we try to create performance counters for sockets,
      //  they would create a big memory leak
    }

    public override void ResetPerformanceCounters()
    {
      //Don't do anything here. If someone tried to reset the counter for a single connection, this would throw 
      // and exception.
    }

    /// <summary>
    /// Replaces any earlier socket with a UDP socket of the endpoint's address family. IPv6Only is
    /// turned off for IPv6 endpoints so the socket can also reach IPv4-mapped addresses. Connect
    /// sets the default remote, so later Send calls need no address.
    /// </summary>
    private void InitializeConnectedSocket()
    {
      if (ConnectedSocket != null)
      {
        ConnectedSocket.Dispose();
      }
      
      ConnectedSocket = new Socket(ClientEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

      if (ClientEndPoint.AddressFamily == AddressFamily.InterNetworkV6)
      {
        ConnectedSocket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
      }

      ConnectedSocket.Connect(ClientEndPoint);
    }
  }
}
