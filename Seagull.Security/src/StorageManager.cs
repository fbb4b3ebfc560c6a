/*
 * Saves and loads the security settings document. It chooses among a database copy, a shared file
 * named in the settings, and a local file under the common application data folder, and keeps
 * cache files for the database and shared copies. Save writes to the configured store, copies the
 * text to the cache and local files, and for file or local storage leaves a small redirect
 * document in the database. GetSecurityXmlDocument reads in the reverse order, falling back to
 * allow-all or deny-all documents for Everyone. Access to the local files runs under a named mutex
 * and an impersonated account.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Seagull.Framework.Utility;
using SecurityStorageErrorHandling = Seagull.Security.SecurityStorageElement.ErrorHandlingOption;

namespace Seagull.Security
{
    internal class StorageManager
    {
        private class ImpersonateBTSecurityUser : AutoImpersonate
        {
            public ImpersonateBTSecurityUser()
                : base(PUA, GUID)
            {
            }
        }

        /// <summary>
        /// Waits for the mutex when it is constructed and releases it in Dispose. An
        /// AbandonedMutexException still means this thread now owns the mutex, so the exception is
        /// ignored and the wait counts as acquired.
        /// </summary>
        private class AutoMutex : IDisposable
        {
            private bool _disposed;

            private Mutex mutex;

            public AutoMutex(Mutex obj)
            {
                mutex = obj;
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }
            }

            ~AutoMutex()
            {
                Dispose();
            }

            public void Dispose()
            {
                if (!_disposed)
                {
                    // The flag is set before the release so that a second Dispose call does not
                    // release the mutex again.
                    _disposed = true;
                    mutex.ReleaseMutex();
                    GC.SuppressFinalize(this);
                }
            }
        }

        private const string PUA = "$BarTender_Security$";

        private const string GUID = "<impersonation-password>";

        private string _localFile;

        private string _dbFileCache;

        private string _sharedFileCache;

        private Mutex _xmlFile_mutex;

        /// <summary>
        /// The mutex is named and gives Everyone full control, so processes running under other
        /// accounts can open the same name and share one lock over the settings files.
        /// </summary>
        public StorageManager()
        {
            SecurityIdentifier identity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            MutexAccessRule rule = new MutexAccessRule(identity, MutexRights.FullControl, AccessControlType.Allow);
            MutexSecurity security = new MutexSecurity();
            security.AddAccessRule(rule);
            bool flag;
            _xmlFile_mutex = new Mutex(false, "Seagull.Security.StorageManager", out flag, security);

            string text = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // All three files live in a Seagull Security folder under the common application data
            // folder, which every user on the machine shares.
            _localFile = text + "\\Seagull Security\\SecuritySettings.xml";
            _dbFileCache = text + "\\Seagull Security\\databaseSecuritySettingsCache.xml";
            _sharedFileCache = text + "\\Seagull Security\\sharedFileSecuritySettingsCache.xml";
        }

        /// <summary>
        /// The document is serialized once and written according to its storage method. File writes
        /// the shared file, the shared cache and the local file, then a database stub. Database
        /// writes the database, its cache and the local file. Local writes the local file and the
        /// stub. Any other method saves nothing. The shared file and database writes are not
        /// wrapped in the mutex or in impersonation, and their exceptions reach the caller.
        /// </summary>
        public void Save(SecurityXmlDoc document)
        {
            switch (document.SecurityStorage.Method)
            {
                default:
                    return;

                case SecurityStorageElement.MethodOption.File:
                {
                    // remote file storage
                    Directory.CreateDirectory(Path.GetDirectoryName(document.SecurityStorage.FileName));
                    var xml = document.Serialize(true);
                    File.WriteAllText(document.SecurityStorage.FileName, xml);
                    // Write remote settings into cache
                    SaveCache(xml, _sharedFileCache);
                    // Write remote settings into security folder
                    OverwriteLocalWithNewRemoteSettings(xml);
                    // Write stub into database
                    WriteRedirectStubToDatabase(document.Security.SecurityEnabled);
                    break;
                }
                case SecurityStorageElement.MethodOption.Database:
                {
                    // remote database storage
                    var xml = document.Serialize(true);
                    SystemDatabase.SaveSecurityXml(xml);
                    // Write remote settings into cache
                    SaveCache(xml, _dbFileCache);
                    // Write remote settings into security folder
                    OverwriteLocalWithNewRemoteSettings(xml);
                    break;
                }
                case SecurityStorageElement.MethodOption.Local:
                {
                    // local storage
                    var xml = document.Serialize(true);
                    // Write local settings into security folder
                    SaveCache(xml, _localFile);
                    // Write stub into database
                    WriteRedirectStubToDatabase(document.Security.SecurityEnabled);
                    break;
                }
            }
        }

        /// <summary>
        /// When a database is configured, its document wins unless AlwaysDeferToLocalSecurity is
        /// set. If the database read fails, the database cache is used instead. A missing or
        /// unreadable cache, or a cache with Deny error handling, gives deny-all. A successful
        /// database read refreshes that cache.
        /// </summary>
        public SecurityXmlDoc GetSecurityXmlDocument()
        {
            SecurityXmlDoc denyAll;
            SecurityXmlDoc fallback;
            if (SystemDatabase.Configured)
            {
                var dbXml = SystemDatabase.GetSecurityXml();
                var doc = LoadXML(dbXml);
                if (doc == null)
                {
                    // Read from database failed, so get the cache.
                    var fromDbCache = LoadLocalSecurityXmlFile(_dbFileCache);
                    if (fromDbCache == null) 
                        return DenyAll();

                    doc = LoadXML(fromDbCache);
                    if (doc == null)
                        return DenyAll();
                    if (doc.SecurityStorage.ErrorHandling == SecurityStorageErrorHandling.Deny)
                        return DenyAll();

                    dbXml = fromDbCache;
                }
                else
                {
                    // Read from database was successful, cache off settings for future use.
                    SaveCache(dbXml, _dbFileCache);
                }

                if (!doc.Security.AlwaysDeferToLocalSecurity)
                {
                    return doc;
                }
                // When deferring to local settings, the database document is returned both if the
                // local file is unreadable and in every case that would otherwise deny all.
                fallback = doc;
                denyAll = doc;
            }
            else
            {
                // Without a database, a missing, empty or unreadable local file gives allow
                // defaults for Everyone. A failure of the shared file that the local settings
                // point to gives deny-all.
                fallback = CreateSecurityXml(true);
                denyAll = DenyAll();
            }

            string localSecurityXml = LoadLocalSecurityXmlFile(_localFile);
            SecurityXmlDoc localDoc = LoadXML(localSecurityXml);
            if (localDoc == null)
            {
                return fallback;
            }
            // Encryption keys from the local file fill in the fallback document only if it has no
            // keys of its own.
            CopyEncryptionKeys(localDoc, denyAll);
            switch (localDoc.SecurityStorage.Method)
            {
                default:
                    {
                        // Any method not listed below reads the shared file named by the local
                        // settings. This read does not take the mutex or the impersonated account.
                        // On success, the shared cache is refreshed.
                        string sharedSecurityXml = LoadSharedSecurityXml(localDoc.SecurityStorage.FileName);
                        SecurityXmlDoc sharedDoc = LoadXML(sharedSecurityXml);
                        if (sharedDoc != null)
                        {
                            SaveCache(sharedSecurityXml, _sharedFileCache);
                            CopyEncryptionKeys(localDoc, sharedDoc);
                            return sharedDoc;
                        }
                        // If the shared file fails, its cache is used, subject to the cache's own
                        // ErrorHandling. If the cache also fails, the deny fallback is returned.
                        sharedSecurityXml = LoadLocalSecurityXmlFile(_sharedFileCache);
                        sharedDoc = LoadXML(sharedSecurityXml);
                        if (sharedDoc == null)
                        {
                            return denyAll;
                        }
                        CopyEncryptionKeys(localDoc, sharedDoc);
                        return DenyOrUseCacheBasedOnErrorHandling(sharedDoc);
                    }
                case SecurityStorageElement.MethodOption.Unspecified:
                case SecurityStorageElement.MethodOption.Local:
                    return localDoc;
                // Local settings that point at database storage give denyAll: the database
                // document when deferring, or deny-all when no database is configured.
                case SecurityStorageElement.MethodOption.Database:
                    return denyAll;
            }
        }

        /// <summary>
        /// Creates an empty local settings file under the mutex if none exists, then returns a
        /// watcher that is already raising events for last-write changes to that one file.
        /// </summary>
        public FileSystemWatcher GetLocalFileUpdateWatcher()
        {
            return SafeExecuteImpersonated(() =>
            {
                using (new ImpersonateBTSecurityUser())
                {
                    using (new AutoMutex(_xmlFile_mutex))
                    {
                        if (!File.Exists(_localFile))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(_localFile));
                            File.WriteAllBytes(_localFile, new byte[0]);
                        }
                    }

                    return new FileSystemWatcher(Path.GetDirectoryName(_localFile), Path.GetFileName(_localFile))
                    {
                        NotifyFilter = NotifyFilters.LastWrite,
                        EnableRaisingEvents = true
                    };
                }
            });
        }

        /// <summary>
        /// Compares a path with the local settings path, ignoring case. No path normalization is
        /// done, so the two must be written the same way.
        /// </summary>
        public bool IsLocalSecurityFile(string file)
        {
            return file.EqualInvariantCultureIgnoreCase(_localFile);
        }

        /// <summary>
        /// When a database is configured, its document is replaced with a minimal one that keeps
        /// the Enabled flag as "True" or "False" and names Local storage with Cache error handling.
        /// The same text is written to the database cache.
        /// </summary>
        private void WriteRedirectStubToDatabase(bool securityEnabled)
        {
            if (SystemDatabase.Configured)
            {
                var xml = @"<?xml version='1.0' encoding='utf-8'?><Security Enabled='";
                xml += securityEnabled.ToString();
                xml += @"' Version='10.1'><SecurityStorage Method='Local' ErrorHandling='Cache'/><SecurityOptions AllowLoginOverride='False'/></Security>";
                xml.Replace('\'', '\"');
                SystemDatabase.SaveSecurityXml(xml);
                SaveCache(xml, _dbFileCache);
            }
        }

        private void OverwriteLocalWithNewRemoteSettings(string xml)
        {
            // Makes the local file match the remote document that was just saved.
            SaveCache(xml, _localFile);
        }

        /// <summary>
        /// Copies the keys and the encrypt-on-save flag only when the target has no keys, so a
        /// document with its own keys keeps them.
        /// </summary>
        private void CopyEncryptionKeys(SecurityXmlDoc from, SecurityXmlDoc to)
        {
            if (to.EncryptionKeys.Count == 0)
            {
                to.EncryptWhenSaving = from.EncryptWhenSaving;
                to.EncryptionKeys = from.EncryptionKeys;
            }
        }

        /// <summary>
        /// Reads a file under the mutex and the impersonated account. Like LoadSharedSecurityXml,
        /// it returns null when the file is missing, empty or unreadable.
        /// </summary>
        private string LoadLocalSecurityXmlFile(string file)
        {
            return SafeExecuteImpersonated(() =>
            {
                using (new AutoMutex(_xmlFile_mutex))
                {
                    using (new ImpersonateBTSecurityUser())
                    {
                        return LoadSharedSecurityXml(file);
                    }
                }
            });
        }

        /// <summary>
        /// Runs work on the current thread unless CLRImpersonate reports that impersonating again
        /// would fail. In that case, work runs on a task that first discards the impersonation it
        /// inherited, and the caller blocks until the result is ready. An exception from work is
        /// rethrown as the first inner exception of the flattened AggregateException.
        /// </summary>
        private TResult SafeExecuteImpersonated<TResult>(Func<TResult> work)
        {
            if (CLRImpersonate.WillFailToDoubleImpersonate())
            {
                using (var task = Task<TResult>.Factory.StartNew(() =>
                {
                    CLRImpersonate.ForceDiscardExternalImpersonation();
                    return work();
                }))
                {
                    try
                    {
                        return task.Result;
                    }
                    catch (AggregateException exception)
                    {
                        throw exception.Flatten().InnerException;
                    }
                }
            }

            //just do the work
            return work();
        }

        /// <summary>
        /// Reads the whole file as UTF-8. An empty file or any read error, including a missing
        /// file, gives null, so callers treat it like absent settings.
        /// </summary>
        private string LoadSharedSecurityXml(string file)
        {
            string result;
            try
            {
                var sharedSecurityXml = File.ReadAllText(file, Encoding.UTF8);
                if (sharedSecurityXml.Length == 0)
                {
                    result = null;
                }
                else
                {
                    result = sharedSecurityXml;
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Builds a document with a single entry for Everyone (well-known SID S-1-1-0). With
        /// defaultAllow, each application gets its default allow mask. Otherwise, each application
        /// gets a deny mask with all 32 bits set and an allow mask left at zero.
        /// </summary>
        private SecurityXmlDoc CreateSecurityXml(bool defaultAllow = true)
        {
            SecurityXmlDoc securityXmlDoc = new SecurityXmlDoc();
            UserRightElement userRightElement = new UserRightElement();

            var everyoneSidString = "S-1-1-0";
            SecurityIdentifier sid = new SecurityIdentifier(everyoneSidString);
            // Translate gives the account name in the system's language, so the dictionary key
            // used below can differ from one machine to another.
            NTAccount acct = sid.Translate(typeof(NTAccount)) as NTAccount;
                
            userRightElement.Name = acct.Value;
            userRightElement.SID = everyoneSidString;
            if (defaultAllow)
            {
                foreach (SecurityApplication application in SecurityManager.ApplicationNames.Keys)
                {
                    userRightElement.Application[application].Allow = SecurityManager.PermissionInfo.GetDefaultApplicationPermissions(application);
                }
                securityXmlDoc.UserRights.Add(userRightElement.Name, userRightElement);
                return securityXmlDoc;
            }
            foreach (SecurityApplication application in SecurityManager.ApplicationNames.Keys)
            {
                userRightElement.Application[application].Deny = uint.MaxValue;
            }
            securityXmlDoc.UserRights.Add(userRightElement.Name, userRightElement);
            return securityXmlDoc;
        }

        private SecurityXmlDoc DenyAll()
        {
            return CreateSecurityXml(false);
        }

        /// <summary>
        /// Returns deny-all when the cached document's ErrorHandling is Deny; otherwise returns the
        /// cached document itself.
        /// </summary>
        private SecurityXmlDoc DenyOrUseCacheBasedOnErrorHandling(SecurityXmlDoc cache)
        {
            if (cache.SecurityStorage.ErrorHandling == SecurityStorageErrorHandling.Deny)
            {
                return DenyAll();
            }
            return cache;
        }

        /// <summary>
        /// Returns null for null text, for a false result from Load, or for any exception while
        /// loading, so a null return covers every way reading the settings can fail.
        /// </summary>
        private SecurityXmlDoc LoadXML(string xml)
        {
            try
            {
                SecurityXmlDoc securityXmlDoc = new SecurityXmlDoc();
                if (xml != null && securityXmlDoc.Load(xml))
                {
                    return securityXmlDoc;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Creates the folder if needed, then writes the text as UTF-8 under the mutex and the
        /// impersonated account. The 0 only satisfies the generic return type of
        /// SafeExecuteImpersonated. Exceptions from the write reach the caller.
        /// </summary>
        private void SaveCache(string xml, string fileName)
        {
            SafeExecuteImpersonated(() =>
            {
                using (new AutoMutex(_xmlFile_mutex))
                {
                    using (new ImpersonateBTSecurityUser())
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                        File.WriteAllText(fileName, xml, Encoding.UTF8);
                    }
                }
                return 0;
            });
        }
    }
}
