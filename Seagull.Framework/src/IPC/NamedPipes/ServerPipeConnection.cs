namespace Seagull.Framework.IPC.NamedPipes
{
    /// <summary>
    /// Server pipe connection class
    /// </summary>
    public sealed class ServerPipeConnection : BasePipeConnection
    {
        /// <summary>
        /// This class constructor will create a new instance of PipeConnection class
        /// Using this constructor will make the pipe non-secure.
        /// </summary>
        /// <param name="name">Pipe name</param>
        /// <param name="outBuffer">Output buffer size</param>
        /// <param name="inBuffer">Input buffer size</param>
        /// <param name="maxReadBytes">Maximum read byte size</param>
        public ServerPipeConnection(string name, uint outBuffer, uint inBuffer, int maxReadBytes)
        {
            // Same as the five-argument constructor with secure passed as true to Create.
            _name = name;
            _handle = NamedPipeWrapper.Create(name, outBuffer, inBuffer, true);
            _maxReadBytes = maxReadBytes;
        }

        /// <summary>
        ///  This class constructor will create a new instance of PipeConnection class
        ///  Specifiyng the value of the secure parameter will determine wether the created
        ///  pipe is secure or not.
        /// </summary>
        /// <param name="name">Pipe name</param>
        /// <param name="outBuffer">Output buffer size</param>
        /// <param name="inBuffer">Input buffer size</param>
        /// <param name="maxReadBytes">Maximum read byte size</param>
        /// <param name="secure">true if the pipe is secure; otherwise false.</param>
        public ServerPipeConnection(string name, uint outBuffer, uint inBuffer, int maxReadBytes, bool secure)
        {
            _name = name;
            // The handle is created here, so the pipe exists once construction returns;
            // maxReadBytes is only stored.
            _handle = NamedPipeWrapper.Create(name, outBuffer, inBuffer, secure);
            _maxReadBytes = maxReadBytes;
        }

        #region Connection class overrides

        /// <summary>
        /// Opens named pipe and connects it to a client.
        /// </summary>
        public override void Connect()
        {
            // Disposal is checked before the handle is handed to the wrapper.
            CheckIfDisposed();
            NamedPipeWrapper.Connect(this._handle);
        }

        /// <summary>
        /// Disconnects a client
        /// </summary>
        public void Disconnect()
        {
            CheckIfDisposed();
            // Disconnect drops the current client, while Close acts on the handle itself.
            NamedPipeWrapper.Disconnect(this._handle);
        }

        /// <summary>
        /// Closes the pipe connection
        /// </summary>
        public override void Close()
        {
            CheckIfDisposed();
            NamedPipeWrapper.Close(this._handle);
        }
        #endregion
    }
}
