/*
 * Caches, per user name or SID string, a packed rights mask for each SecurityApplication, computed
 * from per-application SecurityBase descriptors built from the security XML document. RewriteCache
 * rebuilds the descriptors and flags every cached entry as invalid. UpdatePermissions then
 * recomputes entries that are invalidated or due for refresh, expires those not queried for a
 * while, and drops those not queried for longer. Lookups recompute expired or invalidated entries
 * on demand. Until RewriteCache first runs, the descriptor map is null, so every computation fails
 * and yields all-zero rights.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using Seagull.BtSystem.UI;

 
namespace Seagull.Security
{
    /// <summary>
    ///     Cache for storing instances of the Active Directory
    ///     security descriptors to improve performance.
    /// </summary>
    internal class PermissionCache
    {
        #region Fields
        /// <summary>
        /// Keyed by the user string exactly as passed, so a name and a SID for the same account get
        /// separate entries.
        /// </summary>
        private ConcurrentDictionary<string, CachedAppPermissions> _applicationPermissions =
            new ConcurrentDictionary<string, CachedAppPermissions>();

        /// <summary>
        /// Replaced as a whole by RewriteCache rather than changed in place.
        /// </summary>
        private ConcurrentDictionary<SecurityApplication, SecurityBase> _cacheSD;

        /// <summary>
        /// All three values are minutes: recompute after 4 (or at once when invalidated), mark
        /// expired instead if not queried for 30, and remove once not queried for 120.
        /// </summary>
        private readonly int timeBeforeRecordUpdate = 4;
        private readonly int timeBeforeRecordIsStale = 30;
        private readonly int timeBeforeRecordIsPurged = 120;

        /// <summary>
        /// Taken only by UpdatePermissions; a second concurrent pass returns at once instead of
        /// waiting.
        /// </summary>
        private object updateLock = new object();
        #endregion

        /// <summary>
        /// One user's cached rights. Both timestamps are stored as ticks so that Interlocked can
        /// write and read them atomically across threads.
        /// </summary>
        private class CachedAppPermissions
        {
            #region Fields
            private long _lastUpdate;
            private long _lastQuery;

            /// <summary>
            /// Indexed by (int)application - 1, with None given no slot; a fresh instance is all
            /// zeros, which means no rights.
            /// </summary>
            public volatile uint[] Rights = new uint[Enum.GetValues(typeof(SecurityApplication)).Length];
            /// <summary>
            /// Either flag makes the next lookup recompute the entry. Expired means
            /// UpdatePermissions skipped the entry because it was not queried recently; Invalidated
            /// means the descriptors changed or the last computation failed.
            /// </summary>
            public volatile bool Expired = false;
            public volatile bool Invalidated = false;

            #endregion

            #region Constructors
            public CachedAppPermissions(bool usingSID)
            {
                _lastUpdate = DateTime.Now.Ticks;
                _lastQuery = DateTime.Now.Ticks;
                SIDuser = usingSID;
            }
            #endregion

            #region Methods
            public void MarkQueried()
            {
                System.Threading.Interlocked.Exchange(ref _lastQuery, DateTime.Now.Ticks);
            }

            public void MarkUpdated()
            {
                System.Threading.Interlocked.Exchange(ref _lastUpdate, DateTime.Now.Ticks);
            }
            #endregion

            #region Properties
            public DateTime LastUpdatedTime
            {
                get
                {
                    return new DateTime(System.Threading.Interlocked.Read(ref _lastUpdate));
                }
            }

            public DateTime LastQueryTime
            {
                get
                {
                    return new DateTime(System.Threading.Interlocked.Read(ref _lastQuery));
                }
            }

            public readonly bool SIDuser;
            #endregion
        }

        /// <summary>
        /// Uses the TryEnter overload without a timeout, so it does not wait. Entries are removed
        /// or replaced while the loop runs, which ConcurrentDictionary enumeration tolerates.
        /// </summary>
        public void UpdatePermissions()
        {
            bool lockTaken = false;
            try
            {
                Monitor.TryEnter(updateLock, ref lockTaken);
                if (!lockTaken)
                {
                    return;
                }

                DateTime threshold = DateTime.Now.AddMinutes(-timeBeforeRecordIsPurged);
                foreach (KeyValuePair<String, CachedAppPermissions> kvp in _applicationPermissions)
                {
                    DateTime now = DateTime.Now;
                    CachedAppPermissions cap = kvp.Value;
                    DateTime lastQuery = cap.LastQueryTime;
                    CachedAppPermissions dummy;

                    if (lastQuery < threshold)
                    {
                        _applicationPermissions.TryRemove(kvp.Key, out dummy);
                    }
                    else
                    {
                        // Example: an entry updated 5 minutes ago and queried 10 minutes ago is
                        // rebuilt. If it was last queried 40 minutes ago, it is only marked
                        // Expired, and a later lookup or purge deals with it.
                        if ((!cap.Expired) &&
                            (cap.Invalidated || ((now - cap.LastUpdatedTime).TotalMinutes >= timeBeforeRecordUpdate)))
                        {
                            if ((now - lastQuery).TotalMinutes < timeBeforeRecordIsStale)
                            {
                                // Stores a newly built entry in place of cap. The new entry's
                                // query time is set to now, so the stale and purge clocks restart
                                // from this pass.
                                AddCachedAppPermissions(kvp.Key, cap.SIDuser);
                            }
                            else
                            {
                                cap.Expired = true;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(updateLock);
            }
        }

        #region Public and Internal methods

        public bool userHasPermission(String user, SecurityPermission permission)
        {
            return userHasPermission(user, permission, false);
        }

        public bool userHasPermissionBySID(String user, SecurityPermission permission)
        {
            return userHasPermission(user, permission, true);
        }

        /// <summary>
        /// Looks up the rights slot for the permission's application and tests the permission's bit
        /// in it. Example: 0x00020003 selects application 2, which is Rights[1]; if the masked
        /// index is 3, the bit tested is 8. Unknown is rejected before any cache entry is created.
        /// </summary>
        private bool userHasPermission(String userSID, SecurityPermission permission, bool isUserSID)
        {
            if (permission == SecurityPermission.Unknown)
            {
                return false;
            }

            CachedAppPermissions cachedPermissions = GetOrAddCachedPermission(userSID, isUserSID);

            return ((cachedPermissions.Rights[(int)GetSecurityApplication(permission) - 1] &
                     GetPackedPermissionBit(permission)) != 0);
        }

        public bool impersonateUserHasPermission(String sid, String username, String password, String domain,
                                                 SecurityPermission permission)
        {
            bool hasPermission;
            // Disposing the impersonation object ends the impersonation even if the check throws.
            using (new AutoImpersonate(username, password, domain))
            {
                hasPermission = userHasPermissionBySID(sid, permission);
            }
            return hasPermission;
        }

        public static SecurityApplication GetSecurityApplication(SecurityPermission permission)
        {
            // The application is held in the upper 16 bits: 0x00030005 gives application 3.
            return (SecurityApplication)((UInt32)permission >> 16);
        }

        public static UInt32 GetPermissionIndex(SecurityPermission permission)
        {
            return ((UInt32)permission & SecurityMask.Permission);
        }

        internal static UInt32 GetPackedPermissionBit(SecurityPermission permission)
        {
            return (UInt32)(1 << (int)GetPermissionIndex(permission));
        }

        internal static SecurityPermission FormSecurityPermission(SecurityApplication application, UInt32 id)
        {
            // Inverse of GetSecurityApplication and GetPermissionIndex. Application 2 with id 4
            // gives 0x00020004, provided the mask keeps those low bits.
            return (SecurityPermission)(((Int32)application << 16) |
                                        (Int32)(id & SecurityMask.Permission));
        }

        /// <summary>
        /// Adds every user's Allow entry first, then every user's Deny entry, in two separate loops
        /// so that all allows come before any deny. Users with no domain are added by name and the
        /// rest by SID. Any exception discards the partial descriptor and returns an empty one.
        /// </summary>
        private SecurityBase BuildSecurityBase(SecurityApplication application, SecurityXmlDoc securityXMLDoc)
        {
            SecurityBase securityDescriptor = new SecurityBase();
            try
            {
                //BUILD ALLOW ACL
                var values = securityXMLDoc.UserRights.Values;
                foreach (UserRightElement userRight in values)
                {
                    String domain = userRight.Domain;
                    if (string.IsNullOrEmpty(domain))
                    {
                        securityDescriptor.AddAccessAceByName(userRight.Name, userRight.Application[application].Allow);
                    }
                    else
                    {
                        securityDescriptor.AddAccessAceBySID(userRight.SID, userRight.Application[application].Allow);
                    }
                }

                //BUILD DENY ACL
                var values1 = securityXMLDoc.UserRights.Values;
                foreach (UserRightElement userRight in values1)
                {
                    String domain = userRight.Domain;
                    if (string.IsNullOrEmpty(domain))
                    {
                        securityDescriptor.AddDenyAceByName(userRight.Name, userRight.Application[application].Deny);
                    }
                    else
                    {
                        securityDescriptor.AddDenyAceBySID(userRight.SID, userRight.Application[application].Deny);
                    }
                }

                return securityDescriptor;
            }
            catch (Win32Exception)
            {
            }
            catch (Exception)
            {
            }
            return new SecurityBase();
        }

        /// <summary>
        /// Fills a new map for every application before publishing it in one assignment, so lookups
        /// never see a half-built map. The barrier keeps that store ahead of the Invalidated flags.
        /// The closing UpdatePermissions recomputes the flagged entries, unless another pass holds
        /// the lock.
        /// </summary>
        public void RewriteCache()
        {
            ConcurrentDictionary<SecurityApplication, SecurityBase> securityCache =
                new ConcurrentDictionary<SecurityApplication, SecurityBase>();

            SecurityXmlDoc securityXMLDoc = SecurityManager.GetUpdatedDocument();

            var values = Enum.GetValues(typeof(SecurityApplication));
            foreach (SecurityApplication application in values)
            {
                securityCache[application] = BuildSecurityBase(application, securityXMLDoc);
            }
            _cacheSD = securityCache;

            System.Threading.Thread.MemoryBarrier();

            foreach (CachedAppPermissions cap in _applicationPermissions.Values)
            {
                cap.Invalidated = true;
            }
            UpdatePermissions();
        }

        #endregion

        #region Internal helper methods

        /// <summary>
        /// Recomputes every slot except None from the current map. Any failure, including a null
        /// map, zeroes all slots and leaves the entry Invalidated so that a later lookup retries.
        /// The update time is stamped in both cases.
        /// </summary>
        private void UpdateCachedAppPermissions(CachedAppPermissions cap, String userName)
        {
            SecurityBase sdForTheApplication;
            try
            {
                var values = Enum.GetValues(typeof(SecurityApplication));
                foreach (SecurityApplication application in values)
                {
                    // None has no rights slot (the slots start at application 1).
                    if (application == SecurityApplication.None) continue;
                    sdForTheApplication = _cacheSD[application];
                    cap.Rights[(int)application - 1] = (cap.SIDuser)
                                                           ? sdForTheApplication.GetEffectiveRightsForUserSID(userName)
                                                           :
                                                               sdForTheApplication.GetEffectiveRightsForUserName(userName);
                }
                cap.Expired = false;
                cap.Invalidated = false;
            }
            catch
            {
                cap.Invalidated = true;
                var values = Enum.GetValues(typeof(SecurityApplication));
                foreach (SecurityApplication application in values)
                {
                    if (application == SecurityApplication.None) continue;
                    cap.Rights[(int)application - 1] = 0;
                }
            }
            cap.MarkUpdated();
        }

        /// <summary>
        /// Rights are computed before the entry is stored, so other threads never read an unfilled
        /// entry. The indexer overwrites any existing entry under the same key.
        /// </summary>
        private CachedAppPermissions AddCachedAppPermissions(String userName, bool SIDuser)
        {
            CachedAppPermissions cap = new CachedAppPermissions(SIDuser);
            UpdateCachedAppPermissions(cap, userName);
            _applicationPermissions[userName] = cap;
            return cap;
        }

        /// <summary>
        /// A missing key makes the indexer throw, and the catch builds and stores a new entry.
        /// </summary>
        private CachedAppPermissions GetOrAddCachedPermission(String user, bool SIDuser)
        {
            try
            {
                // Try to get permissions from cache
                CachedAppPermissions cachedPermission = _applicationPermissions[user];

                cachedPermission.MarkQueried();

                if (cachedPermission.Expired || cachedPermission.Invalidated)
                {
                    UpdateCachedAppPermissions(cachedPermission, user);

                    // If recomputation failed, the caller gets a throwaway all-zero entry, so the
                    // check denies. The stored entry stays Invalidated for a later retry.
                    if (cachedPermission.Invalidated)
                    {
                        return new CachedAppPermissions(SIDuser);
                    }
                }
                return cachedPermission;
            }
            catch
            {
                return AddCachedAppPermissions(user, SIDuser);
            }
        }

        #endregion
    }
}
