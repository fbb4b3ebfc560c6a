// Example host for the installer's managed custom actions (026 ManagedRegistration, 027 ManagedUserSettings).
// Windows Installer is the real host: it starts an action through the WiX DTF proxy, which calls back into the
// installer for every session call. This program does the installer's part of that exchange through DTF's own
// entry point (CustomActionProxy.InvokeCustomAction and its remote-call callback), holding the session's
// properties and its Feature table in memory, so the actions run with the real Session type and no msi.dll.
// Calls DTF makes straight to msi.dll (e.g. ProductInstallation.GetRelatedProducts) fail as on a machine
// without Windows Installer.
//
// Usage: CustomActionHost.exe <Action> [NAME=value ...] [Feature:NAME[=State] ...]
// <Action> is a name from CustomActionHost.exe.config (the CustomAction.config the installer package carries).
// Prints each log line as "Log: ...", then "Property NAME=value" for every property the action set,
// "Feature NAME=State" for every feature state it requested, and "Result: <code>"; exits with that code.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Deployment.WindowsInstaller;

namespace CustomActionHost
{
    internal static class Program
    {
        private const int SessionHandle = 1, DatabaseHandle = 2;
        private const int VtEmpty = 0, VtNull = 1, VtI4 = 3, VtLpwstr = 31;
        private static readonly int FieldSize = 2 * IntPtr.Size;

