/*
 * Opens one TCP or UDP connection on a local endpoint, sends bytes or text over a socket, receives
 * a reply until a trigger condition, timeout, cancellation, peer closure or receive error, and
 * stores parsed reply text into action variables and result properties. ReceiveMessage starts a
 * background receive through SocketUtility.ReceiveDataAsync, whose callbacks share a lock object,
 * a MemoryStream of unconsumed bytes and the StreamDataEvent with a waiting loop that reacts to
 * whichever of four wait handles fires. Socket and timeout errors are rethrown as ActionException
 * built from resource messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Seagull.Framework.Extensions;
using Seagull.Framework.Threading;
using Seagull.Integrations.Integrations;
using Seagull.Integrations.Properties;
using Seagull.Framework.Utility;

namespace Seagull.Integrations.Actions
{
  internal class SocketActionUtility
  {
    /// <summary>
    /// Format-style logging callback, used by ReceiveMessage to report outcomes that still return
    /// data, at Info or Warning level.
    /// </summary>
    public delegate void WriteMessage(ActionMessageLevel messageLevel, string message, params object[] args);

    /// <summary>
    /// For TCP, returns the accepted client socket and closes the listener; for UDP, returns the
    /// bound socket itself, connected to the sender of the first datagram. A null or blank host
    /// means any address; an unparsable one throws from IPAddress.Parse before the try, so it is
    /// not wrapped.
    /// </summary>
    public static Socket AcceptOneIncomingConnection(string hostIPAddr, int port, bool isTcp,
      CancellationToken cancelToken, ManualResetEvent startWaitingForConnection = null)
    {
      IPEndPoint endPoint = null;

      var listenEP = string.IsNullOrWhiteSpace(hostIPAddr) ? null : IPAddress.Parse(hostIPAddr);

      try
      {
        // An IPv4 literal forces an IPv4 socket; anything else gets a dual-mode IPv6 socket when
        // the OS supports IPv6.
        var isIPv4OnlyAddress = listenEP != null && listenEP.AddressFamily == AddressFamily.InterNetwork;

        Socket listener = null;
        if (Socket.OSSupportsIPv6 && !isIPv4OnlyAddress)
        {
          listener = isTcp ? new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp) :
            new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
          // Clearing IPv6Only lets the IPv6 socket also take IPv4 traffic as IPv4-mapped
          // addresses, so a wildcard bind serves both families.
          listener.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);

          if (listenEP != null && listenEP.AddressFamily == AddressFamily.InterNetworkV6)
            endPoint = new IPEndPoint(listenEP, port);
          else
            endPoint = new IPEndPoint(IPAddress.IPv6Any, port);
        }
        else
        {
          listener = isTcp ? new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) :
            new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
          // When IPv6 is unsupported, an IPv6 listen address falls back to IPv4 Any.
          endPoint = isIPv4OnlyAddress ? new IPEndPoint(listenEP, port) : new IPEndPoint(IPAddress.Any, port);
        }

        listener.Bind(endPoint);

        if (isTcp)
        {
          // Backlog of 1, since only one connection is accepted.
          listener.Listen(1);

          // Signalled only after Bind and Listen, so a waiting thread can connect knowing the
          // endpoint is ready.
          if (startWaitingForConnection != null)
            startWaitingForConnection.Set();

          Socket clientSocket = null;
          // The close delegate is passed with the token; closing the listener is what makes a
          // blocked Accept return.
          CancellableAction.Run(() => { clientSocket = listener.Accept(); }, () => listener.Close(), cancelToken);
          listener.Close();
          return clientSocket;
        }

        if (startWaitingForConnection != null)
          startWaitingForConnection.Set();

        EndPoint remoteEndPoint = null;
        // 65535 matches the largest size a UDP length field can express.
        var receivedDataBuffer = new byte[65535];
        // ReceiveFrom needs an endpoint of the socket's family; this wildcard is overwritten with
        // the sender's address.
        remoteEndPoint = listener.AddressFamily == AddressFamily.InterNetworkV6
          ? new IPEndPoint(IPAddress.IPv6Any, 0)
          : new IPEndPoint(IPAddress.Any, 0);
        // Peek leaves the datagram queued so the later receive still reads it; only the sender is
        // learned here.
        CancellableAction.Run(
          () =>
            listener.ReceiveFrom(receivedDataBuffer, receivedDataBuffer.Length, SocketFlags.Peek, ref remoteEndPoint),
          () => listener.Close(), cancelToken);
        // Connecting the UDP socket fixes its default peer, so later sends go to that sender.
        listener.Connect(remoteEndPoint);

        return listener;
      }
      catch (SocketException e)
      {
        var errorMsg = string.Format(Resources.Msg_SocketIntegration_SocketError, e.Message, e.ErrorCode);
        throw new ActionException(errorMsg);
      }
    }

    /// <summary>
    /// Null or empty payloads send nothing; errors carry writeTimeout or the remote endpoint text
    /// into the message.
    /// </summary>
    public static void SendData(Socket socket, byte[] outputBytes, int writeTimeout, int maxTransmissionUnit,
      CancellationToken cancelToken, string remoteEndPointString)
    {
      try
      {
        if (outputBytes != null && outputBytes.Length > 0)
          SocketUtility.SendData(socket, outputBytes, writeTimeout, maxTransmissionUnit, cancelToken);
      }
      catch (TimeoutException)
      {
        throw new ActionException(Resources.Msg_SocketAction_SendTimeoutException, writeTimeout);
      }
      catch (SocketException socketException)
      {
        throw new ActionException(Resources.Msg_SocketAction_SendDataSocketException, remoteEndPointString,
          socketException.ErrorCode, socketException.Message);
      }
    }

    public static void SendMessage(Socket socket, string message, Encoding encoding, int writeTimeout,
      int maxTransmissionUnit, CancellationToken cancelToken, string remoteEndPointString)
    {
      if (!string.IsNullOrEmpty(message))
      {
        // The bytes sent are the encoding of the Unescape result, not of the raw message; a null
        // or empty message sends nothing.
        var outputBytes = encoding.GetBytes(message.Unescape());
        SendData(socket, outputBytes, writeTimeout, maxTransmissionUnit, cancelToken, remoteEndPointString);
      }
    }

    public static string ReceiveMessage(Socket connectedSocket, StreamDataEvent triggerEvent, Encoding encoding,
      int readTimeout, int maxTransmissionUnit, CancellationToken externalCancelToken, WriteMessage writeMessage, string remoteEndPointString)
    {
      var response = string.Empty;

      // Decoder and Initialize are set before the receive starts so callbacks see a fresh state.
      triggerEvent.Decoder = encoding.GetDecoder();
      triggerEvent.Initialize();

      var dataReceivingExcepEvent = new ManualResetEventSlim(false);
      var dataReceivingExcepList = new List<Exception>();
      var socketClosedEvent = new ManualResetEventSlim(false);
      var dataReceivedLockObj = new object();
      // The returned source is cancelled in finally, stopping the background receive however the
      // loop exits.
      var connCancelTokenSrc = SocketUtility.ReceiveDataAsync(connectedSocket, maxTransmissionUnit,
        GetDataReceivedCallback(triggerEvent, new MemoryStream(), dataReceivedLockObj),
        GetDataReceivingExceptionCallback(dataReceivingExcepList, dataReceivingExcepEvent),
        () => { socketClosedEvent.Set(); });

      try
      {
        var startWaitingTime = DateTime.Now;
        // Array order defines the switch cases; WaitAny reports the lowest signalled index, so
        // arrived data wins over cancellation or errors.
        var waitHandles = new WaitHandle[]
        {
          triggerEvent.DataArrivedEvent, externalCancelToken.WaitHandle,
          dataReceivingExcepEvent.WaitHandle, socketClosedEvent.WaitHandle
        };
        while (true)
        {
          // Example: readTimeout 5000 with 3200 ms elapsed waits 1800; past the deadline it waits
          // 0. A readTimeout of zero or less waits forever.
          var remainingTimeout = readTimeout <= 0
            ? Timeout.Infinite
            : (int) Math.Max((startWaitingTime.AddMilliseconds(readTimeout) - DateTime.Now).TotalMilliseconds, 0);
          var waitingHandleIndex = WaitHandle.WaitAny(waitHandles, remainingTimeout);
          switch (waitingHandleIndex)
          {
            case 0:
              lock (dataReceivedLockObj)
              {
                // ProcessData(true) reports whether the trigger condition is met; if not, the loop
                // waits again against the same deadline.
                if (triggerEvent.ProcessData(true))
                {
                  response = triggerEvent.StringRead.ToString();
                  return response;
                }
              }
              continue;
            case 1:
              externalCancelToken.ThrowIfCancellationRequested();
              continue;
            case 2:
            {
              // Only the first recorded exception is handled; non-socket exceptions are rethrown
              // as they are.
              if (dataReceivingExcepList.Count > 0)
              {
                var socketException = dataReceivingExcepList[0] as SocketException;
                if (socketException != null)
                {
                  lock (dataReceivedLockObj)
                  {
                    // A socket error with no text read is fatal; with partial text, it is
                    // returned, logged Info if final processing satisfies the trigger, Warning
                    // otherwise.
                    if (string.IsNullOrEmpty(triggerEvent.StringRead.ToString()))
                      throw new ActionException(Resources.Msg_SocketAction_ReceiveDataSocketEarlyFinished_WithDetails, 
                        remoteEndPointString, socketException.ErrorCode, socketException.Message);

                    if (triggerEvent.ProcessData(false))
                      writeMessage(ActionMessageLevel.Info, Resources.Msg_SocketAction_ReceiveDataSocketEarlyFinished_WithDetails, 
                        remoteEndPointString, socketException.ErrorCode, socketException.Message);
                    else
                      writeMessage(ActionMessageLevel.Warning, Resources.Msg_SocketAction_ReceiveDataSocketEarlyFinished_WithDetails,
                        remoteEndPointString, socketException.ErrorCode, socketException.Message);
                    response = triggerEvent.StringRead.ToString();
                    return response;
                  }
                }

                throw dataReceivingExcepList[0];
              }
            }
              continue;
            case 3:
            {
              lock (dataReceivedLockObj)
              {
                // On peer closure the text read so far is returned, even when empty, with the
                // level chosen as in the socket-error case.
                if (triggerEvent.ProcessData(false))
                  writeMessage(ActionMessageLevel.Info, Resources.Msg_SocketAction_ReceiveDataSocketEarlyFinished, remoteEndPointString);
                else
                  writeMessage(ActionMessageLevel.Warning, Resources.Msg_SocketAction_ReceiveDataSocketEarlyFinished, remoteEndPointString);
                response = triggerEvent.StringRead.ToString();
                return response;
              }
            }
            case WaitHandle.WaitTimeout:
            {
              // For TCP a timeout only warns; the break reaches the deadline reset below, so a
              // further full readTimeout is waited.
              if (connectedSocket.ProtocolType == ProtocolType.Tcp)
              {
                writeMessage(ActionMessageLevel.Warning, Resources.Msg_SocketAction_ExceedReadTimeout, readTimeout);
              }
              else
              {
                // For UDP, text already read is returned with a warning; nothing read throws.
                response = string.Empty;
                lock (dataReceivedLockObj)
                  response = triggerEvent.StringRead.ToString();
                if (string.IsNullOrEmpty(response))
                  throw new ActionException(Resources.Msg_SocketAction_ExceedReadTimeout, readTimeout);

                writeMessage(ActionMessageLevel.Warning, Resources.Msg_SocketAction_ExceedReadTimeout, readTimeout);
                return response;
              }
            }
              break;
            default:
              continue;
          }

          // Reached only from the TCP timeout break; cases using continue keep the original
          // deadline.
          startWaitingTime = DateTime.Now;
        }
      }
      finally
      {
        if (connCancelTokenSrc != null && !connCancelTokenSrc.IsCancellationRequested)
          connCancelTokenSrc.Cancel();
      }
    }

    /// <summary>
    /// Appends each chunk to the pending buffer, lets triggerEvent consume what it can, keeps the
    /// unconsumed bytes for the next chunk, and returns false once the trigger condition is met.
    /// </summary>
    private static Func<byte[], int, bool> GetDataReceivedCallback(StreamDataEvent triggerEvent, MemoryStream buffer, object dataReceivedLockObj)
    {
      Func<byte[], int, bool> dataReceivedCallback = (data, length) =>
      {
        int totalBytesRead;

        lock (dataReceivedLockObj)
        {
          // Example: length 10, capacity 12 and 6 new bytes raise capacity to 16 before SetLength.
          if (buffer.Capacity < buffer.Length + length)
            buffer.Capacity = (int) buffer.Length + length;
          buffer.SetLength(buffer.Length + length);

          // Copies into the tail just added, starting at the old length.
          Array.Copy(data, 0, buffer.GetBuffer(), (int) buffer.Length - length, length);
          triggerEvent.AppendBuffer(buffer.GetBuffer(), (int) buffer.Length, false, out totalBytesRead);

          // Example: 16 pending bytes with 13 consumed move the last 3 to index 0 and leave length
          // 3.
          Array.Copy(buffer.GetBuffer(), totalBytesRead, buffer.GetBuffer(), 0, buffer.Length - totalBytesRead);
          buffer.SetLength(buffer.Length - totalBytesRead);

          // The lock shared with ReceiveMessage keeps appends and ProcessData or StringRead reads
          // from overlapping.
          return !triggerEvent.ProcessData(true);
        }
      };

      return dataReceivedCallback;
    }

    private static Action<Exception> GetDataReceivingExceptionCallback(List<Exception> excepList, ManualResetEventSlim dataReceivingExcepEvent)
    {
      // The exception is added before the event is set, so the waiting loop finds it in the list.
      Action<Exception> excepCallback = (excep =>
      {
        excepList.Add(excep);
        dataReceivingExcepEvent.Set();
      });

      return excepCallback;
    }

    /// <summary>
    /// Any exception from SaveToVariables becomes a bad-format ActionException that includes the
    /// content type and raw data; with no dataContentVariable, nothing more is done.
    /// </summary>
    public static void ParseReceivedData(ContentData contentData, string receivedData, ActionContext actionContext,
      string remoteEndPointString, Encoding encoding, string dataContentVariable)
    {
      try
      {
        contentData.SaveToVariables(receivedData, actionContext.Variables, dataContentVariable);

        if (string.IsNullOrEmpty(dataContentVariable))
          return;
      }
      catch (Exception badFormatException)
      {
        throw new ActionException(Resources.Msg_SocketAction_ContentDataBadFormat, remoteEndPointString,
          contentData.ContentDataType.ToUserString(), badFormatException.Message, receivedData);
      }

      // SocketContentsBytes holds the encoded variable text, or null with the variable set to
      // empty; both values are then copied into the result properties.
      if (actionContext.Variables.Contains(dataContentVariable) &&
          !string.IsNullOrEmpty(actionContext.Variables[dataContentVariable]))
      {
        actionContext.Variables["SocketContentsBytes"] = encoding.GetBytes(actionContext.Variables[dataContentVariable]);
      }
      else
      {
        actionContext.Variables["SocketContentsBytes"] = null;
        actionContext.Variables[dataContentVariable] = string.Empty;
      }

      actionContext.Response.Result.Properties[dataContentVariable] = actionContext.Variables[dataContentVariable];
      actionContext.Response.Result.Properties["SocketContentsBytes"] = actionContext.Variables["SocketContentsBytes"];
    }
  }
}
