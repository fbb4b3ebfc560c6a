using System;
using System.IO.Pipes;

namespace Seagull.Framework.IPC.NamedPipes
{
    /// <summary>
    /// One end of a named pipe. Read and Write move whole messages; Connect and Close are done by
    /// the server and client classes.
    /// </summary>
    public abstract class BasePipeConnection : IDisposable
    {
        protected string _name;
        protected PipeStream _handle;
        protected int _maxReadBytes;
        private bool _disposed;

        public string Name { get { return _name; } }

        /// <summary>
        /// Listening is a server instance waiting for its client.
        /// </summary>
        public InterProcessConnectionState State
        {
            get
            {
                if (_disposed) { return InterProcessConnectionState.Closed; }
                if (_handle == null) { return InterProcessConnectionState.NotSet; }
                if (_handle.IsConnected) { return InterProcessConnectionState.Connected; }
                return _handle is NamedPipeServerStream && _handle.CanRead ? InterProcessConnectionState.Listening : InterProcessConnectionState.Closed;
            }
        }

        /// <summary>
        /// True while the pipe is open and the other end is connected.
        /// </summary>
        public bool IsAlive
        {
            get { return !_disposed && _handle != null && _handle.IsConnected; }
        }

        public abstract void Connect();

        public abstract void Close();

        public string Read()
        {
            CheckIfDisposed();
            return NamedPipeWrapper.ReadString(_handle, _maxReadBytes);
        }

        public byte[] ReadBytes()
        {
            CheckIfDisposed();
            return NamedPipeWrapper.ReadBytes(_handle, _maxReadBytes);
        }

        public void Write(string text)
        {
            CheckIfDisposed();
            NamedPipeWrapper.WriteString(_handle, text);
        }

        public void WriteBytes(byte[] bytes)
        {
            CheckIfDisposed();
            NamedPipeWrapper.WriteBytes(_handle, bytes);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                if (_handle != null)
                {
                    _handle.Dispose();
                }
                _disposed = true;
            }
        }

        protected void CheckIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }
}
