using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Seagull.Framework.IPC.NamedPipes
{
    /// <summary>
    /// Pipe operations on System.IO.Pipes. A message travels as a 4-byte length (machine byte
    /// order) followed by that many bytes.
    /// </summary>
    public static class NamedPipeWrapper
    {
        /// <summary>
        /// Creates a server instance of the named pipe; any number of instances may share a name.
        /// A secure pipe is left to the platform's default access rules.
        /// </summary>
        public static PipeStream Create(string name, uint outBuffer, uint inBuffer, bool secure)
        {
            try
            {
                return new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.None, (int)inBuffer, (int)outBuffer);
            }
            catch (IOException e)
            {
                throw new NamedPipeIOException(e.Message, e.HResult & 0xFFFF, false);
            }
        }

        /// <summary>
        /// Waits until a client connects to the server instance.
        /// </summary>
        public static void Connect(PipeStream handle)
        {
            ((NamedPipeServerStream)handle).WaitForConnection();
        }

        /// <summary>
        /// Opens the client end of a pipe on the given server ("." for this computer).
        /// </summary>
        public static PipeStream ConnectToPipe(string name, string server, int timeout)
        {
            var client = new NamedPipeClientStream(server, name, PipeDirection.InOut);
            try
            {
                client.Connect(timeout);
                return client;
            }
            catch (Exception e)
            {
                client.Dispose();
                throw new NamedPipeIOException(e.Message, e.HResult & 0xFFFF, !(e is TimeoutException));
            }
        }

        public static void Disconnect(PipeStream handle)
        {
            var server = handle as NamedPipeServerStream;
            if (server != null && server.IsConnected)
            {
                server.Disconnect();
            }
        }

        public static void Close(PipeStream handle)
        {
            handle.Dispose();
        }

        public static void WriteBytes(PipeStream handle, byte[] bytes)
        {
            handle.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
            handle.Write(bytes, 0, bytes.Length);
            handle.Flush();
        }

        /// <summary>
        /// Reads one message. Throws when the other end has closed the pipe or the message is longer
        /// than maxReadBytes.
        /// </summary>
        public static byte[] ReadBytes(PipeStream handle, int maxReadBytes)
        {
            int length = BitConverter.ToInt32(ReadExactly(handle, 4), 0);
            if (length < 0 || length > maxReadBytes)
            {
                throw new NamedPipeIOException(string.Format("Message of {0} bytes exceeds the limit of {1} bytes.", length, maxReadBytes), 0, true);
            }
            return ReadExactly(handle, length);
        }

        public static void WriteString(PipeStream handle, string text)
        {
            WriteBytes(handle, Encoding.UTF8.GetBytes(text));
        }

        public static string ReadString(PipeStream handle, int maxReadBytes)
        {
            return Encoding.UTF8.GetString(ReadBytes(handle, maxReadBytes));
        }

        private static byte[] ReadExactly(PipeStream handle, int count)
        {
            var buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = handle.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    // The other end has gone: a server instance drops the connection, so it is no
                    // longer alive. It is not closed, which would also stop the pipe listening.
                    Disconnect(handle);
                    throw new NamedPipeIOException("The pipe has been closed.", 109, true);
                }
                offset += read;
            }
            return buffer;
        }
    }
}
