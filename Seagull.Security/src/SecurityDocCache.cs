/*
 * Keeps the last loaded security XML document and reloads it only after a change signal. A counter
 * starts at 1 so that the first request loads. File watcher events, a newer database write time
 * seen by PollDatabase, and Invalidate each add one to it. GetUpdatedDocument returns the cached
 * document while the counter is zero; otherwise Update reloads under a lock and subtracts only the
 * count it observed, so signals that arrive during a reload cause another pass.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Seagull.BtSystem.UI;
using Seagull.BtSystem.Support;
using Seagull.Security.Properties;

namespace Seagull.Security
{
    internal class SecurityDocCache
    {
        public delegate void UpdateHandler();

        private DateTime _databaseLastUpdateTime = new DateTime(0);
        private volatile SecurityXmlDoc _cachedDoc = null;
        private FileSystemWatcher watcher;

        private long _readyToUpdate = 1;
        private Object _lock = new Object();

        public SecurityDocCache(StorageManager storage)
        {
            try
            {
                // Any failure to obtain the watcher shows error messages (failures while showing
                // them are ignored) and rethrows with the original exception attached. A
                // FileNotFoundException reaching the outer handler exits the process on higher
                // licensing editions.
                try
                {
                    watcher = storage.GetLocalFileUpdateWatcher();
                }
                catch (Exception e)
                {
                    string errMsg = Seagull.Security.Properties.Resources.ResourceManager.GetString("ErrorNotRegistered");
                    try
                    {
                        MessageBox.Show(errMsg);
                        SeagullMessage.Show(SeagullMessage.MsgNum.ErrorAccessSecurityXML);
                    }
                    catch { }

                    throw new Exception(errMsg, e);
                }
                watcher.Changed += OnLocalSecurityFileChanged;
            }
            catch (FileNotFoundException)
            {
                if (BarTenderLicensingRegistryInfo.Edition >= BarTenderEdition.EnterpriseAutomation)
                {
                    SeagullMessage.Show((Form)null, SeagullMessage.MsgNum.ErrorSecuritySettingsNotFound, new string[0]);
                    Environment.Exit(1165);
                }
            }

            // The stored write time starts at zero, so any nonzero database write time seen here
            // counts as one change.
            PollDatabase();
        }

        public void PollDatabase()
        {
            String errMsg = null;

            if (SystemDatabase.CanConnect(ref errMsg))
            {
                // Each newer write time adds one signal; seeing the same time again adds nothing.
                if (SystemDatabase.GetLastSecurityWriteTime() > _databaseLastUpdateTime)
                {
                    _databaseLastUpdateTime = SystemDatabase.GetLastSecurityWriteTime();
                    Interlocked.Increment(ref _readyToUpdate);
                }
            }
        }

        private void OnLocalSecurityFileChanged(object sender, FileSystemEventArgs e)
        {
            Interlocked.Increment(ref _readyToUpdate);
        }

        /// <summary>
        /// Signals that this process has just written the settings, so the next request reloads.
        /// </summary>
        public void Invalidate()
        {
            Interlocked.Increment(ref _readyToUpdate);
        }

        public SecurityXmlDoc GetUpdatedDocument(ref bool updated)
        {
            updated = false;
            Thread.MemoryBarrier();
            // The fast path takes no lock; the barrier makes the latest counter value visible
            // before the check.
            return (_readyToUpdate == 0) ? _cachedDoc : Update(ref updated);
        }

        private SecurityXmlDoc Update(ref bool updated)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_lock, ref lockTaken);
                // Example: the counter reads 2, a watcher event during the reload makes it 3,
                // subtracting 2 leaves 1, and a second reload runs.
                while (_readyToUpdate > 0)
                {
                    Thread.MemoryBarrier();
                    long resetCounter = _readyToUpdate;
                    Thread.MemoryBarrier();
                    SecurityXmlDoc securityXMLDoc = SecurityManager.Storage.GetSecurityXmlDocument();
                    SecurityManager.RefreshDynamicPermissions(true);
                    SecurityManager.Dynamic.UpdateUserPermissions(securityXMLDoc);
                    Thread.MemoryBarrier();
                    _cachedDoc = securityXMLDoc;
                    Interlocked.Add(ref _readyToUpdate, -resetCounter);
                    updated = true;
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(_lock);
            }
            return _cachedDoc;
        }
    }
}
