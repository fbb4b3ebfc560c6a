/*
 * Static access point to the security settings held by a local server service. One stateless
 * connection to localhost is created on first use, over TCP or the local channel depending on
 * ConnectTcp, and then reused; each call fetches the data service it needs from it. Settings are
 * stored as UTF-16 bytes under one fixed name. Most reads swallow errors and return null, false or
 * a zero time, while GetISystemData throws when no data service is available.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using Seagull.BtSystem;
using Seagull.BtSystem.Client;
using Seagull.BtSystem.Network;
using Seagull.BtSystem.Support;
using Seagull.Security.Properties;


namespace Seagull.Security
{
    public static class SystemDatabase
    {
        private const string SecuritySettingsName = "Security";
        private const string LocalHost = "localhost";

        static bool _connectTcp = false;

        static ServerStatelessConnection _bssConnection = null;
        /// <summary>
        /// Built once and then kept, so ConnectTcp must be set before first use. If connecting
        /// throws, the field stays null and the next access tries again.
        /// </summary>
        static ServerStatelessConnection BssConnection
        {
            get
            {
                if (_bssConnection == null)
                {
                    ServerStatelessConnection connection = new ServerStatelessConnection(new Peer(LocalHost));
                    if (_connectTcp)
                    {
                        connection.Connect();
                    }
                    else
                    {
                        connection.ConnectLocal();
                    }
                    _bssConnection = connection;
                }

                return _bssConnection;
            }
        }

        static bool? _configured = null;
        /// <summary>
        /// Queries the service on every read. On failure the previous value stays, and after
        /// Refresh that value is null, which reads as not configured.
        /// </summary>
        public static bool Configured
        {
            get
            {
                try
                {
                    BssConnection.GetConnectionString(out _configured);
                }
                catch
                {
                }

                return (_configured == true && _configured.HasValue);
            }
        }

        public static bool HasSettings
        {
            get
            {
                bool hasSettings = false;
                try
                {
                    // Any returned byte array counts as settings, even an empty one; connection
                    // errors read as false.
                    hasSettings = (null != GetSecurityXmlBytes());
                }
                catch
                {
                }

                return hasSettings;
            }
        }

        public static bool ConnectTcp
        {
            get => _connectTcp;
            set => _connectTcp = value;
        }

        /// <summary> Returns the settings in the XmlDocument.  If no xml is found, null is returned. </summary>
        public static string GetSecurityXml()
        {
            try
            {
                // A null result from the service makes GetString throw; the exception is caught
                // and null is returned.
                return Encoding.Unicode.GetString(GetSecurityXmlBytes());
            }
            catch
            {
            }

            return null;
        }

        public static void SaveSecurityXml(string xml)
        {
            ISystemData data = GetISystemData();
            if (data != null)
            {
                // Encoded as UTF-16 to match the decoding in GetSecurityXml; a null xml throws.
                byte[] bytes = Encoding.Unicode.GetBytes(xml);
                data.SaveData(SecuritySettingsName, bytes);
            }
        }

        /// <summary>
        /// Any exception, including a missing data service, becomes false, with its message placed
        /// in errMsg.
        /// </summary>
        public static bool CanConnect(ref string errMsg)
        {
            bool ret = false;
            try
            {
                ISystemData dataService = GetISystemData();
                ret = dataService.CanConnect(ref errMsg);
            }
            catch (Exception e)
            {
                errMsg = e.Message;
            }
            return ret;
        }

        public static DateTime GetLastSecurityWriteTime()
        {
            // Returns zero ticks on failure, which is never newer than the time PollDatabase has
            // stored.
            DateTime lastWriteTime = new DateTime(0);
            try
            {
                ISystemData data = GetISystemData();
                if (data != null)
                {
                    lastWriteTime = data.GetLastWriteTime(SecuritySettingsName);
                }
            }
            catch { }
            return lastWriteTime;
        }

        public static void Refresh()
        {
            // Clears only the cached configured flag; the connection is kept.
            _configured = null;
        }

        #region Obsolete methods
        [Obsolete("Use LogSecurityEvent(SecurityEvent, SecurityPermission, String, Boolean, Boolean, String)")]
        public static void LogSecurityEvent(SecurityBase.Credentials credentialsType, bool hasPermission, SecurityPermission permission, String user, Boolean overridePrompt, Boolean signaturePrompt, String promptUser)
        {
            SecurityEvent securityEvent;
            // Only Check distinguishes pass from fail. Override and Signature always log a pass,
            // and any other kind logs a check failure.
            switch (credentialsType)
            {
                case SecurityBase.Credentials.Check:
                    securityEvent = (hasPermission) ? SecurityEvent.CheckCredentialsPass : SecurityEvent.CheckCredentialsFail;
                    break;
                case SecurityBase.Credentials.Override:
                    securityEvent = SecurityEvent.OverrideCredentialsPass;
                    break;
                case SecurityBase.Credentials.Signature:
                    securityEvent = SecurityEvent.SignatureCredentialsPass;
                    break;
                default:
                    securityEvent = SecurityEvent.CheckCredentialsFail;
                    break;
            }
            LogSecurityEvent(securityEvent, permission, user, overridePrompt, signaturePrompt, promptUser);
        }

        [Obsolete]
        public static void LogSecurityEvent(SecurityEvent securityEvent, SecurityPermission action, String user, Boolean overridePrompt, Boolean signaturePrompt, String promptUser)
        {
            // Logs nothing unless the logging feature is licensed; service errors are ignored.
            if (Licensing.IsFeatureLicensed(Licensing.SecurityFeature.Logging))
            {
                try
                {
                    ISecurityLog securityLog = BssConnection.GetDataService<ISecurityLog>();
                    securityLog.LogSecurityEvent(securityEvent, (int)action, (int)SecurityManager.GetSecurityApplication(action), user, overridePrompt, signaturePrompt, promptUser);
                }
                catch { }
            }
        }

        [Obsolete]
        public static void FillTables(ref DataSet dataSet)
        {
            try
            {
                IQuery query = BssConnection.GetDataService<IQuery>();
                query.FillTables(ref dataSet);
            }
            catch { }
        }
        #endregion

        [Obsolete]
        public static int GetLastLibFileStateLastUpdate()
        {
            int lastUpdate;
            try
            {
                IQuery query = BssConnection.GetDataService<IQuery>();
                // Reads the newest FileStateID. An empty table or a non-int value throws, and the
                // method yields Int32.MinValue.
                DataTable libFileStates = query.ExecuteQuery("select top 1 FileStateID from LibFileStates ORDER BY FileStateID DESC");
                lastUpdate = (libFileStates.Rows[0][0] as int?).Value;
            }
            catch
            {
                lastUpdate = Int32.MinValue;
            }
            return lastUpdate;
        }

        /// <summary> Returns the settings in the Xml </summary>
        private static byte[] GetSecurityXmlBytes()
        {
            byte[] bytes = null;

            ISystemData data = GetISystemData();
            if (data != null)
            {
                bytes = data.GetData(SecuritySettingsName);
            }
            return bytes;
        }

        /// <summary>
        /// Returns a reference to the ISystemData interface.  
        /// </summary>
        private static ISystemData GetISystemData()
        {
            ISystemData data = null;

            try
            {
                // Errors here are swallowed and replaced by an exception with a localized message,
                // so callers get either a service or an exception.
                data = BssConnection.GetDataService<ISystemData>();
            }
            catch {}

            if (data == null)
            {
                throw new Exception(Resources.DatabaseBssConnectFail);
            }

            return data;
        }
    }
}
