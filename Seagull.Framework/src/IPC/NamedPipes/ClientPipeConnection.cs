namespace Seagull.Framework.IPC.NamedPipes
{
    /// <summary>
    /// Client end of a named pipe.
    /// </summary>
    public sealed class ClientPipeConnection : BasePipeConnection
    {
        private const int DefaultMaxReadBytes = 65536;
        private const int ConnectTimeout = 5000;
        private readonly string _server;

        public ClientPipeConnection(string name) : this(name, ".")
        {
        }

        public ClientPipeConnection(string name, string server)
        {
            _name = name;
            _server = server;
            _maxReadBytes = DefaultMaxReadBytes;
        }

        /// <summary>
        /// Connects to a listening server, waiting up to five seconds for one.
        /// </summary>
        public override void Connect()
        {
            CheckIfDisposed();
            _handle = NamedPipeWrapper.ConnectToPipe(_name, _server, ConnectTimeout);
        }

        public override void Close()
        {
            CheckIfDisposed();
            Dispose();
        }
    }
}
