// Stands in for the part of the embedded OpenPop.NET copy that the tree lacks: the error a POP3 server answers with.
using System;

namespace OpenPop.Pop3.Exceptions
{
    /// <summary>The server answered a command with -ERR.</summary>
    public class PopServerException : PopClientException
    {
        public PopServerException(string message) : base(message) { }

        public PopServerException(string message, Exception innerException) : base(message, innerException) { }
    }
}