        private static readonly Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.Ordinal);
        private static readonly Dictionary<string, InstallState> Features = new Dictionary<string, InstallState>(StringComparer.Ordinal);
        private static readonly Dictionary<int, object> Handles = new Dictionary<int, object>();
        private static readonly List<string> Changed = new List<string>();
        private static int _nextHandle = 10;
        private static readonly IntPtr _response = Marshal.AllocHGlobal(4 * FieldSize);
        private static Delegate _callback;

        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: CustomActionHost.exe <Action> [NAME=value ...] [Feature:NAME[=State] ...]");
                return 1;
            }
            for (int i = 1; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                string name = eq < 0 ? args[i] : args[i].Substring(0, eq), value = eq < 0 ? "" : args[i].Substring(eq + 1);
                if (name.StartsWith("Feature:"))
                    Features[name.Substring(8)] = value.Length == 0 ? InstallState.Unknown : (InstallState)Enum.Parse(typeof(InstallState), value);
                else
                    Properties[name] = value;
            }
            for (int i = 0; i < 4; i++)
                Marshal.WriteInt32(_response, i * FieldSize, VtEmpty);
            // The proxy and its callback type are internal to DTF: the installer's native side reaches them by
            // name, and so does this host. The callback is Invoke: function id, request fields, response fields.
            Type proxy = typeof(Session).Assembly.GetType("Microsoft.Deployment.WindowsInstaller.CustomActionProxy");
            _callback = Delegate.CreateDelegate(typeof(Session).Assembly.GetType("Microsoft.Deployment.WindowsInstaller.MsiRemoteInvoke"),
                typeof(Program).GetMethod("Invoke", BindingFlags.NonPublic | BindingFlags.Static));
            int result = (int)proxy.GetMethod("InvokeCustomAction").Invoke(null, new object[] { SessionHandle, args[0], Marshal.GetFunctionPointerForDelegate(_callback) });
            foreach (string name in Changed)
                Console.WriteLine(Properties.ContainsKey(name) ? "Property " + name + "=" + Properties[name] : "Feature " + name.Substring(8) + "=" + Features[name.Substring(8)]);
            Console.WriteLine("Result: " + result);
            return result;
        }

        /// <summary>
        /// Answers one session call; the reply's field 0 is the call's return value, the others its outputs.
        /// </summary>
        private static void Invoke(int id, IntPtr request, out IntPtr response)
        {
            for (int i = 0; i < 4; i++)
                WriteField(i, VtEmpty, IntPtr.Zero);
            response = _response;
            int result = 0;
            switch ((RemoteId)id)
            {
                case RemoteId.MsiGetProperty:
                    string value;
                    WriteString(1, Properties.TryGetValue(ReadString(request, 1), out value) ? value : "");
                    break;
                case RemoteId.MsiSetProperty:
                    Properties[ReadString(request, 1)] = ReadString(request, 2) ?? "";
                    MarkChanged(ReadString(request, 1));
                    break;
                case RemoteId.MsiGetFeatureState:
                    InstallState state;
                    if (!Features.TryGetValue(ReadString(request, 1), out state))
                        result = 1606; // ERROR_UNKNOWN_FEATURE
                    WriteInt(1, (int)InstallState.Absent);
                    WriteInt(2, (int)state);
                    break;
                case RemoteId.MsiSetFeatureState:
                    string feature = ReadString(request, 1);
                    if (!Features.ContainsKey(feature))
                        result = 1606;
                    else
                    {
                        Features[feature] = (InstallState)ReadInt(request, 2);
                        MarkChanged("Feature:" + feature);
                    }
                    // DTF frees request field 2 (here the state, not a string) after this call: zero is left alone.
                    Marshal.WriteIntPtr(request, 2 * FieldSize + IntPtr.Size, IntPtr.Zero);
                    break;
                case RemoteId.MsiCreateRecord:
                    result = NewHandle(new string[ReadInt(request, 0) + 1]);
                    break;
                case RemoteId.MsiRecordSetString:
                    string[] fields = (string[])Handles[ReadInt(request, 0)];
                    fields[ReadInt(request, 1)] = ReadString(request, 2);
                    break;
                case RemoteId.MsiRecordGetString:
                    WriteString(1, ((string[])Handles[ReadInt(request, 0)])[ReadInt(request, 1)] ?? "");
                    break;
                case RemoteId.MsiRecordGetFieldCount:
                    result = ((string[])Handles[ReadInt(request, 0)]).Length - 1;
                    break;
                case RemoteId.MsiProcessMessage:
                    Console.WriteLine("Log: " + ((string[])Handles[ReadInt(request, 2)])[0]);
                    break;
                case RemoteId.MsiGetActiveDatabase:
                    result = DatabaseHandle;
                    break;
                case RemoteId.MsiDatabaseOpenView:
                    // The session's database holds one table, Feature, as the actions read it.
                    if (ReadString(request, 1) != "SELECT `Feature` FROM `Feature`")
                        result = 1615; // ERROR_BAD_QUERY_SYNTAX
                    else
                        WriteInt(1, NewHandle(new List<string>(Features.Keys).GetEnumerator()));
                    break;
                case RemoteId.MsiViewFetch:
                    List<string>.Enumerator rows = (List<string>.Enumerator)Handles[ReadInt(request, 0)];
                    if (rows.MoveNext())
                        WriteInt(1, NewHandle(new[] { null, rows.Current }));
                    else
                        result = 259; // ERROR_NO_MORE_ITEMS
                    Handles[ReadInt(request, 0)] = rows;
                    break;
                case RemoteId.MsiCloseHandle:
                    Handles.Remove(ReadInt(request, 0));
                    break;
                case RemoteId.MsiGetMode:
                case RemoteId.MsiViewExecute:
                    break;
                default:
                    result = 1; // ERROR_INVALID_FUNCTION: this host answers only the calls above.
                    Console.WriteLine("Log: unsupported installer call " + (RemoteId)id);
                    break;
            }
            WriteInt(0, result);
        }

        private static void MarkChanged(string name)
        {
            if (!Changed.Contains(name))
                Changed.Add(name);
        }

        private static int NewHandle(object value)
        {
            Handles[++_nextHandle] = value;
            return _nextHandle;
        }

        private static int ReadInt(IntPtr buffer, int field)
        {
            return Marshal.ReadInt32(buffer, field * FieldSize + IntPtr.Size);
        }

        private static string ReadString(IntPtr buffer, int field)
        {
            return Marshal.ReadInt32(buffer, field * FieldSize) == VtNull ? null : Marshal.PtrToStringUni(Marshal.ReadIntPtr(buffer, field * FieldSize + IntPtr.Size));
        }

        private static void WriteInt(int field, int value)
        {
            WriteField(field, VtI4, new IntPtr(value));
        }

        private static void WriteString(int field, string value)
        {
            WriteField(field, VtLpwstr, Marshal.StringToHGlobalUni(value));
        }

        private static void WriteField(int field, int type, IntPtr data)
        {
            // A string written by the previous reply is freed once it has been read.
            if (Marshal.ReadInt32(_response, field * FieldSize) == VtLpwstr)
                Marshal.FreeHGlobal(Marshal.ReadIntPtr(_response, field * FieldSize + IntPtr.Size));
            Marshal.WriteInt32(_response, field * FieldSize, type);
            Marshal.WriteIntPtr(_response, field * FieldSize + IntPtr.Size, data);
        }

        /// <summary>
        /// The numbers of the session calls DTF sends to its host.
        /// </summary>
        private enum RemoteId
        {
            MsiCloseHandle = 1, MsiCreateRecord = 2, MsiDatabaseOpenView = 5, MsiGetActiveDatabase = 10,
            MsiGetFeatureState = 13, MsiGetMode = 17, MsiGetProperty = 18, MsiProcessMessage = 22,
            MsiRecordGetFieldCount = 25, MsiRecordGetString = 27, MsiRecordSetString = 32, MsiSetFeatureState = 36,
            MsiSetProperty = 39, MsiViewExecute = 43, MsiViewFetch = 44
        }
    }
}
