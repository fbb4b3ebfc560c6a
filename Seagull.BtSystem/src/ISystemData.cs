using System;
using System.Data;

namespace Seagull.BtSystem
{
    /// <summary>
    /// Named data blobs kept by the System Database service (the server side is
    /// Seagull.BtSystem.Server.SystemData).
    /// </summary>
    public interface ISystemData
    {
        byte[] GetData(string name, object data = null);
        bool SaveData(string name, byte[] value, object data = null);
        bool CanConnect(ref string errMsg, object data = null);
        DateTime GetLastWriteTime(string name);
    }

    /// <summary>
    /// Security events written to the System Database log.
    /// </summary>
    public interface ISecurityLog
    {
        void LogSecurityEvent(SecurityEvent securityEvent, int permission, int application, string user,
                              bool overridePrompt, bool signaturePrompt, string promptUser);
    }

    /// <summary>
    /// Queries against the System Database tables.
    /// </summary>
    public interface IQuery
    {
        void FillTables(ref DataSet dataSet);
        DataTable ExecuteQuery(string query);
    }

    public enum SecurityEvent
    {
        CheckCredentialsPass,
        CheckCredentialsFail,
        OverrideCredentialsPass,
        SignatureCredentialsPass
    }
}
