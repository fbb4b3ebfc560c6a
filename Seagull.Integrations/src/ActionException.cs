using System;

namespace Seagull.Integrations
{
    /// <summary>
    /// Raised by an action whose work failed (for example a socket error); the engine logs it and
    /// retries the action or ends the run with it.
    /// </summary>
    [Serializable]
    public class ActionException : Exception
    {
        public ActionException(string message) : base(message) { }

        public ActionException(string format, params object[] args) : base(string.Format(format, args)) { }

        public ActionException(string message, Exception innerException) : base(message, innerException) { }
    }
}
