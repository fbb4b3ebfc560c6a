using System;

namespace Seagull.Scripting
{
    /// <summary>
    /// Exception type for errors from the code engine.
    /// </summary>
    public class CodeEngineException : Exception
    {
        /// <summary>
        /// Raised for run-time problems in the engine, such as running before a successful compile
        /// or a missing class or method.
        /// </summary>
        public CodeEngineException(string message) : base(message) { }
    }
}
