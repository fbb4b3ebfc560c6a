/*
 * Signals a failure with an integration file and writes an error to a log shared by all instances
 * as it is built. Constructors given a message log it, while the parameterless one logs nothing.
 */
using System;
using Seagull.Framework.Logging;

namespace Seagull.Integrations
{
    /// <summary>
    /// Exception for integrations files.
    /// </summary>
    class IntegrationFileException : Exception
    {
        static Log _log = new Log();

        public IntegrationFileException() : base() { }

        public IntegrationFileException(string message) : base(message)
        {
            _log.Error(message);
        }

        public IntegrationFileException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Combines the message and the inner exception's message into one error entry.
            _log.Error("{0}: {1}", message, innerException.Message);
        }
    }
}
