/*
 * Uses the netapi32 share enumeration to test whether a server answers share queries and to list
 * its share names, and runs a delegate under a time limit. Both share methods get a native buffer
 * from NetShareEnum and free it with NetApiBufferFree in a finally block. EnumerateShareNames
 * walks that buffer as a packed array of SHARE_INFO_1 records. AsyncCall and AsyncCleanup share a
 * one-element object array, which the caller flags on timeout so the completion callback calls
 * EndInvoke.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;

namespace Seagull.Framework.Utility
{
    public class NetworkShareUtility
    {
        /// <summary>
        /// AsyncCall and AsyncCleanup use this nested delegate, so AsyncCleanup's cast only
        /// succeeds for it.
        /// </summary>
        public delegate R Func<T, R>(T param);

        protected const int MAX_PATH = 260;
        protected const int NO_ERROR = 0;

        protected const int ERROR_ACCESS_DENIED = 5;
        protected const int ERROR_WRONG_LEVEL = 124;
        protected const int ERROR_MORE_DATA = 234;
        protected const int ERROR_NOT_CONNECTED = 2250;

        /// <summary>
        /// Passed to NetShareEnum as the information level, and level 1 fills the SHARE_INFO_1
        /// records that EnumerateShareNames reads.
        /// </summary>
        protected const int UNIVERSAL_NAME_INFO_LEVEL = 1;
        protected const int MAX_SI50_ENTRIES = 20;

        public enum ShareType : int
        {
            // http://msdn.microsoft.com/en-us/library/dd434892.aspx
            Disk        = 0x0000000,
            Printer     = 0x0000001,
            Device      = 0x0000002,
            IPC         = 0x0000003,
            /// <summary>
            /// 0x80000000 exceeds int.MaxValue, so the unchecked cast stores it as int.MinValue.
            /// </summary>
            Special     = unchecked((int)0x80000000)
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        protected struct SHARE_INFO_1
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string NetName;
            public ShareType ShareType;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string Remark;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        protected struct SHARE_INFO_2
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string NetName;
            public ShareType ShareType;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string Remark;
            public Int32 Permissions;
            public Int32 MaxUsers;
            public Int32 CurrentUsers;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Path;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Password;
        }

        /// <summary>
        /// Both callers pass -1 for dwPrefMaxLen, so the API allocates one buffer large enough for
        /// all entries.
        /// </summary>
        [DllImport("netapi32", CharSet = CharSet.Unicode)]
        protected static extern int NetShareEnum(
            string lpServerName,
            int dwLevel,
            out IntPtr lpBuffer,
            // NOTE: must be of length MAX_PREFERRED_LENGTH
            int dwPrefMaxLen,
            out int entriesRead,
            out int totalEntries,
            ref int hResume
        );

        [DllImport("netapi32")]
        protected static extern int NetApiBufferFree(
            IntPtr lpBuffer
        );

        /// <summary>
        /// Returns true when the server lists at least one share or answers with access denied,
        /// since either reply shows it was reached; any other code or an exception gives false.
        /// </summary>
        public static bool HaveAccessToShare(string serverName)
        {
            bool b = false;

            // This 1 is passed in the level position, not as an entry count.
            const int EntriesToRead = 1; // requesting level 1 information
            int EntriesRead;
            int TotalEntries;
            int Resume = 0;
            IntPtr pBuffer = IntPtr.Zero;

            try
            {
                // Get Shares on Server
                int nRet = NetShareEnum(serverName, EntriesToRead, out pBuffer,
                    -1, out EntriesRead, out TotalEntries,
                    ref Resume);

                if ((nRet == NO_ERROR && EntriesRead > 0) ||
                    ERROR_ACCESS_DENIED == nRet)
                {
                    b = true;
                }
            }
            catch { }
            finally
            {
                // pBuffer starts at zero, so the free is skipped when the call throws before
                // setting it.
                if (IntPtr.Zero != pBuffer)
                {
                    NetApiBufferFree(pBuffer);
                }
            }

            return b;
        }

        public static List<string> EnumerateShareNames(string serverName, ShareType shareTypes, bool includeServerName = true)
        {
            IntPtr pBuffer = IntPtr.Zero;
            List<string> shareNames = new List<string>();

            // Surrounding backslashes are stripped, so \\srv becomes srv and the path built below
            // is \\srv\share. A null name throws here.
            serverName = serverName.Trim(new char[] { '\\' });

            try
            {
                int EntriesRead_TypedAs_Int32;
                int TotalEntries_TypedAs_Int32;
                int Resume = 0;

                int nRet = NetShareEnum(serverName, UNIVERSAL_NAME_INFO_LEVEL, out pBuffer,
                    -1, out EntriesRead_TypedAs_Int32, out TotalEntries_TypedAs_Int32, ref Resume);

                // Access Denied
                if (ERROR_ACCESS_DENIED == nRet)
                {
                    return shareNames;
                }

                if (nRet == NO_ERROR && EntriesRead_TypedAs_Int32 > 0)
                {
                    Type structType = typeof(SHARE_INFO_1);
                    int structSize = Marshal.SizeOf(structType);
                    int iStruct = 0;
                    Int64 itr = pBuffer.ToInt64();

                    while (iStruct < EntriesRead_TypedAs_Int32)
                    {
                        IntPtr pointer = new IntPtr(itr);

                        SHARE_INFO_1 shareStruct = (SHARE_INFO_1)(Marshal.PtrToStructure(pointer, structType));

                        // The type must equal shareTypes exactly, so a share whose type also
                        // carries the Special bit does not match Disk.
                        if (shareStruct.ShareType == shareTypes &&
                            !string.IsNullOrEmpty(shareStruct.NetName))
                        {
                            if (includeServerName)
                                shareNames.Add(string.Format(@"\\{0}\{1}", serverName, shareStruct.NetName));
                            else
                                shareNames.Add(shareStruct.NetName);
                        }

                        iStruct++;
                        itr += structSize;
                    }
                }
            }
            finally
            {
                if (IntPtr.Zero != pBuffer)
                {
                    NetApiBufferFree(pBuffer);
                }
            }
            return shareNames;
        }

        /// <summary>
        /// Runs the delegate on a thread-pool thread and waits up to timeOut. On success it returns
        /// the result through EndInvoke, which also rethrows the delegate's exception. Otherwise it
        /// returns default(R) and leaves the call running.
        /// </summary>
        public static R AsyncCall<T, R>(Func<T, R> functionToExcute, TimeSpan timeOut, T param)
        {
            // http://www.codeproject.com/csharp/performtimelimitedaction.asp
            object[] state = new object[] { false }; // Is cleanup needed?

            IAsyncResult result = functionToExcute.BeginInvoke(param, new
                AsyncCallback(AsyncCleanup<T, R>), state);

            // Wait for the WaitHandle to become signaled.
            if (result.AsyncWaitHandle.WaitOne(timeOut))
            {
                // Perform normal cleanup.
                return functionToExcute.EndInvoke(result);
            }
            else
            {
                // This thread doesn't wait any longer. Let the cleanup code handle the rest of the work.
                state[0] = true;
                // A timeout gives default(R), such as false or null, which cannot be told apart
                // from a real result of that value.
                return default(R);
            }
        }

        /// <summary>
        /// Runs when each AsyncCall delegate finishes. It calls EndInvoke only if the flag shows
        /// the caller stopped waiting, because otherwise the caller's own EndInvoke completes the
        /// call.
        /// </summary>
        private static void AsyncCleanup<T, R>(IAsyncResult result)
        {
            AsyncResult asyncResult = (AsyncResult)result;
            if (!(result.AsyncState is object[])) return;

            Object[] state = (object[])result.AsyncState;
            if (state.Length < 1) return;
            if (state[0].GetType() != typeof(bool)) return;
            bool cleanup = (bool)state[0];

            var executedMethod = asyncResult.AsyncDelegate as Func<T, R>;
            if (executedMethod != null)
            {
                // Cleanup only if the WaitHandle has timed out.
                if (cleanup)
                {
                    // Perform cleanup - you should always call EndInvoke.
                    try
                    {
                        // Exceptions from an abandoned call are swallowed, because no caller is
                        // left to receive them.
                        executedMethod.EndInvoke(result);
                    }
                    catch { }
                }
            }
        }
    }
}
