using System;
using System.Collections.Specialized;

namespace Maestro.Library.Scripting
{
    /// <summary>
    /// An XML print script as sent to a computer's print manager.
    /// </summary>
    public class XScript
    {
        public XScript(string script)
        {
            Script = script;
        }

        public string Script { get; private set; }
    }

    /// <summary>
    /// The outcome of one script on one computer: its exception (null on success) and output values.
    /// </summary>
    public class PrintScriptResult
    {
        public PrintScriptResult(string computerName, object scriptTag, Exception exception, StringDictionary scriptOutput)
        {
            ComputerName = computerName;
            ScriptTag = scriptTag;
            Exception = exception;
            ScriptOutput = scriptOutput;
        }

        public string ComputerName { get; private set; }
        public object ScriptTag { get; private set; }
        public Exception Exception { get; private set; }
        public StringDictionary ScriptOutput { get; private set; }
    }
}
