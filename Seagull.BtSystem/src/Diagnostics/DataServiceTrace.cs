using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Diagnostics
{
    /// <summary>
    /// How much of a trace category goes to the database log and to the event log.
    /// </summary>
    public class TraceOptions
    {
        public TraceLevel DbTraceLevel { get; set; }
        public TraceLevel EventLogTraceLevel { get; set; }
    }

    /// <summary>
    /// A traced message handed to the trace listeners (the database's is DbTraceListener).
    /// </summary>
    public class DataServiceTraceMessage
    {
        public MsgNum Id { get; set; }
        public string Category { get; set; }
        public TraceEventType Severity { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1} [{2}] {3}", Severity, (int)Id, Category, Message);
        }
    }

    /// <summary>
    /// The service's tracing. A message at or above a category's database level goes to the trace
    /// listeners as a DataServiceTraceMessage (the database listener logs it); at or above its
    /// event-log level it is written to the service's event log, which here is the standard error
    /// stream. The *NoDb methods skip the database, for errors of the database path itself.
    /// </summary>
    public static class DataServiceTrace
    {
        public const string CategoryBtSystemService = "BarTender System Service";

        private static readonly TraceOptions s_defaultOptions = new TraceOptions { DbTraceLevel = TraceLevel.Warning, EventLogTraceLevel = TraceLevel.Error };
        private static readonly Dictionary<string, TraceOptions> s_options = new Dictionary<string, TraceOptions>
        {
            { "BarTender System Maintenance", new TraceOptions { DbTraceLevel = TraceLevel.Warning, EventLogTraceLevel = TraceLevel.Error } }
        };

        public static TraceOptions DefaultOptions { get { return s_defaultOptions; } }

        /// <summary>The options of a category, or null for a category that has none of its own.</summary>
        public static TraceOptions GetOptions(string category)
        {
            TraceOptions options;
            lock (s_options)
                return s_options.TryGetValue(category ?? string.Empty, out options) ? options : null;
        }

        /// <summary>The messages of an exception and its inner exceptions, joined.</summary>
        public static string ExceptionCompositeMessage(Exception ex)
        {
            var sb = new StringBuilder();
            for (; ex != null; ex = ex.InnerException)
            {
                if (sb.Length > 0)
                    sb.Append(" ");
                sb.Append(ex.Message);
            }
            return sb.ToString();
        }

        public static void TraceError(MsgNum id, string message, Exception ex) { Write(id, CategoryBtSystemService, TraceLevel.Error, Compose(message, ex), true); }
        public static void TraceError(MsgNum id, string category, string message) { Write(id, category, TraceLevel.Error, message, true); }
        public static void TraceError(MsgNum id, string category, string message, Exception ex) { Write(id, category, TraceLevel.Error, Compose(message, ex), true); }
        public static void TraceErrorNoDb(MsgNum id, string message) { Write(id, CategoryBtSystemService, TraceLevel.Error, message, false); }
        public static void TraceErrorNoDb(MsgNum id, string message, Exception ex) { Write(id, CategoryBtSystemService, TraceLevel.Error, Compose(message, ex), false); }
        public static void TraceWarning(MsgNum id, string category, string message) { Write(id, category, TraceLevel.Warning, message, true); }
        public static void TraceWarningNoDb(MsgNum id, string message) { Write(id, CategoryBtSystemService, TraceLevel.Warning, message, false); }
        public static void TraceWarningNoDb(MsgNum id, string category, string message) { Write(id, category, TraceLevel.Warning, message, false); }
        public static void TraceInformation(MsgNum id, string category, string message) { Write(id, category, TraceLevel.Info, message, true); }
        public static void TraceVerbose(MsgNum id, string category, string message) { Write(id, category, TraceLevel.Verbose, message, true); }

        /// <summary>Writes straight to the event log, whatever the levels.</summary>
        public static void TraceDataEventLog(MsgNum id, EventLogEntryType type, string message)
        {
            Console.Error.WriteLine("{0} {1}: {2}", type, (int)id, message);
        }

        private static string Compose(string message, Exception ex)
        {
            return ex == null ? message : message + " " + ExceptionCompositeMessage(ex);
        }

        private static void Write(MsgNum id, string category, TraceLevel level, string message, bool toDb)
        {
            TraceOptions options = GetOptions(category) ?? s_defaultOptions;
            TraceEventType type = level == TraceLevel.Error ? TraceEventType.Error : level == TraceLevel.Warning ? TraceEventType.Warning
                : level == TraceLevel.Info ? TraceEventType.Information : TraceEventType.Verbose;
            if (level <= options.EventLogTraceLevel)
                TraceDataEventLog(id, type == TraceEventType.Error ? EventLogEntryType.Error : type == TraceEventType.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information, message);
            if (toDb && level <= options.DbTraceLevel)
                Trace.WriteLine(new DataServiceTraceMessage { Id = id, Category = category, Severity = type, Message = message });
        }
    }
}
