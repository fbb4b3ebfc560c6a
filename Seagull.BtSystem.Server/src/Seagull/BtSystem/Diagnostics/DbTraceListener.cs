/*
 * Sends trace output to the data service's remote message log as trace entries. Structured
 * messages arrive through TraceData or Write(object), which unpack a DataServiceTraceMessage. Text
 * arrives through TraceEvent, which files it under a fixed miscellaneous id and category. All of
 * these end in Write(MsgNum, category, severity, message). Each entry is stamped with a new Guid,
 * the service name, the server version fields and instance Guid from ServerState, and the current
 * process id.
 */
using System;
using System.Diagnostics;

using Seagull.BtSystem.Server;
using Seagull.BtSystem.Support;
using Seagull.BtSystem.BtStringResources;

namespace Seagull.BtSystem.Diagnostics
{
    public class DbTraceListener : System.Diagnostics.TraceListener
    {
        const string TypeIdMiscellaneous = "Miscellaneous";
        const string ResponseIdIgnore = "Ignore";

        #region Overrides

        /// <summary>
        /// Returning true lets the trace framework call this listener without taking its global
        /// lock.
        /// </summary>
        public override bool IsThreadSafe
        {
            get
            {
                return true;
            }
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, null, null, data, null))
                WriteLine(data);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Filter, source and id are not consulted; every event is logged under the
            // miscellaneous id and category.
            Write(MsgNum.ID_REMOTE_AGENT_LIBRARY_MISCELLANEOUS, TypeIdMiscellaneous, eventType, message);
        }

        public void Write(Support.MsgNum id, string category, TraceEventType severity, string message)
        {
            try
            {
                BtSystem.Server.MessageLog remoteConnection = BtSystem.Server.DataServiceSingleton.GetRemoteTraceMessageLog();
                // When no remote log is available, the message is dropped without error.
                if (remoteConnection != null)
                {
                    // Information, Warning and Verbose keep their names; every other severity,
                    // such as Critical or Start, is recorded as Error.
                    string sTraceType = "Error";
                    if (severity == System.Diagnostics.TraceEventType.Information)
                        sTraceType = "Information";
                    else if (severity == System.Diagnostics.TraceEventType.Warning)
                        sTraceType = "Warning";
                    else if (severity == System.Diagnostics.TraceEventType.Verbose)
                        sTraceType = "Verbose";

                    remoteConnection.LogTraceMessage(
                        Guid.NewGuid(),
                        message,
                        id,
                        sTraceType, category,
                        ResponseIdIgnore,
                        BtStrings.IDS_DATASERVICE_NAME,
                        Seagull.BtSystem.Server.ServerState.Version,
                        Seagull.BtSystem.Server.ServerState.VersionId,
                        Seagull.BtSystem.Server.ServerState.VersionMajor,
                        Seagull.BtSystem.Server.ServerState.VersionMinor,
                        Seagull.BtSystem.Server.ServerState.VersionBuild,
                        System.Diagnostics.Process.GetCurrentProcess().Id,
                        Seagull.BtSystem.Server.ServerState.InstanceGuid);

                }
            }
            catch (Exception ex)
            {
                // Any failure in reaching or writing to the remote log is traced with the
                // cannot-connect message instead of being thrown to the caller.
                string msg = String.Format(BtStrings.IDS_CANNOT_CONNECT_TO, BtStrings.IDS_DATASERVICE_NAME);
                DataServiceTrace.TraceErrorNoDb(MsgNum.ID_REMOTE_WRITE, msg, ex);
            }
        }

        /// <summary>
        /// Plain string writes, including those routed here by WriteLine(string), produce no log
        /// entry.
        /// </summary>
        public void Write(string message, string category)
        {
        }

        public override void Write(string message)
        {
        }

        public override void Write(object message)
        {
            // A null message casts to null and is skipped by the check below.
            DataServiceTraceMessage traceMessage = (DataServiceTraceMessage) message;

            if (traceMessage != null)
            {
                Write(traceMessage.Id, traceMessage.Category, traceMessage.Severity, traceMessage.Message);
            }
        }

        public override void WriteLine(string message)
        {
            Write(message);
        }

        public override void WriteLine(object message)
        {
            Write(message);
        }

        #endregion
    }
}
