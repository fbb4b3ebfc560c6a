using System.IO;

namespace Seagull.Framework.IPC.NamedPipes
{
    /// <summary>
    /// A pipe operation failed. ErrorCode is the system error number; IsServerAvailable is false
    /// when the pipe could not be created or no server answered.
    /// </summary>
    public class NamedPipeIOException : IOException
    {
        public NamedPipeIOException(string message, int errorCode, bool isServerAvailable) : base(message)
        {
            ErrorCode = errorCode;
            IsServerAvailable = isServerAvailable;
        }

        public int ErrorCode { get; private set; }

        public bool IsServerAvailable { get; private set; }
    }
}
